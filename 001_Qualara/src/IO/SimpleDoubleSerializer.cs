using System;
using System.IO;

namespace Qualara.IO
{
  /// <summary>
  /// Double as its 8 raw IEEE 754 bytes, so NaN and infinity round-trip.
  /// </summary>
  public class SimpleDoubleSerializer : SimpleTemplateTypeSerializer<double>
  {
    public SimpleDoubleSerializer()
      : base((Func<Stream, double>) (stream => SerializationUtils.ReadDouble(stream)), (Action<double, Stream>) ((doubleObj, stream) => SerializationUtils.WriteDouble(stream, (object) doubleObj)))
    {
    }
  }
}
