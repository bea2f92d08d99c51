/*
 * Packs one SNP call into a position and a single byte. The low six bits index a pair of alleles
 * as var1Index * 7 + var2Index, where the second allele may be the null marker. Bit 0x40 marks a
 * reference call and bit 0x80 marks a shown call. Static lookup tables built once turn characters
 * into allele indexes and turn packed indexes back into the two allele characters.
 */
using Qualara.Common;
using NorveRel.Tiles;
using System;

namespace NorveRel.VCF
{
    public struct SnpModelSlim : INucData, IEquatable<SnpModelSlim>
    {
        public const char NULL_CHAR = 'n';
        public const byte NULL_BYTE = (byte)NULL_CHAR;

        public enum ZygosityType
        {
            Homo = 0,
            Hetero = 1
        }

        /// <summary>
        /// Both tables are filled only for indexes 0 to 41, that is 6 first-allele values times 7
        /// second-allele values, which fits the six-bit index mask.
        /// </summary>
        static readonly char[] POSSIBLE_VAR1_VALUES = new char[256];
        static readonly char[] POSSIBLE_VAR2_VALUES = new char[256];
        static readonly char[] NUCS = new char[] { 'a', 'c', 'g', 't', '-', '+', 'n' };

        private const int NVAR1_VALUES = 6;//a,c,g,t,-,+
        private const int NVAR2_VALUES = 7;//a,c,g,t,-,+, null

        /// <summary>
        /// Characters not set in this table keep index 0, the same as 'a'.
        /// </summary>
        static readonly byte[] NUC_IND = new byte[256];

        private const byte REFERENCE_MASK = 0x40;
        private const byte NOT_REFERENCE_MASK = 0xBF;

        private const byte SHOW_MASK = 0x80;
        private const byte NOT_SHOW_MASK = 0x7F;

        private const byte INDEX_MASK = 0x3F;

        public readonly byte NucByte;
        public readonly int _pos;

        static SnpModelSlim()
        {
            NUC_IND['a'] = 0;
            NUC_IND['c'] = 1;
            NUC_IND['g'] = 2;
            NUC_IND['t'] = 3;
            NUC_IND['-'] = 4;
            NUC_IND['+'] = 5;
            NUC_IND['n'] = 6;
            unchecked
            {
                // Index ind = i * 7 + j maps back to NUCS[i] and NUCS[j]; index 17 gives 'g' and
                // 't'.
                var ind = 0;
                for (var i = 0; i < NVAR1_VALUES; ++i)
                    for (var j = 0; j < NVAR2_VALUES; ++j)
                    {
                        POSSIBLE_VAR1_VALUES[ind] = NUCS[i];
                        POSSIBLE_VAR2_VALUES[ind++] = NUCS[j];
                    }
            }
        }

        public char Var1 { get => POSSIBLE_VAR1_VALUES[NucByte & INDEX_MASK]; }
        public char? Var2
        {
            get
            {
                var val = POSSIBLE_VAR2_VALUES[NucByte & INDEX_MASK];
                // The null marker 'n' in the second slot means no second allele, which also makes
                // Zygosity Homo.
                return val == NULL_CHAR ? null : val;
            }
        }

        public ZygosityType Zygosity => Var2 == null ? ZygosityType.Homo : ZygosityType.Hetero;

        public bool IsReference { get => (NucByte & REFERENCE_MASK) > 0; }
        public bool IsShown { get => (NucByte & SHOW_MASK) > 0; }
        public int Pos { get => _pos; }

        /// <summary>
        /// Alleles are lowercased before lookup; 'G' and 'T' give 2 * 7 + 3 = 17, and adding the
        /// shown bit makes 0x91; isRef also sets 0x40.
        /// </summary>
        public SnpModelSlim(int pos, char var1, char? var2, bool isRef = false)
        {
            if (var2 == null)
                NucByte = (byte)(NUC_IND[char.ToLower(var1)] * NVAR2_VALUES + NUC_IND[NULL_BYTE] | SHOW_MASK);
            else
                NucByte = (byte)(NUC_IND[char.ToLower(var1)] * NVAR2_VALUES + NUC_IND[char.ToLower(var2.Value)] | SHOW_MASK);
            if (isRef) NucByte = (byte)(NucByte | REFERENCE_MASK);
            _pos = pos;
        }
        /// <summary>
        /// A second-allele byte of '0' is stored as the null marker; this overload always sets the
        /// shown bit and never the reference bit.
        /// </summary>
        public SnpModelSlim(int pos, byte var1, byte var2)
        {
            unchecked
            {
                var var1low = QualaraUtil.ToLowerByte(var1);
                if (var2 == (byte)'0')
                {
                    NucByte = (byte)(NUC_IND[var1low] * NVAR2_VALUES + NUC_IND[NULL_BYTE] | SHOW_MASK);
                }
                else
                {
                    NucByte = (byte)(NUC_IND[var1low] * NVAR2_VALUES + NUC_IND[QualaraUtil.ToLowerByte(var2)] | SHOW_MASK);
                }
                _pos = pos;
            }
        }

        /// <summary>
        /// Takes an already packed byte as is, keeping its reference and shown bits.
        /// </summary>
        public SnpModelSlim(int pos, byte nucByte)
        {
            this.NucByte = nucByte;
            _pos = pos;
        }

        public bool Equals(SnpModelSlim other)
        {
            return NucByte == other.NucByte && _pos == other._pos;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is SnpModelSlim && Equals((SnpModelSlim)obj);
        }

        /// <summary>
        /// Shifting the position past the eight bits of NucByte keeps both in the hash; position 5
        /// with byte 0x91 gives 1425.
        /// </summary>
        public override int GetHashCode()
        {
            return _pos << 8 | NucByte;
        }

        public override string ToString()
        {
            return $"[{_pos}: {Var1}/{Var2}]";
        }
    }
}
