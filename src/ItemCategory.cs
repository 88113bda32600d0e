/*
 * Defines a fixed set of item category names as string constants, plus an array that lists them.
 */
namespace LorsaVel.TIMS
{
    internal static class ItemCategory
    {
        /// <summary>
        /// Being const, each value is copied into the code that uses it.
        /// </summary>
        public const string Crops = "Crops";
        public const string Plants = "Plants";
        public const string Wood = "Wood";
        public const string Stone = "Stone";
        public const string Minerals = "Minerals";
        public const string Ingot = "Ingot";
        public const string Creature = "Creature";
        public const string Trophies = "Trophies";
        public const string Valuables = "Valuables";
        public const string Food = "Food";
        public const string Meads = "Meads";
        public const string Ammo = "Ammo";
        public const string Weapons = "Weapons";
        public const string Armor = "Armor";
        public const string Tools = "Tools";
        public const string Enchanting = "Enchanting";
        /// <summary>
        /// This value and BossItems contain spaces that their identifiers lack.
        /// </summary>
        public const string CraftingParts = "Crafting Parts";
        public const string BossItems = "Boss Items";
        public const string Misc = "Misc";

        /// <summary>
        /// Holds each of the nineteen constants once, in declaration order.
        /// </summary>
        public static readonly string[] All =
        {
            Crops, Plants, Wood, Stone, Minerals, Ingot, Creature, Trophies, Valuables,
            Food, Meads, Ammo, Weapons, Armor, Tools, Enchanting, CraftingParts, BossItems, Misc,
        };
    }
}
