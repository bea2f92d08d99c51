/*
 * Serializes int? with the same 4-byte ReadInt32 and WriteInt32, so a read always yields a value,
 * never null.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public class SimpleNullableIntSerializer : SimpleTemplateTypeSerializer<int?>
  {
    public SimpleNullableIntSerializer()
      : base(stream => SerializationUtils.ReadInt32(stream), (intObj, stream) => SerializationUtils.WriteInt32(stream, intObj))
    {
    }
  }
}
