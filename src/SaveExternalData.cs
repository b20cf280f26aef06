using System;
using System.Collections.Generic;

/// <summary>
/// Save data that features keep in a player's save, each under its own key.
/// </summary>
[Serializable]
public class SaveExternalData
{
    private readonly Dictionary<string, object> data = new Dictionary<string, object>();

    /// <summary>
    /// The data kept under key, made (and kept) the first time it is asked for.
    /// </summary>
    public T GetData<T>(string key) where T : class, new()
    {
        if (!(data.TryGetValue(key, out object value) && value is T typed))
        {
            typed = new T();
            data[key] = typed;
        }

        return typed;
    }
}
