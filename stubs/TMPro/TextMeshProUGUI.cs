// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro): the canvas text component; state only.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
