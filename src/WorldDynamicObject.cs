using UnityEngine;

/// <summary>
/// A dynamic object of the world map. As it travels it is handed on to the scene of the place it
/// reaches, unless that is switched off for it: then it stays with the scene it is in (as one set
/// down in a mission area must).
/// </summary>
public class WorldDynamicObject : MonoBehaviour
{
    private bool bAllowedSceneChanged = true;

    public void SetAllowedSceneChanged(bool bAllowed)
    {
        bAllowedSceneChanged = bAllowed;
    }
}
