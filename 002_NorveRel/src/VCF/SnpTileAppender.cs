/*
 * Collects SNPs for a tile and writes them to the memory stream grouped into fixed-size position
 * bins of Snps.SNP_BIN_SIZE. SNPs of the current bin are held in a list and written when a SNP
 * past the bin arrives or on Flush. Each written bin is two bytes of bin index, a two-byte count,
 * then per SNP its packed byte and a two-byte gap from the previous SNP, the first counted from
 * the bin start. Flush also rewrites the header with the total count, and Decode reads the stream
 * back past the header.
 */
using Qualara.Common;
using Qualara.IO;
using Qualara.IO.Block;
using NorveRel.Common;
using NorveRel.CommonModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorveRel.VCF
{
    public class SnpTileAppender : CompressedTileAppender<SnpModelSlim>
    {

        public SnpTileAppender() : base(SnpCodec.V_LITE_HEADER_LENGTH)
        {
            bin = new List<SnpModelSlim>();
            Clear();
            snpCodec = new SnpCodec();
        }

        /// <summary>
        /// Starts in bin 0, so a first SNP below SNP_BIN_SIZE goes straight into the list without a
        /// bin jump.
        /// </summary>
        public override void Clear(int newTileStart = -1)
        {
            base.Clear(newTileStart);
            lastBinIndex = 0;
            lastBinStart = 0;
            nextBinStart = Snps.SNP_BIN_SIZE;
            bin.Clear();
            lastpos = -1;
        }

        private int lastBinIndex;
        private int lastBinStart;
        private int nextBinStart;
        private readonly IList<SnpModelSlim> bin;//actuallly circular
        private int lastpos;
        private readonly SnpCodec snpCodec;

        public override AddItemResult Add(SnpModelSlim snp)
        {
            var pos = snp.Pos;
            if (pos == lastpos)
            {
                return AddItemResult.DUPLICATE;
            }

            // An earlier position still inside the current bin goes into the buffered list; an
            // earlier position in an already written bin needs the slower base-class rebuild.
            if (pos < lastpos)
            {
                if (pos >= lastBinStart)
                {
                    //out of order our bin so binary search it
                    return InsertIntoList(bin, snp);
                }
                return RecompressAndInsert(snp);//slow but not expected to happen frequently
            }

            // A SNP past the current bin writes any buffered SNPs and moves to the bin holding
            // pos; with bin size B, pos 2.5B gives index 2, start 2B and next start 3B, skipping
            // empty bins.
            if (pos >= nextBinStart)
            {
                if (bin.Count > 0)
                {
                    //save previous bin snps
                    SaveBinSnps();
                }
                //go to that bin
                lastBinIndex = pos / Snps.SNP_BIN_SIZE;
                lastBinStart = lastBinIndex * Snps.SNP_BIN_SIZE;
                nextBinStart = lastBinStart + Snps.SNP_BIN_SIZE;
            }

            bin.Add(snp);
            lastpos = snp.Pos;
            Count++;
            return AddItemResult.OK;
        }

        /// <summary>
        /// Writes the first two bytes of the int bin index's BitConverter form, then the count and
        /// each SNP's packed byte and position gap, and leaves lastpos at the last written
        /// position.
        /// </summary>
        private void SaveBinSnps()
        {
            //bin position index
            MemoryStream.Write(BitConverter.GetBytes(lastBinIndex), 0, sizeof(ushort));
            //bin count
            MemoryStream.Write(BitConverter.GetBytes((ushort)bin.Count), 0, sizeof(ushort));
            //bin records
            lastpos = lastBinStart;
            // Gaps are taken from the bin start and then from each previous SNP, so the list must
            // be sorted by position.
            foreach (var line in bin)
            {
                MemoryStream.WriteByte(line.NucByte);
                MemoryStream.Write(BitConverter.GetBytes((ushort)(line.Pos - lastpos)), 0, sizeof(ushort));
                lastpos = line.Pos;
            }
            bin.Clear();
        }

        /// <summary>
        /// Writes out any buffered SNPs, then writes the legacy-header version header and total
        /// count at offset zero and seeks back to the end so appending can continue.
        /// </summary>
        public override void Flush()
        {
            if (bin.Count > 0)
            {
                //save previous bin snps
                SaveBinSnps();
            }

            //jump to the begining of the shared memory segment
            MemoryStream.Flush();
            var endPos = MemoryStream.Position;
            MemoryStream.Seek(0, SeekOrigin.Begin);
            snpCodec.WriteHeader(
                MemoryStream,
                SnpCodec.VERSION_LEGACY_HEADER,
                CompressionFormat.None);
            //count
            MemoryStream.WriteBuffer(BitConverter.GetBytes(Count));
            MemoryStream.Seek(endPos, SeekOrigin.Begin);
        }

        /// <summary>
        /// Without bytes it flushes first so buffered SNPs and the count are in the stream; either
        /// way it skips HeaderLength bytes before reading SNPs.
        /// </summary>
        protected override IEnumerable<SnpModelSlim> Decode(byte []bytes=null)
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
            return VcfCompression.ReadSnps(stream, false);
        }

        /// <summary>
        /// Accepts the lite and legacy-header versions, which share one codec.
        /// </summary>
        public override bool IsCompatibleWith(short versionNo)
        {
            return
                versionNo == SnpCodec.VERSION_LITE ||
                versionNo == SnpCodec.VERSION_LEGACY_HEADER;
        }
    }

}
