// Stand-in for the platform layer: IDistributionPlatform, the store the game runs through.
namespace Splatform
{
    public interface IDistributionPlatform
    {
        ILocalUser LocalUser { get; }
    }
}
