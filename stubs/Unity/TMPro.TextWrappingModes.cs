// Stand-in for TextMeshPro: TextWrappingModes, whether text wraps onto more lines.
namespace TMPro
{
    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1
    }
}
