// Stand-in for Oracle's managed client LOB types (Oracle.ManagedDataAccess.Types): only what the
// Qualara.Db.ManagedOracle plug-in names. A LOB comes from a reader of a server's rows, and no
// Oracle server runs here, so nothing creates one.
using System.IO;

namespace Oracle.ManagedDataAccess.Types
{
    /// <summary>A binary large object, read as a stream.</summary>
    public abstract class OracleBlob : Stream
    {
    }

    /// <summary>A character large object, read as a stream of UTF-16 bytes.</summary>
    public abstract class OracleClob : Stream
    {
    }
}
