// Stand-in for UnityEngine.UI.RawImage (Unity UI): state only (the texture shown).
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}
