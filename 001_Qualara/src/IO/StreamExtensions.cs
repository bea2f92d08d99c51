/*
 * Stream helpers that read exactly a requested number of bytes and write a whole array.
 */
using System;
using System.IO;

namespace Qualara.IO
{
  public static class StreamExtensions
  {
    public static void ReadBuffer(this Stream stream, byte[] buffer, int offset = 0, int length = -1)
    {
      // A length of zero or less means "fill the buffer from offset to its end": with an 8-byte
      // buffer and offset 2, six bytes are read.
      if (length <= 0)
        length = buffer.Length - offset;
      else if (offset + length > buffer.Length)
        throw new ArgumentException(string.Format("Asked to read {0} bytes at offset {1}, but the buffer can only hold {2} bytes", length, offset, buffer.Length), nameof (length));
      int count;
      // Loops because Stream.Read may return fewer bytes than asked; a return of 0 means the
      // stream ended early.
      for (; length > 0; length -= count)
      {
        count = stream.Read(buffer, offset, length);
        if (count == 0)
          throw new EndOfStreamException();
        offset += count;
      }
    }

    public static void WriteBuffer(this Stream stream, byte[] buffer)
    {
      stream.Write(buffer, 0, buffer.Length);
    }
  }
}
