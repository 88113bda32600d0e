// Stand-in for TextMeshPro: TMP_FontAsset, a font that text components share.
namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
    }
}
