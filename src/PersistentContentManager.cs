using UnityEngine;

/// <summary>
/// Content kept for the whole game, such as the texts of the error and confirm prompts.
/// </summary>
public class PersistentContentManager : UnitySingleton<PersistentContentManager>
{
    [SerializeField]
    private PersistentContentErrorData errorData;

    public PersistentContentErrorData GetErrorData()
    {
        return errorData;
    }
}
