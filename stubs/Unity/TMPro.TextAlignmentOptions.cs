// Stand-in for TextMeshPro: TextAlignmentOptions, where text sits in its rectangle.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Center = 514,
        Right = 516,
        MidlineLeft = 4097,
        MidlineRight = 4100
    }
}
