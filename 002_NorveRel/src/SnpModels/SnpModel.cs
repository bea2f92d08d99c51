/*
 * Packs a SNP call into four bytes plus a position. NucByte holds up to four two-bit allele
 * indices. Flags holds shown, indel, dosage, ploidy and color bits. RefByte holds the reference
 * index, reference-first-character bits, phase bits and the old-diploid-format bit, while
 * NucByteDiploid holds an older two-allele encoding. The static constructor fills the lookup
 * tables that getters use to turn bits into characters, and most getters branch on
 * IsOldDiploidFormat to pick an encoding. Equality and hashing cover all four bytes and Pos.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using EvvoLia.Sequence;
using Qualara.Common;
using NorveRel.Tiles;

namespace NorveRel.SnpModels
{
    public struct SnpModel : INucData, IEquatable<SnpModel>
    {
        public const char NULL_CHAR = 'n';
        public const char REF_CHAR = 'r';

        public const char INDELS_REPRESENTER = '*';

        public const char ALLELES_SEPA = '/';

        public const char ALLELES_PHASE_SEPA = '|';

        public const char REF_SEPA = ':';

        public static Brush COLOR_REF = Brushes.Blue;

        public static Brush COLOR_ALLELE_AS_REF = Brushes.Black;

        public static Brush COLOR_ALLELE_AGAINST_REF = Brushes.Red;

        /// <summary>
        /// Hides the 0-based Pos from property grids; Pos1, shown under the name "Pos", is 1-based.
        /// </summary>
        [Browsable(false)]
        public int Pos { get; private set; }

        /// <summary>
        /// Allele 1 sits in bits 7-6, allele 2 in 5-4, allele 3 in 3-2 and allele 4 in 1-0, each as
        /// an index into nucs.
        /// </summary>
        public byte NucByte { get; private set; }

        /// <summary>
        /// Old diploid encoding: bits 5-0 index possibleVar1Values and possibleVar2Values, bit 6
        /// marks reference, and bit 7 mirrors IsShown.
        /// </summary>
        public byte NucByteDiploid { get; private set; }

        /// <summary>
        /// Bit 7 is shown, bit 6 indel, bits 5-4 dosage, bits 3-2 ploidy minus one, and bits 1-0
        /// color type.
        /// </summary>
        public byte Flags { get; private set; }

        /// <summary>
        /// Bit 7 is old diploid format, bit 6 phased, bit 5 phase A, bits 4-3 the reference first
        /// character, and bits 2-0 the reference index.
        /// </summary>
        public byte RefByte { get; private set; }

        #region PRIVATE

        /// <summary>
        /// Characters not set in the static constructor map to 0, the index of 'a'.
        /// </summary>
        private static readonly byte[] nucInd = new byte[256];

        /// <summary>
        /// Only indices 0-3 fit a two-bit allele field, so 'r' is reachable only through the
        /// reference index.
        /// </summary>
        private static readonly char[] nucs = new char[5] { 'a', 'c', 'g', 't', 'r' };

        /// <summary>
        /// possibleVar1Values and possibleVar2Values are parallel: entry i*7+j gives nucsDiploid[i]
        /// and nucsDiploid[j], so one six-bit index yields both diploid alleles.
        /// </summary>
        private static readonly char[] possibleVar1Values = new char[256];

        private static readonly char[] possibleVar2Values = new char[256];

        private const int NVAR1_VALUES = 6;

        private const int NVAR2_VALUES = 7;

        private static readonly char[] nucsDiploid = new char[NVAR1_VALUES + 1] { 'a', 'c', 'g', 't', '-', '+', 'n' };

        private static readonly byte[] nucIndDiploid = new byte[256];

        static SnpModel()
        {
            nucInd['a'] = 0x00;
            nucInd['c'] = 0x01;
            nucInd['g'] = 0x02;
            nucInd['t'] = 0x03;
            nucInd['r'] = 0x04;

            nucIndDiploid['a'] = 0x00;
            nucIndDiploid['c'] = 0x01;
            nucIndDiploid['g'] = 0x02;
            nucIndDiploid['t'] = 0x03;
            nucIndDiploid['-'] = 0x04;
            nucIndDiploid['+'] = 0x05;
            nucIndDiploid['n'] = 0x06;

            // Fills 6 * 7 = 42 entries, with a stride of 7 matching the NVAR1_VALUES + 1
            // multiplier used when packing. 'c' and 'g' pack to 1 * 7 + 2 = 9, and entry 9 holds
            // 'c' and 'g'.
            int index = 0;
            for (int i = 0; i < (NVAR1_VALUES); i++)
                for (int j = 0; j < (NVAR2_VALUES); j++)
                {
                    possibleVar1Values[index] = nucsDiploid[i];
                    possibleVar2Values[index] = nucsDiploid[j];
                    index++;
                }
        }

        private const byte SHOW_MASK = 0x80;
        private const byte NOT_SHOW_MASK = 0x7f;
        private const byte INDEL_MASK = 0x40;
        private const byte NOT_INDEL_MASK = 0xbf;
        private const byte DOSAGE_MASK = 0x30;
        private const byte NOT_DOSAGE_MASK = 0xCF;
        private const byte PLOID_MASK = 12;
        private const byte NOT_PLOID_MASK = 243;
        private const byte COLOR_MASK = 0x03;
        private const byte NOT_COLOR_MASK = 0xFC;

        private const byte INDEX_MASK = 0x3F;

        private const byte DIPFORMAT_MASK = 0x80;
        private const byte NOT_DIPFORMAT_MASK = 0x7F;
        private const byte PHASED_MASK = 0x40;
        private const byte NOT_PHASED_MASK = 0xBF;

        private const byte PHASE_A_MASK = 32;
        private const byte NOT_PHASE_A_MASK = 0xDF;
        private const byte REFERENCE_MASK = 0x40;
        private const byte NOT_REFERENCE_MASK = 0xBF;
        private const byte REFERENCE_FIRST_CHAR_MASK = 0x18;
        private const byte NOT_REFERENCE_FIRST_CHAR_MASK = 0xE7;

        #endregion

        #region PUBLIC PROPERTIES

        public bool IsValid
        {
            get { return Pos != -1; }
        }

        public bool IsOldDiploidFormat
        {
            get { return (RefByte & DIPFORMAT_MASK) > 0; }
            set
            {
                if (value)
                    RefByte |= DIPFORMAT_MASK;
                else
                    RefByte &= NOT_DIPFORMAT_MASK;
            }
        }

        /// <summary>
        /// In the old format the reference bit in NucByteDiploid decides; otherwise a Reference
        /// dosage does. Setting true marks both, but setting false clears only the diploid bit and
        /// leaves Dosage unchanged.
        /// </summary>
        public bool IsReference
        {
            get
            {
                if (IsOldDiploidFormat)
                    return (NucByteDiploid & REFERENCE_MASK) > 0;
                else
                    return Dosage == DosageType.Reference;
            }
            set
            {
                if (value)
                {
                    NucByteDiploid |= REFERENCE_MASK;
                    Dosage = DosageType.Reference;
                }
                else NucByteDiploid &= NOT_REFERENCE_MASK;
            }
        }

        public bool IsAntiReference
        {
            get { return Dosage == DosageType.AntiReferenceAndSame || Dosage == DosageType.AntiReference; }
        }

        [DisplayName("Pos")]
        public int Pos1 => Pos + 1;

        /// <summary>
        /// The old format returns two nucsDiploid indices, repeating Var1 when Var2 is NULL_CHAR.
        /// Otherwise it returns PloidFormat nucs indices read from the top of NucByte. a, c, g and
        /// t use 0-3 in both tables, so RecalculateDosage can compare the indices with RefIndex.
        /// </summary>
        public int[] VariablesIndex
        {
            get
            {
                if (IsOldDiploidFormat)
                {
                    if (Var2Dip == NULL_CHAR)
                        return new int[] { nucIndDiploid[Var1Dip], nucIndDiploid[Var1Dip] };
                    return new int[] { nucIndDiploid[Var1Dip], nucIndDiploid[Var2Dip] };
                }

                var res = new List<int>();
                res.Add((NucByte >> 6) & 0x3);
                if (PloidFormat > 1)
                    res.Add((NucByte >> 4) & 0x3);
                if (PloidFormat > 2)
                    res.Add((NucByte >> 2) & 0x3);
                if (PloidFormat > 3)
                    res.Add(NucByte & 0x3);
                return res.ToArray();
            }
        }

        public char[] VariablesChar
        {
            get
            {
                if (IsOldDiploidFormat)
                {
                    if (Var2Dip == NULL_CHAR)
                        return new char[] { Var1Dip, Var1Dip };
                    return new char[] { Var1Dip, Var2Dip };
                }

                var res = new List<char>();
                foreach (int ind in VariablesIndex)
                {
                    res.Add(nucs[ind]);
                }

                return res.ToArray();
            }
        }

        /// <summary>
        /// Lowercases the character and looks it up in nucInd, where an unknown letter gives 0, the
        /// index of 'a'.
        /// </summary>
        public char Ref
        {
            get { return nucs[RefIndex]; }
            set { RefIndex = nucInd[char.ToLower(value)]; }
        }

        public byte RefIndex
        {
            get { return (byte)(RefByte & 0x7); }
            set { RefByte |= value; }
        }

        /// <summary>
        /// Reads bits 4-3 as a nucs index, so only a, c, g or t can come back.
        /// </summary>
        public char GetRefFirstChar
        {
            get { return nucs[(RefByte & REFERENCE_FIRST_CHAR_MASK) >> 3]; }
        }

        /// <summary>
        /// Clears bits 4-3, then stores the low two bits of value there; higher bits of value are
        /// dropped.
        /// </summary>
        public byte SetRefFirstChar
        {
            set
            {
                RefByte &= NOT_REFERENCE_FIRST_CHAR_MASK;
                RefByte |= (byte)((value & 0x3) << 3);
            }
        }

        /// <summary>
        /// In the old format, Var1 and Var2 read the diploid tables; otherwise they read the top
        /// two allele fields of NucByte.
        /// </summary>
        public char Var1
        {
            get
            {
                if (IsOldDiploidFormat)
                    return Var1Dip;
                int ind = NucByte >> 6;
                return nucs[ind & 0x3];
            }
        }

        public char Var2
        {
            get
            {
                if (IsOldDiploidFormat)
                    return Var2Dip;

                int ind = NucByte >> 4;
                return nucs[ind & 0x3];
            }
        }

        /// <summary>
        /// Var3 and Var4 always read NucByte and ignore PloidFormat, so unused fields read as 'a'.
        /// </summary>
        public char Var3
        {
            get
            {
                int ind = NucByte >> 2;
                return nucs[ind & 0x3];
            }
        }

        public char Var4 => nucs[NucByte & 0x3];

        /// <summary>
        /// Var1Dip and Var2Dip mask off the reference bit and the shown bit, keeping only the
        /// six-bit table index.
        /// </summary>
        private char Var1Dip
        {
            get
            {
                return possibleVar1Values[NucByteDiploid & 0x3F];
            }
        }

        private char Var2Dip
        {
            get
            {
                return possibleVar2Values[NucByteDiploid & 0x3F];
            }
        }

        /// <summary>
        /// Old format: a '-' allele yields the other allele, a NULL_CHAR second allele yields Var1,
        /// and otherwise both go to Dna.MakeWild. New format: a reference indel shows the reference
        /// first character and any other indel shows INDELS_REPRESENTER.
        /// </summary>
        public char WildNuc
        {
            get
            {
                if (IsOldDiploidFormat)
                {
                    if (Var2 != NULL_CHAR)
                    {
                        if (Var1 == '-')
                            return Var2;
                        if (Var2 == '-')
                            return Var1;
                        return Dna.MakeWild(VariablesChar);
                    }
                    return Var1;
                }

                if (IsIndel)
                {
                    if (IsReference)
                        return GetRefFirstChar;
                    return INDELS_REPRESENTER;
                }

                return Dna.MakeWild(VariablesChar);
            }
        }

        /// <summary>
        /// Phased models (when considerPhased), Reference models and AntiReferenceAndSame models
        /// return Var1 directly. Otherwise each allele is counted and ArgMax picks the most
        /// frequent, so a, a, g, t gives 'a'.
        /// </summary>
        private char GetHighestDosageAllele(bool considerPhased)
        {
            if ((considerPhased && IsPhased) ||
                Dosage == DosageType.Reference || Dosage == DosageType.AntiReferenceAndSame)
                return Var1;
            var variables = new Dictionary<char, int>();
            foreach (var va in VariablesChar)
            {
                if (variables.ContainsKey(va))
                    variables[va]++;
                else
                    variables[va] = 1;
            }
            var res = variables.ArgMax(v => v.Value);
            return res.Key;
        }

        /// <summary>
        /// Returns the first position in VariablesChar that holds the chosen allele, or 0 if none
        /// matches; with g, a, a, t and 'a' chosen, the index is 1.
        /// </summary>
        public byte GetHighestDosageAlleleIndex(bool considerPhased = true)
        {
            char allele = GetHighestDosageAllele(considerPhased);

            for (byte i = 0; i < VariablesChar.Length; i++)
            {
                if (allele == VariablesChar[i])
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Setting writes bit 7 of both Flags and NucByteDiploid; reading uses Flags only.
        /// </summary>
        public bool IsShown
        {
            get { return ((Flags & SHOW_MASK) > 0); }
            set
            {
                if (value)
                {
                    Flags |= SHOW_MASK;
                    NucByteDiploid |= SHOW_MASK;
                }
                else
                {
                    Flags &= NOT_SHOW_MASK;
                    NucByteDiploid &= NOT_SHOW_MASK;
                }
            }
        }

        public bool IsIndel
        {
            get { return (Flags & INDEL_MASK) > 0; }
            set
            {
                if (value)
                    Flags |= INDEL_MASK;
                else
                    Flags &= NOT_INDEL_MASK;
            }
        }

        public DosageType Dosage
        {
            get { return (DosageType)((Flags & DOSAGE_MASK) >> 4); }
            set
            {
                Flags &= NOT_DOSAGE_MASK;
                byte val = (byte)((byte)value << 4);
                Flags |= val;
            }
        }

        /// <summary>
        /// Stored as the count minus one in bits 3-2, so valid counts are 1-4; 4 is written as 3
        /// &lt;&lt; 2 = 0x0C. A zeroed Flags reads as ploidy 1.
        /// </summary>
        public int PloidFormat
        {
            get { return ((Flags & PLOID_MASK) >> 2) + 1; }
            set
            {
                Flags &= NOT_PLOID_MASK;
                byte val = (byte)(value - 1);
                val = (byte)(val << 2);
                Flags |= val;
            }
        }

        /// <summary>
        /// Expects 0-3; the setter clears the two color bits, then ORs value in.
        /// </summary>
        public byte ColorType
        {
            get { return (byte)(Flags & COLOR_MASK); }
            set
            {
                Flags &= NOT_COLOR_MASK;
                Flags |= value;
            }
        }

        /// <summary>
        /// Bit 6 of RefByte says the SNP is phased and bit 5 selects phase A over B. NotPhased
        /// clears only bit 6, and the getter ignores bit 5 while bit 6 is clear.
        /// </summary>
        public PhaseType Phase
        {
            get
            {
                if ((RefByte & PHASED_MASK) != 0)
                {
                    if ((RefByte & PHASE_A_MASK) > 0)
                        return PhaseType.PhaseA;

                    return PhaseType.PhaseB;
                }

                return PhaseType.NotPhased;
            }
            set
            {
                switch (value)
                {
                    case PhaseType.PhaseA:
                        RefByte |= PHASED_MASK;
                        RefByte |= PHASE_A_MASK;
                        break;
                    case PhaseType.PhaseB:
                        RefByte |= PHASED_MASK;
                        RefByte &= NOT_PHASE_A_MASK;
                        break;
                    default:
                        RefByte &= NOT_PHASED_MASK;
                        break;
                }
            }
        }

        public bool IsPhased => (Phase != PhaseType.NotPhased);

        #endregion

        /// <summary>
        /// Values fill the two-bit dosage field. AntiReferenceAndSame is also what a model reads
        /// before any dosage is set, since Flags starts at 0.
        /// </summary>
        public enum DosageType : byte
        {
            AntiReferenceAndSame = 0,
            AntiReference = 1,
            Mix = 2,
            Reference = 3
        }

        public enum PhaseType : byte
        {
            NotPhased = 0,
            PhaseA = 1,
            PhaseB = 2
        }

        #region CONSTRUCTORS

        /// <summary>
        /// Delegates with NULL_CHAR as the only allele, so ploidy is 1 and no reference is set.
        /// </summary>
        public SnpModel(int pos) : this(pos, NULL_CHAR)
        {
        }

        /// <summary>
        /// Turns nucs indices into characters and delegates; a missing index becomes NULL_CHAR,
        /// which ends the allele list or skips the reference.
        /// </summary>
        public SnpModel(int pos, byte var1, byte? var2, byte? var3, byte? var4, byte? @ref) :
            this(pos, nucs[var1.ToLowerByte()], var2.HasValue ? nucs[var2.Value] : NULL_CHAR,
            var3.HasValue ? nucs[var3.Value] : NULL_CHAR, var4.HasValue ? nucs[var4.Value] : NULL_CHAR,
            @ref.HasValue ? nucs[@ref.Value] : NULL_CHAR)
        {
        }

        /// <summary>
        /// A later allele is stored only when all earlier ones were, so the count matches the
        /// filled top bits. Dosage is computed after PloidFormat is set, so all alleles are
        /// counted.
        /// </summary>
        public SnpModel(int pos, char char1, char? char2 = null, char? char3 = null,
                char? char4 = null, char? @ref = null)
        {
            Pos = pos;
            Flags = 0;
            RefByte = 0;
            NucByteDiploid = 0;
            // char1 enters the low bits and each later step shifts left by two, so after three
            // shifts char1 sits in bits 7-6. 'c' then 'g' go 01, 0110, 011000, 01100000 = 0x60,
            // which reads back as Var1 'c' and Var2 'g'.
            NucByte = nucInd[char.ToLower(char1)];
            NucByte <<= 2;

            int nSnp = 1;
            if (char2.HasValue && char2 != NULL_CHAR)
            {
                nSnp++;
                NucByte |= nucInd[char.ToLower(char2.Value)];
            }

            NucByte <<= 2;
            if (nSnp > 1 && char3.HasValue && char3 != NULL_CHAR)
            {
                nSnp++;
                NucByte |= nucInd[char.ToLower(char3.Value)];
            }

            NucByte <<= 2;
            if (nSnp > 2 && char4.HasValue && char4 != NULL_CHAR)
            {
                nSnp++;
                NucByte |= nucInd[char.ToLower(char4.Value)];
            }

            // Without a reference, RefByte stays 0 and Dosage stays AntiReferenceAndSame.
            PloidFormat = nSnp;
            if (@ref.HasValue && @ref != NULL_CHAR)
            {
                Ref = @ref.Value;
                RecalculateDosage();
            }

            IsShown = true;
        }

        /// <summary>
        /// Packs the two alleles as the old diploid index var1 * 7 + var2, leaving the new-format
        /// fields at zero. The model is shown only when it uses the old format.
        /// </summary>
        public SnpModel(int pos, char var1, char var2, bool onlyDiploidFormat)
        {
            Pos = pos;
            Flags = 0;
            RefByte = 0;
            NucByte = 0;

            NucByteDiploid = (byte)((nucIndDiploid[char.ToLower(var1)] * (NVAR1_VALUES + 1)) +
                            nucIndDiploid[char.ToLower(var2)]);

            IsOldDiploidFormat = onlyDiploidFormat;
            IsShown = onlyDiploidFormat;
        }

        /// <summary>
        /// Loads a raw byte into one encoding. In the old format, dosage comes from the reference
        /// bit or from an absent second allele, and is Mix otherwise; in the new format, dosage and
        /// reference stay unset. PloidFormat comes from CountPloidy, whatever the byte holds.
        /// </summary>
        public SnpModel(int pos, byte nucByte, bool diploidFormat = false)
        {
            Pos = pos;
            Flags = 0;
            RefByte = 0;
            NucByte = 0;
            NucByteDiploid = 0;

            if (diploidFormat)
            {
                NucByteDiploid = nucByte;
                IsOldDiploidFormat = true;
                if (IsReference)
                    Dosage = DosageType.Reference;
                else if (Var2 == NULL_CHAR)
                    Dosage = DosageType.AntiReferenceAndSame;
                else
                    Dosage = DosageType.Mix;
            }
            else
            {
                NucByte = nucByte;
            }

            PloidFormat = CountPloidy();
            IsShown = true;
        }

        /// <summary>
        /// The match is case-sensitive against lowercase nucs, so 'A' falls back to 0 like any
        /// unknown character.
        /// </summary>
        public static int ConvertCharToIndex(char ch)
        {
            for (int i = 0; i < nucs.Length; i++)
            {
                char nuc = nucs[i];
                if (ch.Equals(nuc))
                    return i;
            }

            return 0; //0 ~ A
        }

        /// <summary>
        /// Counts the stored alleles equal to RefIndex and maps that count to a DosageType. With no
        /// reference copy, the model is AntiReferenceAndSame if every allele equals Var1, else
        /// AntiReference; alleles a and g with reference a give count 1 and Mix.
        /// </summary>
        private void RecalculateDosage()
        {
            int countRef = 0;
            foreach (var ind in VariablesIndex)
            {
                if (RefIndex == ind)
                    countRef++;
            }
            // With four alleles, two reference copies are a mix; in a diploid, two copies mean
            // homozygous reference.
            switch (countRef)
            {
                case 2:
                    Dosage = IsOldDiploidFormat || PloidFormat == 2 ? DosageType.Reference : DosageType.Mix;
                    break;
                case 4:
                    Dosage = DosageType.Reference;
                    break;
                case 1:
                case 3:
                    Dosage = DosageType.Mix;
                    break;
                default:
                    bool isSame = true;
                    foreach (var ch in VariablesChar)
                    {
                        if (ch != Var1)
                            isSame = false;
                    }
                    Dosage = isSame ? DosageType.AntiReferenceAndSame : DosageType.AntiReference;
                    break;
            }
        }

        /// <summary>
        /// Determines the number of chromosomes that can carry this SNP.
        /// </summary>
        /// <returns>Number of chromosomes that can carry this SNP.</returns>
        private int CountPloidy()
        {
            // Returns 4 for the packed NucByte layout and 2 for the old diploid layout.
            if (!IsOldDiploidFormat)
                return 4;
            else
                return 2;
        }

        #endregion

        #region EQUALS AND HASH

        /// <summary>
        /// Every stored byte counts, so models with the same alleles but different shown, color or
        /// phase bits are unequal.
        /// </summary>
        public bool Equals(SnpModel other)
        {
            return NucByte == other.NucByte && Flags == other.Flags && NucByteDiploid == other.NucByteDiploid &&
                   RefByte == other.RefByte && Pos == other.Pos;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return ReferenceEquals(this, obj) || (obj.GetType() == GetType()) && Equals((SnpModel)obj);
        }

        /// <summary>
        /// Mixes the same five fields that Equals compares, so equal models hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = NucByte.GetHashCode();
                hashCode = (hashCode * 397) ^ NucByteDiploid.GetHashCode();
                hashCode = (hashCode * 397) ^ Flags.GetHashCode();
                hashCode = (hashCode * 397) ^ RefByte.GetHashCode();
                hashCode = (hashCode * 397) ^ Pos;
                return hashCode;
            }
        }

        /// <summary>
        /// Uses the 0-based Pos: alleles c and g at position 9 give "[9: c/g]".
        /// </summary>
        public override string ToString()
        {
            return $"[{Pos}: " + string.Join("/", VariablesChar) + "]";
        }

        #endregion
    }
}
