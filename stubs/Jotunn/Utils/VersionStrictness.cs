// Replacement for Jotunn: VersionStrictness, how much of a mod's version client and server must
// share.
namespace Jotunn.Utils
{
    public enum VersionStrictness
    {
        Minor
    }
}
