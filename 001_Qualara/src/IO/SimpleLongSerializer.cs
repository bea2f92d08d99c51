using System;
using System.IO;

namespace Qualara.IO
{
  /// <summary>
  /// Int64 as 8 bytes through SerializationUtils.
  /// </summary>
  public class SimpleLongSerializer : SimpleTemplateTypeSerializer<long>
  {
    public SimpleLongSerializer()
      : base((Func<Stream, long>) (stream => SerializationUtils.ReadInt64(stream)), (Action<long, Stream>) ((longObj, stream) => SerializationUtils.WriteInt64(stream, (object) longObj)))
    {
    }
  }
}
