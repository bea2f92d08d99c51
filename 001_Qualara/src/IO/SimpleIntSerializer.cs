using System;
using System.IO;

namespace Qualara.IO
{
  /// <summary>
  /// Int32 as 4 bytes through SerializationUtils.
  /// </summary>
  public class SimpleIntSerializer : SimpleTemplateTypeSerializer<int>
  {
    public SimpleIntSerializer()
      : base((Func<Stream, int>) (stream => SerializationUtils.ReadInt32(stream)), (Action<int, Stream>) ((intObj, stream) => SerializationUtils.WriteInt32(stream, (object) intObj)))
    {
    }
  }
}
