/*
 * Fades a set of renderers in as the gameplay camera approaches and hides them beyond a cutoff.
 * Before each camera culls, it measures the camera's distance to this object. Inside
 * minOpacityDistance it writes an opacity into each renderer's property block; past it, rendering
 * is switched off. The callback is registered on enable and removed on disable.
 */
using UnityEngine;

internal class SpaceBlackHoleRenderer : MonoBehaviour
{
    [SerializeField]
    private float maxOpacityDistance = 50f;

    [SerializeField]
    private float minOpacityDistance = 100f;

    [SerializeField]
    private Renderer[] renderers;

    /// <summary>
    /// Reused for every renderer and every frame, so setting the opacity allocates no new block.
    /// </summary>
    private MaterialPropertyBlock propertyBlock;

    private static int Shader_OpacityID = Shader.PropertyToID("_Opacity");

    private void Awake()
    {
        propertyBlock = new MaterialPropertyBlock();
    }

    private void OnEnable()
    {
        if (UnitySingleton<GameplayCameraManager>.Instance)
        {
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.AddCallback(OnCameraPreCull);
        }
    }

    private void OnDisable()
    {
        if (UnitySingleton<GameplayCameraManager>.InstanceExists)
        {
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.RemoveCallback(OnCameraPreCull);
        }
    }

    private void OnCameraPreCull(GameplayCamera gameplayCamera)
    {
        float distance = Vector3.Distance(gameplayCamera.transform.position, base.transform.position);
        if (distance < minOpacityDistance)
        {
            // Opacity is 0 at minOpacityDistance and reaches 1 at maxOpacityDistance. With the
            // defaults 100 and 50, a camera 75 away gives (100 - 75) / 50 = 0.5, and anything
            // nearer than 50 is capped at 1.
            float opacity = (minOpacityDistance - distance) / (minOpacityDistance - maxOpacityDistance);
            if (opacity > 1f)
            {
                opacity = 1f;
            }
            foreach (Renderer renderer in renderers)
            {
                renderer.forceRenderingOff = false;
                // Reading the block first keeps any other per-renderer properties already set on
                // it.
                renderer.GetPropertyBlock(propertyBlock);
                propertyBlock.SetFloat(Shader_OpacityID, opacity);
                renderer.SetPropertyBlock(propertyBlock);
            }
            return;
        }
        foreach (Renderer renderer in renderers)
        {
            // Past the cutoff the renderers are skipped entirely rather than drawn at zero
            // opacity.
            renderer.forceRenderingOff = true;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(base.transform.position, maxOpacityDistance);
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(base.transform.position, minOpacityDistance);
    }
}
