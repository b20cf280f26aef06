// Stand-in for TMPro.TMP_Text (TextMeshPro): state only (text, colour); no layout or drawing.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_text = string.Empty;

        public virtual string text { get => m_text; set => m_text = value; }
    }
}
