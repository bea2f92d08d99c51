/*
 * Serializes double? with the same 8-byte ReadDouble and WriteDouble, so a read always yields a
 * value, never null.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public class SimpleNullableDoubleSerializer : SimpleTemplateTypeSerializer<double?>
  {
    public SimpleNullableDoubleSerializer()
      : base(stream => SerializationUtils.ReadDouble(stream), (doubleObj, stream) => SerializationUtils.WriteDouble(stream, doubleObj))
    {
    }
  }
}
