/*
 * Holds a type together with boxed read and write delegates and that type's default value from
 * ReflectionUtils. All four properties are get-only, so they are fixed once a constructor
 * finishes. The protected constructor leaves ReadStream and WriteStream null.
 */
using System;
using System.IO;
using Qualara.Common;

namespace Qualara.IO
{
  public class SimpleTypeSerializer
  {
    public Type Type { get; }

    public object DefaultValue { get; }

    public Func<Stream, object> ReadStream { get; }

    public Action<object, Stream> WriteStream { get; }

    protected SimpleTypeSerializer(Type type)
    {
      this.Type = type;
      this.DefaultValue = ReflectionUtils.GetDefaultValue(type);
    }

    public SimpleTypeSerializer(Type type, Func<Stream, object> readStream, Action<object, Stream> writeStream)
      : this(type)
    {
      this.ReadStream = readStream;
      this.WriteStream = writeStream;
    }
  }
}
