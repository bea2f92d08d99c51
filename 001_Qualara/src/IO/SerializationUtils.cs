/*
 * Converts primitive values, strings, types, byte strings and length-prefixed byte blocks to and
 * from raw bytes on a Stream. Fixed-size values go through BitConverter, so their byte order is
 * the machine's. Strings, ByteStrings and byte blocks carry a 4-byte Int32 length prefix, where 0
 * stands for both null and empty. GetByteWriter and GetByteReader pick a delegate by exact Type,
 * so values whose type is known only at run time can be serialized. Every read that carries a
 * length prefix ends in ReadPrefixedBytes, which checks the prefix before it allocates.
 */
using System;
using System.IO;
using System.Text;
using Qualara.Common.ByteString;
using Qualara.Db;

namespace Qualara.IO
{
  public static class SerializationUtils
  {
    /// <summary>
    /// Maps T to a typed wrapper over the object-taking writers below, and each lambda boxes v when
    /// it passes it on. Only exact type matches count, so a derived type or a nullable type such as
    /// int? falls through. Any type not listed yields null.
    /// </summary>
    public static Action<Stream, T> GetByteWriter<T>()
    {
      Type type = typeof (T);
      if (type == typeof (string))
        return (s, v) => SerializationUtils.WriteString(s, v);
      if (type == typeof (NumId))
        return (s, v) => SerializationUtils.WriteNumId(s, v);
      if (type == typeof (byte))
        return (s, v) => SerializationUtils.WriteByte(s, v);
      if (type == typeof (bool))
        return (s, v) => SerializationUtils.WriteBool(s, v);
      if (type == typeof (short))
        return (s, v) => SerializationUtils.WriteInt16(s, v);
      if (type == typeof (ushort))
        return (s, v) => SerializationUtils.WriteUInt16(s, v);
      if (type == typeof (int))
        return (s, v) => SerializationUtils.WriteInt32(s, v);
      if (type == typeof (uint))
        return (s, v) => SerializationUtils.WriteUInt32(s, v);
      if (type == typeof (long))
        return (s, v) => SerializationUtils.WriteInt64(s, v);
      if (type == typeof (ulong))
        return (s, v) => SerializationUtils.WriteUInt64(s, v);
      if (type == typeof (double))
        return (s, v) => SerializationUtils.WriteDouble(s, v);
      if (type == typeof (Type))
        return (s, v) => SerializationUtils.WriteType(s, v);
      // T is unconstrained, so the value is cast through object before the as-conversion to
      // ByteString.
      return type == typeof (ByteString) ? (s, v) => SerializationUtils.WriteByteString(s, (object) v as ByteString) : null;
    }

    /// <summary>
    /// Performs the same lookup keyed by a run-time Type and returns the object-taking writers
    /// directly. The boxed value must be exactly the branch's type, because each writer unboxes it:
    /// a boxed int passed to the long writer throws InvalidCastException.
    /// </summary>
    public static Action<Stream, object> GetByteWriter(Type type)
    {
      if (type == typeof (string))
        return new Action<Stream, object>(SerializationUtils.WriteString);
      if (type == typeof (NumId))
        return new Action<Stream, object>(SerializationUtils.WriteNumId);
      if (type == typeof (byte))
        return new Action<Stream, object>(SerializationUtils.WriteByte);
      if (type == typeof (bool))
        return new Action<Stream, object>(SerializationUtils.WriteBool);
      if (type == typeof (char))
        return new Action<Stream, object>(SerializationUtils.WriteChar);
      if (type == typeof (short))
        return new Action<Stream, object>(SerializationUtils.WriteInt16);
      if (type == typeof (ushort))
        return new Action<Stream, object>(SerializationUtils.WriteUInt16);
      if (type == typeof (int))
        return new Action<Stream, object>(SerializationUtils.WriteInt32);
      if (type == typeof (uint))
        return new Action<Stream, object>(SerializationUtils.WriteUInt32);
      if (type == typeof (long))
        return new Action<Stream, object>(SerializationUtils.WriteInt64);
      if (type == typeof (ulong))
        return new Action<Stream, object>(SerializationUtils.WriteUInt64);
      if (type == typeof (float))
        return new Action<Stream, object>(SerializationUtils.WriteFloat);
      if (type == typeof (double))
        return new Action<Stream, object>(SerializationUtils.WriteDouble);
      if (type == typeof (Type))
        return new Action<Stream, object>(SerializationUtils.WriteType);
      return type == typeof (ByteString) ? (s, v) => SerializationUtils.WriteByteString(s, v as ByteString) : null;
    }

    /// <summary>
    /// Readers always return boxed objects, so the generic form only forwards typeof(T) to the
    /// Type-keyed lookup.
    /// </summary>
    public static Func<Stream, object> GetByteReader<T>()
    {
      return SerializationUtils.GetByteReader(typeof (T));
    }

    /// <summary>
    /// Pairs with GetByteWriter(Type). Each reader consumes exactly the bytes its writer produced
    /// and returns the result boxed; unknown types yield null.
    /// </summary>
    public static Func<Stream, object> GetByteReader(Type type)
    {
      if (type == typeof (string))
        return new Func<Stream, object>(SerializationUtils.ReadString);
      if (type == typeof (NumId))
        return s => SerializationUtils.ReadNumId(s);
      if (type == typeof (byte))
        return s => SerializationUtils.ReadByte(s);
      if (type == typeof (char))
        return s => SerializationUtils.ReadChar(s);
      if (type == typeof (bool))
        return s => SerializationUtils.ReadBool(s);
      if (type == typeof (short))
        return s => SerializationUtils.ReadInt16(s);
      if (type == typeof (ushort))
        return s => SerializationUtils.ReadUInt16(s);
      if (type == typeof (int))
        return s => SerializationUtils.ReadInt32(s);
      if (type == typeof (uint))
        return s => SerializationUtils.ReadUInt32(s);
      if (type == typeof (long))
        return s => SerializationUtils.ReadInt64(s);
      if (type == typeof (ulong))
        return s => SerializationUtils.ReadUInt64(s);
      if (type == typeof (float))
        return s => SerializationUtils.ReadFloat(s);
      if (type == typeof (double))
        return s => SerializationUtils.ReadDouble(s);
      if (type == typeof (Type))
        return new Func<Stream, object>(SerializationUtils.ReadType);
      return type == typeof (ByteString) ? new Func<Stream, object>(SerializationUtils.ReadByteString) : null;
    }

    /// <summary>
    /// This reader and the fixed-width readers below fill a buffer of the value's size through
    /// ReadBuffer, then decode it with BitConverter. ReadBuffer throws EndOfStreamException rather
    /// than return a partial value.
    /// </summary>
    public static char ReadChar(this Stream s)
    {
      byte[] buffer = new byte[2];
      s.ReadBuffer(buffer);
      return BitConverter.ToChar(buffer, 0);
    }

    public static ulong ReadUInt64(this Stream s)
    {
      byte[] buffer = new byte[8];
      s.ReadBuffer(buffer);
      return BitConverter.ToUInt64(buffer, 0);
    }

    public static long ReadInt64(this Stream s)
    {
      byte[] buffer = new byte[8];
      s.ReadBuffer(buffer);
      return BitConverter.ToInt64(buffer, 0);
    }

    public static uint ReadUInt32(this Stream s)
    {
      byte[] buffer = new byte[4];
      s.ReadBuffer(buffer);
      return BitConverter.ToUInt32(buffer, 0);
    }

    public static int ReadInt32(this Stream s)
    {
      byte[] buffer = new byte[4];
      s.ReadBuffer(buffer);
      return BitConverter.ToInt32(buffer, 0);
    }

    public static ushort ReadUInt16(this Stream s)
    {
      byte[] buffer = new byte[2];
      s.ReadBuffer(buffer);
      return BitConverter.ToUInt16(buffer, 0);
    }

    public static short ReadInt16(this Stream s)
    {
      byte[] buffer = new byte[2];
      s.ReadBuffer(buffer);
      return BitConverter.ToInt16(buffer, 0);
    }

    public static float ReadFloat(this Stream s)
    {
      byte[] buffer = new byte[4];
      s.ReadBuffer(buffer);
      return BitConverter.ToSingle(buffer, 0);
    }

    public static double ReadDouble(this Stream s)
    {
      byte[] buffer = new byte[8];
      s.ReadBuffer(buffer);
      return BitConverter.ToDouble(buffer, 0);
    }

    /// <summary>
    /// Any nonzero byte decodes as true.
    /// </summary>
    public static bool ReadBool(this Stream s)
    {
      byte[] buffer = new byte[1];
      s.ReadBuffer(buffer);
      return BitConverter.ToBoolean(buffer, 0);
    }

    public static byte ReadByte(this Stream s)
    {
      // Stream.ReadByte signals the end of the stream with -1, which is turned into
      // EndOfStreamException here so callers never receive a made-up byte.
      int value = s.ReadByte();
      if (value < 0)
        throw new EndOfStreamException();
      return (byte) value;
    }

    public static NumId ReadNumId(this Stream s)
    {
      return new NumId(SerializationUtils.ReadInt64(s));
    }

    /// <summary>
    /// Reads a 4-byte length and then that many UTF-8 bytes. A length of 0 returns null, so both
    /// null and empty strings written by WriteString read back as null. Negative or oversized
    /// lengths are rejected in ReadPrefixedBytes.
    /// </summary>
    public static string ReadString(this Stream stream)
    {
      byte[] buffer = new byte[4];
      stream.ReadBuffer(buffer);
      int length = BitConverter.ToInt32(buffer, 0);
      if (length == 0)
        return null;
      byte[] bytes = SerializationUtils.ReadPrefixedBytes(stream, length);
      return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Uses the same framing as ReadString but keeps raw bytes. A zero count yields null, which
    /// matches how WriteByteString handles both null and empty.
    /// </summary>
    public static ByteString ReadByteString(this Stream stream)
    {
      byte[] buffer = new byte[4];
      stream.ReadBuffer(buffer);
      int count = BitConverter.ToInt32(buffer, 0);
      if (count == 0)
        return null;
      byte[] buf = SerializationUtils.ReadPrefixedBytes(stream, count);
      return new ByteString(buf);
    }

    /// <summary>
    /// The name is the assembly-qualified name written by WriteType; Type.GetType returns null when
    /// that type can't be resolved.
    /// </summary>
    public static Type ReadType(this Stream stream)
    {
      return Type.GetType(SerializationUtils.ReadString(stream));
    }

    public static void WriteChar(this Stream stream, object o)
    {
      byte[] bytes = BitConverter.GetBytes((char) o);
      stream.WriteBuffer(bytes);
    }

    /// <summary>
    /// DateTime.FromBinary undoes the ToBinary in WriteDateTime and keeps the Kind along with the
    /// ticks.
    /// </summary>
    public static DateTime ReadDateTime(this Stream stream)
    {
      return DateTime.FromBinary(SerializationUtils.ReadInt64(stream));
    }

    public static void WriteInt64(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((long) o));
    }

    public static void WriteUInt64(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((ulong) o));
    }

    public static void WriteFloat(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((float) o));
    }

    public static void WriteDouble(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((double) o));
    }

    public static void WriteInt32(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((int) o));
    }

    public static void WriteUInt32(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((uint) o));
    }

    /// <summary>
    /// Writes NumId.Value, which ReadNumId reads back as an 8-byte Int64.
    /// </summary>
    public static void WriteNumId(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes(((NumId) o).Value));
    }

    public static void WriteInt16(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((short) o));
    }

    public static void WriteUInt16(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((ushort) o));
    }

    public static void WriteBool(this Stream stream, object o)
    {
      stream.WriteBuffer(BitConverter.GetBytes((bool) o));
    }

    public static void WriteByte(this Stream stream, object b)
    {
      byte[] buffer = new byte[1]{ (byte) b };
      stream.WriteBuffer(buffer);
    }

    public static void WriteString(this Stream stream, object obj)
    {
      string s = (string) obj;
      // Null and empty share the single 4-byte 0 prefix.
      if (string.IsNullOrEmpty(s))
      {
        byte[] bytes = BitConverter.GetBytes(0);
        stream.WriteBuffer(bytes);
      }
      else
      {
        // The prefix counts UTF-8 bytes, not characters: "héllo" has 5 chars but 6 bytes, so 6 is
        // written.
        byte[] utf8Bytes = Encoding.UTF8.GetBytes(s);
        byte[] lengthBytes = BitConverter.GetBytes(utf8Bytes.Length);
        stream.WriteBuffer(lengthBytes);
        stream.WriteBuffer(utf8Bytes);
      }
    }

    public static void WriteByteString(this Stream stream, ByteString str)
    {
      if (str == null || str.Length == 0)
      {
        byte[] bytes = BitConverter.GetBytes(0);
        stream.WriteBuffer(bytes);
      }
      else
      {
        byte[] bytes = BitConverter.GetBytes(str.Length);
        stream.WriteBuffer(bytes);
        // Writes exactly Length bytes from the start of the array returned by GetBuffer().
        stream.Write(str.GetBuffer(), 0, str.Length);
      }
    }

    public static void WriteType(this Stream stream, object obj)
    {
      // Stores the assembly-qualified name so that ReadType can resolve the type from any
      // assembly.
      SerializationUtils.WriteString(stream, ((Type) obj).AssemblyQualifiedName);
    }

    public static void WriteDateTime(this Stream stream, DateTime obj)
    {
      SerializationUtils.WriteInt64(stream, obj.ToBinary());
    }

    public static void WriteCompressedDna(this Stream stream, string dna)
    {
      // Compresses with DnaCompression's Default mode, and ReadCompressedDna decodes with the same
      // mode.
      byte[] bytes = Qualara.IO.Compression.DnaCompression.CompressString(dna, Qualara.IO.Compression.DnaCompressionType.Default);
      // leaveOpen is true, so disposing the writer flushes it without closing the caller's stream.
      // BinaryWriter writes the Int32 length little-endian.
      using (BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.ASCII, true))
      {
        binaryWriter.Write(bytes.Length);
        binaryWriter.Write(bytes);
      }
    }

    public static string ReadCompressedDna(this Stream stream)
    {
      // The reader also leaves the stream open. Only the 4-byte count passes through it;
      // ReadPrefixedBytes validates that count and then reads the payload straight from the
      // stream.
      using (BinaryReader binaryReader = new BinaryReader(stream, Encoding.ASCII, true))
      {
        int count = binaryReader.ReadInt32();
        return Qualara.IO.Compression.DnaCompression.DecompressString(SerializationUtils.ReadPrefixedBytes(stream, count), Qualara.IO.Compression.DnaCompressionType.Default);
      }
    }

    public static void WriteBytesWithLengthPrefix(this Stream stream, byte[] bytes)
    {
      // Null and empty both become a 0 prefix, which ReadBytesWithLengthPrefix turns back into
      // null.
      if (bytes == null || bytes.Length == 0)
      {
        SerializationUtils.WriteInt32(stream, 0);
      }
      else
      {
        SerializationUtils.WriteInt32(stream, bytes.Length);
        stream.WriteBuffer(bytes);
      }
    }

    public static byte[] ReadBytesWithLengthPrefix(this Stream stream)
    {
      int length = SerializationUtils.ReadInt32(stream);
      if (length == 0)
        return null;
      return SerializationUtils.ReadPrefixedBytes(stream, length);
    }

    /// <summary>
    /// Shared by every length-prefixed reader. It rejects a negative prefix and, on a seekable
    /// stream, compares the prefix with what the stream can still supply before it reads.
    /// </summary>
    private static byte[] ReadPrefixedBytes(Stream stream, int length)
    {
      if (length < 0)
        throw new InvalidDataException(string.Format("Invalid length prefix {0}", length));
      // On a seekable stream the number of remaining bytes is known, so a prefix longer than that
      // fails before any allocation. At position 10 of a 100-byte stream, a length of 95 throws
      // because only 90 bytes remain.
      if (stream.CanSeek && length > stream.Length - stream.Position)
        throw new EndOfStreamException();
      // Small reads, and any read whose size was just checked against a seekable stream, get one
      // buffer of the exact size.
      if (stream.CanSeek || length <= 81920)
      {
        byte[] buffer = new byte[length];
        stream.ReadBuffer(buffer);
        return buffer;
      }
      // For a large prefix on a non-seekable stream the size can't be checked ahead, so bytes are
      // gathered in 81920-byte chunks and memory grows only as data arrives. A corrupt prefix then
      // ends in EndOfStreamException instead of one huge allocation up front. For a length of
      // 200000, the reads ask for 81920, 81920 and 36160 bytes.
      using (MemoryStream memoryStream = new MemoryStream())
      {
        byte[] chunk = new byte[81920];
        int remaining = length;
        while (remaining > 0)
        {
          // Read may return fewer bytes than asked, so remaining shrinks only by what actually
          // arrived.
          int read = stream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
          if (read == 0)
            throw new EndOfStreamException();
          memoryStream.Write(chunk, 0, read);
          remaining -= read;
        }
        return memoryStream.ToArray();
      }
    }
  }
}
