using UnityEngine;

/// <summary>
/// A condition set in the inspector, checked by whoever holds it.
/// </summary>
public abstract class PredicateComponent : MonoBehaviour
{
    public abstract bool IsTrue();
}
