/*
 * Lets an object write itself to a Stream and read itself back from one.
 */
using System.IO;

namespace Qualara.Cache.Object
{
    public interface IStreamSerializable
    {
        void WriteBytes(Stream outputStream);
        void ReadBytes(Stream inputStream);
    }
}
