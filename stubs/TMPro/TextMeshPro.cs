// Stand-in for TMPro.TextMeshPro (TextMeshPro): the world-space text component; state only.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
