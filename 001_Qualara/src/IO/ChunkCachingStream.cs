/*
 * Serves reads from cached chunks and fetches a missing chunk from the inner stream by seeking to
 * the chunk's start. Once the cache is full, it evicts the least recently used chunk. Its position
 * is kept separately from the inner stream's, which GetChunk moves freely.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Qualara.IO
{
  /// <summary>
  /// Read-only view of a seekable stream that reads it in chunks of a fixed size and keeps the
  /// most recently used chunks, so that small or repeated reads (of a database LOB, say) reach the
  /// inner stream once per chunk.
  /// </summary>
  public class ChunkCachingStream : Stream
  {
    private readonly Stream inner;
    private readonly int chunkSize;
    private readonly int maxCachedChunks;
    private readonly bool disposeInner;
    /// <summary>
    /// Maps a chunk index to its node in the usage list, so a hit can be found and moved to the
    /// front without a search.
    /// </summary>
    private readonly Dictionary<long, LinkedListNode<KeyValuePair<long, byte[]>>> chunks = new Dictionary<long, LinkedListNode<KeyValuePair<long, byte[]>>>();
    // Most recently used first.
    private readonly LinkedList<KeyValuePair<long, byte[]>> usage = new LinkedList<KeyValuePair<long, byte[]>>();
    private long position;

    public ChunkCachingStream(Stream inner, int chunkSize, int maxCachedChunks, bool disposeInner)
    {
      if (chunkSize <= 0) throw new ArgumentOutOfRangeException(nameof(chunkSize));
      this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
      this.chunkSize = chunkSize;
      // A limit below one is raised to one, so the chunk just read always stays cached.
      this.maxCachedChunks = Math.Max(1, maxCachedChunks);
      this.disposeInner = disposeInner;
    }

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => false;
    public override long Length => inner.Length;

    public override long Position
    {
      get => position;
      set => position = value >= 0 ? value : throw new ArgumentOutOfRangeException(nameof(value));
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      int read = 0;
      while (count > 0)
      {
        long index = position / chunkSize;
        byte[] chunk = GetChunk(index);
        // With chunkSize 4096 and position 10000, index is 2 and the offset inside the chunk is
        // 10000 − 8192 = 1808.
        int inChunk = (int)(position - index * chunkSize);
        int n = Math.Min(count, chunk.Length - inChunk);
        // A chunk is shorter than chunkSize only at the end of the stream, so a position at or
        // past its length gives n zero or negative and ends the read early.
        if (n <= 0)
        {
          break; // end of the stream
        }
        Buffer.BlockCopy(chunk, inChunk, buffer, offset, n);
        position += n;
        offset += n;
        count -= n;
        read += n;
      }
      return read;
    }

    private byte[] GetChunk(long index)
    {
      if (chunks.TryGetValue(index, out var node))
      {
        usage.Remove(node);
        usage.AddFirst(node);
        return node.Value.Value;
      }

      inner.Position = index * chunkSize;
      var data = new byte[chunkSize];
      int length = 0;
      int n;
      // Inner reads may return fewer bytes than asked, so this loops until the chunk is full or
      // the inner stream reports its end.
      while (length < chunkSize && (n = inner.Read(data, length, chunkSize - length)) > 0)
      {
        length += n;
      }
      if (length < chunkSize)
      {
        // The last chunk keeps only the bytes that exist, so its length tells Read where the
        // stream ends.
        Array.Resize(ref data, length);
      }

      chunks[index] = usage.AddFirst(new KeyValuePair<long, byte[]>(index, data));
      if (usage.Count > maxCachedChunks)
      {
        // The tail of the usage list is the least recently used chunk.
        chunks.Remove(usage.Last.Value.Key);
        usage.RemoveLast();
      }
      return data;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      switch (origin)
      {
        case SeekOrigin.Begin:
          Position = offset;
          break;
        case SeekOrigin.Current:
          Position = position + offset;
          break;
        default:
          // SeekOrigin.End is measured from the inner stream's length.
          Position = Length + offset;
          break;
      }
      return position;
    }

    public override void Flush()
    {
    }

    public override void SetLength(long value) => throw new NotSupportedException("The stream is read-only.");

    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException("The stream is read-only.");

    protected override void Dispose(bool disposing)
    {
      if (disposing && disposeInner)
      {
        inner.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
