/*
 * Gives a pool size, and credentials looked up by key and read-only flag.
 */
namespace Qualara.Config
{
    public interface IDbCredentialsManager
    {
        int PoolSize { get; }
        ConnectionCredentials GetDbConnectionCredentials(string key, bool readOnly);
    }
}
