using System;
using System.IO;

namespace Qualara.IO
{
  /// <summary>
  /// Always writes 2 bytes; a null value throws at the unboxing cast, and reads never give null.
  /// </summary>
  public class SimpleNullableShortSerializer : SimpleTemplateTypeSerializer<short?>
  {
    public SimpleNullableShortSerializer()
      : base((Func<Stream, short?>) (stream => new short?(SerializationUtils.ReadInt16(stream))), (Action<short?, Stream>) ((shortObj, stream) => SerializationUtils.WriteInt16(stream, (object) shortObj)))
    {
    }
  }
}
