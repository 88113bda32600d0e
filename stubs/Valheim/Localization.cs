// Stand-in for the game: translation of "$" tokens; no translations are loaded, so a token shows
// without its "$".
using System.Text.RegularExpressions;

public class Localization
{
    public static Localization instance = new Localization();

    public string Localize(string text) => text == null ? null : Regex.Replace(text, @"\$(\w+)", "$1");

    public string GetSelectedLanguage() => "English";
}
