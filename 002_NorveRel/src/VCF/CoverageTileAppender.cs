/*
 * Appends coverage rows, each a position and a coverage byte, to a tile's memory stream and keeps
 * the row count, coverage sum and maximum for the tile header. Add writes each row after the
 * reserved header space, either as a full record or as a small delta from the previous row, so
 * rows must arrive in rising position order. A row with a lower position goes through the base
 * class's RecompressAndInsert instead. Flush rewrites the header at offset zero from the current
 * statistics, and Decode flushes before reading its own stream back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Qualara.IO.Block;
using NorveRel.Common;

namespace NorveRel.VCF
{
    /// <summary>
    /// Coverage value at one position; equality and hashing use both fields, e.g. position 10 with
    /// coverage 3 hashes to 3970 ^ 3 = 3969.
    /// </summary>
    public struct CoverageRow : Tiles.INucData, IEquatable<CoverageRow>
    {
        public readonly int NucPos;
        public readonly byte CovLog;
        public static readonly CoverageRow EMPTY;

        public CoverageRow(int pos, byte covLog)
        {
            NucPos = pos;
            CovLog = covLog;
        }

        public int Pos { get => NucPos; }

        public override string ToString()
        {
            return $"{Pos}:{CovLog}";
        }

        public bool Equals(CoverageRow other)
        {
            return NucPos == other.NucPos && CovLog == other.CovLog;
        }
      
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is CoverageRow && Equals((CoverageRow)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (NucPos * 397) ^ CovLog.GetHashCode();
            }
        }
    }

    public class CoverageTileAppender : CompressedTileAppender<CoverageRow>
    {

        public CoverageTileAppender() : base(CoverageCodec.V_SPARSE_HEADER_LENGTH)
        {
            Clear();
            coverageCodec = new CoverageCodec();
        }

        /// <summary>
        /// Resetting lastPos to -1 makes the next row a full record, since no earlier position
        /// exists to take a delta from.
        /// </summary>
        public override void Clear(int newTileStart = -1)
        {
            base.Clear(newTileStart);
            binStart = -1;
            nextBinStart = -1;
            lastPos = -1;
            lastCov = -1;
            delta = 0;
            sum = 0;
            max = 0;
        }

        private int binStart;
        private int nextBinStart;
        private int lastPos;
        private int lastCov;
        private int delta;
        private readonly CoverageCodec coverageCodec ;
        int sum;
        byte max;

        public override AddItemResult Add(CoverageRow row)
        {
            var pos = row.Pos;
            // A repeated position is rejected and nothing is written.
            if (pos == lastPos)
            {
                return AddItemResult.DUPLICATE;
            }

            // A lower position cannot be stored as a positive delta, so it is handed to the base
            // class to rebuild the tile.
            if (pos < lastPos)
            {
                return RecompressAndInsert(row);
            }

            var cov = row.CovLog;
            var fullWritten = false;
            if (lastPos == -1)
            {
                fullWritten = true;
                //full 5 byte
            }
            else
            {
                delta = pos - lastPos;

                // A gap above 32767 does not fit the signed two-byte delta and gets a full record;
                // a gap of exactly 32767 still uses the delta form.
                if (delta > short.MaxValue)
                {
                    //full 5 byte
                    fullWritten = true;
                }
            }
            if (fullWritten)
            {
                // Full record: the marker bytes, the four-byte position, then the coverage byte.
                MemoryStream.Write(VcfCompression.FULL_MARKER_BYTES, 0, VcfCompression.FULL_MARKER_BYTES.Length);
                MemoryStream.Write(BitConverter.GetBytes(pos), 0, sizeof(int));
                MemoryStream.WriteByte(cov);                
            }
            else
            {
                // Delta record: two bytes of position gap, then one byte of coverage difference
                // that wraps modulo 256; from position 100 with coverage 5 to position 150 with
                // coverage 3 this writes gap 50 and byte 254.
                MemoryStream.Write(BitConverter.GetBytes((short)delta), 0, 2);
                MemoryStream.WriteByte((byte)(cov - lastCov));
            }
            lastCov = cov;
            lastPos = pos;

            Count++;
            // Rows with zero coverage are counted but leave sum and max unchanged.
            switch(row.CovLog)
            {
                case 0:
                    break;
                default:
                    if (row.CovLog > max)
                        max = row.CovLog;
                    sum += row.CovLog;
                    break;
            }

            return AddItemResult.OK;
        }

        /// <summary>
        /// Writes the sparse version header and the count, sum and max header at offset zero, then
        /// seeks back to the end so later Adds keep appending after the last row.
        /// </summary>
        public override void Flush()
        {
            MemoryStream.Flush();
            var endPos = MemoryStream.Position;
            MemoryStream.Seek(0, SeekOrigin.Begin);
            coverageCodec.WriteHeader(MemoryStream, CoverageCodec.VERSION_SPARSE, CompressionFormat.None);
            VcfCompression.WriteCoverageTileHeader(MemoryStream, new CoverageTileSlim(Count, sum, max));
            MemoryStream.Seek(endPos, SeekOrigin.Begin);
        }

        /// <summary>
        /// With no bytes it flushes so the header matches the current rows and reads its own
        /// stream; either way it skips HeaderLength bytes before decoding rows.
        /// </summary>
        protected override IEnumerable<CoverageRow> Decode(byte[] bytes = null)
        {
            Stream stream;
            if (bytes == null)
            {
                Flush();
                stream = MemoryStream;
            }
            else
            {
                stream = new MemoryStream(bytes);
            }
            stream.Seek(HeaderLength, SeekOrigin.Begin);
            return VcfCompression.ReadCoverageSparse(TileStart, stream, false);
        }

        public override bool IsCompatibleWith(short versionNo)
        {
            return versionNo == CoverageCodec.VERSION_SPARSE;
        }
    }
}
