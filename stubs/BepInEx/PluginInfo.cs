// Stand-in for BepInEx: PluginInfo, what the chain loader knows of a loaded plug-in. A run that
// puts a plug-in into Chainloader.PluginInfos fills these in.
namespace BepInEx
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }

        public BaseUnityPlugin Instance { get; set; }

        public override string ToString()
        {
            return Metadata == null ? base.ToString() : Metadata.Name + " " + Metadata.Version;
        }
    }
}
