/*
 * Describes a windowed SNP histogram as a list of bins, together with its maximum density, window
 * size and significant SNP count. The histogram only stores what its caller passes in and computes
 * nothing itself. Bins are value types with field-by-field equality, so two bins with the same
 * four numbers compare equal and hash alike.
 */
using System;
using System.Collections.Generic;
using ServiceStack;
using Qualara.Db;
using Garvanor.Elements.Bitmaps;
using Garvanor.Tracks;
using Qualara.Common.ByteString;
using NorveRel;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using Qualara.Threading;

namespace Garvanor.Tiles.Snp
{
    public class SnpHistogram
    {
        public readonly IList<SnpHistBin> ScoreByPos;
        public readonly int MaxDensity;
        public readonly int WindowSize;
        public readonly int SignificantSnpCount;

        public SnpHistogram(IList<SnpHistBin> scoreByPos, int maxDensity, int windowSize, int snpCount)
        {
            ScoreByPos = scoreByPos;
            MaxDensity = maxDensity;
            WindowSize = windowSize;
            SignificantSnpCount = snpCount;
        }
    }

    public struct SnpHistBin
    {
        public readonly int Pos;     // Start nucleotide position of window
        public readonly int Score;   // Sum of all matching SNPs (ditto)
        public readonly int Blue;    // Number of blue SNPs (non-reference) occurring in window
        public readonly int Red;     // Number of red SNPs occurring in window

        /// <summary>
        /// Count covers only blue and red SNPs, and Score is a separate sum that need not equal it.
        /// </summary>
        public int Count { get { return Blue + Red; } }

        public SnpHistBin(int pos, int score, int blue, int red)
        {
            Pos = pos;
            Score = score;
            Blue = blue;
            Red = red;
        }

        public override string ToString()
        {
            // A bin at 1000 with score 7, 2 blue and 3 red prints as [@1000: 7 (2b, 3r)].
            return ("[@" + Pos + ": " + Score + " (" + Blue + "b, " + Red + "r)]");
        }

        #region Equals / HashCode

        public bool Equals(SnpHistBin other)
        {
            return Pos == other.Pos && Score == other.Score && Blue == other.Blue && Red == other.Red;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // A boxed SnpHistBin is unboxed and compared field by field, and any other type is
            // unequal.
            return obj is SnpHistBin && Equals((SnpHistBin)obj);
        }

        public override int GetHashCode()
        {
            // Mixes Pos, Score, Blue and Red in that order with the multiplier 397, and int
            // overflow simply wraps in an unchecked context.
            int hashCode = Pos;
            hashCode = (hashCode * 397) ^ Score;
            hashCode = (hashCode * 397) ^ Blue;
            hashCode = (hashCode * 397) ^ Red;
            return hashCode;
        }

        #endregion
    }
}
