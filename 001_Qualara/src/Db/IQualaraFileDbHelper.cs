/*
 * Checks whether a file-based database exists at a path, and creates one.
 */
namespace Qualara.Db
{
    public interface IQualaraFileDbHelper : IQualaraDbExtension
    {
        bool IsDatabasePresent(string filePath);
        void CreateDatabase(string dbName, string path);       
    }
}
