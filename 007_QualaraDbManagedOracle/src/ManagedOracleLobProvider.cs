/*
 * Reads Oracle LOB columns through OracleDataReader, to which every method casts the reader. BLOBs
 * come back as streams, wrapped in ChunkCachingStream when the reader's InitialLOBFetchSize is
 * positive or -1. CLOBs come back as streams, whole strings or substrings.
 */
using System.ComponentModel.Composition;
using System.Data.Common;
using System.IO;
using System.Text;

using Qualara.IO;

using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace Qualara.Db.ManagedOracle
{
    [Export(typeof(IQualaraDbLobProvider))]
    public sealed class ManagedOracleLobProvider : IQualaraDbLobProvider
    {
        public string ProviderName => "Oracle.ManagedDataAccess.Client";

        /// <summary>
        /// A positive InitialLOBFetchSize becomes the chunk size, and -1, as SelectBatchBlobs
        /// requests, uses 32768. Any other value returns the OracleBlob unwrapped.
        /// </summary>
        public Stream GetBlob(DbDataReader reader, int ordinal)
        {
            var inner = ((OracleDataReader)reader).GetOracleBlob(ordinal);
            int initialLobFetchSize = ((OracleDataReader)reader).InitialLOBFetchSize;
            if (initialLobFetchSize > 0)
            {
                return new ChunkCachingStream(inner, initialLobFetchSize, 50, true);
            }

            if (initialLobFetchSize == -1)
            {
                return new ChunkCachingStream(inner, 32768, 50, true);
            }

            return inner;
        }

        public Stream GetClob(DbDataReader reader, int ordinal)
        {
            return ((OracleDataReader)reader).GetOracleClob(ordinal);
        }

        /// <summary>
        /// Decides by the provider-specific field type, so only OracleClob columns count, even
        /// where other column types also hold text.
        /// </summary>
        public bool IsClobColumn(DbDataReader reader, int ordinal)
        {
            return ((OracleDataReader)reader).GetProviderSpecificFieldType(ordinal) == typeof(OracleClob);
        }

        public string ReadClobAsString(DbDataReader reader, int ordinal)
        {
            using (OracleClob lob = ((OracleDataReader)reader).GetOracleClob(ordinal))
            {
                // The CLOB stream is read as UTF-16 through Encoding.Unicode with a 1 MiB buffer.
                // The reader is disposed before the CLOB.
                using (StreamReader sr = new StreamReader(lob, Encoding.Unicode, true, 1024 * 1024))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public string GetClobSubstring(DbDataReader reader, int ordinal, int offset, int length)
        {
            // https://stackoverflow.com/questions/6183829/odp-net-oraclecommand-fetchsize-doesnt-seem-to-work
            if (((OracleDataReader)reader).InitialLOBFetchSize == -1)
            {
                // Rejects the -1 fetch size before delegating to the shared substring reader in
                // QualaraResultSet.
                throw new CrsDbException($"{nameof(OracleDataReader)}.{nameof(OracleDataReader.GetChars)} returns invalid results when {nameof(OracleDataReader.InitialLOBFetchSize)}={-1}. Do not use this fetch size value with CLOBs.");
            }

            return QualaraResultSet.GetSubstring(reader, ordinal, offset, length);
        }
    }
}
