/*
 * Turns the rules text into an ordered list of matchers and answers which category, group and
 * entry an item belongs to. The constructor reads each line once: blanks and comments are skipped,
 * the first @order line with names sets Order, malformed rules go to Bad, and the rest become Line
 * values in file order. TryGet walks those in the same order and stops at the first whose mod and
 * pattern both fit, filling any {name} in the entry from what the pattern captured.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LorsaVel.TIMS;

/// <summary>
/// The category rules, parsed. A line of them is <i>item</i> = <i>category</i>, with <c>*</c> for any text,
/// <c>#</c> for a comment, and the first to claim an item is the one that gets it. A line may also begin with
/// <c>@order</c>, which is not a rule about items but decides the sequence the categories appear in. It is the
/// list of category names, comma separated. Only the first such line is used.
/// </summary>
internal class CategoryOverrides
{
    /// <summary>
    /// The built-in rules for the game's own items and some of the known mods', in the same format as the file.
    /// </summary>
    public const string Defaults = @"
# The game's own items
Flint = Stone
BlackMarble = Stone
Crystal = Minerals / Crystals
Tar = Stone
Coal = Minerals / Fuel
Dandelion = Plants
Root = Plants
Resin = Plants
CharcoalResin = Plants
RoyalJelly = Food
GlowWorm = Crafting Parts
Jute* = Crafting Parts / Cloth and Dye
LinenThread = Crafting Parts / Cloth and Dye
Eitr = Crafting Parts
# Parts for building stations, which the rules miss unless a mod also crafts with them.
Thunderstone = Crafting Parts
DvergrNeedle = Crafting Parts
SharpeningStone = Crafting Parts
# Found in the caves of the creatures they come from, not dropped by them.
WolfHairBundle = Creature / Mountain
WolfClaw = Creature / Mountain
# Birds drop these long before any creature does.
Feathers = Creature / Meadows
OrbThunderBlood = Enchanting / Essences
OrbFrostFire = Enchanting / Essences
Dyrnwyn*Fragment = Crafting Parts / Gear Parts
AxeHead* = Crafting Parts / Gear Parts
ScytheHandle = Crafting Parts / Gear Parts
Hook = Crafting Parts / Gear Parts
GrapplingHook = Tools
BloodGoldKey = Misc / Keys
DvergrKey* = Misc / Keys
HildirKey_* = Misc / Keys
MemorialCoal = Boss Items
chest_hildir* = Boss Items
Coins = Valuables / Coins and Tokens
AncientCoin = Valuables / Coins and Tokens
AncientGemstone* = Valuables / Gems
GemstoneBlue = Valuables / Gems
GemstoneGreen = Valuables / Gems
GemstoneRed = Valuables / Gems
Ruby = Valuables / Gems
Amber = Valuables / Gems
AmberPearl = Valuables / Gems
FishingRod = Tools
Tankard = Tools / Tankards
TankardAnniversary = Tools / Tankards
TankardOdin = Tools / Tankards
Tankard_dvergr = Tools / Tankards
BombSiege = Ammo / Siege
Catapult_Ammo_BloodGold = Ammo / Siege
Oat = Food / Ingredients
HatefulBlood = Boss Items
GenericMoldUncooked = Crafting Parts / Castings
SmallPartsGoldUncooked = Crafting Parts / Castings
FireworksRocket_* = Misc / Fireworks

# Cores build stations, and that is where players look, whatever happens to drop them. Any mod's too.
*Core = Crafting Parts / Cores
# Flour is for cooking, whichever grain it was milled from. Any mod's too.
*Flour = Food / Ingredients

# LorsaVel
Fertilizer/jelaw_bonemeal* = Crops / Fertilizer
Server Tokens/st_* = Valuables / Coins and Tokens
Quick Breeding/QB_* = Food / Animal Feed

# Epic Loot
Epic Loot/*Token = Valuables / Coins and Tokens
Epic Loot/{kind}_*_ShardStone = Enchanting / Shardstones > {kind} Shardstones
Epic Loot/*ShardStone = Enchanting
Epic Loot/*_Unidentified = Misc > Unidentified
Epic Loot/Dust* = Enchanting
Epic Loot/Essence* = Enchanting
Epic Loot/Reagent* = Enchanting
Epic Loot/Shard* = Enchanting
Epic Loot/Runestone* = Enchanting
Epic Loot/EtchedRunestone* = Enchanting

# Warfare and Wizardry
Amethyst_TW = Valuables / Gems
Diamond_TW = Valuables / Gems
Emerald_TW = Valuables / Gems
Onyx_TW = Valuables / Gems
Sapphire_TW = Valuables / Gems
Topaz_TW = Valuables / Gems
Warfare/Rune* = Enchanting
Warfare/FreyjaEssence_TW = Enchanting
Warfare/AncientScroll_TW = Enchanting
Warfare/GoblinScraps_TW = Creature / Plains
Warfare/DarkCrystal_TW = Minerals / Crystals
Warfare/DyeBlack_TW = Crafting Parts / Cloth and Dye
Wizardry/ArcaneScroll_* = Enchanting
Wizardry/Staffcore_* = Crafting Parts / Cores
Wizardry/Staffbase_* = Crafting Parts / Gear Parts
Wizardry/WoolYarn_* = Crafting Parts / Cloth and Dye
Wizardry/FabricBundle_* = Crafting Parts / Cloth and Dye

# Path of Valheiman
Path of Valheiman/PT_HallRoom* = Misc > Hall Rooms
Path of Valheiman/PT_Gem_addon_weapon_* = Enchanting / Gems > Weapon Skill Gems
Path of Valheiman/PT_*Chisel = Tools
Path of Valheiman/PT_RuneOfResurrection = Enchanting / Runes
Path of Valheiman/PT_HallsKey* = Misc / Keys
Path of Valheiman/PT_HallMap = Misc / Treasure Maps
Path of Valheiman/PT_Brand* = Enchanting / Brands
Path of Valheiman/PT_Oil* = Enchanting / Weapon Oils
Path of Valheiman/PT_Seed* = Crops / Seeds
Path of Valheiman/PT_Spore* = Crops / Seeds
Path of Valheiman/PT_Packed* = Tools / Packed Builds
Path of Valheiman/PoV_TreasureMap* = Misc / Treasure Maps

# Hunter Legacy. Worn in the shield hand, so the game has them as shields.
Hunter_Legacy/OffhandCrossbow* = Weapons / Crossbows

# Jewelcrafting. Common is what the mod calls Simple in the game.
Jewelcrafting/Common_Merged_Gemstone_* = Enchanting / Gems > Simple Merged Gems
Jewelcrafting/Advanced_Merged_Gemstone_* = Enchanting / Gems > Advanced Merged Gems
Jewelcrafting/Perfect_Merged_Gemstone_* = Enchanting / Gems > Perfect Merged Gems
Jewelcrafting/Boss_Crystal_* = Enchanting / Gems
Jewelcrafting/*_Crystal_Frame = Enchanting
Jewelcrafting/*_Crystal_Mirror = Enchanting
Jewelcrafting/JC_Orb_of_* = Enchanting / Orbs
Jewelcrafting/JC_*_Chest = Misc > Jewelcrafting Chests
Jewelcrafting/JC_Gacha_Coins = Valuables / Coins and Tokens
";

    /// <summary>
    /// The text a new category file starts with: how to write a line, and examples, all commented out.
    /// </summary>
    public const string Template = @"# Moves items into a storage category. One per line, first match wins:
#
#   item = category
#   mod/item = category
#   mod/item = category / group
#   mod/item = category / group > entry
#
# Item is the prefab name. * stands for any text. A category or
# group that does not exist yet is added. The group and the entry can each be left out.
# Items with the same entry show as that one entry in the chest menu.
# {word} also stands for any text, and can be used in the entry to make one for each.
#
#   BoneFragments = Crafting Parts
#   Epic Loot/*_Unidentified = Misc > Unidentified
#   Epic Loot/{kind}_*_ShardStone = Enchanting / Shardstones > {kind} Shardstones
#   Warfare/* = Warfare
#
# One line can put the categories in another order. Any it leaves out come after.
#
#   @order = Food, Meads, Weapons
";

    public const string OrderName = "@order";

    /// <summary>
    /// One parsed rule: Pattern is built from what follows the last / of the left side, and Mod
    /// from what comes before it. Category is never empty, and Group and Entry are null when left
    /// out, never empty.
    /// </summary>
    private struct Line
    {
        /// <summary>What the prefab name is in front of the <c>/</c>, or nothing when it stands for every mod at all.</summary>
        public string? Mod;
        public Regex Pattern;
        public string Category;
        public string? Group;
        /// <summary>What the chest menu shows instead of lumping the items together, or nothing when it should not.</summary>
        public string? Entry;
    }

    /// <summary>
    /// Kept in file order, which TryGet relies on for the first match to win.
    /// </summary>
    private readonly List<Line> _lines = new();

    /// <summary>Lines that were dropped, as what the file said, for somebody editing it to see.</summary>
    public List<string> Bad { get; } = new();

    /// <summary>The categories to list in this order, or nothing at all.</summary>
    public List<string> Order { get; private set; } = new();

    public CategoryOverrides(string text)
    {
        foreach (var raw in text.Split('\n'))
        {
            // Trim does not count a byte order mark as white space, so one at the start of the
            // text is removed here.
            var line = raw.Trim().TrimStart('\uFEFF');
            if (line.Length == 0 || line[0] == '#')
            {
                continue;
            }
            // Splits at the last =, so = may appear in a pattern but not in a category. A line
            // without =, or whose only = comes first, gets an empty left side and lands in Bad.
            var split = line.LastIndexOf('=');
            var left = split > 0 ? line.Substring(0, split).Trim() : string.Empty;
            var category = split > 0 ? line.Substring(split + 1).Trim() : string.Empty;
            if (string.Equals(left, OrderName, System.StringComparison.OrdinalIgnoreCase))
            {
                if (Order.Count == 0)
                {
                    // Example: '@order = Food, , Meads ' gives Food, Meads. An @order line with no
                    // names leaves Order empty, so a later one can still set it.
                    Order = category.Split(',').Select(name => name.Trim()).Where(name => name.Length > 0).ToList();
                }
                continue;
            }

            var at = left.LastIndexOf('/');
            var pattern = left.Substring(at + 1).Trim();

            // The entry comes after a >, and the group after the first / of what is left.
            string? item = null;
            // Example: 'Enchanting / Shardstones > {kind} Shardstones' gives entry '{kind}
            // Shardstones', category 'Enchanting' and group 'Shardstones'. The > is found first,
            // so a / after it stays part of the entry.
            var onward = category.IndexOf('>');
            if (onward >= 0)
            {
                item = category.Substring(onward + 1).Trim();
                category = category.Substring(0, onward).Trim();
            }
            string? group = null;
            var slash = category.IndexOf('/');
            if (slash >= 0)
            {
                group = category.Substring(slash + 1).Trim();
                category = category.Substring(0, slash).Trim();
            }

            // Every {name} in the entry has to appear in the pattern too.
            var unknown = item != null && Word.Matches(item).Cast<Match>().Any(match => pattern.IndexOf(match.Value, System.StringComparison.Ordinal) < 0);

            // An empty Entry or Group means a > or / with nothing after it, as in 'X = Misc >';
            // such a line is dropped like one with an empty pattern or category.
            if (pattern.Length == 0 || category.Length == 0 || item == string.Empty || group == string.Empty || unknown)
            {
                Bad.Add(line);
                continue;
            }

            // Mod stays null when there was no /, which TryGet takes as fitting every mod.
            _lines.Add(new Line { Mod = at < 0 ? null : left.Substring(0, at).Trim(), Pattern = ToRegex(pattern), Category = category, Group = group, Entry = item });
        }
    }

    /// <summary>
    /// The category, group, and entry for an item, all from the first line whose mod and pattern match it.
    /// </summary>
    public bool TryGet(string? mod, string item, out string? category, out string? group, out string? entry)
    {
        foreach (var line in _lines)
        {
            // A line naming a mod fits only that mod, ignoring case; a null mod fits only lines
            // that name none.
            if (line.Mod != null && !string.Equals(line.Mod, mod, System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            // The match is kept for its named groups. Example: pattern '{kind}_*_ShardStone' and
            // item 'MagicRare_Big_ShardStone' capture kind as 'MagicRare', the shortest text
            // before an _ that lets the rest match, so '{kind} Shardstones' becomes 'Magic Rare
            // Shardstones'.
            var match = line.Pattern.Match(item);
            if (!match.Success)
            {
                continue;
            }

            category = line.Category;
            group = line.Group;

            // Each {name} in the entry becomes the text it matched, with underscores and case changes made into spaces.
            entry = line.Entry == null ? null : Word.Replace(line.Entry, m => Spaced(match.Groups[m.Groups[1].Value].Value));
            return true;
        }

        // No line fits: every out value is null, and false tells the caller no rule applies.
        category = null;
        group = null;
        entry = null;
        return false;
    }

    /// <summary><c>*</c> is any text, <c>{name}</c> is any text, captured under that name.</summary>
    private static Regex ToRegex(string pattern)
    {
        // Regex.Escape turns * into \* and { into \{, which are the forms rewritten here;
        // everything else, spaces and dots included, is matched literally. Example:
        // '{kind}_*_ShardStone' becomes '^(?<kind>.+?)_.*_ShardStone$'.
        var expression = Regex.Escape(pattern).Replace("\\*", ".*");
        expression = Regex.Replace(expression, @"\\\{([A-Za-z]+)\}", "(?<$1>.+?)");
        // Anchored at both ends, so a pattern without * or {name} has to equal the whole prefab
        // name, apart from case.
        return new Regex("^" + expression + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Example: 'Blue_FireRune' becomes 'Blue Fire Rune': underscores turn to spaces, and a space
    /// goes between a lower-case letter and a capital after it. A run of capitals such as 'ABC'
    /// stays joined.
    /// </summary>
    private static string Spaced(string text) =>
        Regex.Replace(text.Replace('_', ' '), @"(?<=[a-z])(?=[A-Z])", " ");

    /// <summary>A <c>{name}</c> in an entry.</summary>
    private static readonly Regex Word = new(@"\{([A-Za-z]+)\}");
}
