using System;
using System.IO;

namespace Qualara.IO
{
  /// <summary>
  /// Int16 as 2 bytes through SerializationUtils.
  /// </summary>
  public class SimpleShortSerializer : SimpleTemplateTypeSerializer<short>
  {
    public SimpleShortSerializer()
      : base((Func<Stream, short>) (stream => SerializationUtils.ReadInt16(stream)), (Action<short, Stream>) ((shortObj, stream) => SerializationUtils.WriteInt16(stream, (object) shortObj)))
    {
    }
  }
}
