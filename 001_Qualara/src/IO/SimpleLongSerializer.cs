/*
 * Serializes long values as 8 bytes through ReadInt64 and WriteInt64, wrapped in
 * SimpleTemplateTypeSerializer.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public class SimpleLongSerializer : SimpleTemplateTypeSerializer<long>
  {
    public SimpleLongSerializer()
      : base(stream => SerializationUtils.ReadInt64(stream), (longObj, stream) => SerializationUtils.WriteInt64(stream, longObj))
    {
    }
  }
}
