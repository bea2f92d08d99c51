
namespace NorveRel.Version
{
    /// <summary>
    /// The calls that ChainedVersionDao hands on along its chain.
    /// </summary>
    public interface IVersionDao : IDao
    {
        VersionInfo GetLatestVersion();
        DataVersionInfo GetLatestDataVersion();
    }
}
