using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the global parameters of the music: callers set them by name and the music reads them.
/// </summary>
public class MusicManager : UnitySingleton<MusicManager>
{
    private Dictionary<string, float> parameters = new Dictionary<string, float>();

    public void SetParameterByName(string name, float value)
    {
        if (string.IsNullOrEmpty(name))
            return;

        parameters[name] = value;
    }
}
