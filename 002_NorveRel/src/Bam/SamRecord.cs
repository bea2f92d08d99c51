/*
 * Parses one tab-separated SAM alignment line into its columns, then derives from the CIGAR string
 * a list of operations and a list of aligned blocks that most other members read. CIGAR is
 * assigned only in the line constructor and in ReadFromStreamV1, and each is followed by
 * ParseCigar then CalcMatches, so the blocks always match the current CIGAR. The parameterless
 * constructor leaves both lists empty until a stream read fills the record. Positions, validity,
 * exons and identity are computed from the blocks on demand. WriteToStream and ReadFromStreamV1
 * form the binary round trip used by the codec.
 */
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.IO.Block;
using Qualara.IO.Compression;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace NorveRel.Bam
{
    public class SamRecord
    {
        /// <summary>
        /// https://github.com/samtools/hts-specs/blob/master/SAMv1.pdf
        /// - duplicate   0x400   PCR or optical duplicate
        /// </summary> 
        [Flags]
        public enum SamFlags
        {
            MULT_SEGMENT = 0x1,
            ALIGNED = 0x2,
            UNMAPPED = 0x4,
            NEXT_UNMAPPED = 0x8,
            REVERSE = 0x10,
            NEXT_REVERSE = 0x20,
            FIRST_SEGMENT = 0x40,
            LAST_SEGMENT = 0x80,
            SECONDARY = 0x100,
            NOT_PASSING = 0x200,
            DUPLICATE = 0x400,
            SUPPLEMENTARY = 0x800
        }
        /// <summary>
        /// Zero-based indexes of the mandatory SAM columns within the tab-split tokens.
        /// </summary>
        public enum SamColumns
        {
            QNAME = 0,
            FLAG = 1,
            RNAME = 2,
            POS = 3,
            MAPQ = 4,
            CIGAR = 5,
            RNEXT = 6,
            PNEXT = 7,
            TLEN = 8,
            SEQ = 9,
            QUAL = 10
        }
        /// <summary>
        /// One member per CIGAR operation letter; EQUAL stands for '='.
        /// </summary>
        public enum CIGARType
        {
            M,
            I,
            D,
            N,
            S,
            H,
            P,
            EQUAL,
            X
        }
        public struct Cigar
        {
            public int Length;
            public CIGARType Type;
        }

        /// <summary>
        /// TranscriptID holds QNAME and MapName holds RNAME. POS is SAM's 1-based leftmost
        /// position, kept as read.
        /// </summary>
        public string TranscriptID { get; private set; }
        public SamFlags FLAG { get; set; }
        public string MapName { get; private set; }
        public int POS { get; private set; }
        public string CIGAR { get; private set; }
        public string SEQ { get; private set; }
        public string QUAL { get; private set; }
        public string REST { get; private set; }
        /// <summary>
        /// cigarsList is filled by ParseCigar. matches is filled by CalcMatches, with each TopStart
        /// relative to POS rather than absolute.
        /// </summary>
        private ICollection<Cigar> cigarsList = new Collection<Cigar>();
        private IList<AlignmentMatch> matches = new List<AlignmentMatch>();
        /// <summary>
        /// Get end point of alignment on direct string
        /// also could be used to calculate length of the Read on direct string
        /// </summary>
        public int EndDIR { get {
            // Example: POS 100 with CIGAR 10M5I20M gives blocks at top 0 and top 10, so EndDIR =
            // 100 + 10 + 20 - 1 = 129. With no blocks it is -1.
            if (matches.Count > 0) {
                return POS + matches[matches.Count - 1].TopStart + matches[matches.Count - 1].Length - 1;
            }
            return -1;
        }}
        /// <summary>
        /// Get start possition of Read on direct string
        /// </summary>
        public int StartDIR { get {
            // In the same example this gives 0 + 100 = 100. A leading soft clip does not move it,
            // because S advances only the read side.
            if (matches.Count > 0) {
                return matches[0].TopStart + POS;
            }
            return -1;
        }}
        /// <summary>
        /// true if sample is in reverse form
        /// 
        /// information in flag regarding 
        /// orientation of alignment/sequence to reference/genome.
        /// SEQ in SAM in respect to original strand of molecule.
        /// </summary> 
        public bool IsReverse { get {
            // Tests bit 0x10 of FLAG.
            return ((int)FLAG & (int)SamFlags.REVERSE) > 0;
        }}
        /// <summary>
        /// Get true if read is sequence is valid.
        /// ids, sequence and CIGAR should be present
        /// and the alignment should have a start and an end position
        /// </summary> 
        public bool IsValid { get {
            // Also fails when the CIGAR yields no M or = block, because StartDIR and EndDIR are
            // then -1.
            return !string.IsNullOrEmpty(TranscriptID) 
                && !string.IsNullOrEmpty(MapName) 
                && !string.IsNullOrEmpty(SEQ) 
                && !string.IsNullOrEmpty(CIGAR) 
                && EndDIR >= 0 
                && StartDIR >= 0;
        }}
        public bool IsMapped { get {
            // Both UNMAPPED and NEXT_UNMAPPED must be clear, so a mapped read whose mate is
            // unmapped also reports false.
            return (FLAG & (SamFlags.UNMAPPED | SamFlags.NEXT_UNMAPPED)) == 0;
        }}
        public int CigarLength { get {
            // Sums every operation, including I, S, H and P, so 5S10M2I gives 17.
            return cigarsList.Sum(se => se.Length);
        }}

        public IList<AlignmentMatch> GetMatches()
        {
            // Returns the live list, not a copy, so callers share it with this record.
            return matches;
        }

        public SamRecord(ByteString line, bool loadFullLine = true)
        {
            // The tokens are indexed directly, so the line needs at least ten tab-separated
            // columns, or eleven when loadFullLine is true.
            var tokens = line.SplitToIndices(SeparatorsData.TabSepa);
            TranscriptID = line.ToString(tokens[(int)SamColumns.QNAME].Pos, tokens[(int)SamColumns.QNAME].Length);
            FLAG = (SamFlags)line.ToInt32(tokens[(int)SamColumns.FLAG].Pos, tokens[(int)SamColumns.FLAG].Length, true);
            MapName = line.ToString(tokens[(int)SamColumns.RNAME].Pos, tokens[(int)SamColumns.RNAME].Length);
            POS = line.ToInt32(tokens[(int)SamColumns.POS].Pos, tokens[(int)SamColumns.POS].Length, true);
            CIGAR = line.ToString(tokens[(int)SamColumns.CIGAR].Pos, tokens[(int)SamColumns.CIGAR].Length);
            SEQ = line.ToString(tokens[(int)SamColumns.SEQ].Pos, tokens[(int)SamColumns.SEQ].Length);
            if (loadFullLine)
            {
                QUAL = line.ToString(tokens[(int)SamColumns.QUAL].Pos, tokens[(int)SamColumns.QUAL].Length);
                // readLen points just past QUAL and the tab after it. The optional columns that
                // follow are kept in REST only when text remains.
                var readLen = tokens[(int)SamColumns.QUAL].Pos + tokens[(int)SamColumns.QUAL].Length + 1;
                if (readLen < line.Length)
                {
                    REST = line.ToString(readLen, -1);
                }
            }
            // Order matters, because CalcMatches reads the cigarsList that ParseCigar builds.
            ParseCigar();
            CalcMatches();
        }
        public SamRecord(string line, bool loadFullLine = true) : this(new ByteString(line), loadFullLine)
        {
        }

        /// <summary>
        /// Leaves every field unset and both lists empty; the codec fills such a record through
        /// ReadFromStreamV1.
        /// </summary>
        public SamRecord()
        {
        }

        /// <summary>
        /// Digits build up in number until an operation letter ends the run, so "12M3I" yields 12
        /// of M then 3 of I. An unrecognised letter resets number without adding an operation. An
        /// empty or whitespace CIGAR leaves the list empty.
        /// </summary>
        private void ParseCigar()
        {
            cigarsList = new Collection<Cigar>();
            if (string.IsNullOrWhiteSpace(CIGAR))
            {
                return;
            }
            var number = 0;
            for (var i = 0; i < CIGAR.Length; i++)
            {
                var c = CIGAR[i];
                if (c >= '0' && c <= '9')
                {
                    number = number * 10 + c - '0';
                }
                else
                {
                    if (c == 'M')
                    {
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.M});
                    } 
                    else if (c == 'I')
                    {
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.I});
                    }
                    else if (c == 'D')
                    {
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.D});
                    }
                    else if (c == 'N')
                    {
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.N});
                    }
                    else if (c == 'S')
                    {
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.S});
                    }
                    else if (c == 'H')
                    {
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.H});
                    }
                    else if (c == 'P')
                    {
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.P});
                    }
                    else if (c == '=')
                    {
                        // Match
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.EQUAL});
                    }
                    else if (c == 'X')
                    {
                        // Mismatch
                        cigarsList.Add(new Cigar{Length = number, Type = CIGARType.X});
                    }
                    number = 0;
                }
            }
        }
        private void CalcMatches()
        {
            // Called without POS, so block positions stay relative to the record's POS.
            matches = CalcMatches(cigarsList);
        }

        public static IList<AlignmentMatch> CalcMatches(ICollection<Cigar> cigarsList, int POS = 0)
        {
            var genomeStartPosition = POS;
            var seqStartPosition = 0;
            var matches = new List<AlignmentMatch>();
            if (cigarsList == null)
            {
                return matches;
            }
            foreach (var cigar in cigarsList)
            {
                switch (cigar.Type)
                {
                    case CIGARType.M:
                    case CIGARType.EQUAL:
                        matches.Add(new AlignmentMatch
                        {
                            BottomStart = seqStartPosition,
                            TopStart = genomeStartPosition,
                            Length = cigar.Length
                        });
                        genomeStartPosition += cigar.Length;
                        seqStartPosition += cigar.Length;
                        break;
                    case CIGARType.D:
                    case CIGARType.N:
                        genomeStartPosition += cigar.Length;
                        break;
                    case CIGARType.I:
                    case CIGARType.S:
                        seqStartPosition += cigar.Length;
                        break;
                    case CIGARType.X:
                        genomeStartPosition += cigar.Length;
                        seqStartPosition += cigar.Length;
                        break;
                }
            }
            return matches;
        }

        /// <summary>
        /// Groups blocks into exons on the reference. A gap of more than 15 between one block's end
        /// and the next block's start begins a new exon; otherwise GrowOri merges the block.
        /// Example: blocks 0-9 and 13-32 merge (13 - 9 = 4), while 0-9 and 30-49 stay apart (30 - 9
        /// = 21). lastExon starts as a default Interval, and its IsValid tells whether an exon is
        /// open yet.
        /// </summary>
        public IList<Interval> GetExons()
        {
            var exons = new List<Interval>();
            var lastExon = new Interval();
            foreach (var match in matches)
            {
                var currentExon = new Interval(match.TopStart, match.TopEnd);
                if(lastExon.IsValid)
                {
                    if (currentExon.Start - lastExon.End > 15)
                    {
                        // Relative block positions become absolute by adding POS.
                        exons.Add(new Interval(lastExon.Start+POS, lastExon.Start + lastExon.Length-1+POS));
                        lastExon = currentExon;
                    }
                    else
                    {
                        lastExon.GrowOri(currentExon);  
                    }
                }
                else
                {
                    lastExon = currentExon;
                }
            }
            if (lastExon.IsValid)
            {
                exons.Add(new Interval(lastExon.Start + POS, lastExon.Start + lastExon.Length - 1 + POS));
            }
            return exons;
        }

        public void WriteToStream(Stream outStream)
        {
            // leaveOpen is true, so disposing the writer leaves outStream open for the caller or
            // for more records.
            using (var bw = new BinaryWriter(outStream, Encoding.UTF8, true))
            {
                bw.Write(TranscriptID);
                bw.Write((int)FLAG);
                bw.Write(MapName);
                bw.Write(POS);
                bw.Write(CIGAR);
                // SEQ is written as a length-prefixed compressed byte array. A null QUAL or REST
                // is written as an empty string, so it reads back as "" rather than null.
                var compressedSeq = DnaCompression.CompressString(SEQ, DnaCompressionType.Default);
                bw.Write(compressedSeq.Length);
                bw.Write(compressedSeq);
                bw.Write(QUAL ?? "");
                bw.Write(REST ?? "");
            }
        }

        /// <summary>
        /// Reads the fields in exactly the order WriteToStream writes them, so a change to one must
        /// be mirrored in the other. The CIGAR-derived lists are not stored, so they are rebuilt at
        /// the end.
        /// </summary>
        public void ReadFromStreamV1(Stream inStream)
        {
            using (var br = new BinaryReader(inStream, Encoding.UTF8, true))
            {
                TranscriptID = br.ReadString();
                FLAG = (SamFlags)br.ReadInt32();
                MapName = br.ReadString();
                POS = br.ReadInt32();
                CIGAR = br.ReadString();
                var strLen = br.ReadInt32();
                var compressedSeq = br.ReadBytes(strLen);
                SEQ = DnaCompression.DecompressString(compressedSeq, DnaCompressionType.Default);
                QUAL = br.ReadString();
                REST = br.ReadString();
            }
            ParseCigar();
            CalcMatches();
        }

        public byte[] Compress()
        {
            // Encodes in the codec's format 1 through SamRecordCodec's static compressor.
            return SamRecordCodec.Compress(this);
        }

        /// <summary>
        /// Identity = the number of exact matches includes mismatches, gaps, terminal gaps and wobbles
        /// /// <returns>value between 0 and 1</returns>
        /// </summary>
        public float GetIdentity()
        {
            // Counts bases in aligned blocks against unaligned read bases that lie between blocks,
            // with N or n bases there excused. Example: 10M5I20M gives 30 / (30 + 5) ≈ 0.857.
            // Deletions and leading or trailing clips add nothing, since only read gaps between
            // blocks are counted.
            if (!IsValid || matches.Count == 0)
            {
                return 0;
            }
            var count = 0;
            var mismatch = 0;
            for (var i = 0; i < matches.Count; i++)
            {
                var align = matches[i];
                count += align.Length;
                if (i < matches.Count - 1)
                {
                    var start = align.BottomEnd + 1;                // end of current match
                    var end = matches[i + 1].BottomStart;           // start of next match
                    mismatch += end - start;
                    for (var j = start; j < end; j++)
                    {
                        if (SEQ[j] == 'N' || SEQ[j] == 'n')
                        {
                            mismatch--;
                        }
                    }
                }
            }
            // Guards against division by zero when every block has length 0.
            if (count + mismatch == 0)
            {
                return 0f;
            }
            return (float) count / (count + mismatch);
        }
        public Interval GetSequenceSpan()
        {
            // Subtracts one from both ends, turning the 1-based POS and EndDIR into 0-based
            // positions. The example above gives 99 to 128.
            return new Interval(POS-1, EndDIR-1);
        }
    }
}
