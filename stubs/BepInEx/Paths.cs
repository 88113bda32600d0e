// Stand-in for BepInEx: Paths. ConfigPath is the folder the .cfg files go in; a run may set it.
// It starts as BepInEx/config under the current directory.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        public static string ConfigPath { get; set; } =
            Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}
