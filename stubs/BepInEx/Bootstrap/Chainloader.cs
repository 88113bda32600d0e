// Stand-in for BepInEx: Chainloader.PluginInfos, the loaded plug-ins by GUID. Empty unless a run
// adds one.
using System.Collections.Generic;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
