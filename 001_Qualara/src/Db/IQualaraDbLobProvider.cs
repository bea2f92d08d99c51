/*
 * Provider-specific access to large-object columns of a DbDataReader by ordinal. It offers blob
 * and clob streams, a clob column test, and the clob text read whole or as a substring.
 */
using System.Data.Common;
using System.IO;

namespace Qualara.Db
{
    public interface IQualaraDbLobProvider : IQualaraDbExtension
    {
        Stream GetBlob(DbDataReader reader, int ordinal);
        Stream GetClob(DbDataReader reader, int ordinal);
        bool IsClobColumn(DbDataReader reader, int ordinal);
        string ReadClobAsString(DbDataReader reader, int ordinal);
        string GetClobSubstring(DbDataReader reader, int ordinal, int offset, int length);
    }
}
