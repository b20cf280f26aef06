/*
 * Serializable pair of objects for a level indicator; SetOn activates one and deactivates the
 * other, and needs both to be assigned.
 */
using UnityEngine;

[System.Serializable]
internal struct AlienSecretIQTest_LevelIndicator
{
    [SerializeField]
    private GameObject onLevelGO;

    [SerializeField]
    private GameObject offLevelGO;

    internal void SetOn(bool bOn)
    {
        onLevelGO.SetActive(bOn);
        offLevelGO.SetActive(!bOn);
    }
}
