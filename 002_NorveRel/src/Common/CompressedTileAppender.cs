/*
 * Keeps a tile's items as an encoded byte stream that follows a fixed-length header area at the
 * start of a MemoryStream. Subclasses supply Add, which encodes one item, and Decode, which reads
 * items back. When an item arrives out of position order, a subclass can place it in an in-memory
 * list with InsertIntoList. It can instead call RecompressAndInsert, which decodes the current
 * bytes, clears the stream and re-adds every item with the new one in Pos order. GetBytes calls
 * Flush before copying the stream, so buffered subclass output is included.
 */
using System.Collections.Generic;
using System.IO;
using NorveRel.Tiles;
using JetBrains.Annotations;

namespace NorveRel.Common {
  public abstract class CompressedTileAppender<TDataItem> where TDataItem : INucData {
    /// <summary>
    /// Holds the header area (HeaderLength bytes) followed by encoded items; Clear disposes it and
    /// replaces it with a new instance.
    /// </summary>
    protected MemoryStream MemoryStream;

    public int Count { get; protected set; }

    public int TileStart { get; protected set; }

    public abstract AddItemResult Add(TDataItem item);
    [NotNull]
    protected abstract IEnumerable<TDataItem> Decode(byte[] bytes = null);

    public int HeaderLength { get; private set; }

    /// <summary>
    /// Leaves a stream of HeaderLength zero bytes, positioned after them so later writes land in
    /// the data area; a negative newTileStart keeps the current TileStart.
    /// </summary>
    public virtual void Clear(int newTileStart = -1) {
      MemoryStream?.Dispose();

      MemoryStream = new MemoryStream();
      MemoryStream.SetLength(HeaderLength);
      MemoryStream.Seek(HeaderLength, SeekOrigin.Begin);

      if (newTileStart >= 0) {
        TileStart = newTileStart;
      }

      Count = 0;
    }

    [NotNull]
    public virtual IEnumerable<TDataItem> GetItems() {
      return Decode();
    }

    public byte[] GetBytes() {
      Flush();
      return MemoryStream.ToArray();
    }

    public virtual void Flush() {
    }

    /// <summary>
    /// Scans from the end for the last item with Pos &lt;= the new Pos and inserts after it, so
    /// equal positions keep arrival order. For Pos 1,3,5 and a new 4, the scan stops at Pos 3 and
    /// inserts at index 2. An empty list, or one whose items all have a larger Pos, gets the item
    /// at index 0.
    /// </summary>
    protected AddItemResult InsertIntoList(IList<TDataItem> list, TDataItem itemToInsert, bool allowUnique = false) {
      for (var i = list.Count; i > 0; i--) {
        var lastItem = list[i - 1];

        if (lastItem.Pos <= itemToInsert.Pos) {
          // A matching Pos reports DUPLICATE; the item is stored and counted only when allowUnique
          // is true.
          if (lastItem.Pos == itemToInsert.Pos) {
            // нашли существующий элемент с тем же индексом
            if (allowUnique) {
              list.Insert(i, itemToInsert);
              Count++;
            }

            return AddItemResult.DUPLICATE;
          }

          list.Insert(i, itemToInsert);
          Count++;
          return AddItemResult.OUT_OF_ORDER;
        }
      }

      list.Insert(0, itemToInsert);
      Count++;
      return AddItemResult.OUT_OF_ORDER;
    }

    /// <summary>
    /// GetBytes takes a snapshot array before Clear replaces the stream, so decoding still reads
    /// the old contents. Items are re-added until the first one with Pos &gt;= the new Pos. The new
    /// item goes in before it, or is dropped if its Pos is equal and allowUnique is false. Then the
    /// remaining items follow.
    /// </summary>
    protected AddItemResult RecompressAndInsert(TDataItem itemToInsert, bool allowUnique = false) {
      var bytes = GetBytes();

      var decodeEnumerator = Decode(bytes).GetEnumerator();

      Clear(-1);

      var lastItem = default(TDataItem);

      var itemInserted = false;
      var addInsertResult = AddItemResult.OUT_OF_ORDER;

      while (decodeEnumerator.MoveNext()) {
        lastItem = decodeEnumerator.Current;

        if (lastItem.Pos >= itemToInsert.Pos) {
          addInsertResult = InsertItemIfPossible(itemToInsert, lastItem, allowUnique);
          Add(lastItem);
          itemInserted = true;
          break;
        }
        Add(lastItem);
      }

      // No decoded item reached the new position, so the comparison uses the last decoded item and
      // the new one lands at the end.
      if (!itemInserted) {
        addInsertResult = InsertItemIfPossible(itemToInsert, lastItem, allowUnique);
      }

      while (decodeEnumerator.MoveNext()) {
        lastItem = decodeEnumerator.Current;

        Add(lastItem);
      }

      return addInsertResult;
    }

    private AddItemResult InsertItemIfPossible(
      TDataItem itemToInsert, TDataItem lastItem, bool allowUnique) {

      if (lastItem.Pos == itemToInsert.Pos) {
        if (allowUnique) {
          Add(itemToInsert);
        }
        return AddItemResult.DUPLICATE;
      }

      Add(itemToInsert);
      return AddItemResult.OUT_OF_ORDER;
    }

    public abstract bool IsCompatibleWith(short versionNo);

    /// <summary>
    /// The stream starts with headerLength zero bytes reserved for the header.
    /// </summary>
    protected CompressedTileAppender(int headerLength) {
      MemoryStream = new MemoryStream();
      TileStart = 0;
      HeaderLength = headerLength;

      MemoryStream.SetLength(headerLength);
    }
  }
}
