// Replacement for Jotunn: ModQuery, which records the prefabs other mods add to the game once it
// is enabled. In the stand-in world no other mod adds prefabs, so there is never a record and
// GetPrefab answers null, as Jotunn does for a prefab no mod added.
namespace Jotunn.Utils
{
    public static class ModQuery
    {
        public static void Enable()
        {
        }

        public static IModPrefab GetPrefab(string name)
        {
            return null;
        }
    }
}
