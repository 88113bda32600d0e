// Stand-in for the platform layer: ILocalUser, the user this client runs as.
namespace Splatform
{
    public interface ILocalUser
    {
        bool IsSignedIn { get; }

        PlatformUserID PlatformUserID { get; }
    }
}
