// Stand-in for the platform layer: Permission, what one user may do with another.
namespace Splatform
{
    public enum Permission
    {
        Communication
    }
}
