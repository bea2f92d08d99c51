/*
 * Serializes double values as 8 bytes through ReadDouble and WriteDouble, wrapped in
 * SimpleTemplateTypeSerializer.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public class SimpleDoubleSerializer : SimpleTemplateTypeSerializer<double>
  {
    public SimpleDoubleSerializer()
      : base(stream => SerializationUtils.ReadDouble(stream), (doubleObj, stream) => SerializationUtils.WriteDouble(stream, doubleObj))
    {
    }
  }
}
