/*
 * Builds a marked-up text line for the stretch of sequence around one SNP. Each keyed variant
 * position is shown either as a bracketed allele list or as combined codes, depending on
 * SequenceCode. The constructor fixes the window (Range) from the SNP position and shoulder size.
 * GenerateSnpAssay calls GenerateSnpAssayString to turn each window slot into a string, uppercases
 * slots inside exons, and wraps the SNP slot in RTF highlight control words. Slots covered by a
 * multi-base variant are left null, and the final concatenation drops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvvoLia.Sequence;
using Qualara.Common;

namespace NorveRel.SnpModels
{
    public class SnpAssay
    {
        /// <summary>
        /// Keyed by absolute sequence position, in the same coordinates as Range. Each value holds
        /// the variant strings at that position; a deletion is written with the caller's deletion
        /// symbol, and brackets mark parts of a multi-base variant.
        /// </summary>
        private Dictionary<int, ICollection<string>> snps;

        public int SnpPosition { get; private set; }
        public int ShoulderSize { get; private set; }
        public Interval Range { get; private set; }
        public string Sequence { get; private set; }

        /// <summary>
        /// Both accessors copy the dictionary, so callers cannot add or remove keys in the stored
        /// map. The ICollection values themselves are shared, not copied.
        /// </summary>
        public IDictionary<int, ICollection<string>> Snps
        {
            set => snps = new Dictionary<int, ICollection<string>>(value);
            get => new Dictionary<int, ICollection<string>>(snps);
        }

        public SnpAssay(int snpPosition, int shoulderSize, string sequence, IDictionary<int, ICollection<string>> snps)
        {
            Sequence = sequence;
            // The setter copies the map, so passing null throws here.
            Snps = snps;
            SnpPosition = snpPosition >= 0 ? snpPosition : 0;
            ShoulderSize = shoulderSize >= 0 ? shoulderSize : 0;
            // Negative position and shoulder are clamped to zero. Range starts at SnpPosition
            // minus the shoulder, floored at 0, and ends at SnpPosition plus the shoulder;
            // position 3 with shoulder 5 gives 0 to 8.
            Range = new Interval(
                (SnpPosition - shoulderSize > 0 ? SnpPosition - shoulderSize : 0),
                SnpPosition + shoulderSize);
        }

        /// <summary>
        /// Returns the assay text for the whole Range, or an empty string when Range or Sequence is
        /// empty. highlightSnpPositionShift stays 0 unless an earlier multi-base variant swallowed
        /// the SNP slot; it then holds the negative offset from the SNP slot to the slot that was
        /// highlighted.
        /// </summary>
        public string GenerateSnpAssay(IList<Interval> exonsIntervals, SequenceCode sequenceCode, bool showRef,
            bool showInsDel, bool showError, char deletionSymbol, char denoteMixDeletion, char denoteAllDeletion,
            out int highlightSnpPositionShift)
        {
            highlightSnpPositionShift = 0;
            if (Interval.IsNullOrEmpty(Range) || string.IsNullOrEmpty(Sequence))
            {
                return string.Empty;
            }
            // Slot i stands for position Range.Start + i, one per Sequence character, so the two
            // lengths must agree before any slot is built.
            if (Range.Length != Sequence.Length)
            {
                throw new InvalidOperationException("Range.Length = " + $"'{Range.Length}' and Sequence.Length == " +
                                                    $"'{Sequence.Length}'. They must be the same length.");
            }

            string[] snpAssayCode = GenerateSnpAssayString(sequenceCode, showRef, showInsDel, showError, deletionSymbol,
                denoteMixDeletion, denoteAllDeletion);
            if (exonsIntervals != null && exonsIntervals.Count > 0)
            {
                // Exons are clipped to the window and those missing it are dropped, so the walk
                // below stays inside the slot array.
                exonsIntervals = exonsIntervals.Select(ei => ei.Intersection(Range))
                    .Where(ei => !Interval.IsNullOrEmpty(ei)).ToList();
                int index = 0;
                foreach (var exonInterval in exonsIntervals)
                {
                    // index is moved to the exon's offset from Range.Start. Bases outside every
                    // exon keep the case given by Sequence.
                    if (exonInterval.Start != Range.Start + index)
                    {
                        index += exonInterval.Start - (Range.Start + index);
                    }

                    while (Range.Start + index <= exonInterval.End)
                    {
                        // The left index is evaluated before the post-increment, so each slot is
                        // replaced by its own uppercased value. Null slots, covered by a longer
                        // variant, stay null.
                        snpAssayCode[index] = snpAssayCode[index++]?.ToUpper();
                    }
                }
            }

            // A null SNP slot means an earlier multi-base variant spans the SNP position, so the
            // nearest preceding filled slot is highlighted instead. Example: Range.Start 100,
            // SnpPosition 105 and a three-base variant at 103 leave slots 4 and 5 null; slot 3 is
            // highlighted and the shift is 3 - 5 = -2.
            if (snpAssayCode[SnpPosition - Range.Start] == null)
            {
                var newSnpPos = snpAssayCode.Select((snpString, index) => new
                {
                    SnpString = snpString,
                    Index = index
                }).Where(snp => snp.SnpString != null).Select(snp => snp.Index)
                    .Where(index => index < SnpPosition - Range.Start).ToList();
                // If no filled slot precedes the SNP, nothing is highlighted and the shift stays
                // 0.
                if (newSnpPos.Any())
                {
                    highlightSnpPositionShift = newSnpPos.Last() - (SnpPosition - Range.Start);
                    snpAssayCode[newSnpPos.Last()] = @"\highlight1 " + snpAssayCode[newSnpPos.Last()] + @"\highlight0 ";
                }
            }
            else
            {
                snpAssayCode[SnpPosition - Range.Start] = @"\highlight1 " + snpAssayCode[SnpPosition - Range.Start] +
                                                          @"\highlight0 ";
            }

            // string.Concat treats null slots as empty strings, so covered positions add no text.
            return string.Concat(snpAssayCode);
        }

        /// <summary>
        /// Produces one string per Sequence character: the reference base where no SNP is keyed, a
        /// rendered variant where one is, and null for slots skipped after a multi-base variant.
        /// Which branch a SNP takes depends on the length of its longest variant string.
        /// </summary>
        private string[] GenerateSnpAssayString(SequenceCode sequenceCode, bool showRef, bool showInsDel, bool showError,
            char deletionSymbol, char denoteMixDeletion, char denoteAllDeletion)
        {
            string[] assayAsArray = new string[Sequence.Length];
            for (int index = 0; index < Sequence.Length; index++)
            {
                var refNuc = Sequence[index].ToString();
                if (snps.TryGetValue(index + Range.Start, out var snp))
                {
                    // An empty variant collection makes Max throw InvalidOperationException.
                    if (snp.Max(var => var.Length) == 1)
                    {
                        // When every single-base variant is a deletion, IUPAC output uses the
                        // all-deletion symbol. Non-IUPAC output still lists them in brackets.
                        if (snp.All(var => var.Contains(deletionSymbol)) && sequenceCode == SequenceCode.Iupac)
                        {
                            assayAsArray[index] = denoteAllDeletion.ToString();
                        }
                        else
                        {
                            // Variants are sorted with string.CompareTo before joining. For
                            // non-IUPAC output with showRef, reference 'a' and variants G and A
                            // give "[A:A/G]". For IUPAC, the first character of each variant goes
                            // to Dna.MakeWild.
                            var variants = new List<string>(snp);
                            string refNucString = showRef
                                ? $"{refNuc.ToUpper()}:"
                                : "";
                            variants.Sort((c, c1) => c.CompareTo(c1));
                            assayAsArray[index] = (sequenceCode == SequenceCode.Iupac)
                                ? Dna.MakeWild(variants.Select(var => var[0])).ToString()
                                : "[" + refNucString + string.Join("/", variants) + "]";
                            // SNP slots are always uppercased. Plain reference slots keep
                            // Sequence's case unless an exon covers them.
                            assayAsArray[index] = assayAsArray[index].ToUpper();
                        }
                    }
                    else
                    {
                        // Maps the position where a bracketed part began to the longest bracketed
                        // length seen there across all variants.
                        Dictionary<int, int> bracketsPos = new Dictionary<int, int>();
                        var variants = snp.ToList();
                        // Each bracketed part is cut out of its variant, and j is reset so
                        // scanning resumes at the character that followed ']'. "A[TT]G" records
                        // length 2 at position 1 and becomes "AG".
                        if (snp.Any(var => var.Contains('[')))
                        {
                            for (var i = 0; i < variants.Count; i++)
                            {
                                if (variants[i].Contains('['))
                                {
                                    var pos = 0;
                                    for (var j = 0; j < variants[i].Length; j++)
                                    {
                                        if (variants[i][j] == '[')
                                        {
                                            pos = j;
                                        }
                                        else if (variants[i][j] == ']')
                                        {
                                            bracketsPos[pos] = Math.Max(bracketsPos.ContainsKey(pos)
                                                ? bracketsPos[pos]
                                                : 0, j - pos - 1);
                                            variants[i] = variants[i].Remove(pos, j - pos + 1);
                                            j = pos - 1;
                                        }
                                    }
                                }
                            }
                        }

                        // Lengths come from the stripped variants. maxLength is the reference text
                        // of the longest span, read from Sequence starting at this slot.
                        var minLength = variants.Min(s => s.Length);
                        var variantsMaxLength = variants.Max(s => s.Length);
                        var maxLength = Sequence.SafeSubstring(index, variantsMaxLength);
                        StringBuilder variantToAdd = new StringBuilder();
                        // Works column by column over the shared prefix: all deletions give the
                        // all-deletion symbol, any deletion gives the mixed symbol, and otherwise
                        // the column's characters go to Dna.MakeWild.
                        for (var i = 0; i < minLength; i++)
                        {
                            var wild = variants.Select(s => s[i]);
                            if (wild.Contains(deletionSymbol))
                            {
                                if (wild.All(v => v == deletionSymbol))
                                {
                                    variantToAdd.Append(denoteAllDeletion);
                                }
                                else
                                {
                                    variantToAdd.Append(denoteMixDeletion);
                                }
                            }
                            else
                            {
                                variantToAdd.Append(Dna.MakeWild(wild));
                            }
                        }

                        // Columns that exist only in longer variants become mixed deletions, so
                        // the text spans variantsMaxLength characters before the bracket padding
                        // is added.
                        for (int i = minLength; i < variantsMaxLength; i++)
                        {
                            variantToAdd.Append(denoteMixDeletion);
                        }

                        // Bracketed lengths are re-inserted as runs of the mixed-deletion symbol.
                        // Going from the highest position down keeps lower positions valid;
                        // bracketsPos {1: 2} turns "AG" into A, two mixed symbols, then G.
                        foreach (var pair in bracketsPos.OrderByDescending(pair => pair.Key))
                        {
                            variantToAdd.Insert(pair.Key, denoteMixDeletion.ToString(), pair.Value);
                        }

                        // Non-IUPAC output lists the original, unstripped variants. Brackets
                        // become parentheses and the deletion symbol is kept only when showInsDel
                        // is set; otherwise all three are removed.
                        if (sequenceCode != SequenceCode.Iupac)
                        {
                            string refNucString = showRef
                                ? $"{maxLength.ToUpper()}:"
                                : "";
                            string open = showInsDel ? "(" : "";
                            string close = showInsDel ? ")" : "";
                            string indel = showInsDel ? deletionSymbol.ToString() : "";
                            assayAsArray[index] = "[" + refNucString +
                                                  string.Join("/", snp)
                                                      .Replace("[", open)
                                                      .Replace("]", close)
                                                      .Replace(deletionSymbol.ToString(), indel) + "]";
                        }
                        else
                        {
                            assayAsArray[index] = variantToAdd.ToString();
                        }

                        assayAsArray[index] = assayAsArray[index].ToUpper();

                        // With showError, the slot is underlined in RTF when another keyed SNP
                        // starts after this position and no later than the last position this
                        // variant covers.
                        if (showError &&
                            snps.Any(other => other.Key > (index + Range.Start) &&
                                              !(other.Key > (index + Range.Start + variantsMaxLength - 1))))
                        {
                            assayAsArray[index] = @"\ul " + assayAsArray[index] + @"\ul0 ";
                        }

                        // Skips the positions the variant spans and leaves their slots null.
                        // GenerateSnpAssay relies on those nulls to find the slot that covers the
                        // SNP.
                        index += variantsMaxLength - 1;
                    }
                }
                else
                {
                    assayAsArray[index] = refNuc;
                }
            }

            return assayAsArray;
        }
    }
}
