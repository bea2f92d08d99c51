/*
 * Serializes short? with the same 2-byte ReadInt16 and WriteInt16, so a read always yields a
 * value, never null.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public class SimpleNullableShortSerializer : SimpleTemplateTypeSerializer<short?>
  {
    public SimpleNullableShortSerializer()
      : base(stream => SerializationUtils.ReadInt16(stream), (shortObj, stream) => SerializationUtils.WriteInt16(stream, shortObj))
    {
    }
  }
}
