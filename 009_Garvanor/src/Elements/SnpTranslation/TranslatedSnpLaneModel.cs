/*
 * Builds one sample's translated lane: it puts the sample's chosen SNP alleles onto a copy of the
 * reference transcript and groups phased SNPs into blocks. It then translates both the changed and
 * the reference sequence into protein strings with one letter per nucleotide, so both strings line
 * up column by column, and marks which SNPs are synonymous. SetSnps must run before
 * InitLetterPosArray, which builds the per-column drawing data and is reset to null by each
 * SetSnps. Allele choices are kept in SnpsIndexes: SetSnpsIndexes records a choice, and
 * UpdateSnpState re-runs SetSnps from the untouched reference so the choice reaches Sequence and
 * Protein. TransNuc packs one transcript nucleotide, its position and its flags into a small
 * struct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvvoLia.Sequence;
using NorveRel.SnpModels;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Collections.Generic;
using DevExpress.Data.Extensions;
using static NorveRel.SnpModels.SnpModel;
using Qualara.Db;

namespace Garvanor.Elements.SnpTranslation
{
    public class TranslatedSnpLaneModel
    {
        public const char STOP_CODON_SYMBOL = '*';
        public const char DELETION_SYMBOL = '-';
        public const char INSERTION_START_SYMBOL = '[';
        public const char INSERTION_END_SYMBOL = ']';

        /// <summary>
        /// Indel allele strings keyed by SNP position; each array is indexed by the SNP's
        /// VariablesIndex values.
        /// </summary>
        public Dictionary<int, ByteString[]> Indels;

        public readonly string Name;
        public readonly NumId LaneId;
        public readonly string FullName;
        public readonly SnpTranslationModel Parent;

        public TransNuc[] SeqArray { get; internal set; }
        public string Sequence { get; private set; }
        public List<TranslatedSnpModel> Snps { get; internal set; }
        /// <summary>
        /// Chosen allele index per SNP position. Entries survive SetSnps runs, so a choice made
        /// through SetSnpsIndexes is kept when UpdateSnpState rebuilds the lane.
        /// </summary>
        public Dictionary<int, int> SnpsIndexes { get; set; }

        public string Protein { get; internal set; }
        public TransNuc[] BaseSeqArray { get; private set; }
        public string BaseProtein { get; private set; }
        public string BaseDna { get; private set; }
        public LetterPos[] LetterPositions { get; private set; }
        public bool AddEllipsis { get; private set; }

        /// <summary>
        /// A lane built without SNPs shows the plain reference translation.
        /// </summary>
        public bool IsBaseProtein { get { return Snps == null; } }
        public bool AnnotIsDir { get { return Parent.AnnotIsDir; } }

        public TranslatedSnpLaneModel(SnpTranslationModel parent,
                                      string name,
                                      NumId laneId,
                                      string fullName = null)
        {
            Parent = parent;
            Name = name;
            LaneId = laneId;
            // A null or empty fullName falls back to name.
            FullName = string.IsNullOrEmpty(fullName) ? name : fullName;
            Indels = new Dictionary<int, ByteString[]>();
            SnpsIndexes = new Dictionary<int, int>();
        }

        /// <summary>
        /// When originalSnps is given, possibleSnpPositions must not be null, and indels must hold
        /// every indel SNP's position. Calling it again replaces all derived sequences and proteins
        /// but keeps SnpsIndexes and Indels entries.
        /// </summary>
        public void SetSnps(TransNuc[] refSequence,
                            IEnumerable<SnpModel> originalSnps = null,
                            Dictionary<int, ByteString[]> indels = null,
                            IEnumerable<int> possibleSnpPositions = null,
                            bool addEllipsis = false)
        {
            AddEllipsis = addEllipsis;
            // Two separate copies: alleles are written into SeqArray, while BaseSeqArray stays the
            // reference for comparison and for UpdateSnpState.
            SeqArray = new TransNuc[refSequence.Length];
            Array.Copy(refSequence, SeqArray, refSequence.Length);
            BaseSeqArray = new TransNuc[refSequence.Length];
            Array.Copy(refSequence, BaseSeqArray, refSequence.Length);
            if (originalSnps != null)
            {
                Snps = new List<TranslatedSnpModel>();
                var tsnps = originalSnps.Select(s => new TranslatedSnpModel(s)).ToList();

                PhaseType lastPhase = PhaseType.NotPhased;
                int lastPhaseStartSnpPos = -1;

                // First pass, in input order: consecutive phased SNPs at allowed positions that
                // share a phase get the position of the first one as PhasedSnpPosFirst. A change
                // of phase starts a new group, and a phased SNP at a position that is not allowed
                // ends the current group.
                foreach (var snp in tsnps)
                {
                    var isPosSnp = possibleSnpPositions.Contains(snp.Pos);
                    if (snp.Snp.IsPhased)
                    {
                        if (isPosSnp)
                        {
                            if (snp.Snp.Phase == lastPhase)
                                snp.PhasedSnpPosFirst = lastPhaseStartSnpPos;
                            else
                            {
                                snp.PhasedSnpPosFirst = lastPhaseStartSnpPos = snp.Pos;
                                lastPhase = snp.Snp.Phase;
                            }
                        }
                        else
                            lastPhase = PhaseType.NotPhased;
                    }

                    // Only SNPs at allowed positions that also occur in the transcript are kept.
                    if (isPosSnp && SeqArray.IndexesWhere(s => s.Pos == snp.Pos).Any())
                        Snps.Add(snp);
                }

                // Second pass runs backwards over phased SNPs. Group members take the current
                // phase and the group's last position. The first SNP of a group closes it, then
                // phase A and phase B swap for the next group. For example, groups A and B, read
                // from the end, get B = phase A and A = phase B. A lone first SNP that no later
                // member refers to gets PhasedSnpPosFirst 0, so it drops out of its group.
                lastPhase = PhaseType.NotPhased;
                var nextPosSnpPos = -1;
                var updatedPhasedSnps = new HashSet<int>();
                foreach (var snp in Snps.Where(s => s.IsPhased).Reverse())
                {
                    if (snp.Pos != snp.PhasedSnpPosFirst)
                    {
                        updatedPhasedSnps.Add(snp.PhasedSnpPosFirst);
                        if (lastPhase == PhaseType.NotPhased)
                            lastPhase = PhaseType.PhaseA;
                        if (nextPosSnpPos == -1)
                            nextPosSnpPos = snp.Pos;
                        snp.Phase = lastPhase;
                        snp.PhasedSnpPosLast = nextPosSnpPos;
                    }
                    else
                    if (!updatedPhasedSnps.Contains(snp.Pos))
                    {
                        snp.PhasedSnpPosFirst = 0;
                    }
                    else
                    {
                        snp.Phase = lastPhase;
                        lastPhase = lastPhase == PhaseType.PhaseA ? PhaseType.PhaseB : PhaseType.PhaseA;
                        snp.PhasedSnpPosLast = nextPosSnpPos;
                        nextPosSnpPos = -1;
                    }
                }

                foreach (var snp in Snps)
                {
                    if (!possibleSnpPositions.Contains(snp.Pos))
                        continue;

                    // TranscriptCoord is the first transcript index that carries this genomic
                    // position, and it also indexes Protein and LetterPositions.
                    int indexStart = SeqArray.IndexesWhere(s => s.Pos == snp.Pos).First();
                    snp.TranscriptCoord = indexStart;
                    int index;
                    // An allele choice already stored for this position is reused; otherwise the
                    // highest-dosage allele is chosen and stored.
                    if (!SnpsIndexes.Any() || !SnpsIndexes.TryGetValue(snp.Pos, out index))
                        SnpsIndexes[snp.Pos] = index = snp.AlleleIndex = snp.Snp.GetHighestDosageAlleleIndex(snp.IsPhased);
                    snp.AlleleIndex = index;
                    if (snp.IsIndel)
                        Indels[snp.Pos] = indels[snp.Pos];
                    // Indel alleles are looked up through VariablesIndex; SNV alleles come
                    // straight from VariablesChar. Both are lowercased and complemented on the
                    // reverse strand.
                    var alt = snp.IsIndel ? ConvertAlleleToString(Indels[snp.Pos][snp.Snp.VariablesIndex[index]]) : ConvertAlleleToString(snp.Snp.VariablesChar[index]);

                    // The allele overwrites transcript letters in place and the array length never
                    // changes. Forward: alt "acg" at index 5 writes indexes 5, 6, 7. Reverse: it
                    // writes 5, 4, 3. Letters past either end of the array are dropped.
                    for (int i = 0; i < alt.Length; i++)
                    {
                        if (AnnotIsDir)
                        {
                            if (indexStart + i < SeqArray.Length)
                                SeqArray[indexStart + i] = new TransNuc(SeqArray[indexStart + i].Pos, alt[i],
                                    SeqArray[indexStart + i].IsOddExon,
                                    !snp.IsHighDossageAlleleChecked);
                        }
                        else
                            if (indexStart - i >= 0)
                                SeqArray[indexStart - i] = new TransNuc(SeqArray[indexStart - i].Pos, alt[i],
                                    SeqArray[indexStart - i].IsOddExon,
                                    !snp.IsHighDossageAlleleChecked);
                    }
                }
            }
            else
                Snps = null;

            // Both strings have the same length as the transcript, so index i refers to the same
            // column in each.
            BaseDna = string.Join("", BaseSeqArray.Select(n => n.Nuc));
            Sequence = string.Join("", SeqArray.Select(n => n.Nuc));

            BaseProtein = CalculateProtein(BaseDna);
            Protein = CalculateProtein(Sequence);
            if (Snps != null)
            {
                Snps.ForEach(s => s.IsSynonymous = true);
                // A SNP counts as synonymous unless the amino acid at its TranscriptCoord differs
                // from the reference, or its coordinate lies beyond the protein string.
                Snps.Where(s => s.TranscriptCoord >= Protein.Length || Protein[s.TranscriptCoord] != BaseProtein[s.TranscriptCoord])
                .ForEach(s => s.IsSynonymous = false);
            }

            // Column data is dropped here and must be rebuilt by InitLetterPosArray.
            LetterPositions = null;
        }

        public void UpdateSnpState()
        {
            // Requires Snps to be non-null. It rebuilds from the reference using the current SNP
            // list, Indels and the stored allele choices.
            SetSnps(BaseSeqArray, Snps.Select(tsnp => tsnp.Snp), Indels, Snps.Select(tsnp => tsnp.Pos), AddEllipsis);
        }

        /// <summary>
        /// Returns one character per input character. Each letter of a complete codon gets that
        /// codon's amino acid, each '-' copies through, and an unfinished codon at the end becomes
        /// spaces. Example with amino acid X for "atg": "at-gcc" gives "XX-X" plus two spaces, six
        /// characters in all. Deletions do not count toward the three codon letters.
        /// </summary>
        private string CalculateProtein(string sequence)
        {
            var codonString = new StringBuilder();
            var sb = new StringBuilder();
            var tsb = new StringBuilder();
            for (var i = 0; i < sequence.Length; i++)
            {
                tsb.Append(sequence[i]);
                if (sequence[i] == DELETION_SYMBOL)
                    continue;
                codonString.Append(sequence[i]);
                if (codonString.Length < 3)
                    continue;
                var aa = TranslationTable.TranslateCodon(codonString.ToString().ToLower(), Parent.TranslationCode);
                var temps = tsb.ToString();
                for (var j = 0; j < temps.Length; j++)
                {
                    var c = temps[j];
                    sb.Append(c == '-' ? '-' : aa);
                }

                codonString.Clear();
                tsb.Clear();
            }

            // This padding also turns any '-' inside the unfinished tail into a space.
            for (int i = 0; i < tsb.Length; i++)
                sb.Append(' ');
            return sb.ToString();

        }

        /// <summary>
        /// Builds drawing data for each column: its X pixel, the amino acid shown, frame position,
        /// alternating codon shading, difference flags and SNP marks. It reads Sequence, Protein,
        /// BaseProtein and BaseDna, so SetSnps must have run first.
        /// </summary>
        public void InitLetterPosArray()
        {
            if (SeqArray == null)
            {
                LetterPositions = null;
                return;
            }

            LetterPositions = new LetterPos[Sequence.Length];
            var position = (ushort)0;
            var oddCodon = true;
            var stop = false;
            var removeAll = false;
            var nucLength = Sequence.Length;
            var proteinPosition = 0;
            for (var i = 0; i < nucLength; ++i)
            {
                LetterPositions[i].X = position;
                // Columns past the protein's end show blank, and a deletion column shows a space
                // rather than '-'.
                char c = i < Protein.Length ? Protein[i] : ' ';
                LetterPositions[i].Aa = c != '-' ? c : ' ';
                if (BaseProtein[i] != c && c != '-')
                    LetterPositions[i].IsDifAa = true;
                // The frame counts only non-deletion letters. For protein letters "XXXYYY" it
                // gives InFramePos 0,1,2,0,1,2, and since oddCodon flips at each 0, IsOddCodon
                // comes out false, false, false, true, true, true.
                LetterPositions[i].InFramePos = (byte)(proteinPosition % 3);
                if (LetterPositions[i].InFramePos == 0)
                    oddCodon = !oddCodon;
                LetterPositions[i].IsOddCodon = oddCodon;
                if (c != '-')
                    proteinPosition++;
                // Nucleotide differences are flagged only in lanes that carry SNPs.
                if (Sequence[i] != BaseDna[i])
                    LetterPositions[i].IsDifNuc = !IsBaseProtein;
                // After the first stop codon, every later column is blanked. The '*' letters of
                // that first stop stay visible, but later stops are blanked too once a non-stop
                // letter has followed.
                if (stop && c != STOP_CODON_SYMBOL)
                {
                    removeAll = true;
                    LetterPositions[i].Aa = ' ';
                    LetterPositions[i].IsDifAa = false;
                }
                if (c == STOP_CODON_SYMBOL)
                {
                    stop = true;
                    if (removeAll)
                    {
                        LetterPositions[i].Aa = ' ';
                        LetterPositions[i].IsDifAa = false;
                    }
                }

                // Columns are CharSize pixels apart in a ushort, starting at 0.
                position += (ushort)SnpTranslationElement.CharSize;
            }
            if (Snps != null)
                foreach (var snp in Snps)
                {
                    LetterPositions[snp.TranscriptCoord].HasSnp = true;
                    LetterPositions[snp.TranscriptCoord].SnpLength = 1;
                    if (snp.IsIndel)
                    {
                        ref var pos = ref LetterPositions[snp.TranscriptCoord];
                        // An indel's marked length is its allele length, cut at the array end in
                        // reading direction. Example: 10 columns, coord 8, allele "acgt": forward
                        // gives min(4, 2) = 2, reverse gives min(4, 9) = 4. The ref writes
                        // straight into the array element.
                        pos.SnpLength = (byte)Math.Min(ConvertAlleleToString(Indels[snp.Pos][snp.Snp.VariablesIndex[snp.AlleleIndex]]).Length,
                                                        AnnotIsDir ? LetterPositions.Length - snp.TranscriptCoord : snp.TranscriptCoord + 1);
                    }
                    ref var pos1 = ref LetterPositions[snp.TranscriptCoord];
                    // More than one distinct allele index means the SNP has more than one
                    // alternative to choose from.
                    pos1.HasMultiAlts = snp.Snp.VariablesIndex.Distinct().Count() > 1;
                }
        }

        public string ConvertAlleleToString(ByteString allele)
        {
            return ConvertAlleleToString((allele).ToString());
        }

        string ConvertAlleleToString(string allele)
        {
            // Removes insertion brackets and lowercases; on the reverse strand the result is
            // passed through Dna.Complement.
            var tmp = allele.ToLower().Replace(INSERTION_START_SYMBOL.ToString(), "").Replace(INSERTION_END_SYMBOL.ToString(), "");
            return AnnotIsDir ? tmp : Dna.Complement(tmp);
        }


        public string ConvertAlleleToString(char allele)
        {
            return ConvertAlleleToString(allele.ToString());
        }

        /// <summary>
        /// Returns null when the lane has no SNP at pos or the SNP is invalid; isPhased is false in
        /// that case. SNV alleles are complemented on the reverse strand, while indel alleles go
        /// through ConvertAlleleToString.
        /// </summary>
        public List<string> GetAllelesList(int pos, out bool isPhased)
        {
            isPhased = false;
            var snp = GetSnpByPos(pos);
            if (snp == null || !snp.Snp.IsValid)
                return null;
            isPhased = snp.IsPhased;
            bool isOppDir = !Parent.AnnotIsDir;
            if (!snp.IsIndel)
                return snp.Snp.VariablesChar.Select(c => c.ToString()).Select(s => isOppDir ? Dna.Complement(s) : s).ToList();

            ByteString[] indels;
            // An indel whose position has no entry in Indels also yields null.
            return Indels.TryGetValue(pos, out indels) ? 
                snp.Snp.VariablesIndex.Select(alleleInd => ConvertAlleleToString(indels[alleleInd])).ToList() : null;
        }

        public List<int> GetAllelesIndexList(int pos)
        {
            var snp = GetSnpByPos(pos);
            if (snp == null || !snp.Snp.IsValid)
                return null;
            return snp.Snp.VariablesIndex.ToList();
        }

        public TranslatedSnpModel GetSnpByPos(int pos)
        {
            // Null for a base lane, where Snps is null, or when no SNP sits at pos.
            return Snps?.FirstOrDefault(s => s.Pos == pos);
        }

        /// <summary>
        /// An unphased SNP comes back alone with checkedIndex 0, and a missing one gives an empty
        /// list. For a phased SNP it returns every SNP sharing its PhasedSnpPosFirst, in list
        /// order, and checkedIndex is pos's place among them. The result is a lazy query over Snps.
        /// </summary>
        public IEnumerable<TranslatedSnpModel> GetPhasedSnpsByPos(int pos, out int checkedIndex)
        {
            var snp = GetSnpByPos(pos);
            checkedIndex = 0;
            if (snp == null)
                return new List<TranslatedSnpModel>();
            if (!snp.IsPhased)
                return new List<TranslatedSnpModel> { snp };
            var phasedSnps = Snps.Where(s => s.PhasedSnpPosFirst == snp.PhasedSnpPosFirst);
            var i = 0;
            foreach (var phasedSnp in phasedSnps)
            {
                if (phasedSnp.Pos == pos)
                {
                    checkedIndex = i;
                    break;
                }

                i++;
            }
            return phasedSnps;
        }

        public IEnumerable<TranslatedSnpModel> GetPhasedSnpsByPos(int pos)
        {
            int dummy;
            return GetPhasedSnpsByPos(pos, out dummy);
        }

        /// <summary>
        /// Stores an allele choice for the SNP, or for every SNP in its phased group. lengthChanged
        /// reports whether any affected indel's allele length changes between the old and new
        /// choice. Each affected position must already have a SnpsIndexes entry, and the change
        /// reaches the sequence only after UpdateSnpState.
        /// </summary>
        public void SetSnpsIndexes(TranslatedSnpModel snp, int index, out bool lengthChanged)
        {
            lengthChanged = false;
            if (snp.IsPhased)
            {
                var phasedSnp = GetSnpByPos(snp.Pos).PhasedSnpPosFirst;
                var posList = Snps.Where(s => s.PhasedSnpPosFirst == phasedSnp).Select(s => s.Pos);
                foreach (var pos in posList)
                {
                    if (Indels.ContainsKey(pos))
                    {
                        var snpOne = GetSnpByPos(pos).Snp;
                        var inds = snpOne.VariablesIndex;
                        if (Indels[pos][inds[SnpsIndexes[pos]]].Length !=
                            Indels[pos][inds[index]].Length)
                            lengthChanged = true;

                    }
                    SnpsIndexes[pos] = index;
                }
            }
            else
            {
                if (snp.IsIndel)
                {
                    var snpOne = GetSnpByPos(snp.Pos).Snp;
                    var inds = snpOne.VariablesIndex;
                    lengthChanged = Indels[snp.Pos][inds[SnpsIndexes[snp.Pos]]].Length != Indels[snp.Pos][inds[index]].Length;
                }
                SnpsIndexes[snp.Pos] = index;
            }
        }

        public string GetReferenceForPos(int pos)
        {
            // Joins the reference letters of every transcript entry with this position, so more
            // than one entry gives a string longer than one letter.
            return string.Join("", BaseSeqArray.Where(s => s.Pos == pos).Select(s => s.Nuc));
        }

        public TransNuc GetTransNucByTransCoord(int transcriptCoord)
        {
            // An index outside SeqArray gives a placeholder with Pos -1.
            if (SeqArray.TryGetValue(transcriptCoord, out var nuc))
                return nuc;
            return new TransNuc(-1);
        }

    }

    /// <summary>
    /// One transcript letter: its genomic position, the letter as an index into a six-symbol table,
    /// and three flags packed into one byte.
    /// </summary>
    public struct TransNuc
    {
        const byte ODD_EXON_MASK = 1;
        const byte SNP_IS_CHANGED_MASK = 2;
        const byte SNP_HAS_DIFF_ALLELES_MASK = 4;
        const char DELETION_SYMBOL = '-';
        public const char EMPTY_SYMBOL = ' ';

        public int Pos;
        byte nucByte;
        byte bits;

        private static readonly byte[] nucInd;
        private static readonly char[] nucs;

        public char Nuc { get { return nucs[nucByte]; } }
        /// <summary>
        /// Each flag setter sets or clears only its own bit, leaving the other flags as they are.
        /// </summary>
        public bool IsOddExon { get { return (bits & ODD_EXON_MASK) > 0; } set { if (value) bits |= ODD_EXON_MASK; else bits &= unchecked((byte)~ODD_EXON_MASK); } }
        public bool IsChanged { get { return (bits & SNP_IS_CHANGED_MASK) > 0; } set { if (value) bits |= SNP_IS_CHANGED_MASK; else bits &= unchecked((byte)~SNP_IS_CHANGED_MASK); } }
        public bool HasMultiAlleles { get { return (bits & SNP_HAS_DIFF_ALLELES_MASK) > 0; } set { if (value) bits |= SNP_HAS_DIFF_ALLELES_MASK; else bits &= unchecked((byte)~SNP_HAS_DIFF_ALLELES_MASK); } }
        /// <summary>
        /// Positions of zero or below count as invalid.
        /// </summary>
        public bool IsValid => Pos > 0;

        static TransNuc()
        {
            // Upper and lower case map to the same index, so Nuc always reads back lowercase. Any
            // other character below 256 keeps the default index 0 and reads back as 'a'.
            nucInd = new byte[256];
            nucs = new[] { 'a', 'c', 'g', 't', '-', EMPTY_SYMBOL };
            nucInd['a'] = 0;
            nucInd['c'] = 1;
            nucInd['g'] = 2;
            nucInd['t'] = 3;
            nucInd['A'] = 0;
            nucInd['C'] = 1;
            nucInd['G'] = 2;
            nucInd['T'] = 3;
            nucInd['-'] = 4;
            nucInd[' '] = 5;
        }

        /// <summary>
        /// Builds a placeholder with Pos -1, so IsValid is false whatever pos is passed.
        /// </summary>
        public TransNuc(int pos) : this(-1, 'n', false, false, false)
        {
        }

        public TransNuc(int pos,
                        char nuc,
                        bool isOddExon = false,
                        bool isChanged = false,
                        bool hasMultiAlleles = false)
        {
            Pos = pos;
            // Looks the character up in the 256-entry table; a character code of 256 or above
            // throws IndexOutOfRangeException.
            nucByte = nucInd[nuc];
            bits = 0;
            IsOddExon = isOddExon;
            IsChanged = isChanged;
            HasMultiAlleles = hasMultiAlleles;
        }
    }

    /// <summary>
    /// A checked transcript position that also carries a Length.
    /// </summary>
    public class HighlightedTransNuc : CheckedTransNuc
    {
        public int Length { get; private set; }

        public HighlightedTransNuc()
            : base()
        {
        }

        public HighlightedTransNuc(int coord, int pos, int length)
            : base(coord, pos)
        {
            Length = length;
        }
    }

    /// <summary>
    /// Pairs a transcript coordinate with a genomic position; only a position above zero counts as
    /// valid.
    /// </summary>
    public class CheckedTransNuc
    {
        public int Coord { get; private set; }
        public int Pos { get; private set; }
        public bool IsValid { get { return Pos > 0; } }

        public CheckedTransNuc()
        {
            // The parameterless form has Pos -1, so it starts invalid.
            Pos = -1;
        }


        public CheckedTransNuc(int coord, int pos)
        {
            Coord = coord;
            Pos = pos;
        }
    }
}
