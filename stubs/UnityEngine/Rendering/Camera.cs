// Stand-in for UnityEngine.Camera and Graphics (Unity engine): state only, the settings set; nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public bool useOcclusionCulling { get; set; } = true;

        public void Render()
        {
        }

        // Unity copies every setting, the other camera's pose and its layer.
        public void CopyFrom(Camera other)
        {
            targetTexture = other.targetTexture;
            rect = other.rect;
            cullingMask = other.cullingMask;
            eventMask = other.eventMask;
            useOcclusionCulling = other.useOcclusionCulling;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
            gameObject.layer = other.gameObject.layer;
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }
}
