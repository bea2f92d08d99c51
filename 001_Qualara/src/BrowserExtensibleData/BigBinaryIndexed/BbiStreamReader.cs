/*
 * Parses a bigWig or bigBed stream into in-memory headers, zoom levels and index trees, and
 * decodes the data blocks those trees point to. The constructor reads the magic to choose the
 * format and byte order and wraps the stream in a matching binary reader. Read then walks the
 * fixed header, the zoom table and each zoom level's R+tree, the optional autoSql and total
 * summary, the chromosome B+tree and the main R+tree. All of these steps share one stream
 * position, so each one seeks before it reads. The tree readers share visitedNodeOffsets, and the
 * B+tree walk fills indexToMapMapping, which the static section readers need to turn map indexes
 * into chromosome names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Qualara.Common;
using Qualara.Common.ByteRange;
using Qualara.Common.SearchTree;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
	/// <summary>
	/// Reads bigWig and bigBed streams.
	///
	/// http://genome.ucsc.edu/goldenPath/help/bigWig.html
	/// http://genome.ucsc.edu/goldenPath/help/bigBed.html
	/// 
	/// https://genomewiki.ucsc.edu/index.php/BBFileFormat
	///
	/// B+ Tree
	/// 32 bytes header: magic, block size, key size, value size, item count, reserved
	///
	/// Zoom Headers
	/// 24 bytes each:
	///
	/// * reductionLevel (bases per element) - defined by zoom factor you choose when creating a bigWig or bigBed
	/// * reserved (= 0)
	/// * dataOffset (file offset to zoomed data)
	/// * indexOffset (file offset to the R tree index of the zoom level)
	///
	/// Zoomed data starts with 4 bytes holding the number of records at the zoom level.
	///
	/// R Tree
	/// 48 bytes header: 4-byte magic, 4-byte block size, 8-byte item count, 8-byte start coordinates, 8-byte end coordinates, 8-byte file offset to end of the index, 4-byte items per slot, 4 bytes reserved
	/// </summary>
	public sealed partial class BbiStreamReader : IDisposable
	{
		/// <summary>
		/// Wraps input in the detected byte order. The private read methods seek input and then
		/// read through this reader, so the Seek calls decide where each read starts.
		/// </summary>
		private readonly BinaryReader binaryReader;
		private readonly Stream input;

		/// <summary>
		/// Start of the fixed header. Reset and ReadBbiStreamHeader seek here.
		/// </summary>
		private const long BbiStreamHeaderOffset = 0L;

		private const int MagicSize = 4;
		private const int ZoomLevelFormatSize = 4;
		/// <summary>
		/// Added to the B+tree offset to reach its root node, which follows the 32-byte header
		/// directly.
		/// </summary>
		private const int BPlusTreeHeaderSize = 32;
		private const int BPlusTreeNodeFormatSize = 4;
		/// <summary>
		/// Each B+tree item is keySize bytes of key plus these 8 bytes: two ints in a leaf or one
		/// long child offset in an internal node.
		/// </summary>
		private const int BPlusTreeNodeItemSize = 8;
		private const int RPlusTreeHeaderSize = 48;
		private const int RPlusTreeNodeFormatSize = 4;
		/// <summary>
		/// A leaf item holds a 16-byte region (two map-index/base pairs) plus an 8-byte data offset
		/// and an 8-byte data size.
		/// </summary>
		private const int RPlusTreeLeafNodeItemSize = 32;
		/// <summary>
		/// An internal item holds the same 16-byte region plus an 8-byte child offset.
		/// </summary>
		private const int RPlusTreeChildNodeItemSize = 24;

		/// <summary>
		/// The constructor compares the raw four magic bytes with both values of each pair, so one
		/// pair identifies the format in either byte order.
		/// </summary>
		private const uint BigWigLittleEndianMagic = 0x888FFC26;
		private const uint BigWigBigEndianMagic = 0x26FC8F88;

		private const uint BigBedLittleEndianMagic = 0x8789F2EB;
		private const uint BigBedBigEndianMagic = 0xEBF28987;

		private const uint BPlusTreeLittleEndianMagic = 0x78CA8C91;
		private const uint BPlusTreeBigEndianMagic = 0x918CCA78;

		private const uint RPlusTreeLittleEndianMagic = 0x2468ACE0;
		private const uint RPlusTreeBigEndianMagic = 0xE0AC6824;

		/// <summary>
		/// Set once in the constructor. Read uses it to choose between BigWigStream, BigBedStream
		/// and null.
		/// </summary>
		private readonly BbiStreamFormat format;
		private readonly bool isLittleEndian;

		/// <summary>
		/// Running key for B+tree leaf items. It is pre-incremented, so the first leaf item read
		/// after construction gets key 1.
		/// </summary>
		private int index;

		/// <summary>
		/// Maps a chromosome's map index to its name. ReadBPlusTree creates a new dictionary, and
		/// Read hands it to the returned stream. A map index that appears twice makes
		/// Dictionary.Add throw, which surfaces as an IOException.
		/// </summary>
		private IDictionary<int, string> indexToMapMapping;

		/// <summary>
		/// Node offsets seen during the current tree walk. Each tree read clears the set before it
		/// starts, so a node referenced twice within one tree raises an IOException instead of
		/// recursing without end.
		/// </summary>
		private readonly HashSet<long> visitedNodeOffsets = new HashSet<long>();

		public BbiStreamReader(Stream input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			this.input = input;

			// Seek to the start first, so the magic is taken from offset 0 whatever the caller's
			// stream position was.
			this.Reset();

			byte[] magicData = new byte[BbiStreamReader.MagicSize];
			input.Read(magicData, 0, BbiStreamReader.MagicSize);
			// BitConverter uses the machine's byte order, which is why both byte orders of each
			// magic are checked below.
			uint magic = BitConverter.ToUInt32(magicData, 0);

			if (magic == BbiStreamReader.BigBedLittleEndianMagic)
			{
				this.format = BbiStreamFormat.BigBed;
				this.isLittleEndian = true;
			}
			else if (magic == BbiStreamReader.BigBedBigEndianMagic)
			{
				this.format = BbiStreamFormat.BigBed;
				this.isLittleEndian = false;
			}
			else if (magic == BbiStreamReader.BigWigLittleEndianMagic)
			{
				this.format = BbiStreamFormat.BigWig;
				this.isLittleEndian = true;
			}
			else if (magic == BbiStreamReader.BigWigBigEndianMagic)
			{
				this.format = BbiStreamFormat.BigWig;
				this.isLittleEndian = false;
			}
			else
			{
				// An unrecognised magic still builds a little-endian reader. Read will then parse
				// as usual and return null at the end.
				this.format = BbiStreamFormat.Unknown;
				this.isLittleEndian = true;
			}

			// From here on, every multi-byte value from the main reader is decoded in the file's
			// byte order.
			this.binaryReader = this.isLittleEndian ? new BinaryReader(input) : new BigEndianBinaryReader(input);

			this.index = 0;
		}

		private BbiStreamHeader ReadBbiStreamHeader()
		{
			try
			{

				// Resets because earlier reads may have moved the stream. The header is 64 bytes
				// (4+2+2+8+8+8+2+2+8+8+4+8), and reading it leaves the stream exactly at the zoom
				// table, which ReadZoomLevels depends on.
				this.Reset();

				uint magic = this.binaryReader.ReadUInt32();

				short version = this.binaryReader.ReadInt16();
				short zoomLevels = this.binaryReader.ReadInt16();

				long bPlusTreeOffset = this.binaryReader.ReadInt64();
				long rPlusTreeValueOffset = this.binaryReader.ReadInt64();
				long rPlusTreeKeyOffset = this.binaryReader.ReadInt64();

				short fieldCount = this.binaryReader.ReadInt16();
				short definedFieldCount = this.binaryReader.ReadInt16();
				long autoSqlOffset = this.binaryReader.ReadInt64();
				long totalSummaryOffset = this.binaryReader.ReadInt64();

				int uncompressedBufferSize = this.binaryReader.ReadInt32();

				long reserved = this.binaryReader.ReadInt64();

				BbiStreamHeader result = new BbiStreamHeader
				{
					Magic = magic,
					Version = version,
					ZoomLevels = zoomLevels,
					BPlusTreeOffset = bPlusTreeOffset,
					RPlusTreeValueOffset = rPlusTreeValueOffset,
					RPlusTreeKeyOffset = rPlusTreeKeyOffset,
					FieldCount = fieldCount,
					DefinedFieldCount = definedFieldCount,
					AutoSqlOffset = autoSqlOffset,
					TotalSummaryOffset = totalSummaryOffset,
					UncompressedBufferSize = uncompressedBufferSize,
					Reserved = reserved
				};

				return result;
			}
			catch (Exception e)
			{
				// Any failure, including running out of stream, is wrapped so callers see a single
				// IOException type.
				throw new IOException("Error reading BBI stream header.", e);
			}
		}

		/// <summary>
		/// Must be called while the stream is positioned right after the fixed header. Read
		/// guarantees this by calling it immediately after ReadBbiStreamHeader.
		/// </summary>
		private IEnumerable<ZoomLevel> ReadZoomLevels(int count)
		{
			try
			{
				var result = new List<ZoomLevel>();

				// zoom levels directly after the BBI stream header
				for (int i = 0; i < count; i++)
				{
					// Each zoom entry is 24 bytes: reduction level, reserved int, data offset and
					// index offset. All entries are read before any seek, because the second loop
					// moves the stream away from the table.
					int reductionLevel = this.binaryReader.ReadInt32();

					int reserved = this.binaryReader.ReadInt32();
					long dataOffset = this.binaryReader.ReadInt64();
					long indexOffset = this.binaryReader.ReadInt64();

					result.Add(new ZoomLevel
					{
						Level = i,
						ReductionLevel = reductionLevel,
						Reserved = reserved,
						RPlusTreeValueOffset = dataOffset,
						RPlusTreeKeyOffset = indexOffset
					});
				}

				foreach (var zoomLevel in result)
				{
					long dataSectionOffset = zoomLevel.RPlusTreeKeyOffset;
					long zoomLevelOffset = zoomLevel.RPlusTreeValueOffset;
					// Bytes of zoom data between the 4-byte record count and the index. For
					// example, dataOffset 1000 and indexOffset 5004 give 5004 - 1000 - 4 = 4000.
					long dataSize = dataSectionOffset - zoomLevelOffset - 4;

					zoomLevel.DataSize = dataSize;

					// add rPlusTree of the zoom level
					this.input.Seek(zoomLevelOffset, SeekOrigin.Begin);
					// The record count is the first int at the zoom level's data offset.
					zoomLevel.RecordCount = this.binaryReader.ReadInt32();
					// Passing true loads the whole zoom R+tree eagerly. The call also clears
					// visitedNodeOffsets, so each level is checked on its own.
					zoomLevel.RPlusTree = this.ReadRPlusTree(dataSectionOffset, true);
				}

				return result;
			}
			catch (Exception e)
			{
				throw new IOException("Error reading zoom levels.", e);
			}
		}


		/// <summary>
		/// Only called by Read when the header offset is positive. Zero means the stream has no
		/// autoSql.
		/// </summary>
		private string ReadAutoSql(long offset)
		{
			try
			{
				this.input.Seek(offset, SeekOrigin.Begin);

				return this.binaryReader.ReadNullTerminatedString();
			}
			catch (Exception e)
			{
				throw new IOException("Error reading autoSql.", e);
			}
		}

		private TotalSummary ReadTotalSummary(long offset)
		{
			try
			{
				// The summary is 40 bytes: an 8-byte count of bases covered, then min, max, sum
				// and sum of squares as doubles.
				this.input.Seek(offset, SeekOrigin.Begin);

				long bases = this.binaryReader.ReadInt64();
				double minVal = this.binaryReader.ReadDouble();
				double maxVal = this.binaryReader.ReadDouble();
				double sum = this.binaryReader.ReadDouble();
				double sumSquares = this.binaryReader.ReadDouble();

				TotalSummary result = new TotalSummary
				{
					BasesCovered = bases,
					MinVal = minVal,
					MaxVal = maxVal,
					SumData = sum,
					SumSquares = sumSquares
				};

				return result;
			}
			catch (Exception e)
			{
				throw new IOException("Error reading total summary.", e);
			}
		}

		private BPlusTreeHeader ReadBPlusTreeHeader(long offset)
		{
			try
			{
				this.input.Seek(offset, SeekOrigin.Begin);

				// A magic that does not match fails here. A wrong BPlusTreeOffset therefore also
				// fails early instead of producing a garbage tree.
				uint magic = this.binaryReader.ReadUInt32();

				if (this.isLittleEndian)
				{
					if (magic != BbiStreamReader.BPlusTreeLittleEndianMagic)
					{
						throw new Exception("B+tree header magic doesn't match BBI header magic.");
					}
				}
				else
				{
					if (magic != BbiStreamReader.BPlusTreeLittleEndianMagic)
					{
						throw new Exception("B+tree header magic doesn't match BBI header magic.");
					}
				}

				// The remaining 28 bytes complete the 32-byte header that BPlusTreeHeaderSize
				// skips.
				int blockSize = this.binaryReader.ReadInt32();

				int keySize = this.binaryReader.ReadInt32();
				int valueSize = this.binaryReader.ReadInt32();
				long itemCount = this.binaryReader.ReadInt64();
				long reserved = this.binaryReader.ReadInt64();

				BPlusTreeHeader result = new BPlusTreeHeader
				{
					Magic = magic,
					BlockSize = blockSize,
					KeySize = keySize,
					ValueSize = valueSize,
					ItemCount = itemCount,
					Reserved = reserved
				};

				return result;
			}
			catch (Exception e)
			{
				throw new IOException("Error reading B+tree header.", e);
			}
		}

		private BPlusTree<int, BTreeNodeValue> ReadBPlusTree(long offset)
		{
			try
			{
				// A fresh mapping on each call, so only this tree's leaves end up in it.
				this.indexToMapMapping = new Dictionary<int, string>();

				BPlusTreeHeader header = this.ReadBPlusTreeHeader(offset);
				int blockSize = header.BlockSize;
				int keySize = header.KeySize;
				int valueSize = header.ValueSize;
				long itemCount = header.ItemCount;

				offset += BbiStreamReader.BPlusTreeHeaderSize;

				// Cleared so offsets recorded during an earlier R+tree walk are not mistaken for
				// repeats.
				this.visitedNodeOffsets.Clear();
				// Only keySize from the header is used, because the key width decides each item's
				// size.
				var rootNode = this.ReadBPlusTreeNode(offset, keySize);

				var result = new BPlusTree<int, BTreeNodeValue>(rootNode);

				return result;
			}
			catch (Exception e)
			{
				throw new IOException("Error reading B+tree.", e);
			}
		}

		/// <summary>
		/// Node layout: 1-byte leaf flag, 1 reserved byte, 2-byte item count, then count items of
		/// keySize + 8 bytes each.
		/// </summary>
		private BPlusTreeNodeBase<int> ReadBPlusTreeNode(long offset, int keySize)
		{
			try
			{
				// HashSet.Add returns false for an offset already seen in this walk, which means a
				// cycle or a shared child.
				if (!this.visitedNodeOffsets.Add(offset))
				{
					throw new IOException(string.Format("B+tree node at offset {0} is referenced more than once.", offset));
				}

				this.input.Seek(offset, SeekOrigin.Begin);

				// The node prefix and payload are copied into MemoryStreams. Disposing the local
				// readers then closes only those buffers and not input, and child recursion can
				// seek input without disturbing the items still being decoded.
				var buffer = new byte[BbiStreamReader.BPlusTreeNodeFormatSize];
				input.Read(buffer, 0, BbiStreamReader.BPlusTreeNodeFormatSize);

				var stream = new MemoryStream(buffer);

				using (var reader = this.isLittleEndian ? new BinaryReader(stream) : new BigEndianBinaryReader(stream))
				{
					bool isLeafNode = reader.ReadByte() == 1;
					reader.ReadSByte();

					short count = reader.ReadInt16();
					// Checks the payload fits in the rest of the stream before allocating. The
					// product is computed as long to avoid overflow, and a negative short count
					// gives a negative size, which is rejected. Example: keySize 16 and count 3
					// give 72 bytes.
					this.EnsureNodeDataAvailable(((long)BbiStreamReader.BPlusTreeNodeItemSize + keySize) * count);

					int itemSize = BbiStreamReader.BPlusTreeNodeItemSize + keySize;
					int datasize = itemSize * count;
					
					var keys = new List<int>();
					var values = new List<BTreeNodeValue>();
					var children = new List<BPlusTreeNodeBase<int>>();

					buffer = new byte[datasize];
					input.Read(buffer, 0, datasize);

					stream = new MemoryStream(buffer);

					using (var nodeReader = this.isLittleEndian ? new BinaryReader(stream) : new BigEndianBinaryReader(stream))
					{
						for (int i = 0; i < count; i++)
						{
							// Keys are fixed-width and padded with NUL characters. Trimming them
							// gives the bare chromosome name.
							string key = new string(nodeReader.ReadChars(keySize)).TrimEnd('\0');

							if (isLeafNode)
							{
								int mapIndex = nodeReader.ReadInt32();
								int innerKey = nodeReader.ReadInt32();

								// A leaf's tree key is the running index, not the name or the map
								// index. The map index and name are kept in the value and in
								// indexToMapMapping.
								int offsetIndex = ++this.index;

								var value = new BTreeNodeValue(offsetIndex, mapIndex, key, innerKey);

								keys.Add(offsetIndex);
								values.Add(value);

								this.indexToMapMapping.Add(mapIndex, key);
							}
							else
							{
								// Internal nodes are keyed by item position, 0 to count - 1.
								keys.Add(i);
								
								long childOffset = nodeReader.ReadInt64();

								// go to the child node...
								children.Add(this.ReadBPlusTreeNode(childOffset, keySize));
							}
						}
					}

					if (isLeafNode)
					{
						// Leaves are built with null as the third argument, so they are not linked
						// to one another here.
						return new BPlusTreeLeafNode<int, BTreeNodeValue>(keys, values, null);
					}

					return new BPlusTreeInternalNode<int>(keys, children);
				}
			}
			catch (Exception e)
			{
				throw new IOException("Error reading B+tree node.", e);
			}
		}

		private RPlusTreeHeader ReadRPlusTreeHeader(long offset)
		{
			try
			{
				this.input.Seek(offset, SeekOrigin.Begin);

				uint magic = this.binaryReader.ReadUInt32();

				if (this.isLittleEndian)
				{
					if (magic != BbiStreamReader.RPlusTreeLittleEndianMagic)
					{
						throw new Exception("R+tree header magic doesn't match BBI header magic.");
					}
				}
				else
				{
					if (magic != BbiStreamReader.RPlusTreeLittleEndianMagic)
					{
						throw new Exception("R+tree header magic doesn't match BBI header magic.");
					}
				}
				
				// After the magic come the block size, the item count and two map-index/base pairs
				// that bound the whole tree. The header totals 48 bytes.
				int blockSize = this.binaryReader.ReadInt32();
				long itemCount = this.binaryReader.ReadInt64();

				int startMapIndex = this.binaryReader.ReadInt32();
				int startOffset = this.binaryReader.ReadInt32();
				int endMapIndex = this.binaryReader.ReadInt32();
				int endOffset = this.binaryReader.ReadInt32();


				long endOfRtreeIndex = this.binaryReader.ReadInt64();
				int itemsPerSlot = this.binaryReader.ReadInt32();
				int reserved = this.binaryReader.ReadInt32();

				RPlusTreeHeader result = new RPlusTreeHeader
				{
					Magic = magic,
					BlockSize = blockSize,
					ItemCount = itemCount,
					MapRegion = new SpanningIndexedMapRegion(new IndexedMapPosition(startMapIndex, startOffset), new IndexedMapPosition(endMapIndex, endOffset)),
					EndOffset = endOfRtreeIndex,
					ItemsPerSlot = itemsPerSlot,
					Reserved = reserved
				};

				return result;
			}
			catch (Exception e)
			{
				throw new IOException("Error reading R+tree header.", e);
			}
		}

		private RPlusTree<IndexedMapPosition, RTreeNodeValue> ReadRPlusTree(long offset, bool forceReadChildNodes)
		{
			try
			{
				RPlusTreeHeader header = this.ReadRPlusTreeHeader(offset);
				int blockSize = header.BlockSize;
				var region = header.MapRegion;

				// root node directly after the r+tree header
				offset += BbiStreamReader.RPlusTreeHeaderSize;

				// Cleared for the same reason as in ReadBPlusTree. Every R+tree walk starts with
				// an empty set.
				this.visitedNodeOffsets.Clear();
				var rootNode = this.ReadRPlusTreeNode(offset, forceReadChildNodes);

				var result = new RPlusTree<IndexedMapPosition, RTreeNodeValue>(rootNode, 1000000);

				return result;
			}
			catch (Exception e)
			{
				throw new IOException("Error reading R+tree.", e);
			}
		}

		/// <summary>
		/// Node layout: 1-byte leaf flag, 1 reserved byte, 2-byte count, then 32-byte leaf items or
		/// 24-byte internal items. Each item begins with start map index, start base, end map index
		/// and end base.
		/// </summary>
		private RTreeNodeBase<IndexedMapPosition> ReadRPlusTreeNode(long offset, bool forceReadChildNodes)
		{
			try
			{
				if (!this.visitedNodeOffsets.Add(offset))
				{
					throw new IOException(string.Format("R+tree node at offset {0} is referenced more than once.", offset));
				}

				this.input.Seek(offset, SeekOrigin.Begin);

				var buffer = new byte[BbiStreamReader.RPlusTreeNodeFormatSize];
				input.Read(buffer, 0, BbiStreamReader.RPlusTreeNodeFormatSize);

				var stream = new MemoryStream(buffer);

				using (var reader = this.isLittleEndian ? new BinaryReader(stream) : new BigEndianBinaryReader(stream))
				{
					bool isLeafNode = reader.ReadByte() == 1;
					int itemSize = isLeafNode ? BbiStreamReader.RPlusTreeLeafNodeItemSize : BbiStreamReader.RPlusTreeChildNodeItemSize;

					byte reserved = reader.ReadByte();
					short count = reader.ReadInt16();
					// The same bounds check as for B+tree nodes, done before the payload buffer is
					// allocated.
					this.EnsureNodeDataAvailable((long)itemSize * count);
					int datasize = itemSize * count;

					var intervals = new List<IInterval<IndexedMapPosition>>();
					var values = new List<RTreeNodeValue>();
					var children = new List<RTreeNodeBase<IndexedMapPosition>>();

					buffer = new byte[datasize];
					input.Read(buffer, 0, datasize);

					stream = new MemoryStream(buffer);

					// Starts at the extremes so the first item sets every bound. With count 0 the
					// node region keeps these extreme values.
					int startMapIndex = int.MaxValue;
					int startOffset = int.MaxValue;
					int endMapIndex = int.MinValue;
					int endOffset = int.MinValue;

					SpanningIndexedMapRegion region;

					using (var nodeReader = this.isLittleEndian ? new BinaryReader(stream) : new BigEndianBinaryReader(stream))
					{
						for (int i = 0; i < count; i++)
						{
							int start = nodeReader.ReadInt32();
							int startBase = nodeReader.ReadInt32();

							int end = nodeReader.ReadInt32();
							int endBase = nodeReader.ReadInt32();

							var nodeRegion = new SpanningIndexedMapRegion(start, startBase, end, endBase);

							intervals.Add(nodeRegion);

							// Each component is taken as a minimum or maximum on its own, not as a
							// position pair. For example, items (1,500)-(1,900) and
							// (2,100)-(2,300) give the node region (1,100)-(2,900).
							if (start < startMapIndex)
							{
								startMapIndex = start;
							}

							if (startBase < startOffset)
							{
								startOffset = startBase;
							}

							if (end > endMapIndex)
							{
								endMapIndex = end;
							}

							if (endBase > endOffset)
							{
								endOffset = endBase;
							}

							if (isLeafNode)
							{
								// The offset and byte size of the data block this leaf item
								// indexes. ReadBigBedItemSection and ReadBigWigItemSection later
								// take these as an RTreeNodeValue.
								long dataOffsetRoot = nodeReader.ReadInt64();
								long dataSizeRoot = nodeReader.ReadInt64();

								values.Add(new RTreeNodeValue(dataOffsetRoot, dataSizeRoot));
							}
							else
							{
								long dataOffsetRoot = nodeReader.ReadInt64();

								// A child that spans more than one map index is always read now. A
								// child within a single map index is read now only when
								// forceReadChildNodes is true. Read and ReadZoomLevels both pass
								// true.
								if (start != end || forceReadChildNodes)
								{
									children.Add(this.ReadRPlusTreeNode(dataOffsetRoot, forceReadChildNodes));
								}
								else
								{
									// Instead of reading the child, this builds a node from the
									// item's region and an RTreeInternalNodeProxy that holds input
									// and the child's offset.
									children.Add(new RTreeInternalNode<IndexedMapPosition>(nodeRegion, new RTreeInternalNodeProxy(this.input, dataOffsetRoot)));
								}
							}
						}
					}

					region = new SpanningIndexedMapRegion(startMapIndex, startOffset, endMapIndex, endOffset);

					if (isLeafNode)
					{
						return new RTreeLeafNode<IndexedMapPosition, RTreeNodeValue>(region, intervals, values);
					}
					
					return new RTreeInternalNode<IndexedMapPosition>(region, intervals, children);	
				}
			}
			catch (Exception e)
			{
				throw new IOException("Error reading R+tree node.", e);
			}
		}

		/// <summary>
		/// Section header layout: map index, start, end, step, span (ints), a format byte, a
		/// reserved byte and a 2-byte item count, 24 bytes in all.
		/// </summary>
		private BigWigItemSectionHeader ReadBigWigItemSectionHeader(long offset)
		{
			try
			{
				this.input.Seek(offset, SeekOrigin.Begin);

				int mapIndex = this.binaryReader.ReadInt32();
				int start = this.binaryReader.ReadInt32();
				int end = this.binaryReader.ReadInt32();
				int step = this.binaryReader.ReadInt32();
				int span = this.binaryReader.ReadInt32();

				byte format = this.binaryReader.ReadByte();
				byte reserved = this.binaryReader.ReadByte();

				short count = this.binaryReader.ReadInt16();

				BigWigItemSectionHeader result = new BigWigItemSectionHeader
				{
					MapIndex = mapIndex,
					Start = start,
					End = end,
					Step = step,
					Span = span,
					Format = (WigFormat)format,
					Reserved = reserved,
					Count = count
				};

				return result;
			}
			catch (Exception e)
			{
				throw new IOException("Error reading big wig item section header.", e);
			}
		}

		public BbiStreamBase Read()
		{
			try
			{
				// The order matters. The header read resets the stream, and the zoom table must be
				// read straight after it, from the position the header left. Every later step
				// seeks for itself.
				var header = this.ReadBbiStreamHeader();
				var zoomLevels = this.ReadZoomLevels(header.ZoomLevels);
				// Zero offsets mean the section is absent, and the property is left null.
				var autoSql = header.AutoSqlOffset > 0L ? this.ReadAutoSql(header.AutoSqlOffset) : null;
				TotalSummary totalSummary = header.TotalSummaryOffset > 0L ? this.ReadTotalSummary(header.TotalSummaryOffset) : null;
				var bPlusTree = this.ReadBPlusTree(header.BPlusTreeOffset);
				// The main data index lives at RPlusTreeKeyOffset. The value offset is only kept
				// in the header.
				var rPlusTree = this.ReadRPlusTree(header.RPlusTreeKeyOffset, true);

				if (this.format == BbiStreamFormat.BigWig)
				{
					// The returned object shares input with this reader, so disposing or closing
					// this reader leaves it with a closed stream.
					var bbiFile = new BigWigStream
					{
						Input = this.input,
						BbiStreamHeader = header,
						ZoomLevels = zoomLevels,
						TotalSummary = totalSummary,
						AutoSql = autoSql,
						BPlusTree = bPlusTree,
						RPlusTree = rPlusTree,
						IndexToMapMapping = this.indexToMapMapping
					};

					return bbiFile;
				}

				if (this.format == BbiStreamFormat.BigBed)
				{
					var bbiFile = new BigBedStream
					{
						Input = this.input,
						BbiStreamHeader = header,
						ZoomLevels = zoomLevels,
						TotalSummary = totalSummary,
						AutoSql = autoSql,
						BPlusTree = bPlusTree,
						RPlusTree = rPlusTree,
						IndexToMapMapping = this.indexToMapMapping
					};

					return bbiFile;
				}

				// Reached only for an unknown magic, after every section has already been parsed.
				return null;
			}
			catch (Exception e)
			{
				throw new IOException("Error reading big binary indexed stream.", e);
			}
		}

		public void Reset()
		{
			this.input.Seek(BbiStreamReader.BbiStreamHeaderOffset, SeekOrigin.Begin);
		}

		private void EnsureNodeDataAvailable(long size)
		{
			// Measured from the current position, so callers must call this right after reading a
			// node's 4-byte prefix. Example: Length 1000, Position 900, size 200 fails because
			// only 100 bytes remain.
			if (size < 0 || size > int.MaxValue || size > this.input.Length - this.input.Position)
			{
				throw new IOException("Node data extends beyond the end of the stream.");
			}
		}

		public static BigBedItemSection ReadBigBedItemSection(SpanningIndexedMapRegion region, Stream input, RTreeNodeValue rTreeNodeValue, bool isLittleEndian, int uncompressedBufferSize, IDictionary<int, string> indexToMapMapping, bool parseBedFormat = true)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			if (rTreeNodeValue == null)
			{
				throw new ArgumentNullException(nameof(rTreeNodeValue));
			}

			if (indexToMapMapping == null)
			{
				throw new ArgumentNullException(nameof(indexToMapMapping));
			}

			try
			{

				long offset = rTreeNodeValue.Offset;

				// Validates the block before allocating. The size must fit an int array and lie
				// within the stream from the given offset.
				if (offset < 0 || rTreeNodeValue.Size < 0 || rTreeNodeValue.Size > int.MaxValue || rTreeNodeValue.Size > input.Length - offset)
				{
					throw new IOException("Data section extends beyond the end of the stream.");
				}

				int bufferLength = (int)rTreeNodeValue.Size;

				var buffer = new byte[bufferLength];

				input.Seek(offset, SeekOrigin.Begin);
				input.Read(buffer, 0, bufferLength);

				// A positive uncompressedBufferSize marks compressed blocks, so the whole block is
				// inflated before parsing. Otherwise the raw bytes are used.
				var stream = new MemoryStream(uncompressedBufferSize > 0 ? BbiStreamReader.Decompress(buffer, uncompressedBufferSize) : buffer);

				using (var reader = isLittleEndian ? new BinaryReader(stream) : new BigEndianBinaryReader(stream))
				{
					// Tracks unread bytes. Each record is three ints (12 bytes) followed by a
					// NUL-terminated rest string, and 13 plus the string length is subtracted per
					// record.
					long remainingLength = stream.Length;
					var items = new List<IBigBedItem>();

					int id = 0;
					int mapIndex = -1;
					string chr = string.Empty;

					int lowerBound = int.MaxValue;
					int upperBound = int.MinValue;

					if (!parseBedFormat)
					{
						while (remainingLength > 13)
						{
							int chromIx = reader.ReadInt32();

							// The name is looked up only when the chromosome changes between
							// records. An index missing from the mapping throws and fails the
							// whole section.
							if (mapIndex != chromIx)
							{
								mapIndex = chromIx;
								chr = indexToMapMapping[chromIx];
							}

							int start = reader.ReadInt32();
							int end = reader.ReadInt32();

							// lowerBound and upperBound span every record in the block. They stay
							// at int.MaxValue and int.MinValue when there are none.
							if (start < lowerBound)
							{
								lowerBound = start;
							}

							if (end > upperBound)
							{
								upperBound = end;
							}

							string restString = reader.ReadNullTerminatedString();
							// RemoveEmptyEntries drops empty fields, so runs of tabs do not add
							// columns. The column counts tested below depend on this.
							string[] restFields = restString.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

							// minus 1 byte for the tab plus the one null byte
							remainingLength -= 13 + restString.Length;

							items.Add(new CustomBigBedItem(++id, chr, start, end, restFields));
						}
					}
					else
					{
						while (remainingLength > 13)
						{
							int chromIx = reader.ReadInt32();

							if (mapIndex != chromIx)
							{
								mapIndex = chromIx;
								chr = indexToMapMapping[chromIx];
							}

							int start = reader.ReadInt32();
							int end = reader.ReadInt32();

							if (start < lowerBound)
							{
								lowerBound = start;
							}

							if (end > upperBound)
							{
								upperBound = end;
							}

							string bedRows = reader.ReadNullTerminatedString();
							string[] bedCols = bedRows.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

							// minus 1 byte for the tab plus the one null byte
							remainingLength -= 13 + bedRows.Length;

							// Ids are 1-based and count records within this section only.
							id++;

							// The number of extra columns chooses the item type. 9 means the
							// standard BED fields after the three coordinates (name, score,
							// strand, thickStart, thickEnd, itemRgb, blockCount, blockSizes,
							// blockStarts). 2 means a key/value detail item. 0 means a bare
							// interval. Anything else is kept raw.
							switch (bedCols.Length)
							{
								case 0:
									items.Add(new BigBedItem(id, chr, start, end));
									break;
								case 9:
									try
									{
										string name = bedCols[0];
										int score = int.Parse(bedCols[1]);
										char strand = bedCols[2][0];
										int thickStart = int.Parse(bedCols[3]);
										int thickEnd = int.Parse(bedCols[4]);
										string item = bedCols[5];
										Color color = new Color();
										// itemRgb is either one packed integer or "r,g,b". Any
										// other number of parts leaves the default Color.
										string[] itemRgbs = item.Split(new char[] { ',' });

										switch (itemRgbs.Length)
										{
											case 1:
												color = Color.FromArgb(int.Parse(itemRgbs[0]));
												break;
											case 3:
												int red = int.Parse(itemRgbs[0]);
												int green = int.Parse(itemRgbs[1]);
												int blue = int.Parse(itemRgbs[2]);
												color = Color.FromArgb(red, green, blue);
												break;
										}

										int blockCount = int.Parse(bedCols[6]);

										var blockSizes = bedCols[7].Split(new char[] { ',' });
										var blockStarts = bedCols[8].Split(new char[] { ',' });

										var blockStructs = new List<StandardBedItem.Block>(blockCount);

										for (int bIx = 0; bIx < blockCount; bIx++)
										{
											int blockStart = int.Parse(blockStarts[bIx]);
											// Block ends are inclusive. Start 0 with size 100
											// gives End 99.
											int blockEnd = blockStart + int.Parse(blockSizes[bIx]) - 1;

											blockStructs.Add(new StandardBedItem.Block{ Start = blockStart, End = blockEnd });
										}

										items.Add(new StandardBigBedItem(id, chr, start, end, name, score, strand, thickStart, thickEnd, color, blockStructs));
									}
									catch (FormatException)
									{
										Console.WriteLine(id);
										items.Add(new CustomBigBedItem(id, chr, start, end, bedCols));
									}
									break;
								case 2:
									{
										string key = bedCols[0];
										string value = bedCols[1];

										items.Add(new BigBedDetailItem(id, chr, start, end, key, value));
									}
									break;
								default:
									Console.WriteLine("{0}:{1} {2}-{3} ({4})", id, chr, start, end, bedCols[0]);
									items.Add(new CustomBigBedItem(id, chr, start, end, bedCols));
									break;
							}
						}						
					}

					// mapIndex is the last chromosome seen, or -1 when the block had no records.
					var bigBedItemSection = new BigBedItemSection(indexToMapMapping, mapIndex, lowerBound, upperBound, items);

					return bigBedItemSection;
				}
			}
			catch (Exception e)
			{
				// Wraps every failure with the block's RTreeNodeValue, so the failing section can
				// be identified.
				throw new IOException(string.Format("Error reading this BigBed section at {0}.", rTreeNodeValue), e);
			}
		}

		public static BigWigItemSectionBase ReadBigWigItemSection(SpanningIndexedMapRegion region, Stream input, RTreeNodeValue rTreeNodeValue, bool isLittleEndian, int uncompressedBufferSize, IDictionary<int, string> indexToMapMapping)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			if (rTreeNodeValue == null)
			{
				throw new ArgumentNullException(nameof(rTreeNodeValue));
			}

			if (indexToMapMapping == null)
			{
				throw new ArgumentNullException(nameof(indexToMapMapping));
			}

			try
			{
				long offset = rTreeNodeValue.Offset;

				if (offset < 0 || rTreeNodeValue.Size < 0 || rTreeNodeValue.Size > int.MaxValue || rTreeNodeValue.Size > input.Length - offset)
				{
					throw new IOException("Data section extends beyond the end of the stream.");
				}

				int bufferLength = (int)rTreeNodeValue.Size;

				var buffer = new byte[bufferLength];

				input.Seek(offset, SeekOrigin.Begin);
				input.Read(buffer, 0, bufferLength);

				var stream = new MemoryStream(uncompressedBufferSize > 0 ? BbiStreamReader.Decompress(buffer, uncompressedBufferSize) : buffer);

				using (var reader = isLittleEndian ? new BinaryReader(stream) : new BigEndianBinaryReader(stream))
				{
					// Section header: map index, start, end (skipped), step, span, format byte,
					// reserved byte, item count.
					int mapIndex = reader.ReadInt32();
					string chr = indexToMapMapping[mapIndex];

					int start = reader.ReadInt32();
					reader.ReadInt32();
					int step = reader.ReadInt32();
					int span = reader.ReadInt32();

					byte format = reader.ReadByte();
					reader.ReadByte();

					short dataItemCount = reader.ReadInt16();

					WigFormat wigFormat = (WigFormat)format;

					switch (wigFormat)
					{
						case WigFormat.FixedStep:
						{
							// Fixed-step items store only values. The start, step and span are
							// passed on to place them.
							var values = new List<float>();

							for (int valueIx = 0; valueIx < dataItemCount; valueIx++)
							{
								float valueV = reader.ReadSingle();
								values.Add(valueV);
							}


							var fixedStepBigWigItemSection = new FixedStepBigWigItemSection(mapIndex, chr, start, step, span, values);

							return fixedStepBigWigItemSection;
						}
						case WigFormat.VariableStep:
						{
							// Each variable-step item is 8 bytes: a start position and a float
							// value.
							var startPositionsPaired = new List<KeyValuePair<int, float>>();

							for (int rowIx = 0; rowIx < dataItemCount; rowIx++)
							{
								int innerStart = reader.ReadInt32();
								float valueV = reader.ReadSingle();

								startPositionsPaired.Add(new KeyValuePair<int, float>(innerStart, valueV));
							}

							var variableStepBigWigItemSection = new VariableStepBigWigItemSection(mapIndex, chr, span, startPositionsPaired);

							return variableStepBigWigItemSection;
						}
						case WigFormat.BedGraph:
						{
							var items = new List<BigWigItem>();

							for (int rowIx = 0; rowIx < dataItemCount; rowIx++)
							{
								// C# evaluates arguments left to right, so the two ReadInt32 calls
								// yield start and then end. Each bedGraph item is 12 bytes.
								var bigWigItem = new BigWigItem(mapIndex, chr, reader.ReadInt32(), reader.ReadInt32(), reader.ReadSingle());
								// Only this format filters by region, so region must be non-null
								// for bedGraph sections, while the other formats ignore it.
								if (region.Contains(bigWigItem))
								{
									Console.WriteLine("{0}\t{1}", region, bigWigItem);
									items.Add(bigWigItem);
								}
							}

							var bedGraphBigWigItemSection = new BedGraphBigWigItemSection(mapIndex, chr, items);					

							return bedGraphBigWigItemSection;
						}
						default:
							// An unknown format byte fails the section, and the outer catch adds
							// the block location.
							throw new IOException();
					}
				}
			}
			catch (Exception e)
			{
				throw new IOException(string.Format("Error reading this BigWig section at {0}.", rTreeNodeValue), e);
			}
		}

		/// <summary>
		/// Inflates one data block that may hold several zlib streams back to back. When an
		/// Inflater finishes with input left over, a new one resumes at the consumed offset.
		/// Example: in a 300-byte buffer whose first stream uses 120 bytes, RemainingInput is 180,
		/// so inflation resumes at offset 120.
		/// </summary>
		public static byte[] Decompress(byte[] inputBuffer, int uncompressedBufferSize)
		{
			int remainingBufferLength = inputBuffer.Length;

			var outStream = new MemoryStream(uncompressedBufferSize);
			byte[] outBuffer = new byte[uncompressedBufferSize];
			var inflater = new Inflater();
			inflater.SetInput(inputBuffer);
			while (remainingBufferLength > 0)
			{
				if (inflater.IsFinished)
				{
					inflater = new Inflater();

					int offset = inputBuffer.Length - remainingBufferLength;
					inflater.SetInput(inputBuffer, offset, remainingBufferLength);
				}

				try
				{
					// Each pass yields at most uncompressedBufferSize bytes, which are appended to
					// outStream. The loop continues while compressed input remains.
					int thisLen = inflater.Inflate(outBuffer, 0, uncompressedBufferSize);
					remainingBufferLength = inflater.RemainingInput;

					outStream.Write(outBuffer, 0, thisLen);
				}
				catch (Exception e)
				{
					throw new IOException("Error decompressing this data section", e);
				}
			}

			try
			{
				// MemoryStream.ToArray still returns the contents after Close, so closing first
				// does not lose data.
				outStream.Close();
			}
			catch (IOException)
			{
				// ignored  
			}

			return outStream.ToArray();
		}

		/// <summary>
		/// Iterator. Nothing is read until the sequence is enumerated, so the stream position at
		/// enumeration time decides what is returned.
		/// </summary>
		private IEnumerable<float> GetValues(BinaryReader reader, int count)
		{
			for (var i = 0; i < count; i++)
			{
				yield return this.binaryReader.ReadSingle();
			}
		}

		/// <summary>
		/// Lazily yields count start/value pairs, 8 bytes each, when enumerated.
		/// </summary>
		private IEnumerable<KeyValuePair<int, float>> GetStartValuePair(BinaryReader reader, int count)
		{
			for (var i = 0; i < count; i++)
			{
				yield return new KeyValuePair<int, float>(this.binaryReader.ReadInt32(), this.binaryReader.ReadSingle());
			}
		}

		/// <summary>
		/// Lazily yields count start/end/value items, 12 bytes each, when enumerated.
		/// </summary>
		private IEnumerable<IValuedRegion<float>> GetValuedRegion(BinaryReader reader, int count)
		{
			for (var i = 0; i < count; i++)
			{
				yield return new InnerWigItem(this.binaryReader.ReadInt32(), this.binaryReader.ReadInt32(), this.binaryReader.ReadSingle());
			}
		}

		public void Close()
		{
			// Closing the BinaryReader also closes input, which streams returned by Read still
			// hold.
			this.binaryReader.Close();
		}

		public void Dispose()
		{
			// Disposes only input. Streams returned by Read share it and cannot be read
			// afterwards.
			this.input.Dispose();
		}
	}
}
