/*
 * Database engines as an enum, with Unknown as the zero default.
 */
namespace Qualara.Db
{
    public enum QualaraDbProvider
    {
        Unknown, SQLServer, Oracle, SQLite, MySQL, PostgreSQL
    }
}
