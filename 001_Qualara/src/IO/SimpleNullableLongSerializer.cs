/*
 * Serializes long? with the same 8-byte ReadInt64 and WriteInt64, so a read always yields a value,
 * never null.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public class SimpleNullableLongSerializer : SimpleTemplateTypeSerializer<long?>
  {
    public SimpleNullableLongSerializer()
      : base(stream => SerializationUtils.ReadInt64(stream), (longObj, stream) => SerializationUtils.WriteInt64(stream, longObj))
    {
    }
  }
}
