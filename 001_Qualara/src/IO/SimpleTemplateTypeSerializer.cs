/*
 * Adapts typed read and write delegates to SimpleTypeSerializer's object-based ones. Reads are
 * boxed, and a null result is replaced by string.Empty. Writes cast the object back to T.
 */
using System;
using System.IO;
using Qualara.Common;

namespace Qualara.IO
{
  public class SimpleTemplateTypeSerializer<T> : SimpleTypeSerializer
  {
    public SimpleTemplateTypeSerializer(Func<Stream, T> readStream, Action<T, Stream> writeStream)
      : base(typeof (T), stream =>
      {
        T obj = readStream(stream);
        return obj != null ? obj : string.Empty;
      }, (obj, stream) => writeStream((T) obj, stream))
    {
    }
  }
}
