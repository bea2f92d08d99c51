/*
 * Connection string and provider name, plus AutoParallel and SlowLobFix switches.
 */
namespace Qualara.Config
{
    public interface IDbConnectionCredentials
    {
        string ConnectionString { get; }
        string ProviderName { get; }
        bool AutoParallel { get; }
        bool SlowLobFix { get; }
    }
}
