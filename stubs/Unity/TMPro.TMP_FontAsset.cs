// Stand-in for TextMeshPro: TMP_FontAsset, a font that text components share. It knows which
// characters it has; a run adds the ones its font should hold.
using System.Collections.Generic;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
        // Stand-in only: the characters this font has glyphs for.
        public readonly HashSet<char> Characters = new HashSet<char>();

        // Fallback fonts and adding glyphs on demand are not modelled.
        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            return Characters.Contains(character);
        }
    }
}
