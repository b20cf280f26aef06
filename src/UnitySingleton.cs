using UnityEngine;

/// <summary>
/// One instance per type: the first that wakes up, else the one in the scene, else a new object made
/// for it on first use.
/// </summary>
public class UnitySingleton<T> : MonoBehaviour where T : Component
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<T>();
                if (!instance)
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }

            return instance;
        }
    }

    public static bool InstanceExists
    {
        get { return GetRawInstance(); }
    }

    /// <summary>
    /// The instance if there is one, without making it.
    /// </summary>
    public static T GetRawInstance()
    {
        if (!instance)
            instance = FindObjectOfType<T>();
        return instance;
    }

    protected virtual void Awake()
    {
        if (!instance)
            instance = this as T;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}
