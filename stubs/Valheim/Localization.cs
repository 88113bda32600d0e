// Stand-in for the game: translation of "$" tokens; a token without a translation shows without its "$".
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    public static Localization instance = new Localization();
    private readonly Dictionary<string, string> _words = new Dictionary<string, string>();

    public void AddWord(string key, string value) => _words[key] = value;

    public string Localize(string text) =>
        text == null ? null : Regex.Replace(text, @"\$(\w+)", match => _words.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Groups[1].Value);

    public string GetSelectedLanguage() => "English";
}
