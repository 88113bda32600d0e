// Stand-in for TextMeshPro: TextMeshProUGUI, the TMP_Text drawn on a canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
