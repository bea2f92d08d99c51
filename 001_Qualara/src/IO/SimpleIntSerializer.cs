/*
 * Serializes int values as 4 bytes through ReadInt32 and WriteInt32, wrapped in
 * SimpleTemplateTypeSerializer.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public class SimpleIntSerializer : SimpleTemplateTypeSerializer<int>
  {
    public SimpleIntSerializer()
      : base(stream => SerializationUtils.ReadInt32(stream), (intObj, stream) => SerializationUtils.WriteInt32(stream, intObj))
    {
    }
  }
}
