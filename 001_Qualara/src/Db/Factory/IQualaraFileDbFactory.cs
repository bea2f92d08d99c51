/*
 * Opens connections to file-based databases by provider name and file path, optionally with a user
 * and password; connections are read-write unless readOnly is set.
 */
namespace Qualara.Db.Factory
{
    public interface IQualaraFileDbFactory : ICommandTextCacheable
    {
        IQualaraDbConnection OpenConnection(string user, string password, string providerName, string filePath, bool readOnly = false);
        IQualaraDbConnection OpenConnection(string providerName, string filePath, bool readOnly = false);
    }

}
