// Stand-in for the callback lists of the HawkNetworking library (HawkAction, HawkFuncBool): a list
// of callbacks that are added and removed, and called in the order they were added.
using System;
using System.Collections.Generic;

namespace HawkNetworking
{
    public class HawkAction<T>
    {
        readonly List<Action<T>> callbacks = new List<Action<T>>();

        public void AddCallback(Action<T> callback)
        {
            if (callback != null)
                callbacks.Add(callback);
        }

        public void RemoveCallback(Action<T> callback) => callbacks.Remove(callback);

        public void Invoke(T value)
        {
            foreach (var callback in callbacks.ToArray())
                callback(value);
        }
    }

    // True when every callback says true (and when there is none).
    public class HawkFuncBool
    {
        readonly List<Func<bool>> callbacks = new List<Func<bool>>();

        public void AddCallback(Func<bool> callback)
        {
            if (callback != null)
                callbacks.Add(callback);
        }

        public bool Invoke()
        {
            foreach (var callback in callbacks.ToArray())
                if (!callback())
                    return false;
            return true;
        }
    }

    public class HawkFuncBool<T>
    {
        readonly List<Func<T, bool>> callbacks = new List<Func<T, bool>>();

        public void AddCallback(Func<T, bool> callback)
        {
            if (callback != null)
                callbacks.Add(callback);
        }

        public void RemoveCallback(Func<T, bool> callback) => callbacks.Remove(callback);

        public bool Invoke(T value)
        {
            foreach (var callback in callbacks.ToArray())
                if (!callback(value))
                    return false;
            return true;
        }
    }
}
