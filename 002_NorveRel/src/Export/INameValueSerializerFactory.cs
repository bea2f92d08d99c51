using System.Collections.Generic;
using System.IO;

namespace NorveRel.Export
{
    /// <summary>
    /// Makes the reader of a stream of name-value pairs in the format of the given version, the
    /// version that the client and the server agreed on.
    /// </summary>
    public interface INameValueSerializerFactory
    {
        INameValueSerializer CreateSerializer(int version);
    }

    /// <summary>Reads the name-value pairs of a stream.</summary>
    public interface INameValueSerializer
    {
        IEnumerable<KeyValuePair<string, object>> Deserialize(Stream stream);
    }
}
