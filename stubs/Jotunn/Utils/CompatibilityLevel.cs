// Replacement for Jotunn: CompatibilityLevel, who must run a mod for a client to join a server.
namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        ClientMustHaveMod
    }
}
