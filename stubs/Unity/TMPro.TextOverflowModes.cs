// Stand-in for TextMeshPro: TextOverflowModes, what happens to text past its rectangle.
namespace TMPro
{
    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1
    }
}
