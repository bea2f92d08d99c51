using System;
using System.IO;

namespace Qualara.IO
{
  /// <summary>
  /// Always writes 4 bytes; a null value throws at the unboxing cast, and reads never give null.
  /// </summary>
  public class SimpleNullableIntSerializer : SimpleTemplateTypeSerializer<int?>
  {
    public SimpleNullableIntSerializer()
      : base((Func<Stream, int?>) (stream => new int?(SerializationUtils.ReadInt32(stream))), (Action<int?, Stream>) ((intObj, stream) => SerializationUtils.WriteInt32(stream, (object) intObj)))
    {
    }
  }
}
