// Stand-in for the platform layer: PlatformManager.DistributionPlatform. It starts with nobody
// signed in; a run signs a user in by setting LocalUser on it (or a whole platform).
namespace Splatform
{
    public static class PlatformManager
    {
        public static IDistributionPlatform DistributionPlatform { get; set; } = new Platform();

        /// <summary>The platform of the stand-in world: a local user that a run sets.</summary>
        public sealed class Platform : IDistributionPlatform
        {
            public ILocalUser LocalUser { get; set; }
        }

        /// <summary>A user signed in with the given id.</summary>
        public sealed class User : ILocalUser
        {
            public User(string platformUserID)
            {
                PlatformUserID = new PlatformUserID(platformUserID);
                IsSignedIn = true;
            }

            public bool IsSignedIn { get; set; }

            public PlatformUserID PlatformUserID { get; }
        }
    }
}
