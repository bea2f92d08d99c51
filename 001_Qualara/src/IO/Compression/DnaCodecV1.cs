/*
 * Packs DNA text bytes into a compact binary form made of self-describing blocks, and unpacks it
 * again. Encode calls EncodeBlock repeatedly. EncodeBlock ORs the flag bits of the next characters
 * through EncodingTable, maps the result to a BlockType through BlockTypeTable, and hands off to a
 * per-type routine that consumes as many characters as still fit that type, up to MaxDnaLength.
 * EncodeHeader then stores the count and the type in two bytes. Decode walks the same blocks,
 * reading each header to learn the type and byte size, and fills characters from precomputed
 * decode tables. The static constructor builds every table once, and both directions rely on the
 * code numbering and bit order set up there.
 */
using System;

namespace Qualara.IO.Compression
{
    /// <summary>
    /// V1 DNA codec implementation.
    /// </summary>
    public static class DnaCodecV1
    {
        /// <summary>
        /// Block types.
        /// </summary>
        public enum BlockType
        {
            /// <summary>
            /// Each value goes into the top four bits of a block header, so it must stay within 0
            /// to 15. Values 5 to 12 have no encoder or decoder, and DecodeBlock rejects headers
            /// that carry them.
            /// </summary>
            LowerAcgt = 0,
            UpperAcgt = 1,
            LowerN = 2,
            UpperN = 3,
            Dot = 4,
            LowerExtended = 13,
            UpperExtended = 14,
            Mixedcase = 15
        }

        /// <summary>
        /// Flag bits sit above the 4-bit character code in each EncodingTable entry. OR-ing the
        /// entries of several characters gives a flag that records which character classes and
        /// which cases occur, and FlagToBlock turns that flag into a block type.
        /// </summary>
        private const int AcgtBit = 0x01;
        private const int NBit = 0x02;
        private const int DotBit = 0x04;

        /// <summary>
        /// ExtendedBit marks r, y, s, w, k, m, b, d, h and v in either case. The case bits mark
        /// lowercase and uppercase letters; bytes left at the default entry carry neither case bit.
        /// </summary>
        private const int ExtendedBit = 0x08;
        private const int LowercaseBit = 0x10;
        private const int UppercaseBit = 0x20;
        /// <summary>
        /// Each mask holds every flag bit except the opposite case bit, so a flag is a subset of it
        /// exactly when no letter of the other case took part. 47 is 0x2F (all but LowercaseBit)
        /// and 31 is 0x1F (all but UppercaseBit).
        /// </summary>
        private const int UpperExtendedMask = 47;
        private const int LowerExtendedMask = 31;

        /// <summary>
        /// LowercaseBit | UppercaseBit; when both are set, the characters mix cases.
        /// </summary>
        private const int CaseMask = 48;

        /// <summary>
        /// Indexed by a raw byte value. Each entry is (flag &lt;&lt; FlagShift) | code, with code
        /// from 0 to 15.
        /// </summary>
        private static readonly int[] EncodingTable = new int[256];
        private const int FlagShift = 8;

        /// <summary>
        /// Bit lengths of the DNA string characters for each of the block type.
        /// </summary>
        private static readonly byte[] BitsPerCharTable = new byte[LowercaseBit];

        /// <summary>
        /// Indexed by one encoded byte. Quartet tables give four ACGT characters from 2-bit fields,
        /// and Duet tables give two characters from 4-bit nibbles, lowest bits first in both.
        /// </summary>
        private static readonly Quartet[] LowerAcgtDecodeTable = new Quartet[256];
        private static readonly Quartet[] UpperAcgtDecodeTable = new Quartet[256];
        private static readonly Duet[] LowerExtendedDecodeTable = new Duet[256];
        private static readonly Duet[] UpperExtendedDecodeTable = new Duet[256];

        /// <summary>
        /// Covers all 256 possible 8-bit flag values, so EncodeBlock and EncodeExtendedBlock can
        /// index it with any flag that ComputeBlockFlag or a group OR returns.
        /// </summary>
        private static readonly BlockType[] BlockTypeTable = new BlockType[256];

        private const int HeaderLength = 2;

        /// <summary>
        /// The header stores the character count in 12 bits (at most 4095), so EncodeBlock caps
        /// each block at this length.
        /// </summary>
        private const int MaxDnaLength = 4094;

        static DnaCodecV1()
        {
            // "acgtryswkmbdhvn." translation
            for (int i = 0; i < EncodingTable.Length; i++)
            {
                // Every byte not assigned below, '.' included, gets code 15 with only DotBit. Such
                // bytes come back as '.' from Dot and extended blocks; only a Mixedcase block
                // keeps their raw value.
                EncodingTable[i] = MakeCode(15, DotBit);                     // base code = 15 and flag = 0b00000100
            }

            EncodingTable['a'] = MakeCode(0, AcgtBit | LowercaseBit);  // base code = 0 and flag = 0b00010001
            EncodingTable['c'] = MakeCode(1, AcgtBit | LowercaseBit);  // base code = 1 and flag = 0b00010001
            EncodingTable['g'] = MakeCode(2, AcgtBit | LowercaseBit);  // base code = 2 and flag = 0b00010001
            // 'u' shares code 3 with 't', so outside Mixedcase blocks a 'u' decodes as 't'.
            EncodingTable['t'] = EncodingTable['u'] = MakeCode(3, AcgtBit | LowercaseBit);
            EncodingTable['r'] = MakeCode(4, ExtendedBit | LowercaseBit);
            EncodingTable['y'] = MakeCode(5, ExtendedBit | LowercaseBit);
            EncodingTable['s'] = MakeCode(6, ExtendedBit | LowercaseBit);
            EncodingTable['w'] = MakeCode(7, ExtendedBit | LowercaseBit);
            EncodingTable['k'] = MakeCode(8, ExtendedBit | LowercaseBit);
            EncodingTable['m'] = MakeCode(9, ExtendedBit | LowercaseBit);
            EncodingTable['b'] = MakeCode(10, ExtendedBit | LowercaseBit);
            EncodingTable['d'] = MakeCode(11, ExtendedBit | LowercaseBit);
            EncodingTable['h'] = MakeCode(12, ExtendedBit | LowercaseBit);
            EncodingTable['v'] = MakeCode(13, ExtendedBit | LowercaseBit);
            // 'n' has its own NBit, so a run of n alone becomes a uniform block that needs no
            // payload.
            EncodingTable['n'] = MakeCode(14, NBit | LowercaseBit);

            EncodingTable['A'] = MakeCode(0, AcgtBit | UppercaseBit);
            EncodingTable['C'] = MakeCode(1, AcgtBit | UppercaseBit);
            EncodingTable['G'] = MakeCode(2, AcgtBit | UppercaseBit);
            EncodingTable['T'] = EncodingTable['U'] = MakeCode(3, AcgtBit | UppercaseBit);
            EncodingTable['R'] = MakeCode(4, ExtendedBit | UppercaseBit);
            EncodingTable['Y'] = MakeCode(5, ExtendedBit | UppercaseBit);
            EncodingTable['S'] = MakeCode(6, ExtendedBit | UppercaseBit);
            EncodingTable['W'] = MakeCode(7, ExtendedBit | UppercaseBit);
            EncodingTable['K'] = MakeCode(8, ExtendedBit | UppercaseBit);
            EncodingTable['M'] = MakeCode(9, ExtendedBit | UppercaseBit);
            EncodingTable['B'] = MakeCode(10, ExtendedBit | UppercaseBit);
            EncodingTable['D'] = MakeCode(11, ExtendedBit | UppercaseBit);
            EncodingTable['H'] = MakeCode(12, ExtendedBit | UppercaseBit);
            EncodingTable['V'] = MakeCode(13, ExtendedBit | UppercaseBit);
            EncodingTable['N'] = MakeCode(14, NBit | UppercaseBit);

            // Precomputes FlagToBlock for every possible flag byte, so encoding only needs an
            // array lookup.
            for (int i = 0; i < BlockTypeTable.Length; i++)
            {
                BlockTypeTable[i] = FlagToBlock(i);
            }

            {
                // Entries 5 to 12 stay zero. DecodeHeader still reads them for unsupported types,
                // before DecodeBlock rejects the type.
                BitsPerCharTable[(int)BlockType.LowerAcgt] = BitsPerCharTable[(int)BlockType.UpperAcgt] = 2;
                BitsPerCharTable[(int)BlockType.LowerN] = BitsPerCharTable[(int)BlockType.UpperN] = 0;
                BitsPerCharTable[(int)BlockType.Dot] = 0;
                BitsPerCharTable[(int)BlockType.LowerExtended] = BitsPerCharTable[(int)BlockType.UpperExtended] = 4;
                // Mixedcase blocks store raw bytes, one full byte per character.
                BitsPerCharTable[(int)BlockType.Mixedcase] = 8;

                // pre-load look up tables to improve performance
                // generate access tables for ACGT[acgt] content decoding
                const string lowerMap = "acgt";
                const string upperMap = "ACGT";
                // Example: byte 0xE4 (binary 11 10 01 00) splits from the low bits up into 0, 1,
                // 2, 3 and decodes to "acgt". This matches EncodeAcgtBlock, which packs the first
                // character into the lowest two bits.
                for (int i = 0; i < LowerAcgtDecodeTable.Length; i++)
                {
                    int c0 = (i & 0x03) >> 0;
                    int c1 = (i & 0x0C) >> 2;
                    int c2 = (i & 0x30) >> 4;
                    int c3 = (i & 0xC0) >> 6;
                    LowerAcgtDecodeTable[i] = new Quartet
                    {
                        Item0 = (byte)lowerMap[c0],
                        Item1 = (byte)lowerMap[c1],
                        Item2 = (byte)lowerMap[c2],
                        Item3 = (byte)lowerMap[c3]
                    };
                    UpperAcgtDecodeTable[i] = new Quartet
                    {
                        Item0 = (byte)upperMap[c0],
                        Item1 = (byte)upperMap[c1],
                        Item2 = (byte)upperMap[c2],
                        Item3 = (byte)upperMap[c3]
                    };
                }

                // generate access tables for RYSWKMBDHVN[acgtryswkmbdhvnACGTRYSWKMBDHVN] content decoding
                const string lowerExtendedMap = "acgtryswkmbdhvn.";
                const string upperExtendedMap = "ACGTRYSWKMBDHVN.";
                // Example: byte 0x54 has low nibble 4 and high nibble 5 and decodes to "ry".
                // Nibble 15 decodes to '.'.
                for (int i = 0; i < LowerExtendedDecodeTable.Length; i++)
                {
                    int b0 = (i & 0x0F) >> 0;
                    int b1 = (i & 0xF0) >> 4;
                    LowerExtendedDecodeTable[i] = new Duet
                    {
                        Item0 = (byte)lowerExtendedMap[b0],
                        Item1 = (byte)lowerExtendedMap[b1]
                    };
                    UpperExtendedDecodeTable[i] = new Duet
                    {
                        Item0 = (byte)upperExtendedMap[b0],
                        Item1 = (byte)upperExtendedMap[b1]
                    };
                }
            }
        }

        /// <summary>
        /// Example: MakeCode(2, AcgtBit | LowercaseBit) gives 0x11 &lt;&lt; 8 | 2 = 0x1102 for 'g'.
        /// Shifting right by FlagShift recovers the flag, and a byte cast keeps just the code.
        /// </summary>
        private static int MakeCode(int code, int flag)
        {
            return (flag << FlagShift) | code;
        }

        /// <summary>
        /// The checks run in order, so mixed case wins over everything, and exact ACGT, N or dot
        /// flags win over the extended fallback. Example: 'a' with 'n' ORs to 0x13, which matches
        /// no exact case but has LowercaseBit, so it gives LowerExtended. 'A' with 'a' gives 0x31,
        /// which is Mixedcase.
        /// </summary>
        private static BlockType FlagToBlock(int flag)
        {
            if ((flag & CaseMask) == CaseMask)
            {
                return BlockType.Mixedcase;
            }
            else if (flag == (AcgtBit | LowercaseBit))
            {
                return BlockType.LowerAcgt;
            }
            else if (flag == (AcgtBit | UppercaseBit))
            {
                return BlockType.UpperAcgt;
            }
            else if (flag == (NBit | LowercaseBit))
            {
                return BlockType.LowerN;
            }
            else if (flag == (NBit | UppercaseBit))
            {
                return BlockType.UpperN;
            }
            else if (flag == DotBit)
            {
                return BlockType.Dot;
            }
            else if ((flag & LowercaseBit) != 0)
            {
                return BlockType.LowerExtended;
            }
            else if ((flag & UppercaseBit) != 0)
            {
                return BlockType.UpperExtended;
            }
            else
            {
                // Reached only for flags with no case bit other than exactly DotBit. No OR of
                // EncodingTable entries yields such a flag, so it serves only the table entries
                // for impossible flags.
                return BlockType.Mixedcase;
            }
        }

        /// <summary>
        /// Describes one encoded block: its type, how many characters it covers, and how many bytes
        /// it occupies, header included.
        /// </summary>
        public struct BlockInfo
        {
            public BlockType BlockType;
            public int DnaLength;
            public int BinaryLength;
        }

        private struct Duet
        {
            public byte Item0;
            public byte Item1;
        }

        private struct Quartet
        {
            public byte Item0;
            public byte Item1;
            public byte Item2;
            public byte Item3;
        }

        /// <summary>
        /// Encode a single block of DNA into binary data.
        /// The method automatically determines which encoding to use depending on the DNA chars, block length and remaining length.
        /// </summary>
        /// <param name="dna">The source DNA array.</param>
        /// <param name="dnaStart">The index to start reading DNA array from.</param>
        /// <param name="dnaLength">The total DNA length remaining to be encoded, there must be at least dnaLength characters to be encoded starting from dnaStart.</param>
        /// <param name="binary">The encoded binary data.</param>
        /// <param name="binaryStart">The index to start writng binary data to.</param>
        /// <returns>The number of bytes written.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the <c>dna</c> or <c>binary</c> arrays are <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the <c>dnaStart</c> or <c>binaryStart</c> are out of bounds of either dna or binary array or <c>dnaLength</c> is out of the range of the dna array.</exception>
        /// <exception cref="ArgumentException">Thrown if the output buffer is too small to hold encoded data.</exception>
        public static int Encode(byte[] dna, int dnaStart, int dnaLength, byte[] binary, int binaryStart, System.Collections.Generic.IList<BlockInfo> blocks = null)
        {
            if (dna == null)
            {
                throw new ArgumentNullException("dna");
            }
            if (binary == null)
            {
                throw new ArgumentNullException("binary");
            }
            if (dnaStart < 0 || dnaStart >= dna.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(dnaStart));
            }
            if (binaryStart < 0 || binaryStart >= binary.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(binaryStart));
            }
            // The length must be positive; a zero or negative length throws instead of producing
            // empty output.
            if (dnaLength <= 0 || dnaStart + dnaLength > dna.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(dnaLength));
            }

            int binaryStarted = binaryStart;

            // Each pass encodes one block and advances both positions by what that block actually
            // consumed. This can be less than requested when the characters change class.
            // EncodeBlock throws rather than return an empty block, so the loop always makes
            // progress.
            while (dnaLength > 0)
            {
                BlockInfo info = EncodeBlock(dna, dnaStart, dnaLength, binary, binaryStart);
                // Callers that pass a list receive each block's type and sizes in stream order.
                blocks?.Add(info);
                dnaLength -= info.DnaLength;
                dnaStart += info.DnaLength;
                binaryStart += info.BinaryLength;
            }

            // Total bytes written across all blocks, headers included.
            return binaryStart - binaryStarted;
        }

        private static BlockInfo EncodeBlock(byte[] dna, int dnaStart, int dnaLength, byte[] binary, int binaryStart)
        {
            // Keeps the count within the 12-bit header field.
            dnaLength = Math.Min(dnaLength, MaxDnaLength);

            // Only the first four characters choose the type (or all of them, when fewer remain).
            // The routine for that type then extends the block as far as the following characters
            // keep fitting it.
            int flag = ComputeBlockFlag(dna, dnaStart, dnaLength);
            BlockType blockType = BlockTypeTable[flag];
            int charBitLength = BitsPerCharTable[(int)blockType];

            // This worst-case size for the capped length is checked before anything is written, so
            // no routine writes past the array. Example: 10 characters need 2 + (40 + 7) / 8 = 7
            // bytes as an extended block, 5 as ACGT, 12 as Mixedcase, and just the 2 header bytes
            // as N or dot.
            int binaryLength = HeaderLength + ((dnaLength * charBitLength + 7) / 8);
            if (binary.Length - binaryStart < binaryLength)
            {
                throw new ArgumentException("Output array is too small");
            }

            switch (blockType)
            {
                case BlockType.LowerAcgt:
                case BlockType.UpperAcgt:
                    dnaLength = EncodeAcgtBlock(flag, dna, dnaStart, dnaLength, binary, binaryStart);
                    break;

                case BlockType.LowerN:
                case BlockType.UpperN:
                case BlockType.Dot:
                    dnaLength = EncodeUniformBlock(flag, dna, dnaStart, dnaLength, binary, binaryStart);
                    break;

                case BlockType.LowerExtended:
                case BlockType.UpperExtended:
                    dnaLength = EncodeExtendedBlock(flag, dna, dnaStart, dnaLength, binary, binaryStart);
                    break;

                case BlockType.Mixedcase:
                    dnaLength = EncodeMixedcaseBlock(flag, dna, dnaStart, dnaLength, binary, binaryStart);
                    break;

                default:
                    throw new InvalidOperationException("Unsupported block type");
            }

            // A block that consumed nothing would make Encode loop forever, so this is treated as
            // an error.
            if (dnaLength == 0)
            {
                throw new InvalidOperationException("Failed to encode DNA");
            }

            // Recalculate because the block may have been shortened
            binaryLength = HeaderLength + ((dnaLength * charBitLength + 7) / 8);

            // The header is written last because the final character count is known only after the
            // routine returns.
            EncodeHeader(binary, binaryStart, blockType, dnaLength);

            return new BlockInfo
            {
                BlockType = blockType,
                DnaLength = dnaLength,
                BinaryLength = binaryLength,
            };
        }

        /// <summary>
        /// With four or more characters remaining, only the first four count. Example: for
        /// "acgtNNNN" the flag is 0x11 (LowerAcgt), and EncodeAcgtBlock ends the block after "acgt"
        /// because the N group's flag 0x22 differs.
        /// </summary>
        private static int ComputeBlockFlag(byte[] dna, int dnaStart, int dnaLength)
        {
            int[] table = EncodingTable;

            if (dnaLength >= 4)
            {
                int code0 = table[dna[dnaStart]];
                int code1 = table[dna[dnaStart + 1]];
                int code2 = table[dna[dnaStart + 2]];
                int code3 = table[dna[dnaStart + 3]];
                return (code0 | code1 | code2 | code3) >> FlagShift;
            }

            int bitmask = 0;

            for (int i = dnaStart; i < dnaStart + dnaLength; i++)
            {
                bitmask |= table[dna[i]];
            }

            return bitmask >> FlagShift;
        }

        /// <summary>
        /// Takes characters while each one's flag equals the block flag exactly, packing four per
        /// byte with the first in the lowest bits. Example: "acgt" packs to 0 | 1&lt;&lt;2 |
        /// 2&lt;&lt;4 | 3&lt;&lt;6 = 0xE4. The byte cast drops the flag bits that each code carries
        /// above bit 8.
        /// </summary>
        private static int EncodeAcgtBlock(int blockFlag, byte[] dna, int dnaStart, int dnaLength, byte[] binary, int binaryStart)
        {
            int binaryStart2 = binaryStart + 2;
            int dnaIndex = dnaStart;
            int cbi = 0;
            int cbl = 0;

            int dnaEnd = dnaStart + dnaLength;

            int[] table = EncodingTable;

            while (dnaIndex + 4 <= dnaEnd)
            {
                int code0 = table[dna[dnaIndex]];
                int code1 = table[dna[dnaIndex + 1]];
                int code2 = table[dna[dnaIndex + 2]];
                int code3 = table[dna[dnaIndex + 3]];

                if (((code0 | code1 | code2 | code3) >> FlagShift) != blockFlag)
                {
                    break;
                }

                int packed = code0 | (code1 << 2) | (code2 << 4) | (code3 << 6);
                binary[binaryStart2] = (byte)packed;
                dnaIndex += 4;
                binaryStart2++;
            }

            // Single characters fill one last byte. The group loop stops either with fewer than
            // four characters left or at a group containing a mismatch, so at most three
            // characters arrive here. That keeps cbl at 6 or below and every bit inside one byte.
            while (dnaIndex < dnaEnd)
            {
                int code = table[dna[dnaIndex]];
                if ((code >> FlagShift) != blockFlag)
                {
                    break;
                }
                cbi |= code << cbl;
                dnaLength--;
                dnaIndex++;
                cbl += 2;
            }

            if (cbl > 0)
            {
                binary[binaryStart2] = (byte)cbi;
                binaryStart2++;
            }

            // The characters consumed, which become the header count and which DecodeAcgtBlock
            // uses to know how many 2-bit fields to read.
            return dnaIndex - dnaStart;
        }

        /// <summary>
        /// N and dot blocks store no payload, because the header count is enough to regenerate
        /// them. This routine therefore only counts how many following characters carry exactly the
        /// block flag.
        /// </summary>
        private static int EncodeUniformBlock(int blockFlag, byte[] dna, int dnaStart, int dnaLength, byte[] binary, int binaryStart)
        {
            int dnaIndex = dnaStart;

            int dnaEnd = dnaStart + dnaLength;

            int[] table = EncodingTable;

            while (dnaIndex + 4 <= dnaEnd)
            {
                int code0 = table[dna[dnaIndex]];
                int code1 = table[dna[dnaIndex + 1]];
                int code2 = table[dna[dnaIndex + 2]];
                int code3 = table[dna[dnaIndex + 3]];

                if (((code0 | code1 | code2 | code3) >> FlagShift) != blockFlag)
                {
                    break;
                }

                dnaIndex += 4;
            }

            while (dnaIndex < dnaEnd)
            {
                int code = table[dna[dnaIndex]];
                if ((code >> FlagShift) != blockFlag)
                {
                    break;
                }
                dnaIndex++;
            }

            return dnaIndex - dnaStart;
        }

        private static int EncodeExtendedBlock(int blockFlag, byte[] dna, int dnaStart, int dnaLength, byte[] binary, int binaryStart)
        {
            int binaryStart2 = binaryStart + 2;

            int dnaIndex = dnaStart;

            int dnaEnd = dnaStart + dnaLength;

            int[] table = EncodingTable;

            BlockType[] blockTypeLookup = BlockTypeTable;

            BlockType blockType = blockTypeLookup[blockFlag];

            while (dnaIndex + 4 <= dnaEnd)
            {
                int code0 = table[dna[dnaIndex]];
                int code1 = table[dna[dnaIndex + 1]];
                int code2 = table[dna[dnaIndex + 2]];
                int code3 = table[dna[dnaIndex + 3]];
                int chunkFlag = ((code0 | code1 | code2 | code3) >> FlagShift);
                // A group stays in the block when its combined flag maps to the same type. So
                // ACGT, N or unknown characters may sit inside an extended block, as in "acgn"
                // (0x13). A group of only "acgt" (0x11) maps to LowerAcgt and ends the block.
                if (blockTypeLookup[chunkFlag] != blockType)
                {
                    break;
                }
                // Two codes per byte, first in the low nibble. Example: "ry" gives 4 | 5 << 4 =
                // 0x54.
                binary[binaryStart2] = (byte)(code0 | (code1 << 4));
                binary[binaryStart2 + 1] = (byte)(code2 | (code3 << 4));
                dnaIndex += 4;
                binaryStart2 += 2;
            }

            // The tail runs only when at most three characters remain in the window. When a
            // non-matching group stopped the loop earlier, the block ends at that group boundary.
            if (dnaIndex + 3 >= dnaEnd)
            {
                int extendedBitmask = ((blockFlag & UppercaseBit) != 0) ? UpperExtendedMask : LowerExtendedMask;

                while (dnaIndex + 2 <= dnaEnd)
                {
                    int code0 = table[dna[dnaIndex]];
                    int code1 = table[dna[dnaIndex + 1]];
                    int flagBitmask = ((code0 | code1) >> FlagShift);
                    // Pairs and the last single character are accepted by case alone, so a
                    // trailing "ac" stays in a lowercase extended block, while any character of
                    // the other case ends it.
                    if ((flagBitmask & extendedBitmask) != flagBitmask)
                    {
                        break;
                    }

                    binary[binaryStart2] = (byte)(code0 | (code1 << 4));
                    dnaIndex += 2;
                    binaryStart2++;
                }

                if (dnaIndex < dnaEnd)
                {
                    int code = table[dna[dnaIndex]];
                    int flagBitmask = (code >> FlagShift);
                    if ((flagBitmask & extendedBitmask) == flagBitmask)
                    {
                        // An odd last character gets a byte of its own, with its code in the low
                        // nibble and the high nibble zero. DecodeExtendedBlock reads only the low
                        // nibble there.
                        binary[binaryStart2] = (byte)code;
                        dnaIndex++;
                    }
                }
            }

            return dnaIndex - dnaStart;
        }

        /// <summary>
        /// Copies raw bytes unchanged, eight bits per character, so this is the only block type
        /// that keeps every byte value. Groups of four are taken while each group mixes cases. Once
        /// fewer than four characters remain, all of them are copied whatever their case; but if a
        /// group without mixed case stops the loop with four or more left, the block ends at that
        /// group.
        /// </summary>
        private static int EncodeMixedcaseBlock(int flag, byte[] dna, int dnaStart, int dnaLength, byte[] binary, int binaryStart)
        {
            int binaryStart2 = binaryStart + 2;
            int dnaIndex = dnaStart;
            int[] encodingTable = EncodingTable;

            while (dnaLength >= 4)
            {
                int byte0 = dna[dnaIndex];
                int byte1 = dna[dnaIndex + 1];
                int byte2 = dna[dnaIndex + 2];
                int byte3 = dna[dnaIndex + 3];

                int code0 = encodingTable[byte0];
                int code1 = encodingTable[byte1];
                int code2 = encodingTable[byte2];
                int code3 = encodingTable[byte3];

                int flagBitmask = (code0 | code1 | code2 | code3) >> FlagShift;
                if ((flagBitmask & CaseMask) != CaseMask)
                {
                    break;
                }

                binary[binaryStart2] = (byte)byte0;
                binary[binaryStart2 + 1] = (byte)byte1;
                binary[binaryStart2 + 2] = (byte)byte2;
                binary[binaryStart2 + 3] = (byte)byte3;
                dnaLength -= 4;
                dnaIndex += 4;
                binaryStart2 += 4;
            }

            if (dnaLength < 4)
            {
                // leftover
                while (dnaLength > 0)
                {
                    binary[binaryStart2++] = dna[dnaIndex++];
                    dnaLength--;
                }
            }

            return dnaIndex - dnaStart;
        }

        /// <summary>
        /// A little-endian 16-bit header: the low 12 bits hold the character count and the high 4
        /// bits the type. Example: an UpperAcgt block of 100 characters gives 100 | 1 &lt;&lt; 12 =
        /// 0x1064, stored as 0x64 and then 0x10.
        /// </summary>
        private static void EncodeHeader(byte[] binary, int binaryStart, BlockType blockType, int blockLength)
        {
            int header = blockLength | ((int)blockType << 12);
            binary[binaryStart] = (byte)header;
            binary[binaryStart + 1] = (byte)(header >> 8);
        }

        /// <summary>
        /// Decode a block of binary data into DNA.
        /// </summary>
        /// <param name="binary">The input binary data.</param>
        /// <param name="binaryStart">The index to start reading from in the binary data.</param>
        /// <param name="binaryLength">The number of remaining bytes to process.</param>
        /// <param name="dna">The array of DNA chars to decode into.</param>
        /// <param name="dnaStart">The index to begin writing to in the DNA array.</param>
        public static int Decode(byte[] binary, int binaryStart, int binaryLength, byte[] dna, int dnaStart)
        {
            if (dna == null)
            {
                throw new ArgumentNullException("dna");
            }
            if (binary == null)
            {
                throw new ArgumentNullException("binary");
            }
            if (dnaStart < 0 || dnaStart >= dna.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(dnaStart));
            }
            if (binaryStart < 0 || binaryStart >= binary.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(binaryStart));
            }
            if (binaryLength <= 0 || binaryStart + binaryLength > binary.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(binaryLength));
            }

            int dnaStarted = dnaStart;

            // Block sizes come from the headers, so binaryLength must cover whole blocks. A
            // partial trailing header or block makes DecodeHeader or DecodeBlock throw
            // InvalidDataException.
            while (binaryLength > 0)
            {
                BlockInfo info = DecodeBlock(binary, binaryStart, binaryLength, dna, dnaStart);
                dnaStart += info.DnaLength;
                binaryStart += info.BinaryLength;
                binaryLength -= info.BinaryLength;
            }

            // Total characters written across all blocks.
            return dnaStart - dnaStarted;
        }

        private static BlockInfo DecodeBlock(byte[] binary, int binaryStart, int binaryLength, byte[] dna, int dnaStart)
        {
            BlockInfo info = DecodeHeader(binary, binaryStart, binaryLength);

            // Both limits are checked before any byte of the block is written.
            if (info.BinaryLength > binaryLength)
            {
                throw new System.IO.InvalidDataException("Invalid compressed stream (truncated block)");
            }
            if (info.DnaLength > dna.Length - dnaStart)
            {
                throw new ArgumentException("Output array is too small", nameof(dna));
            }

            switch (info.BlockType)
            {
                case BlockType.LowerAcgt:
                case BlockType.UpperAcgt:
                    DecodeAcgtBlock(info.BlockType, binary, binaryStart, dna, dnaStart, info.DnaLength);
                    break;
                case BlockType.LowerN:
                case BlockType.UpperN:
                case BlockType.Dot:
                    DecodeUniformBlock(info.BlockType, binary, binaryStart, dna, dnaStart, info.DnaLength);
                    break;
                case BlockType.LowerExtended:
                case BlockType.UpperExtended:
                    DecodeExtendedBlock(info.BlockType, binary, binaryStart, dna, dnaStart, info.DnaLength);
                    break;
                case BlockType.Mixedcase:
                    DecodeMixedcaseBlock(info.BlockType, binary, binaryStart, dna, dnaStart, info.DnaLength);
                    break;
                // Reached for header types 5 to 12, which no encoder produces.
                default:
                    throw new System.IO.InvalidDataException("Invalid compressed stream (unknown block type)");
            }

            return info;
        }

        /// <summary>
        /// Recomputes the block's byte size from its type and count exactly as EncodeBlock does, so
        /// the stream carries no separate size field. The incoming binaryLength is used only for
        /// the truncation check and is then reused for the result.
        /// </summary>
        private static BlockInfo DecodeHeader(byte[] binary, int binaryStart, int binaryLength)
        {
            if (binaryLength < HeaderLength)
            {
                throw new System.IO.InvalidDataException("Invalid compressed DNA (truncated block header)");
            }

            int header = binary[binaryStart] | (binary[binaryStart + 1] << 8);
            // The 16-bit header shifted right by 12 is always 0 to 15, a valid BitsPerCharTable
            // index even for unsupported types.
            BlockType blockType = (BlockType)(header >> 12);
            int dnaLength = header & 0x0FFF;

            int charBitLength = BitsPerCharTable[(int)blockType];
            binaryLength = (((dnaLength * charBitLength) + 7) / 8) + HeaderLength;

            return new BlockInfo
            {
                BlockType = blockType,
                DnaLength = dnaLength,
                BinaryLength = binaryLength,
            };
        }

        private static void DecodeAcgtBlock(BlockType blockType, byte[] binary, int binaryStart, byte[] dna, int dnaStart, int dnaLength)
        {
            int binaryStart2 = binaryStart + 2;
            int dnaIndex = dnaStart;

            Quartet[] decodeTable = (blockType == BlockType.UpperAcgt) ? UpperAcgtDecodeTable : LowerAcgtDecodeTable;

            while (dnaLength >= 4)
            {
                Quartet decode0 = decodeTable[binary[binaryStart2]];
                dna[dnaIndex] = decode0.Item0;
                dna[dnaIndex + 1] = decode0.Item1;
                dna[dnaIndex + 2] = decode0.Item2;
                dna[dnaIndex + 3] = decode0.Item3;
                dnaLength -= 4;
                dnaIndex += 4;
                binaryStart2++;
            }

            // The final byte holds 1 to 3 characters in its low fields; the unused higher fields
            // are ignored.
            if (dnaLength > 0)
            {
                Quartet decode = decodeTable[binary[binaryStart2]];
                dna[dnaIndex] = decode.Item0;
                if (dnaLength > 1)
                {
                    dna[dnaIndex + 1] = decode.Item1;
                }
                if (dnaLength > 2)
                {
                    dna[dnaIndex + 2] = decode.Item2;
                }
            }
        }

        /// <summary>
        /// Reads no payload bytes; the block type alone decides the repeated character, and any
        /// type other than the two N types fills with '.'.
        /// </summary>
        private static void DecodeUniformBlock(BlockType blockType, byte[] binary, int binaryStart, byte[] dna, int dnaStart, int dnaLength)
        {
            byte chUniform;
            if (blockType == BlockType.UpperN)
            {
                chUniform = (byte)'N';
            }
            else if (blockType == BlockType.LowerN)
            {
                chUniform = (byte)'n';
            }
            else
            {
                chUniform = (byte)'.';
            }

            int dnaIndex = dnaStart;
            while (dnaLength >= 4)
            {
                dna[dnaIndex] = chUniform;
                dna[dnaIndex + 1] = chUniform;
                dna[dnaIndex + 2] = chUniform;
                dna[dnaIndex + 3] = chUniform;
                dnaIndex += 4;
                dnaLength -= 4;
            }

            if (dnaLength >= 2)
            {
                dna[dnaIndex] = chUniform;
                dna[dnaIndex + 1] = chUniform;
                dnaIndex += 2;
                dnaLength -= 2;
            }

            if (dnaLength > 0)
            {
                dna[dnaIndex] = chUniform;
            }
        }

        private static void DecodeExtendedBlock(BlockType blockType, byte[] binary, int binaryStart, byte[] dna, int dnaStart, int dnaLength)
        {
            int binaryStart2 = binaryStart + 2;
            int dnaIndex = dnaStart;

            Duet[] decodeTable = (blockType == BlockType.UpperExtended) ? UpperExtendedDecodeTable : LowerExtendedDecodeTable;

            while (dnaLength >= 4)
            {
                Duet decode0 = decodeTable[binary[binaryStart2]];
                Duet decode1 = decodeTable[binary[binaryStart2 + 1]];
                dna[dnaIndex] = decode0.Item0;
                dna[dnaIndex + 1] = decode0.Item1;
                dna[dnaIndex + 2] = decode1.Item0;
                dna[dnaIndex + 3] = decode1.Item1;
                dnaLength -= 4;
                dnaIndex += 4;
                binaryStart2 += 2;
            }

            // At most three characters are left here: a pair from one byte, then possibly a single
            // character from the low nibble of the next byte.
            if (dnaLength >= 2)
            {
                Duet decode = decodeTable[binary[binaryStart2]];
                dna[dnaIndex] = decode.Item0;
                dna[dnaIndex + 1] = decode.Item1;
                dnaLength -= 2;
                dnaIndex += 2;
                binaryStart2++;
            }

            if (dnaLength > 0)
            {
                Duet decode = decodeTable[binary[binaryStart2]];
                dna[dnaIndex] = decode.Item0;
            }
        }

        /// <summary>
        /// Payload bytes are the original characters, copied one for one; the type parameter is not
        /// needed.
        /// </summary>
        private static void DecodeMixedcaseBlock(BlockType blockType, byte[] binary, int binaryStart, byte[] dna, int dnaStart, int dnaLength)
        {
            int binaryStart2 = binaryStart + 2;
            int dnaIndex = dnaStart;

            while (dnaLength >= 2)
            {
                dna[dnaIndex] = binary[binaryStart2];
                dna[dnaIndex + 1] = binary[binaryStart2 + 1];
                dnaLength -= 2;
                dnaIndex += 2;
                binaryStart2 += 2;
            }

            if (dnaLength > 0)
            {
                dna[dnaIndex] = binary[binaryStart2];
            }
        }
    }
}
