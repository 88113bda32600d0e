// Stand-in for the game: the chat word filter, which hides listed words behind asterisks.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class CensorShittyWords
{
    public static List<string> m_censoredWords = new List<string> { "damn", "crap" };

    /// <summary>True when a listed word was hidden.</summary>
    public static bool Filter(string text, out string cleaned)
    {
        cleaned = text;
        foreach (string word in m_censoredWords)
            cleaned = Regex.Replace(cleaned, @"\b" + Regex.Escape(word) + @"\b", match => new string('*', match.Length), RegexOptions.IgnoreCase);
        return cleaned != text;
    }
}
