/*
 * Serializes short values as 2 bytes through ReadInt16 and WriteInt16, wrapped in
 * SimpleTemplateTypeSerializer.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public class SimpleShortSerializer : SimpleTemplateTypeSerializer<short>
  {
    public SimpleShortSerializer()
      : base(stream => SerializationUtils.ReadInt16(stream), (shortObj, stream) => SerializationUtils.WriteInt16(stream, shortObj))
    {
    }
  }
}
