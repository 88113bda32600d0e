// Stand-in for the platform layer: RelationsManagerPermissionResult, the platform's answer about a
// user: allowed, allowed only through the word filter, denied, or not known yet.
namespace Splatform
{
    public enum RelationsManagerPermissionResult
    {
        Pending,
        Allow,
        Filter,
        Deny
    }
}
