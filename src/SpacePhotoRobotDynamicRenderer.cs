using UnityEngine;

/// <summary>
/// Shows the copied photo on every listed renderer.
/// </summary>
public class SpacePhotoRobotDynamicRenderer : SpacePhotoRobotDynamic
{
    [SerializeField]
    private Renderer[] renderers;

    private static int Shader_MainTexture = Shader.PropertyToID("_MainTex");
    private MaterialPropertyBlock propertyBlock;

    protected override void OnTextureUpdated(RenderTexture generatedTexture)
    {
        base.OnTextureUpdated(generatedTexture);

        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        // Go through each renderer, grab the property block, set the texture, and apply it back to the renderer
        foreach (Renderer renderer in renderers)
        {
            // Reads the existing block first so other per-renderer properties are kept; only
            // _MainTex is replaced.
            renderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetTexture(Shader_MainTexture, generatedTexture);
            renderer.SetPropertyBlock(propertyBlock);
        }
    }
}
