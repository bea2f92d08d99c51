/*
 * Writes a sequence of strings to a stream in one of two layouts and reads them back. The plain
 * layout stores each string's encoded bytes followed by an encoded '\0' and writes no count, so
 * the reader must be given the count that CompressToStream returns. That layout can optionally
 * pass through QualaraUtil's compression and be framed with a 4-byte length. The LZ4 layout writes
 * the count and BinaryWriter-prefixed strings, compresses the whole block with LZ4Utils and frames
 * it the same way. Reading the plain layout is lazy and decodes one byte at a time, while the LZ4
 * reader returns a fully built list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Common;
using Qualara.IO.Compression.LZ4;

namespace Qualara.IO
{
  public class StringListCompressor
  {
    public static readonly Encoding DEFAULT_ENCODING = Encoding.UTF8;
    private const char TERMINATOR_CHAR = '\0';
    private static readonly string TERMINATOR_STR = '\0'.ToString(CultureInfo.InvariantCulture);

    public static int CompressToStream(Stream outputStream, IEnumerable<string> strings, Encoding encoding = null, bool compressStream = false)
    {
      encoding = encoding ?? StringListCompressor.DEFAULT_ENCODING;
      int count = 0;
      if (compressStream)
      {
        using (MemoryStream memoryStream = new MemoryStream())
        {
          // The plain layout is written through the compressing stream, and that stream's using
          // block ends before the MemoryStream's bytes are taken.
          using (Stream stream = QualaraUtil.CompressBinaryStream(memoryStream))
            count = StringListCompressor.CompressToStream(stream, strings, encoding, false);
          memoryStream.Flush();
          byte[] compressedArray = memoryStream.ToArray();
          // The BinaryWriter is only flushed, never disposed, because disposing it would close
          // outputStream. The length prefix lets DecompressFromStream read the block with
          // ReadBytesWithLengthPrefix.
          BinaryWriter binaryWriter = new BinaryWriter(outputStream);
          binaryWriter.Write(compressedArray.Length);
          binaryWriter.Write(compressedArray);
          binaryWriter.Flush();
        }
      }
      else
      {
        byte[] bytes = encoding.GetBytes(StringListCompressor.TERMINATOR_STR);
        foreach (string str in strings)
        {
          // A null string is written as no bytes, so it reads back as an empty string.
          byte[] stringBytes = str == null ? new byte[0] : encoding.GetBytes(str);
          outputStream.Write(stringBytes, 0, stringBytes.Length);
          outputStream.Write(bytes, 0, bytes.Length);
          ++count;
        }
      }
      outputStream.Flush();
      return count;
    }

    public static IEnumerable<string> DecompressFromStream(Stream inputStream, int count, Encoding encoding = null, bool decompressStream = false)
    {
      encoding = encoding ?? StringListCompressor.DEFAULT_ENCODING;
      if (decompressStream)
      {
        // A zero prefix makes ReadBytesWithLengthPrefix return null, which is replaced by an empty
        // array so that decompression still gets a stream.
        byte[] data = SerializationUtils.ReadBytesWithLengthPrefix(inputStream) ?? new byte[0];
        Stream stream = QualaraUtil.DecompressBinaryStream(new MemoryStream(data));
        return StringListCompressor.DecompressFromRawStream(stream, count, encoding);
      }
      return StringListCompressor.DecompressFromRawStream(inputStream, count, encoding);
    }

    /// <summary>
    /// This is an iterator, so the stream is read only while the caller enumerates and must stay
    /// open and in place until then. One char enumerator spans all the strings, so decoder state
    /// carries across terminators. If the input runs out before count terminators,
    /// EndOfStreamException is thrown.
    /// </summary>
    private static IEnumerable<string> DecompressFromRawStream(Stream inputStream, int count, Encoding encoding)
    {
      IEnumerator<char> reader = StringListCompressor.StreamToChars(inputStream, encoding).GetEnumerator();
      StringBuilder buf = new StringBuilder();
      char ch;
      for (int i = 0; i < count; ++i)
      {
        // Resets the shared builder so that each string starts empty.
        buf.Length = 0;
        while (true)
        {
          if (!reader.MoveNext())
            throw new EndOfStreamException();
          if ((ch = reader.Current) == char.MinValue)
            break;
          buf.Append(ch);
        }
        yield return buf.ToString();
      }
    }

    /// <summary>
    /// Decodes one byte per step. For UTF-8 "é" (0xC3 0xA9), the first byte yields no char and the
    /// second yields one.
    /// </summary>
    private static IEnumerable<char> StreamToChars(Stream inputStream, Encoding encoding)
    {
      Decoder decoder = encoding.GetDecoder();
      byte[] bytes = new byte[1];
      char[] chars = new char[2];
      int nextByte;
      while ((nextByte = inputStream.ReadByte()) != -1)
      {
        bytes[0] = (byte) nextByte;
        // GetCharCount doesn't change decoder state; it only sizes the output array, which starts
        // at 2 and grows if one byte ever completes more chars.
        int charCount = decoder.GetCharCount(bytes, 0, 1);
        if (charCount > chars.Length)
          chars = new char[charCount];
        // Every byte goes to GetChars, even one that completes no character yet: only GetChars
        // keeps the leading bytes of a multi-byte character in the decoder.
        int realCount = decoder.GetChars(bytes, 0, 1, chars, 0);
        for (int i = 0; i < realCount; ++i)
          yield return chars[i];
      }
    }

    public static int CompressLZ4ToStream(Stream outputStream, IEnumerable<string> strings, Encoding encoding = null)
    {
      encoding = encoding ?? StringListCompressor.DEFAULT_ENCODING;
      byte[] plainArray;
      int count = 0;
      using (MemoryStream memoryStream = new MemoryStream())
      {
        using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream, encoding, true))
        {
          // The count comes from a separate enumeration of strings, so the sequence is enumerated
          // twice and must give the same items both times.
          binaryWriter.Write(strings.Count<string>());
          foreach (string str in strings)
          {
            // BinaryWriter.Write(string) prefixes each string with its encoded byte length as a
            // 7-bit encoded integer.
            binaryWriter.Write(str);
            ++count;
          }
        }
        memoryStream.Flush();
        plainArray = memoryStream.ToArray();
      }
      byte[] compressedArray = LZ4Utils.CompressLZ4(plainArray);
      // Not disposed, so outputStream stays open. The 4-byte length matches what
      // DecompressLZ4FromStream reads with ReadBytesWithLengthPrefix.
      BinaryWriter outputWriter = new BinaryWriter(outputStream);
      outputWriter.Write(compressedArray.Length);
      outputWriter.Write(compressedArray);
      outputWriter.Flush();
      return count;
    }

    public static IEnumerable<string> DecompressLZ4FromStream(Stream inputStream, Encoding encoding = null)
    {
      // A zero length prefix reads back as null and is swapped for an empty array before LZ4
      // decompression.
      byte[] src = LZ4Utils.DecompressLZ4(SerializationUtils.ReadBytesWithLengthPrefix(inputStream) ?? new byte[0]);
      encoding = encoding ?? StringListCompressor.DEFAULT_ENCODING;
      using (MemoryStream memoryStream = new MemoryStream(src))
      {
        using (BinaryReader binaryReader = new BinaryReader(memoryStream, encoding, true))
        {
          int count = binaryReader.ReadInt32();
          if (count < 0)
            throw new InvalidDataException(string.Format("Invalid string count {0}", count));
          // Each string takes at least one byte for its length prefix, so a valid count can't
          // exceed src.Length. Capping the initial capacity keeps a corrupt count from reserving a
          // huge list up front.
          List<string> stringList = new List<string>(Math.Min(count, src.Length));
          for (int index = 0; index < count; ++index)
            stringList.Add(binaryReader.ReadString());
          // The list is built in full before returning, so neither the input stream nor the
          // MemoryStream is needed afterwards.
          return stringList;
        }
      }
    }
  }
}
