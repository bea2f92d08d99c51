using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorveRel.Export
{
    /// <summary>
    /// Version 1, the one version that there is: the stream holds name-value pairs, each as the
    /// name and the value as ExportSerializer writes a value, until the stream ends.
    /// </summary>
    public class NameValueSerializerFactory : INameValueSerializerFactory
    {
        public INameValueSerializer CreateSerializer(int version)
        {
            if (version != 1)
                throw new System.NotSupportedException("Unknown name-value serializer version " + version);
            return new NameValueSerializer();
        }

        private class NameValueSerializer : INameValueSerializer
        {
            public IEnumerable<KeyValuePair<string, object>> Deserialize(Stream stream)
            {
                var reader = new BinaryReader(stream, Encoding.UTF8, true);
                string name;
                while (TryReadName(reader, out name))
                {
                    yield return new KeyValuePair<string, object>(name, ExportSerializer.ReadValue(reader));
                }
            }

            private static bool TryReadName(BinaryReader reader, out string name)
            {
                try
                {
                    name = reader.ReadString();
                    return true;
                }
                catch (EndOfStreamException)
                {
                    name = null;
                    return false;
                }
            }
        }
    }
}
