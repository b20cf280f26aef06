// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Sprite (Unity engine): state only, size and pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        /// <summary>
        /// mipCount is ignored here.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, int mipCount = -1)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// Always true here; in Unity, Create returns false when the texture cannot be made.
        /// </summary>
        public bool Create() => created = true;

        public void Release() => created = false;
    }

    public class Sprite : Object
    {
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4
    }
}
