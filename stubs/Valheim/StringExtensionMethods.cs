// Stand-in for the game: the stable string hash the game keys its saved values by (here FNV-1a),
// and the removal of rich text tags.
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in text)
                hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }

    public static string RemoveRichTextTags(this string text) => System.Text.RegularExpressions.Regex.Replace(text, "<[^<>]*>", "");
}
