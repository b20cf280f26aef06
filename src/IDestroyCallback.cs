using System;

/// <summary>
/// Something that tells its listeners when it is destroyed.
/// </summary>
public interface IDestroyCallback
{
    void AddDestroyCallback(Action<IDestroyCallback> callback);

    void RemoveDestroyCallback(Action<IDestroyCallback> callback);
}
