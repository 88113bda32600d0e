/*
 * Builds lookup tables once, from the loaded game data, about every item that has an icon:
 * recipes, station conversions, tree, rock and creature drop shares, plants, altars, and the
 * places and rooms that hand items out. Get then sorts one item on demand. A server list is
 * checked on every call; otherwise ByRule runs the fixed chain of rules in Resolve, caches the
 * verdict and fills in a display group through GroupOf. Rules recurse into an item's ingredients,
 * so a guard set stops cycles. The same tables also say why an item is hidden, where it is
 * obtained, its drop scores, and give a tab-separated table of creatures and their drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // Every item, sorted into one category by the rules below, with the overrides winning.
    //
    // Wood and Stone are judged by what mostly comes off the trees and the rocks, Creature by what
    // creatures drop.
    //
    // Everything else is judged by its type, by what it is made of and by what it is used to make. A
    // mod's loose materials are also judged by words in their prefab names.
    internal class ItemCategories
    {
        /// <summary>
        /// One item's verdict: Category and Group are where it is listed, and Rule is the short
        /// reason shown for it. Only the server list in Get and the shipped list in Resolve set
        /// Entry; no rule does.
        /// </summary>
        public struct Result
        {
            public string Category;
            /// <summary>
            /// Free text such as "mostly mined" or "made from A,B", built by string joins and not
            /// meant to be parsed back.
            /// </summary>
            public string Rule;
            public string Group;
            public string Entry;
        }

        // Words in prefab names that say what a mod's item is.
        //
        // Text is matched as a whole word, which English reads as spaces, underscores and capitals, and
        // not as the letters in a longer word ("Jewelry" is not "Jewel"). Plurals, snake_case and
        // CamelCase count.
        private const string X = @"(?![a-z])";
        /// <summary>
        /// Pre is the lowercase half of the whole-word rule: a lowercase word counts only when no
        /// letter comes before it, as at the start or after an underscore, while a capital starts a
        /// new word anywhere. X, before it, lets only a non-lowercase character or the end follow,
        /// so "OreChunk" holds Ore but "Oregano" does not.
        /// </summary>
        private const string Pre = @"(?<![A-Za-z])";
        /// <summary>
        /// Capital Scroll, Rune and Essence match even inside a longer word, so "Runestone" counts;
        /// Gem, Jewel, Glyph, Sigil and Socket take an optional s and then need the end rule.
        /// Lowercase words need no letter before them: "fire_gems" matches, "firegem" does not.
        /// </summary>
        private static readonly Regex MagicName = new Regex($"Scroll|Rune|Essence|(Gem(stone|box)?|Jewel|Glyph|Sigil|Socket)s?{X}|{Pre}(scroll|rune|essence|(gem(stone|box)?|jewel|glyph|sigil|socket)s?{X})");
        /// <summary>
        /// Turns the lowercased text MagicKind finds into an Enchanting group name in GroupOf.
        /// Every alternative of MagicKind, once lowercased, has a key here, so the lookup there
        /// always finds one.
        /// </summary>
        private static readonly Dictionary<string, string> MagicKinds = new Dictionary<string, string>
        (
            StringComparer.Ordinal)
        {
            { "shardstone", "Shardstones" }, { "shard", "Shards" }, { "scroll", "Scrolls" },
            { "rune", "Runes" }, { "essence", "Essences" }, { "gem", "Gems" }, { "jewel", "Jewels" },
            { "glyph", "Glyphs" }, { "sigil", "Sigils" }, { "dust", "Dust" }, { "reagent", "Reagents" },
            { "socket", "Gems" }
        };
        // Case counts, this time. In the game a shardstone is a "ShardStone", and that word holds
        // "Shard" as well, so it is tried first.
        private static readonly Regex MagicKind = new Regex($"Shard[Ss]tone|Shard|Scroll|Rune|Essence|Gem|Jewel|Glyph|Sigil|Dust|Reagent|Socket|{Pre}(shardstone|shard|scroll|rune|essence|gem|jewel|glyph|sigil|dust|reagent|socket)");
        /// <summary>
        /// OreName and UncutName take no plural s, so "Ores" is not an ore by name; IngotName,
        /// CrystalName, StaffName and SeedName accept an optional s.
        /// </summary>
        private static readonly Regex OreName = new Regex($"Ore{X}|{Pre}ore{X}");
        private static readonly Regex IngotName = new Regex($"(Ingot|Alloy)s?{X}|{Pre}(ingot|alloy)s?{X}");
        private static readonly Regex UncutName = new Regex($"Uncut{X}|{Pre}uncut{X}");
        private static readonly Regex CrystalName = new Regex($"Crystals?{X}|{Pre}crystals?{X}");
        /// <summary>
        /// Used only by WeaponGroup, for weapons with no skill at all.
        /// </summary>
        private static readonly Regex StaffName = new Regex($"(Staff|Wand|Scepter)s?{X}|{Pre}(staff|wand|scepter)s?{X}");
        /// <summary>
        /// Used only by GroupOf, where a seed-like name beats being harvested from a plant.
        /// </summary>
        private static readonly Regex SeedName = new Regex($"Seeds?{X}|{Pre}seeds?{X}");

        /// <summary>
        /// Item prefab name to the first source text found handing it out. Give never overwrites,
        /// so the read order in the constructor decides which source is kept.
        /// </summary>
        private readonly Dictionary<string, string> _given = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Item to the first non-player humanoid found wearing or carrying it, which HiddenReason
        /// reports when nothing else gives the item.
        /// </summary>
        private readonly Dictionary<string, string> _worn = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly HashSet<string> _unarmed = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Set only when built without a zone system; it switches CreatureGroup's biome question
        /// and HiddenReason over to the static tables.
        /// </summary>
        private readonly bool _placesUnread;
        /// <summary>
        /// Prefabs that lay out a feast when built; HiddenReason hides these before any other test.
        /// </summary>
        private readonly HashSet<string> _laidFeasts = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Replaced by Use. Get checks it on every call and never caches what it finds.
        /// </summary>
        private CategoryOverrides _custom;
        // A server list writes the same names in whatever way its author thinks of the category, which
        // would split it in two. Each category keeps the first spelling, once it is compared loosely.
        private readonly Dictionary<string, string> _spellings = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Gives the owning mod's name for a prefab name; an empty string marks the game's own
        /// item, and every rule that treats mod items apart tests its length.
        /// </summary>
        private readonly Func<string, string> _modOf;
        /// <summary>
        /// Checked by Resolve before every rule, so its verdicts are cached with the rule results;
        /// a server list in Get still beats it. A Plants match is set aside when some plant grows
        /// the item.
        /// </summary>
        private readonly CategoryOverrides _shipped = new CategoryOverrides(
@"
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

# Therzie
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
");


        /// <summary>
        /// Read order matters: recipes first, so a craftable item's kept source is "recipe" and its
        /// recipe parts come before any station inputs AddMade appends; then each scene prefab;
        /// then drop conversions; then places and rooms, whose sources only fill items that have
        /// none yet.
        /// </summary>
        public ItemCategories(ObjectDB db, ZNetScene scene, ZoneSystem zones, CategoryOverrides custom,
            Func<string, string> modOf)
        {
            _custom = custom;
            _modOf = modOf;
            _biomes = new CreatureBiomes(ZoneSystem.instance);

            foreach (GameObject prefab in db.m_items)
            {
                // Null prefabs and prefabs without an ItemDrop or shared data are passed over; a
                // later prefab with the same name replaces an earlier one in _items.
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                ItemDrop.ItemData.SharedData shared = drop != null ? drop.m_itemData?.m_shared : null;

                // Only items with an icon get a row.
                if (shared?.m_icons != null && shared.m_icons.Length > 0 && shared.m_icons[0] != null)
                {
                    _items[prefab.name] = drop;
                }
            }

            ReadRecipes(db);
            // Creature drops, stations, plants and worn gear, from every prefab in the scene.
            foreach (GameObject prefab in scene.m_prefabs)
            {
                if (prefab != null)
                {
                    // All three readers run on every prefab before anything is sorted, since
                    // Resolve reads every table they fill; ReadSources here records what creatures
                    // drop before any place is read.
                    ReadPrefab(prefab);
                    ReadSources(prefab);
                    ReadEquipment(prefab);
                }
            }

            if (Game.instance != null)
            {
                // Each conversion result counts as handed out, so an item that only appears
                // through a damage type conversion is not hidden as never given.
                foreach (Game.ItemConversion conversion in Game.instance.m_damageTypeDropConversions)
                {
                    Gives(conversion.m_result, "drop conversion");
                }
            }

            // No zone system, no places to read, so the summoning items come from the static tables.
            if (zones != null)
            {
                // Altars before rooms only matters for _given, where the first source found wins.
                ReadAltars(zones);
                ReadRooms();
            }
            else
            {
                _placesUnread = true;
                // With places unread, Altars stays zero and the summoning items come only from
                // this table.
                foreach (KeyValuePair<string, string> pair in VanillaPlaces.Summons)
                {
                    _summons[pair.Key] = pair.Value;
                }
            }
        }

        // Sorts already made items again, by new overrides and nothing else. The world it was built
        // from does not change, so the whole scan does not run again either.
        public void Use(CategoryOverrides custom)
        {
            // _results is kept, since only Get reads _custom and Get caches nothing. _spellings is
            // cleared so the new list does not inherit spellings first seen in the old one;
            // OneSpelling refills the known names on its next call.
            _custom = custom;
            _spellings.Clear();
        }

        /// <summary>
        /// Rule verdicts by prefab name, groups included; written only by ByRule once Resolve and
        /// GroupOf are done.
        /// </summary>
        private readonly Dictionary<string, Result> _results = new Dictionary<string, Result>(StringComparer.Ordinal);
        /// <summary>
        /// Names whose verdict is being worked out right now, further up the call chain.
        /// </summary>
        private readonly HashSet<string> _resolving = new HashSet<string>(StringComparer.Ordinal);
        private readonly Dictionary<string, ItemDrop> _items = new Dictionary<string, ItemDrop>(StringComparer.Ordinal);

        // Places that could not be loaded, by prefab name. They are passed over rather than failing the
        // whole scan.
        public List<string> FailedLocations { get; } = new List<string>();

        /// <summary>
        /// Counts bowls whose boss prefab is a Character marked as a boss, each bowl in each place
        /// once.
        /// </summary>
        public int Altars { get; private set; }

        // Read once, at startup.
        private readonly CreatureBiomes _biomes;

        // What summons a boss, and which boss. Read from the altars, or from the static tables when
        // there are no places to read.
        private readonly Dictionary<string, string> _summons =
            new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Item to the last boss found dropping it. Boss drops go nowhere else, so they add no
        /// creature score and no entry in _droppedBy.
        /// </summary>
        private readonly Dictionary<string, string> _bossDrops
            = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Harvested item to the plant prefab that grows it; the last plant read wins.
        /// </summary>
        private readonly Dictionary<string, string> _planted = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _plantingCost
            = new Dictionary<string, string>(StringComparer.Ordinal); // What planting costs, so a seed is known.
        /// <summary>
        /// Item to the pickable prefab that respawns it; only pickables with a respawn time above
        /// zero are kept.
        /// </summary>
        private readonly Dictionary<string, string> _regrowing = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Drop scores by item name, summed over every prefab read, so a score can exceed 1. _logs
        /// and _trees hold chopped drops, _rocks mined ones.
        /// </summary>
        private readonly Dictionary<string, float> _logs = new Dictionary<string, float>(StringComparer.Ordinal);
        private readonly Dictionary<string, float> _trees = new Dictionary<string, float>(StringComparer.Ordinal);
        private readonly Dictionary<string, float> _rocks = new Dictionary<string, float>(StringComparer.Ordinal);
        /// <summary>
        /// Non-boss creature drop chances, each clamped to 0..1 before it is summed.
        /// </summary>
        private readonly Dictionary<string, float> _creatures = new Dictionary<string, float>(StringComparer.Ordinal);
        /// <summary>
        /// Inputs and outputs of smelters that burn Coal only; other smelters feed _madeFrom
        /// instead.
        /// </summary>
        private readonly HashSet<string> _ores = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _ingots = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _fermenterIn = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _fermenterOut
            = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Inputs of cooking stations, set apart from _unfinished by whether the output is food.
        /// </summary>
        private readonly HashSet<string> _cookable = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _unfinished = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Items used as build costs of a feast piece.
        /// </summary>
        private readonly HashSet<string> _feasts = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _baits = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Feast piece prefabs and the food item each Feast hands out, both grouped under Feasts.
        /// </summary>
        private readonly HashSet<string> _feastFood = new HashSet<string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _ammoUsers
            = new Dictionary<string, string>(StringComparer.Ordinal); // Ammo type -> group, filled on first use.
        /// <summary>
        /// Items used only to level gear up, never counted as ingredients.
        /// </summary>
        private readonly HashSet<string> _upgrades = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _saddles = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _siegeAmmo = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Ingredient to the recipe outputs it goes into, upgrade costs left out; read by FromUse
        /// and the Food group.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _usedFor
            = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        /// <summary>
        /// Output to its ingredients and amounts: the first recipe read for it, then station inputs
        /// at amount 1.
        /// </summary>
        private readonly Dictionary<string, List<KeyValuePair<string, int>>> _madeFrom
            = new Dictionary<string, List<KeyValuePair<string, int>>>(StringComparer.Ordinal);
        private readonly HashSet<string> _converted = new HashSet<string>(StringComparer.Ordinal); // Cooked or made in a station.
        /// <summary>
        /// Item to the non-boss creatures that drop it, one entry per drop line, so a name can
        /// repeat.
        /// </summary>
        private readonly Dictionary<string, List<string>> _droppedBy
            = new Dictionary<string, List<string>>(StringComparer.Ordinal);

        // Every item that gets a row.
        public IEnumerable<ItemDrop> Items
        {
            get { return _items.Values; }
        }

        // Looked up by prefab name, which is how every category rule and every list works too, so a
        // display name never comes into it. A server's override wins over the rules.
        public Result Get(string name)
        {
            // Only an item with a row can take a server override; any other name falls through to
            // ByRule, which answers Misc "unresolved". With no group in the override, GroupOf
            // works one out from the override's category, so an override to Tools still lands in a
            // tool group.
            if (_items.TryGetValue(name, out ItemDrop drop) &&
                _custom.TryGet(_modOf(name), name, out string category, out string group, out string entry))
            {
                Result theirs = Make(OneSpelling(category), "override file", entry, group);
                theirs.Group = theirs.Group ?? GroupOf(theirs.Category, name, drop.m_itemData.m_shared);
                return theirs;
            }

            return ByRule(name);
        }

        private Result ByRule(string name)
        {
            // A cached verdict returns at once; a server override never reaches this cache.
            if (_results.TryGetValue(name, out Result done))
            {
                return done;
            }

            // A name with no row, or one already being resolved higher up, gets Misc "unresolved",
            // and that answer is not cached. With A made from B and B made from A, resolving A
            // reaches B, B reaches A and gets Misc, and FromIngredients leaves that part out of
            // B's counts.
            if (!_items.TryGetValue(name, out ItemDrop drop) || !_resolving.Add(name))
            {
                return Make(ItemCategory.Misc, "unresolved", null, null);
            }

            Result result = Resolve(name, drop.m_itemData.m_shared);
            // GroupOf runs while the name is still in _resolving, because it also recurses through
            // ByRule for ingredients.
            result.Group = result.Group ?? GroupOf(result.Category, name, drop.m_itemData.m_shared);
            _resolving.Remove(name);
            _results[name] = result;
            return result;
        }

        private Result Resolve(string name, ItemDrop.ItemData.SharedData shared)
        {
            // Rules run in a fixed order and the first that fits returns, so moving one changes
            // every item that a later rule would have caught.
            string mod = _modOf(name);
            // The shipped list wins, except that a plant which is also grown is left to the rules.
            if (_shipped.TryGet(mod, name, out string shipped, out string shippedGroup, out string shippedEntry) &&
                (shipped != ItemCategory.Plants || !_planted.ContainsKey(name)))
            {
                return Make(OneSpelling(shipped), "shipped override", shippedEntry, shippedGroup);
            }

            // Logs are kept apart from wood because the Crops rule below allows tree drops but not
            // log drops.
            float logs = Score(_logs, name);
            float wood = logs + Score(_trees, name);
            float rock = Score(_rocks, name);
            float creature = Score(_creatures, name);

            // A trophy taken by an altar is not made a Boss Item here; it reaches ByType and stays
            // in Trophies.
            if (shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy && _summons.TryGetValue(name, out string boss))
            {
                return Make(ItemCategory.BossItems, "summons " + boss);
            }

            // Only a boss-only drop: anything a tree, rock, creature or recipe also yields goes on
            // to the later rules.
            if (_bossDrops.TryGetValue(name, out string dropper) && wood + rock + creature <= 0f &&
                !_madeFrom.ContainsKey(name))
            {
                return Make(ItemCategory.BossItems, "only dropped by " + dropper);
            }

            // A mod's loose material says what it is in its name.
            if (mod.Length > 0 && IsLoose(name, shared))
            {
                if (UncutName.IsMatch(name))
                {
                    return Make(ItemCategory.Minerals, "uncut by name");
                }

                if (OreName.IsMatch(name))
                {
                    return Make(ItemCategory.Minerals, "ore by name");
                }

                if (IngotName.IsMatch(name))
                {
                    return Make(ItemCategory.Ingot, "metal by name");
                }

                if (MagicName.IsMatch(name))
                {
                    return Make(ItemCategory.Enchanting, "magic by name");
                }
            }

            // Wild things eaten as they come, before their food value makes them Food.
            if (shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && !_planted.ContainsKey(name) &&
                !_madeFrom.ContainsKey(name) && !_converted.Contains(name))
            {
                if (name.StartsWith("Mushroom", StringComparison.Ordinal))
                {
                    return Make(ItemCategory.Plants, "raw mushroom");
                }

                if (_regrowing.TryGetValue(name, out string wildOn))
                {
                    return Make(ItemCategory.Plants, "regrows on " + wildOn);
                }
            }

            if (ByType(name, shared, out Result typed))
            {
                return typed;
            }

            if (_upgrades.Contains(name))
            {
                return Make(ItemCategory.Enchanting, "upgrades gear");
            }

            // Tied to one prefab name and only while it is a Material; the group is set here, so
            // GroupOf is skipped for it.
            if (name == "Demister" && shared.m_itemType == ItemDrop.ItemData.ItemType.Material)
            {
                return Make(ItemCategory.Enchanting, "made into a gem", null, "Gems");
            }

            if (_unfinished.Contains(name))
            {
                return Make(ItemCategory.CraftingParts, "bakes into something that is not food");
            }

            if (name.StartsWith("Mold", StringComparison.Ordinal))
            {
                return Make(ItemCategory.CraftingParts, "mould by name");
            }

            if (_saddles.Contains(name))
            {
                return Make(ItemCategory.Tools, "saddle");
            }

            if (_siegeAmmo.Contains(name))
            {
                return Make(ItemCategory.Ammo, "catapult ammo");
            }

            if (_feasts.Contains(name))
            {
                return Make(ItemCategory.Food, "places a feast");
            }

            // Any sale value wins before ore, ingot, cooking and drop scores are looked at.
            if (shared.m_value > 0)
            {
                return Make(ItemCategory.Valuables, "sells for " + shared.m_value);
            }

            if (_ores.Contains(name))
            {
                return Make(ItemCategory.Minerals, "smelted with coal");
            }

            if (_ingots.Contains(name))
            {
                return Make(ItemCategory.Ingot, "comes out of a coal smelter");
            }

            if (_cookable.Contains(name))
            {
                return Make(ItemCategory.Food, "cooks into food");
            }

            // A planting cost that also falls from standing trees still counts as a crop, but one
            // that comes off logs or rocks goes on to Wood or Stone.
            if (logs <= 0f && rock <= 0f && _plantingCost.TryGetValue(name, out string planting))
            {
                return Make(ItemCategory.Crops, "plants " + planting);
            }

            // Ties favour wood, then rock: wood 0.5, rock 0.5 and creature 0.5 give Wood; rock 0.5
            // and creature 0.5 give Stone.
            if (wood > 0f && wood >= rock && wood >= creature)
            {
                return Make(ItemCategory.Wood, "mostly from trees");
            }

            if (rock > 0f && rock >= creature)
            {
                return Make(ItemCategory.Stone, "mostly mined");
            }

            if (creature > 0f)
            {
                return Make(ItemCategory.Creature, "mostly from creatures");
            }

            if (_fermenterIn.Contains(name))
            {
                return Make(ItemCategory.Meads, "goes in a fermenter");
            }

            if (_regrowing.TryGetValue(name, out string regrowsOn))
            {
                return Make(ItemCategory.Plants, "regrows on " + regrowsOn);
            }

            // Only a mod's item can be a crystal by name; game crystals are placed by the shipped
            // list.
            if (mod.Length > 0 && CrystalName.IsMatch(name))
            {
                return Make(ItemCategory.Minerals, "crystal by name");
            }

            // Ingredients decide first; only a Misc answer lets use decide, and if nothing uses
            // the item either, the Misc answer stands.
            Result made = FromIngredients(name);
            return made.Category == ItemCategory.Misc && FromUse(name, out Result used) ? used : made;
        }

        // The group a result is shown under, where there is a split worth making. Judged from what the
        // item is made of and where it is found, and nothing by hand, so a mod adds nothing to manage.
        private string GroupOf(string category, string name, ItemDrop.ItemData.SharedData shared)
        {
            // Returns null for categories with no case here, such as Wood, Stone, Ingot and
            // Plants, and for any spelling only an override list uses.
            switch (category)
            {
                case ItemCategory.Weapons:
                    return WeaponGroup(name, shared);
                case ItemCategory.Armor:
                    return ArmorGroup(shared.m_itemType);
                case ItemCategory.Ammo:
                    return AmmoGroup(name, shared);
                case ItemCategory.Minerals:
                    // Checked in this order, so a name with both Uncut and Ore gets Uncut Gems,
                    // and a coal-smelted input named Crystal still gets Ores.
                    if (UncutName.IsMatch(name))
                        return "Uncut Gems";
                    if (_ores.Contains(name) || OreName.IsMatch(name))
                        return "Ores";
                    return CrystalName.IsMatch(name) ? "Crystals" : "Other Minerals";
                case ItemCategory.Enchanting:
                    if (_upgrades.Contains(name))
                        return "Upgrade Idols";
                    // MagicKind finds the leftmost word and tries ShardStone before Shard:
                    // "MagicShardStone" gives "shardstone", so Shardstones; "SocketGem" gives
                    // "socket", so Gems; no word gives Supplies.
                    Match kind = MagicKind.Match(name);
                    return kind.Success ? MagicKinds[kind.Value.ToLowerInvariant()] : "Supplies";
                case ItemCategory.Tools:
                    // Saddle beats torch, torch beats pickaxe skill, and only then does having
                    // build pieces split building tools from hand tools.
                    if (_saddles.Contains(name))
                        return "Saddles";
                    if (shared.m_itemType == ItemDrop.ItemData.ItemType.Torch)
                        return "Lights";
                    if (shared.m_skillType == Skills.SkillType.Pickaxes)
                        return "Pickaxes";
                    return shared.m_buildPieces != null ? "Building Tools" : "Hand Tools";
                case ItemCategory.Food:
                    // Fish and feast items come first; a raw input of a cooking station is Raw and
                    // Uncooked even when it could be eaten as it is.
                    if (shared.m_itemType == ItemDrop.ItemData.ItemType.Fish)
                        return "Fish";
                    if (_feasts.Contains(name) || _feastFood.Contains(name))
                        return "Feasts";
                    if (_cookable.Contains(name))
                        return "Raw and Uncooked";
                    // Made or cooked from other things, and worth eating.
                    bool cooked = _madeFrom.ContainsKey(name) || _converted.Contains(name);
                    bool eaten = shared.m_food + shared.m_foodStamina + shared.m_foodEitr > 0f;
                    if (cooked && eaten)
                        return "Meals";
                    // Eaten as it comes or used in cooking; anything else is left raw.
                    return eaten || _usedFor.ContainsKey(name) ? "Ingredients" : "Raw and Uncooked";
                case ItemCategory.Meads:
                    return _fermenterIn.Contains(name) ? "Mead Bases" : "Ready to Drink";
                case ItemCategory.Crops:
                    // A seed-like name wins over everything, then being harvested, then being a
                    // planting cost; a crop that is none of these, as one reached through an
                    // override, is Processed.
                    return SeedName.IsMatch(name) ? "Seeds"
                        : _planted.ContainsKey(name) ? "Harvest"
                        : _plantingCost.ContainsKey(name) ? "Seeds"
                        : "Processed";
                case ItemCategory.CraftingParts:
                    if (name.StartsWith("Mold", StringComparison.Ordinal))
                    {
                        return "Moulds";
                    }

                    if (_unfinished.Contains(name))
                    {
                        return "Castings";
                    }

                    // One ingredient judged Ingot is enough for Metal Parts, even beside other
                    // kinds; this recurses through ByRule for each part.
                    return _madeFrom.TryGetValue(name, out List<KeyValuePair<string, int>> parts) &&
                           parts.Any(part => ByRule(part.Key).Category == ItemCategory.Ingot)
                        ? "Metal Parts"
                        : "Materials";
                case ItemCategory.Creature:
                case ItemCategory.Trophies:
                    return CreatureGroup(name);
                case ItemCategory.Valuables:
                    return "Treasure";
                case ItemCategory.Misc:
                    return "Odds and Ends";
                case ItemCategory.BossItems:
                    // Trophies apart, what summons a boss is kept apart from what a boss leaves behind.
                    return shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy ? "Boss Trophies"
                        : _summons.ContainsKey(name) ? "Summoning" : "Rewards";
                default:
                    // Covers Wood, Stone, Ingot, Plants and any category an override list names
                    // that is not listed above.
                    return null;
            }
        }

        // The biome a creature item belongs to: the earliest biome of the creatures that drop it, or of
        // the creature parts it is made from.
        private string CreatureGroup(string name)
        {
            // Collects one biome name per counted source, then keeps the earliest.
            var problems = new List<string>();
            if (_droppedBy.TryGetValue(name, out List<string> sources))
            {
                // A game item is placed by the game's own creatures only, so a mod's creature that also
                // drops it does not move it. A mod's item goes by all of them.
                bool modded = _modOf(name).Length > 0;
                foreach (string by in sources)
                {
                    if (modded || _modOf(by).Length == 0)
                    {
                        // The third argument is true unless places were never read; a mod-owned
                        // dropper is flagged so CreatureBiomes can treat it apart.
                        problems.Add(_biomes.Of(by, _modOf(by).Length > 0, !_placesUnread));
                    }
                }
            }
            else if (_madeFrom.TryGetValue(name, out List<KeyValuePair<string, int>> parts))
            {
                // Nothing drops one, so where it is found is what is made of it.
                problems.AddRange(parts.Select(part => ByRule(part.Key)).Where(part => part.Category == ItemCategory.Creature)
                    .Select(part => part.Group));
            }

            // Null answers are dropped and CreatureBiomes.Position orders the rest, so the
            // earliest biome wins; with nothing left the group is Other Creatures.
            return problems.Where(group => group != null).OrderBy(CreatureBiomes.Position).FirstOrDefault()
                   ?? CreatureBiomes.Unknown;
        }

        public IEnumerable<string> CreatureRows()
        {
            // A lazy table: the header first, then one tab-joined row per creature that drops
            // anything, sorted by prefab name. Each row asks the biome question with and without
            // places, adds the evidence, and ends with its drops once each, comma-joined. Boss
            // drops are not in _droppedBy, so bosses get no row.
            yield return "creature\tmod\tbiome\tin play\tplaces\troams\tafter a boss\tdrops";
            IEnumerable<KeyValuePair<string, string>> pairs = _droppedBy.SelectMany(item => item.Value.Distinct()
                .Select(by => new KeyValuePair<string, string>(by, item.Key)));
            foreach (IGrouping<string, string> group in pairs.GroupBy(pair => pair.Key, pair => pair.Value)
                .OrderBy(group => group.Key, StringComparer.Ordinal))
            {
                string mod = _modOf(group.Key);
                yield return string.Join("\t",
                    group.Key,
                    mod,
                    _biomes.Of(group.Key, mod.Length > 0, true),
                    _biomes.Of(group.Key, mod.Length > 0, false),
                    _biomes.Evidence(group.Key),
                    string.Join(", ", group.ToArray()));
            }
        }

        // What a weapon is from the game's own skill. Without a skill, staves, wands and sceptres are
        // told by their prefab name and stacks are thrown. A custom skill goes by its translated name.
        private static string WeaponGroup(string prefab, ItemDrop.ItemData.SharedData shared)
        {
            // The when clause sends a skill-less weapon named like a staff to Staves before the
            // plain None case; without the name, a stack larger than 1 is Throwables.
            switch (shared.m_skillType)
            {
                case Skills.SkillType.ElementalMagic:
                case Skills.SkillType.BloodMagic:
                case Skills.SkillType.None when StaffName.IsMatch(prefab):
                    return "Staves";
                case Skills.SkillType.None:
                    return shared.m_maxStackSize > 1 ? "Throwables" : "Other Weapons";
                case Skills.SkillType.Unarmed:
                    return "Fists";
            }

            string skill = shared.m_skillType.ToString();
            // A defined enum value gives its own name, such as "Swords". A value outside the enum
            // prints as digits, so the lookup key is "$skill_" followed by that number.
            if (Enum.IsDefined(typeof(Skills.SkillType), shared.m_skillType))
            {
                return skill; // The game's own skill, by its name.
            }

            // A custom skill, by its translated name.
            string key = Localization.instance.Localize($"$skill_{skill.ToLowerInvariant()}");
            // The code reads a leading "[" as no translation, the same test HiddenReason uses, and
            // such a skill falls back to Other Weapons.
            return key.StartsWith("[", StringComparison.Ordinal) ? "Other Weapons" : key;
        }

        // Armour by the slot it is worn in.
        private static string ArmorGroup(ItemDrop.ItemData.ItemType type)
        {
            // Utility and every type not listed both end in Accessories.
            switch (type)
            {
                case ItemDrop.ItemData.ItemType.Helmet:
                    return "Helmets";
                case ItemDrop.ItemData.ItemType.Chest:
                    return "Chest";
                case ItemDrop.ItemData.ItemType.Legs:
                    return "Legs";
                case ItemDrop.ItemData.ItemType.Hands:
                    return "Hands";
                case ItemDrop.ItemData.ItemType.Shoulder:
                    return "Capes";
                case ItemDrop.ItemData.ItemType.Shield:
                    return "Shields";
                case ItemDrop.ItemData.ItemType.Utility:
                    return "Accessories";
                case ItemDrop.ItemData.ItemType.Trinket:
                    return "Trinkets";
                default:
                    return "Accessories";
            }
        }

        // What an arrow is for, from the weapon that wants it, so a new mod's comes out right on its own.
        private string AmmoGroup(string name, ItemDrop.ItemData.SharedData shared)
        {
            // Siege and bait are settled before any weapon is looked at.
            if (shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable ||
                _siegeAmmo.Contains(name))
            {
                return "Siege";
            }

            if (_baits.Contains(name))
            {
                return "Fishing Bait";
            }

            // Filled from every item with a row when empty. Only bow and crossbow skill items that
            // are not ammo themselves claim an ammo type, and the first to claim one keeps it.
            if (_ammoUsers.Count == 0)
            {
                foreach (ItemDrop weapon in _items.Values)
                {
                    ItemDrop.ItemData.SharedData w = weapon.m_itemData.m_shared;
                    string group = w.m_skillType == Skills.SkillType.Bows ? "Arrows" :
                        w.m_skillType == Skills.SkillType.Crossbows ? "Bolts" : null;
                    bool throwable = w.m_itemType == ItemDrop.ItemData.ItemType.Ammo ||
                                     w.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable;
                    if (group != null && !throwable && !string.IsNullOrEmpty(w.m_ammoType) &&
                        !_ammoUsers.ContainsKey(w.m_ammoType))
                    {
                        _ammoUsers[w.m_ammoType] = group;
                    }
                }
            }

            // An ammo with no ammo type, or one no bow or crossbow wants, is Other Ammo.
            return _ammoUsers.TryGetValue(shared.m_ammoType ?? string.Empty, out string used) ? used : "Other Ammo";
        }

        private bool FromUse(string name, out Result result)
        {
            // Counts the recipes an item goes into, as food uses or gear uses, keeping the first
            // example of each for the reason text.
            int food = 0;
            int other = 0;
            string aFood = null;
            string aOther = null;
            if (_usedFor.TryGetValue(name, out HashSet<string> uses))
            {
                foreach (string used in uses)
                {
                    if (_items.TryGetValue(used, out ItemDrop item))
                    {
                        // A recipe output that is itself a raw cooking input or a feast cost
                        // counts as food; a baked non-food casting counts as gear.
                        bool cooked = _cookable.Contains(used) || _feasts.Contains(used);
                        if (!cooked && !_unfinished.Contains(used))
                        {
                            ItemDrop.ItemData.SharedData make = item.m_itemData.m_shared;
                            // Other outputs are judged by ByType alone, so a recipe output with no
                            // type rule is skipped, as is any output that is a crop.
                            if (!ByType(used, make, out Result kind) || kind.Category == ItemCategory.Crops)
                            {
                                continue;
                            }

                            cooked = kind.Category == ItemCategory.Food || kind.Category == ItemCategory.Meads;
                        }

                        if (cooked)
                        {
                            food++;
                            aFood = aFood ?? used;
                        }
                        else
                        {
                            other++;
                            aOther = aOther ?? used;
                        }
                    }
                }
            }

            // Food needs a strict majority: 3 food uses and 2 gear uses give Food; 2 and 2 give
            // Crafting Parts. The result is only used when at least one use was counted.
            result = food > other
                ? Make(ItemCategory.Food, "used to make food, such as " + aFood, null, null)
                : Make(ItemCategory.CraftingParts, "used to make gear, such as " + aOther, null, null);
            return food + other > 0;
        }

        // A material, odd item or consumable with no food value that no station brews or cooks.
        private bool IsLoose(string name, ItemDrop.ItemData.SharedData shared)
        {
            // Items with any food value, or that a fermenter or cooking station takes or gives, or
            // that go into a feast, are not loose, so no name rule touches them.
            return (shared.m_itemType == ItemDrop.ItemData.ItemType.Material ||
                    shared.m_itemType == ItemDrop.ItemData.ItemType.Misc ||
                    shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable) &&
                   shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f &&
                   !_fermenterIn.Contains(name) && !_fermenterOut.Contains(name) &&
                   !_cookable.Contains(name) && !_feasts.Contains(name);
        }

        // Spelled the same way whichever list it came from, so a server list cannot make one category
        // into two with different shades of capitalisation.
        private string OneSpelling(string category)
        {
            // The key drops spaces and case, so "CRAFTING PARTS" and "Crafting parts" share one
            // key. Known names from ItemCategory.All are loaded first; an unknown one keeps
            // whichever spelling arrives first, so "Magic Stuff" then "magicstuff" both read
            // "Magic Stuff".
            string key = category.Replace(" ", string.Empty).ToLowerInvariant();
            if (_spellings.Count == 0)
            {
                foreach (string known in ItemCategory.All)
                {
                    _spellings[known.Replace(" ", string.Empty).ToLowerInvariant()] = known;
                }
            }

            if (!_spellings.TryGetValue(key, out string spelling))
            {
                _spellings[key] = spelling = category;
            }

            return spelling;
        }

        // How much of it comes from logs, trees, rocks and creatures.
        public string Scores(string name)
        {
            // Gives only non-zero scores, such as "tree=0.33 rock=1"; an item with none gives an
            // empty string.
            var parts = new List<string>();
            AddScore(parts, "log", _logs, name);
            AddScore(parts, "tree", _trees, name);
            AddScore(parts, "rock", _rocks, name);
            AddScore(parts, "creature", _creatures, name);
            return string.Join(" ", parts.ToArray());
        }

        // The first place found to hand the item out, or nothing if none does.
        public string ObtainedFrom(string name)
        {
            return _given.TryGetValue(name, out string where) ? where : string.Empty;
        }

        // Why an item is left off the lists, or null if it is not.
        public string HiddenReason(string name)
        {
            // An item with no row is never hidden, since it has no row to hide.
            if (!_items.TryGetValue(name, out ItemDrop drop))
            {
                return null;
            }

            string locked = drop.m_itemData.m_shared.m_name;
            bool mine = _modOf(name).Length > 0;
            // The checks run in order and the first reason wins; a mod item skips every test that
            // applies only to the game's own items.
            if (_laidFeasts.Contains(name))
            {
                return "laid out feast";
            }

            if (!mine && VanillaPlaces.Unused.Contains(name))
            {
                return "not used by the game";
            }

            // A game item whose display name has no translation was never finished.
            if (!mine && Localization.instance.Localize(locked).StartsWith("[", StringComparison.Ordinal))
            {
                return "unfinished, has no name";
            }

            // Anything some place, recipe or starting kit hands out is shown, whoever else wears
            // it.
            if (_given.ContainsKey(name))
            {
                return null;
            }

            // Without a scan there is nothing to compare against, so the static table is all there is
            // to hide by.
            if (_placesUnread)
            {
                // Without places read, only game items named in the static table are hidden.
                return mine || !VanillaPlaces.Hidden.Contains(name) ? null : "never given to players";
            }

            if (_unarmed.Contains(name))
            {
                return "bare hands";
            }

            // Worn by a creature and handed out by nothing, so it is that creature's kit.
            if (_worn.TryGetValue(name, out string wearer))
            {
                return "equipment of " + wearer;
            }

            // A game item with the same display name as another game item that is handed out.
            if (!mine)
            {
                // Only another game item that is handed out counts; a mod item sharing the display
                // name does not hide a game item.
                foreach (KeyValuePair<string, ItemDrop> pair in _items)
                {
                    if (pair.Key != name && pair.Value.m_itemData.m_shared.m_name == locked &&
                        _given.ContainsKey(pair.Key) && _modOf(pair.Key).Length == 0)
                    {
                        return "copy of " + pair.Key;
                    }
                }
            }

            // An item nothing is known to give and no test above catches is still shown.
            return null;
        }

        /// <summary>
        /// Entry comes before group in the parameters, so a call setting only a group passes null
        /// for entry.
        /// </summary>
        private static Result Make(string category, string rule, string entry = null, string group = null)
        {
            return new Result { Category = category, Rule = rule, Group = group, Entry = entry };
        }

        private bool ByType(string name, ItemDrop.ItemData.SharedData shared, out Result result)
        {
            // The rule text names the item type, such as "type Trophy", and weapons add their
            // skill.
            string by = "type " + shared.m_itemType;
            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Trophy:
                    result = Make(ItemCategory.Trophies, by);
                    return true;
                case ItemDrop.ItemData.ItemType.Fish:
                    result = Make(ItemCategory.Food, by);
                    return true;
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    result = Make(ItemCategory.Ammo, by);
                    return true;
                case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.Tool:
                    result = Make(ItemCategory.Tools, by);
                    return true;
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Hands:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Utility:
                case ItemDrop.ItemData.ItemType.Trinket:
                    result = Make(ItemCategory.Armor, by);
                    return true;
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    // A hammer, hoe, pickaxe or fishing rod is held like a weapon, but is a tool.
                    bool tool = shared.m_buildPieces != null || shared.m_skillType == Skills.SkillType.Pickaxes ||
                                shared.m_skillType == Skills.SkillType.Fishing ||
                                shared.m_skillType == Skills.SkillType.Farming;
                    // Tool-like weapons become Tools, which GroupOf then splits into Pickaxes,
                    // Building Tools and the rest.
                    result = Make(tool ? ItemCategory.Tools : ItemCategory.Weapons, by + ", skill " + shared.m_skillType);
                    return true;
                default:
                    // For every other type: build pieces, fermenter output, grown crop, food
                    // value, then consumable, in that order; a plain material with none of these
                    // returns false.
                    if (shared.m_buildPieces != null)
                    {
                        result = Make(ItemCategory.Tools, "builds things");
                        return true;
                    }

                    if (_fermenterOut.Contains(name))
                    {
                        result = Make(ItemCategory.Meads, "comes out of a fermenter");
                        return true;
                    }

                    if (_planted.TryGetValue(name, out string grownFrom))
                    {
                        result = Make(ItemCategory.Crops, "grown from " + grownFrom);
                        return true;
                    }

                    if (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f)
                    {
                        result = Make(ItemCategory.Food, "has food value");
                        return true;
                    }

                    if (shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
                    {
                        // A consumable with an effect and no food value is a drink, unless it is found
                        // in the wild.
                        bool foraged = Score(_creatures, name) > 0f || _regrowing.ContainsKey(name);
                        // A consumable with a status effect is Meads only when no creature drops
                        // it and no pickable regrows it; otherwise it is Food with a reason saying
                        // which.
                        result = shared.m_consumeStatusEffect != null && !foraged
                            ? Make(ItemCategory.Meads, "consumable with an effect, no food value")
                            : Make(ItemCategory.Food, foraged ? "consumable found in the wild"
                                : "consumable, no food value or effect");
                        return true;
                    }

                    result = default;
                    return false;
            }
        }

        private Result FromIngredients(string name)
        {
            if (!_madeFrom.TryGetValue(name, out List<KeyValuePair<string, int>> parts))
            {
                return Make(ItemCategory.Misc, "no rule matched");
            }

            // Counts are weighted by amount, at least 1 each, and Misc parts are left out, so an
            // item whose parts are all Misc stays Misc.
            var counts = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, int> part in parts)
            {
                string category = ByRule(part.Key).Category;
                if (category != ItemCategory.Misc)
                {
                    counts.TryGetValue(category, out int so);
                    counts[category] = so + Math.Max(1, part.Value);
                }
            }

            string reason = "made from " + string.Join(",", parts.Select(p => p.Key).ToArray());
            if (counts.Count == 0)
            {
                return Make(ItemCategory.Misc, reason);
            }

            // Ties go to the name first in ordinal order: 2 Creature and 2 Stone give Creature.
            string majority = counts.OrderByDescending(v => v.Value).ThenBy(v => v.Key, StringComparer.Ordinal)
                .First().Key;
            // Mostly metal and not cooked is a worked metal part.
            if (majority == ItemCategory.Ingot && !_converted.Contains(name))
            {
                // Station output keeps Ingot instead; with 3 Ingot and 1 Wood, a crafted item
                // becomes a worked metal part.
                return Make(ItemCategory.CraftingParts, "worked metal, " + reason);
            }

            bool foodOnly = counts.Keys.All(v => v == ItemCategory.Food || v == ItemCategory.Meads || v == ItemCategory.Crops || v == ItemCategory.Plants);
            // A mix of several kinds is a blend of parts, unless it is mostly wood, made only of food, or
            // comes out of a station.
            bool treat = majority == ItemCategory.Wood || (foodOnly && (majority == ItemCategory.Food || majority == ItemCategory.Meads));
            // Made of 2 Creature and 2 Stone from a recipe, it is a blend and so Crafting Parts;
            // made of 1 Creature part alone, it stays Creature.
            return parts.Count > 1 && !treat && !_converted.Contains(name)
                ? Make(ItemCategory.CraftingParts, "blend, " + reason)
                : Make(majority, reason);
        }

        private void ReadRecipes(ObjectDB db)
        {
            foreach (Recipe recipe in db.m_recipes)
            {
                if (recipe == null || recipe.m_item == null || recipe.m_resources == null)
                {
                    continue;
                }

                // Only enabled recipes count as handing the item out; disabled ones still count
                // for what items are made of and used for.
                if (recipe.m_enabled)
                {
                    Gives(recipe.m_item, "recipe");
                }

                foreach (Piece.Requirement need in recipe.m_resources)
                {
                    if (need?.m_resItem == null)
                    {
                        continue;
                    }

                    if (need.m_upgraderResource)
                    {
                        // What levels an item up, and never what it makes.
                        _upgrades.Add(need.m_resItem.name);
                        continue;
                    }

                    if (!_usedFor.TryGetValue(need.m_resItem.name, out HashSet<string> made))
                    {
                        _usedFor[need.m_resItem.name] = made = new HashSet<string>(StringComparer.Ordinal);
                    }

                    made.Add(recipe.m_item.name);
                }

                // Upgrade requirements are left out, so what an item is made of is what builds it.
                var parts = recipe.m_resources
                    .Where(r => r?.m_resItem != null && r.m_amount > 0 && !r.m_upgraderResource)
                    .Select(r => new KeyValuePair<string, int>(r.m_resItem.name, r.m_amount)).ToList();
                // The first recipe read for an item wins; a later recipe for the same item is
                // ignored here.
                if (parts.Count > 0 && !_madeFrom.ContainsKey(recipe.m_item.name))
                {
                    // A made part is judged by what it is made of, so parts are counted by how much each one
                    // goes in rather than by how many kinds there are.
                    _madeFrom[recipe.m_item.name] = parts;
                }
            }
        }

        private void ReadPrefab(GameObject prefab)
        {
            ReadStations(prefab);

            // Only prefabs that are both Character and CharacterDrop count as creatures.
            if (prefab.TryGetComponent(out CharacterDrop drop) && prefab.TryGetComponent(out Character creature))
            {
                foreach (CharacterDrop.Drop one in drop.m_drops)
                {
                    if (one?.m_prefab == null)
                    {
                        continue;
                    }

                    // Boss drops are kept apart, and for two bosses dropping one item the last
                    // read wins.
                    if (creature.m_boss)
                    {
                        _bossDrops[one.m_prefab.name] = prefab.name;
                        continue;
                    }

                    // Each drop line adds its chance, clamped to 0..1, so two lines of 0.5 for one
                    // item add up to 1.
                    AddTo(_creatures, one.m_prefab.name, Mathf.Clamp01(one.m_chance));
                    if (!_droppedBy.TryGetValue(one.m_prefab.name, out List<string> foes))
                    {
                        _droppedBy[one.m_prefab.name] = foes = new List<string>();
                    }

                    foes.Add(prefab.name);
                }
            }

            if (prefab.TryGetComponent(out Tameable tame) && tame.m_saddleItem != null)
            {
                _saddles.Add(tame.m_saddleItem.name);
            }

            if (prefab.TryGetComponent(out Catapult catapult) && catapult.m_defaultAmmo != null)
            {
                _siegeAmmo.Add(catapult.m_defaultAmmo.name);
            }

            // A piece with a Feast anywhere below it is a laid-out feast: its build costs become
            // feast items and the piece itself is hidden by HiddenReason.
            if (prefab.GetComponentInChildren<Feast>(true) != null && prefab.TryGetComponent(out Piece feast))
            {
                _feastFood.Add(prefab.name);
                _laidFeasts.Add(prefab.name);
                foreach (Piece.Requirement need in feast.m_resources)
                {
                    if (need?.m_resItem != null)
                    {
                        _feasts.Add(need.m_resItem.name);
                    }
                }
            }

            if (prefab.TryGetComponent(out TreeLog log)) AddTable(_logs, log.m_dropWhenDestroyed);
            if (prefab.TryGetComponent(out TreeBase tree)) AddTable(_trees, tree.m_dropWhenDestroyed);
            if (prefab.TryGetComponent(out MineRock rock)) AddTable(_rocks, rock.m_dropItems);
            if (prefab.TryGetComponent(out MineRock5 ore)) AddTable(_rocks, ore.m_dropItems);

            // A destructible thing that is not a piece of building was a tree or a rock, and the tool
            // that smashes it says which.
            if (prefab.TryGetComponent(out Destructible same) && prefab.TryGetComponent(out DropOnDestroyed drops) &&
                !prefab.TryGetComponent<Piece>(out _))
            {
                // Only a thing that exactly one of chop and pickaxe can hurt is scored; one both
                // or neither can hurt adds nothing.
                bool chop = CanHurt(same.m_damages.m_chop);
                bool pick = CanHurt(same.m_damages.m_pickaxe);
                if (chop != pick)
                {
                    AddTable(chop ? _trees : _rocks, drops.m_dropWhenDestroyed);
                }
            }

            if (prefab.TryGetComponent(out Fish fish))
            {
                foreach (Fish.BaitSetting bait in fish.m_baits)
                {
                    if (bait?.m_bait != null)
                    {
                        _baits.Add(bait.m_bait.name);
                    }
                }
            }

            if (prefab.TryGetComponent(out Feast party) && party.m_foodItem != null)
            {
                _feastFood.Add(party.m_foodItem.name);
            }

            // What grows and what planting it costs.
            if (prefab.TryGetComponent(out Plant plant))
            {
                // A plant with no grown prefabs is treated as an empty list.
                foreach (GameObject grown in plant.m_grownPrefabs ?? new GameObject[0])
                {
                    if (grown != null && grown.TryGetComponent(out Pickable produce) &&
                        produce.m_itemPrefab != null)
                    {
                        _planted[produce.m_itemPrefab.name] = prefab.name;
                    }
                }

                if (prefab.TryGetComponent(out Piece bed))
                {
                    foreach (Piece.Requirement hole in bed.m_resources)
                    {
                        if (hole?.m_resItem != null)
                        {
                            // Everything a plant piece costs counts as its seed, and the last
                            // plant read wins for shared costs.
                            _plantingCost[hole.m_resItem.name] = prefab.name;
                        }
                    }
                }
            }

            // Only pickables that come back after picking count as regrowing.
            if (prefab.TryGetComponent(out Pickable picked) && picked.m_itemPrefab != null && picked.m_respawnTimeMinutes > 0f)
            {
                _regrowing[picked.m_itemPrefab.name] = prefab.name;
            }
        }

        private void ReadStations(GameObject prefab)
        {
            if (prefab.TryGetComponent(out Smelter smelter))
            {
                // Only a smelter fuelled with an item named exactly Coal makes ores and ingots;
                // kilns and other stations add to _madeFrom instead.
                bool based = smelter.m_fuelItem != null && smelter.m_fuelItem.name == "Coal";
                foreach (Smelter.ItemConversion made in smelter.m_conversion)
                {
                    if (made?.m_from == null || made.m_to == null)
                    {
                        continue;
                    }

                    if (based)
                    {
                        _ores.Add(made.m_from.name);
                        _ingots.Add(made.m_to.name);
                    }
                    else
                    {
                        // What any other station produces is made of what went in it.
                        AddMade(made.m_to.name, made.m_from.name);
                    }
                }
            }

            if (prefab.TryGetComponent(out Fermenter ferment))
            {
                foreach (Fermenter.ItemConversion brew in ferment.m_conversion)
                {
                    if (brew?.m_from != null)
                    {
                        _fermenterIn.Add(brew.m_from.name);
                    }

                    if (brew?.m_to != null)
                    {
                        _fermenterOut.Add(brew.m_to.name);
                    }
                }
            }

            if (prefab.TryGetComponent(out CookingStation cook))
            {
                foreach (CookingStation.ItemConversion made in cook.m_conversion)
                {
                    if (made?.m_from == null || made.m_to == null)
                    {
                        continue;
                    }

                    // The output is marked as made in a station, and its input is sorted by
                    // whether that output is eaten: a consumable or food-valued output makes the
                    // input cookable, any other makes it unfinished.
                    _converted.Add(made.m_to.name);
                    ItemDrop.ItemData.SharedData food = made.m_to.m_itemData.m_shared;
                    (food.m_itemType == ItemDrop.ItemData.ItemType.Consumable || food.m_food > 0f ||
                     food.m_foodStamina > 0f || food.m_foodEitr > 0f
                        ? _cookable
                        : _unfinished).Add(made.m_from.name);
                }
            }
        }

        // Each place is loaded for the read and released again. One that fails to load is listed, and
        // the rest still get read.
        private void ReadAltars(ZoneSystem zones)
        {
            foreach (ZoneSystem.ZoneLocation location in zones.m_locations)
            {
                // Null locations and invalid asset references are passed over without being listed
                // as failures.
                if (location == null || !location.m_prefab.IsValid)
                {
                    continue;
                }

                try
                {
                    location.m_prefab.Load();
                    // The inner finally releases the asset on every path, including the continue
                    // below and any exception, which the outer catch then lists.
                    try
                    {
                        GameObject place = location.m_prefab.Asset;
                        if (place == null)
                        {
                            FailedLocations.Add(location.m_prefab.name);
                            continue;
                        }

                        ReadSources(place);
                        ReadLoose(place);
                        // Disabled places still count as sources and altars, but only enabled ones
                        // tell CreatureBiomes where creatures live.
                        if (location.m_enable)
                        {
                            _biomes.ReadLocation(place, location.m_biome);
                        }

                        foreach (OfferingBowl bowl in place.GetComponentsInChildren<OfferingBowl>(true))
                        {
                            ReadAltar(bowl, place);
                        }
                    }
                    finally
                    {
                        location.m_prefab.Release();
                    }
                }
                catch (Exception error)
                {
                    // A failure is listed with the exception's type name, and the loop goes on to
                    // the next place.
                    FailedLocations.Add(location.m_prefabName + " (" + error.GetType().Name + ")");
                }
            }
        }

        // The dungeon rooms, by the same road as the places around them.
        private void ReadRooms()
        {
            if (DungeonDB.instance == null)
            {
                return;
            }

            foreach (DungeonDB.RoomData room in DungeonDB.GetRooms())
            {
                // Disabled rooms are passed over entirely, unlike disabled places.
                if (room == null || !room.m_enabled || !room.m_prefab.IsValid)
                {
                    continue;
                }

                try
                {
                    room.m_prefab.Load();
                    try
                    {
                        if (room.m_prefab.Asset != null)
                        {
                            ReadSources(room.m_prefab.Asset);
                            ReadLoose(room.m_prefab.Asset);
                            _biomes.ReadRoom(room.m_prefab.Asset, room.m_theme);
                        }
                    }
                    finally
                    {
                        room.m_prefab.Release();
                    }
                }
                catch (Exception error)
                {
                    FailedLocations.Add(room.m_prefab.name + " (" + error.GetType().Name + ")");
                }
            }
        }

        // Everything a place's own scripts can put in the world, whether it is dropped when something
        // breaks, dug up, fished, left behind by a creature, or conjured by an offering.
        private void ReadSources(GameObject root)
        {
            string at = root.name;
            // Inactive children are included, and every component is tested against the cases in
            // order, with the first match taken.
            foreach (Component script in root.GetComponentsInChildren<Component>(true))
            {
                switch (script)
                {
                    case CharacterDrop creature:
                        foreach (CharacterDrop.Drop drop in creature.m_drops)
                        {
                            // Drop-table sources get "found in " from the DropTable overload of
                            // Gives; the other texts name how the item is got, such as "dropped
                            // by", "sold by" or "made in".
                            Gives(drop?.m_prefab, "dropped by " + at);
                        }

                        break;
                    case DropOnDestroyed ore:
                        Gives(ore.m_dropWhenDestroyed, at);
                        break;
                    case TreeBase tree:
                        Gives(tree.m_dropWhenDestroyed, at);
                        break;
                    case TreeLog log:
                        Gives(log.m_dropWhenDestroyed, at);
                        break;
                    case MineRock rock:
                        Gives(rock.m_dropItems, at);
                        break;
                    case MineRock5 boulder:
                        Gives(boulder.m_dropItems, at);
                        break;
                    case Container chest:
                        Gives(chest.m_defaultItems, at);
                        break;
                    case LootSpawner loot:
                        Gives(loot.m_items, at);
                        break;
                    case Destructible crate:
                        Gives(crate.m_spawnWhenDestroyed, at);
                        break;
                    case Pickable bush:
                        Gives(bush.m_itemPrefab, "picked from " + at);
                        Gives(bush.m_extraDrops, at);
                        break;
                    case PickableItem single:
                        Gives(single.m_itemPrefab, "picked from " + at);
                        foreach (PickableItem.RandomItem item in single.m_randomItemPrefabs)
                        {
                            Gives(item.m_itemPrefab, "picked from " + at);
                        }

                        break;
                    case Fish fish:
                        Gives(fish.m_pickupItem, "caught");
                        Gives(fish.m_extraDrops, at);
                        break;
                    case Beehive hive:
                        Gives(hive.m_honeyItem, "made in " + at);
                        break;
                    case SapCollector tap:
                        Gives(tap.m_spawnItem, "made in " + at);
                        break;
                    case Procreation breeding:
                        Gives(breeding.m_offspring, "bred from " + at);
                        break;
                    case OfferingBowl offering:
                        Gives(offering.m_itemPrefab, "altar in " + at);
                        break;
                    case Trader shop:
                        foreach (Trader.TradeItem item in shop.m_items)
                        {
                            Gives(item?.m_prefab, "sold by " + at);
                        }

                        break;
                    case Smelter station:
                        foreach (Smelter.ItemConversion made in station.m_conversion)
                        {
                            Gives(made?.m_to, "made in " + at);
                        }

                        break;
                    case Fermenter station:
                        foreach (Fermenter.ItemConversion made in station.m_conversion)
                        {
                            Gives(made?.m_to, "made in " + at);
                        }

                        break;
                    case CookingStation station:
                        foreach (CookingStation.ItemConversion made in station.m_conversion)
                        {
                            Gives(made?.m_to, "made in " + at);
                        }

                        Gives(station.m_overCookedItem, "burnt in " + at);
                        break;
                    case Incinerator station:
                        foreach (Incinerator.IncineratorConversion made in station.m_conversions)
                        {
                            Gives(made?.m_result, "made in " + at);
                        }

                        Gives(station.m_defaultResult, "made in " + at);
                        break;
                }
            }
        }

        // Items lying loose in a place, by prefab name without the " (1)" a copy in a scene carries.
        private void ReadLoose(GameObject place)
        {
            foreach (ItemDrop item in place.GetComponentsInChildren<ItemDrop>(true))
            {
                // Cuts the name at the first " (", so "Coins (3)" becomes "Coins" and is matched
                // to its prefab.
                int copy = item.name.IndexOf(" (", StringComparison.Ordinal);
                Give(copy < 0 ? item.name : item.name.Substring(0, copy), "lying in " + place.name);
            }
        }

        // What a player starts with is given; what anyone else wears is only theirs.
        private void ReadEquipment(GameObject prefab)
        {
            if (!prefab.TryGetComponent(out Humanoid humanoid))
            {
                return;
            }

            if (humanoid.m_unarmedWeapon != null)
            {
                _unarmed.Add(humanoid.m_unarmedWeapon.name);
            }

            // Only the player's kit is handed out; a creature's is only recorded as worn, first
            // wearer kept.
            bool player = humanoid is Player;
            var gear = new List<GameObject>();
            gear.AddRange(humanoid.m_defaultItems ?? new GameObject[0]);
            gear.AddRange(humanoid.m_randomWeapon ?? new GameObject[0]);
            gear.AddRange(humanoid.m_randomArmor ?? new GameObject[0]);
            gear.AddRange(humanoid.m_randomShield ?? new GameObject[0]);
            foreach (Humanoid.ItemSet set in humanoid.m_randomSets ?? new Humanoid.ItemSet[0])
            {
                gear.AddRange(set?.m_items ?? new GameObject[0]);
            }

            foreach (Humanoid.RandomItem item in humanoid.m_randomItems ?? new Humanoid.RandomItem[0])
            {
                gear.Add(item?.m_prefab);
            }

            foreach (GameObject worn in gear)
            {
                if (worn == null)
                {
                    continue;
                }

                if (player)
                {
                    Give(worn.name, "starting gear");
                }
                else if (!_worn.ContainsKey(worn.name))
                {
                    _worn[worn.name] = prefab.name;
                }
            }
        }

        /// <summary>
        /// Gives each item in a drop table the text "found in " plus where the table was read.
        /// </summary>
        private void Gives(DropTable table, string at)
        {
            if (table?.m_drops == null)
            {
                return;
            }

            foreach (DropTable.DropData drop in table.m_drops)
            {
                Gives(drop.m_item, "found in " + at);
            }
        }

        private void Gives(ItemDrop item, string source)
        {
            if (item != null)
            {
                Give(item.name, source);
            }
        }

        private void Gives(GameObject item, string source)
        {
            if (item != null)
            {
                Give(item.name, source);
            }
        }

        // The first source found is the one kept.
        private void Give(string name, string source)
        {
            if (!_given.ContainsKey(name))
            {
                _given[name] = source;
            }
        }

        // What a boss altar takes, from the bowl itself or from its item stands.
        private void ReadAltar(OfferingBowl bowl, GameObject location)
        {
            // Only bowls that summon a Character marked as a boss are counted or read.
            if (bowl.m_bossPrefab == null || !bowl.m_bossPrefab.TryGetComponent(out Character boss) || !boss.m_boss)
            {
                return;
            }

            Altars++;
            string summoned = bowl.m_bossPrefab.name;
            // A bowl without item stands takes its single boss item; a bowl with none takes
            // nothing.
            if (!bowl.m_useItemStands)
            {
                if (bowl.m_bossItem != null)
                {
                    _summons[bowl.m_bossItem.name] = summoned;
                }

                return;
            }

            foreach (ItemStand stand in location.GetComponentsInChildren<ItemStand>(true))
            {
                // Stands are matched by name prefix; with no prefix set, every stand in the place
                // counts. The last altar read wins when two summon from one item.
                if (stand.name.StartsWith(bowl.m_itemStandPrefix ?? string.Empty, StringComparison.Ordinal))
                {
                    foreach (ItemDrop item in stand.m_supportedItems)
                    {
                        if (item != null)
                        {
                            _summons[item.name] = summoned;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each station input is added at amount 1 to the output's list, after any recipe parts
        /// already there.
        /// </summary>
        private void AddMade(string to, string from)
        {
            _converted.Add(to);
            if (!_madeFrom.TryGetValue(to, out List<KeyValuePair<string, int>> parts))
            {
                _madeFrom[to] = parts = new List<KeyValuePair<string, int>>();
            }

            parts.Add(new KeyValuePair<string, int>(from, 1));
        }

        /// <summary>
        /// Any modifier but Immune and Ignore counts as able to do damage, however weak.
        /// </summary>
        private static bool CanHurt(HitData.DamageModifier modifier)
        {
            return modifier != HitData.DamageModifier.Immune && modifier != HitData.DamageModifier.Ignore;
        }

        // Each drop's share of the table, weighted, times the chance the table drops at all.
        private static void AddTable(Dictionary<string, float> scores, DropTable table)
        {
            if (table?.m_drops == null)
            {
                return;
            }

            // With chance 0.5 and weights 1 and 3, the drops get 0.125 and 0.375. With all weights
            // zero each drop gets an equal share: two drops at chance 0.5 get 0.25 each.
            float total = table.m_drops.Sum(d => d.m_weight);
            foreach (DropTable.DropData drop in table.m_drops)
            {
                if (drop.m_item != null)
                {
                    AddTo(scores, drop.m_item.name,
                        table.m_dropChance * (total > 0f ? drop.m_weight / total : 1f / table.m_drops.Count));
                }
            }
        }

        private static void AddTo(Dictionary<string, float> scores, string name, float amount)
        {
            // A missing name reads as zero, so the first amount starts the sum.
            scores.TryGetValue(name, out float so);
            scores[name] = so + amount;
        }

        private static float Score(Dictionary<string, float> scores, string name)
        {
            // Names never scored give zero, which every rule reads as "not from here".
            scores.TryGetValue(name, out float score);
            return score;
        }

        private static void AddScore(List<string> parts, string label, Dictionary<string, float> scores, string name)
        {
            float score = Score(scores, name);
            if (score > 0f)
            {
                parts.Add(label + "=" + score.ToString("0.##"));
            }
        }
    }
}
