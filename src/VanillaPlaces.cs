using System.Collections.Generic;
using System.Linq;

namespace LorsaVel.TIMS
{
    // The fixed summon items and creatures of Valheim, in the order the game lists its biomes
    internal static class VanillaPlaces
    {
        // Summon items, and what each of them calls up
        public static readonly Dictionary<string, string> Summons = new Dictionary<string, string>
        {
            { "AncientSeed", "gd_king" },
            { "Bell", "Fader" },
            { "DragonEgg", "Dragon" },
            { "GoblinTotem", "GoblinKing" },
            { "HatefulBlood", "an altar" },
            { "WitheredBone", "Bonemass" }
        };

        // The biome of each creature key
        public static readonly Dictionary<string, string> Creatures =
            new Dictionary<string, string[]>
            {
                { "Meadows", new[] { "Boar", "Boar_piggy", "Chicken", "Deer", "Deer_White",
                    "Greyling", "Hen", "Neck", "Skeleton_Meadows", "Skeleton_Meadows_noarcher" } },
                { "Black Forest", new[] { "Bjorn", "Bjorn_sleeping", "Ghost", "Ghost_old",
                    "Ghost_sleeping", "Greydwarf", "Greydwarf_Elite", "Greydwarf_Shaman",
                    "Skeleton", "Skeleton_Hildir", "Skeleton_Hildir_nochest", "Skeleton_NoArcher",
                    "Skeleton_Poison", "Troll", "Troll_sleeping" } },
                { "Swamp", new[] { "Abomination", "Bat_Swamp", "Blob", "BlobElite",
                    "BogWitchKvastur", "Draugr", "Draugr_Elite", "Draugr_Elite_sleeping",
                    "Draugr_Ranged", "Draugr_Ranged_sleeping", "Draugr_sleeping", "Leech",
                    "Leech_cave", "Skeleton_Swamps", "Skeleton_Swamps_noarcher", "Surtling",
                    "Wraith", "Writhan" } },
                { "Ocean", new[] { "Serpent" } },
                { "Mountain", new[] { "Bat", "Fenring", "Fenring_Cultist", "Fenring_Cultist_Hildir",
                    "Fenring_Cultist_Hildir_nochest", "Hatchling", "Skeleton_Mountains",
                    "Skeleton_Mountains_noarcher", "StoneGolem", "Ulv", "Wolf", "Wolf_cub" } },
                { "Plains", new[] { "BlobTar", "Deathsquito", "Goblin", "GoblinArcher",
                    "GoblinBrute", "GoblinBruteBros", "GoblinBruteBros_nochest",
                    "GoblinBrute_Hildir", "GoblinShaman", "GoblinShaman_Hildir",
                    "GoblinShaman_Hildir_nochest", "Lox", "Lox_Calf", "Unbjorn" } },
                { "Mistlands", new[] { "Dverger", "DvergerMage", "DvergerMageFire",
                    "DvergerMageIce", "DvergerMageSupport", "Gjall", "Hare", "Seeker",
                    "SeekerBrood", "SeekerBrute", "TheHive", "Tick" } },
                { "Ashlands", new[] { "Asksvin", "Asksvin_hatchling", "BlobLava",
                    "BonemawSerpent", "Charred_Archer", "Charred_Archer_Fader", "Charred_Mage",
                    "Charred_Melee", "Charred_Melee_Dyrnwyn", "Charred_Melee_Fader",
                    "Charred_Twitcher", "Charred_Twitcher_Summoned", "DvergerAshlands",
                    "FallenValkyrie", "Morgen", "Morgen_NonSleeping", "Volture" } },
                { "Deep North", new[] { "Barka", "BlobFrost", "BlobMork", "BlobMorkMini",
                    "DvergerDeepNorth", "Elaking", "ElakingLantern", "ElakingMole",
                    "FallenWarrior", "GoblinDeepNorth", "Greydwarf_Frozen",
                    "Greydwarf_Shaman_Frozen", "JotunWarrior", "JotunWarriorDualWield",
                    "JotunWitch", "Moose", "Moose_calf", "Seal", "Seal_Pup", "ShadowPerson",
                    "Skeleton_DeepNorth", "TrollFrost" } }

            }.SelectMany(
                biome => biome.Value,
                (biome, creature) => new { biome.Key, creature }
            ).ToDictionary(pair => pair.creature, pair => pair.Key);

        // Prefabs the game holds but nothing in play ever spawns
        public static readonly HashSet<string> Unused = new HashSet<string>
        {
            "FishAnglerRaw",
            "HildirKey_forestcrypt",
            "HildirKey_mountaincave",
            "HildirKey_plainsfortress"
        };

        // Prefabs kept out of listings, debug gear among them
        public static readonly HashSet<string> Hidden = new HashSet<string>
        {
            "CapeTest", "ShieldKnight", "SledgeCheat", "SwordCheat", "BonemawSerpentScale",
            "Flametal", "FlametalOre", "HealthUpgrade_Bonemass", "HealthUpgrade_GDKing",
            "StaminaUpgrade_Greydwarf", "StaminaUpgrade_Troll", "StaminaUpgrade_Wraith",
            "SwordIronFire", "VegvisirShard_Bonemass",
            "DvergerArbalest", "DvergerArbalest_shoot", "DvergerArbalest_shootAshlands",
            "DvergerArbalest_shootDeepNorth",
            "FW_ArmorBronzeChest", "FW_ArmorBronzeLegs",
            "FW_ArmorFenringChest", "FW_ArmorFenringLegs",
            "FW_ArmorMageChest", "FW_ArmorMageChest_Ashlands",
            "FW_ArmorMageLegs", "FW_ArmorMageLegs_Ashlands",
            "FW_ArmorPaddedCuirass", "FW_ArmorPaddedGreaves",
            "FW_ArmorTrollLeatherChest", "FW_ArmorTrollLeatherLegs",
            "FW_AxeBronze", "FW_BattleaxeCrystal", "FW_BowDraugrFang", "FW_CapeLinen",
            "FW_CapeTrollHide", "FW_CapeWolf", "FW_HelmetBronze",
            "FW_KnifeSilver", "FW_KnifeSkollAndHati", "FW_ShieldBlackmetalTower",
            "FW_StaffFireball", "FW_StaffLightning", "FW_SwordBlackmetal",
            "GenericMoldUncooked", "IceShoes", "IceSkates", "Larva", "LastBossGate_RuneTile",
            "MoldSmallParts", "PlayerUnarmed", "Pot_Shard_Red",
            "SP_ArmorBronzeChest", "SP_ArmorBronzeLegs", "SP_ArmorDress1",
            "SP_ArmorFenringChest", "SP_ArmorFenringLegs", "SP_ArmorLeatherLegs",
            "SP_ArmorMageChest", "SP_ArmorMageChest_Ashlands",
            "SP_ArmorMageLegs", "SP_ArmorMageLegs_Ashlands",
            "SP_ArmorPaddedCuirass", "SP_ArmorPaddedGreaves",
            "SP_ArmorTrollLeatherChest", "SP_ArmorTrollLeatherLegs", "SP_ArmorTunic5",
            "SP_AxeBronze", "SP_BattleaxeCrystal", "SP_BowDraugrFang", "SP_CapeLinen",
            "SP_CapeTrollHide", "SP_CapeWolf", "SP_HelmetBronze",
            "SP_KnifeSilver", "SP_KnifeSkollAndHati", "SP_ShieldBlackmetalTower",
            "SP_StaffFireball", "SP_StaffLightning", "SP_SwordBlackmetal",
            "SmallPartsGoldUncooked", "TorchMist", "TrophyDraugrFem", "TrophyForestTroll",
            "TurretBoltBone", "Voidplasm"
        };
    }
}
