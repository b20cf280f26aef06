using UnityEngine;

internal class SpaceBlackHoleRenderer : MonoBehaviour
{
    [SerializeField]
    private float maxOpacityDistance = 50f;

    [SerializeField]
    private float minOpacityDistance = 100f;

    [SerializeField]
    private Renderer[] renderers;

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
        // Opacity is 0 at minOpacityDistance and rises to 1 at maxOpacityDistance, capped there.
        // With 100 and 50, a camera 75 away gives 0.5. minOpacityDistance must stay above
        // maxOpacityDistance for this division.
        float num = Vector3.Distance(gameplayCamera.transform.position, base.transform.position);
        if (num < minOpacityDistance)
        {
            float num2 = (minOpacityDistance - num) / (minOpacityDistance - maxOpacityDistance);
            if (num2 > 1f)
            {
                num2 = 1f;
            }
            Renderer[] array = renderers;
            foreach (Renderer obj in array)
            {
                obj.forceRenderingOff = false;
                // Reads the existing block first so other per-renderer properties survive.
                obj.GetPropertyBlock(propertyBlock);
                propertyBlock.SetFloat(Shader_OpacityID, num2);
                obj.SetPropertyBlock(propertyBlock);
            }
            return;
        }
        // Past minOpacityDistance the renderers are switched off entirely rather than drawn at
        // zero opacity.
        Renderer[] array2 = renderers;
        foreach (Renderer obj2 in array2)
        {
            obj2.forceRenderingOff = true;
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
