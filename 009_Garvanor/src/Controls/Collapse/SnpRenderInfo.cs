/*
 * Classifies a SNP for drawing. GetSnpInfo maps the model's color type to a render index, keeps
 * the wild nucleotide as the letter, and flags deletions. The static arrays are palettes indexed
 * by that render index, each holding four entries in RenderIndices order: blue for all-reference
 * calls, red for all-anti-reference calls, green for mixed calls and gray for unknown.
 */
using System;
using System.Drawing;
using Qualara.Common;
using Garvanor.Tiles.Snp;
using NorveRel.SnpModels;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse
{
    public struct SnpRenderInfo
    {
        public readonly char Letter;
        public readonly bool IsDel;
        public RenderIndices RenderIndex;

        /// <summary>
        /// The byte values double as positions in the palette arrays below, so the member order
        /// must match theirs.
        /// </summary>
        public enum RenderIndices : byte
        {
            AllSame = 0,
            AllDiff,
            Mix,
            Unknown
        }

        public string LetterString
        {
            get
            {
                return Letter.ToString();
            }
        }

        internal SnpRenderInfo(RenderIndices index, char letter, bool isDel)
        {
            RenderIndex = index;
            Letter = letter;
            IsDel = isDel;
        }

        public static SnpRenderInfo GetSnpInfo(SnpModel snp)
        {
            char refNuc = snp.WildNuc;
            switch(snp.ColorType)
            {
                case NorveRel.CommonModels.Snps.ColorTypeUnknown:
                    // For these color types a deletion is flagged only when the wild nucleotide
                    // itself is '-'.
                    return new SnpRenderInfo(RenderIndices.Unknown, refNuc, refNuc == '-');
                case NorveRel.CommonModels.Snps.ColorTypeReference:
                    return new SnpRenderInfo(RenderIndices.AllSame, refNuc, refNuc == '-');
                case NorveRel.CommonModels.Snps.ColorTypeAntiReference:
                    return new SnpRenderInfo(RenderIndices.AllDiff, refNuc, refNuc == '-');
                case NorveRel.CommonModels.Snps.ColorTypeHetero:
                    // Only old diploid records with a known second allele are checked for a '-'
                    // allele; a mixed call with one is flagged as a deletion, which the lane draws
                    // with an underline.
                    if (snp.PloidFormat == 2 && snp.IsOldDiploidFormat && snp.Var2 != 'n')
                    {
                        if (snp.Var1 == '-' || snp.Var2 == '-') 
                            return new SnpRenderInfo(RenderIndices.Mix, snp.WildNuc, true);
                    }
                    return new SnpRenderInfo(RenderIndices.Mix, snp.WildNuc, false);  
                default:
                    // Any color type outside the four handled ones throws, so a new type requires
                    // its own case and palette entries.
                    throw new ArgumentOutOfRangeException();
                
            }
        }

        public static Brush[] RenderBrushes = { Brushes.Blue, Brushes.Red, Brushes.LimeGreen, Brushes.Gray };
        public static Pen[] RenderPens = { Pens.Blue, Pens.Red, Pens.LimeGreen, Pens.Gray };
        public static Pen[] VerticalRenderPens = { Pens.Blue, Pens.Red, Pens.LimeGreen, Globals.SNP_UNKNOWN_PEN };
        public static Color[] HorizontalSnpRenderColors = { Color.Blue, Color.Red, Color.Green, Globals.SNP_UNKNOWN_COLOR };
        public static Brush[] RenderTextBrushes = { Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.Gray };
    }
}
