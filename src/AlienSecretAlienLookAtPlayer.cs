/*
 * Turns every head to face each gameplay camera just before that camera culls, so the heads face
 * whichever view is being rendered. The pre-cull callback is added on enable and removed on
 * disable.
 */
using UnityEngine;

public class AlienSecretAlienLookAtPlayer : MonoBehaviour
{
    [SerializeField]
    private Transform[] heads;

    [SerializeField]
    private MissionCommonComponentAnimation[] animations;

    private void OnEnable()
    {
        UnitySingleton<GameplayCameraManager>.Instance.onCameraPreCull.AddCallback(OnCameraPreCull);
    }

    private void OnDisable()
    {
        if (UnitySingleton<GameplayCameraManager>.InstanceExists)
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.RemoveCallback(OnCameraPreCull);
    }

    private void OnCameraPreCull(GameplayCamera gameplayCamera)
    {
        var cameraPosition = gameplayCamera.transform.position;
        for (var i = 0; i < heads.Length; i++)
        {
            heads[i].LookAt(cameraPosition);
        }
    }
}
