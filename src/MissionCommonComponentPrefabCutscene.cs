using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// A mission cutscene whose set is a prefab: it is loaded under spawnTransform for the length of
/// the cutscene and released after.
/// </summary>
public class MissionCommonComponentPrefabCutscene : MissionCommonComponentCutscene
{
    [SerializeField] private AssetReference cutscenePrefab;
    [SerializeField] private Transform spawnTransform;

    protected override IEnumerator PlaySequence(List<PlayerController> controllers)
    {
        GameObject instance = null;
        if (cutscenePrefab != null && cutscenePrefab.RuntimeKeyIsValid())
        {
            var handle = Addressables.InstantiateAsync(cutscenePrefab.RuntimeKey, spawnTransform ? spawnTransform : transform);
            yield return handle;
            if (handle.Status == AsyncOperationStatus.Succeeded)
                instance = handle.Result;
        }

        yield return base.PlaySequence(controllers);

        if (instance)
            Addressables.ReleaseInstance(instance);
    }
}
