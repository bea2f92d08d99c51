/*
 * Builds each substitution matrix once into a static table keyed by matrix name, and GetMatrix
 * hands out the shared instance for a name. The private constructor turns a letter string and a
 * space-separated score string into nested dictionaries keyed by letter byte, so a score is read
 * as Matrix[first][second]. Because the NONE entry is built from empty strings, its Matrix has no
 * rows, and any name missing from the table makes GetMatrix throw.
 */
using System;
using System.Collections.Generic;
using EvvoLia;

namespace Qualara.Blast
{
    /// <summary>
    /// A substitution matrix that scores a pair of residues (upper-case letters), by its name.
    /// NONE has no scores; of the named ones BLOSUM62, BLAST's default, is held.
    /// </summary>
    public class BlastMatrix
    {
        /// <summary>
        /// Gives the row and column order of the score table. There are 24 letters, so the table
        /// needs 24 × 24 values.
        /// </summary>
        private const string BLOSUM62_LETTERS = "ARNDCQEGHILKMFPSTWYVBZX*";
        /// <summary>
        /// Holds the scores row by row in the order of BLOSUM62_LETTERS. The extra spaces only line
        /// the columns up, and the parser ignores runs of spaces.
        /// </summary>
        private const string BLOSUM62 =
            " 4 -1 -2 -2  0 -1 -1  0 -2 -1 -1 -1 -1 -2 -1  1  0 -3 -2  0 -2 -1  0 -4 " +
            "-1  5  0 -2 -3  1  0 -2  0 -3 -2  2 -1 -3 -2 -1 -1 -3 -2 -3 -1  0 -1 -4 " +
            "-2  0  6  1 -3  0  0  0  1 -3 -3  0 -2 -3 -2  1  0 -4 -2 -3  3  0 -1 -4 " +
            "-2 -2  1  6 -3  0  2 -1 -1 -3 -4 -1 -3 -3 -1  0 -1 -4 -3 -3  4  1 -1 -4 " +
            " 0 -3 -3 -3  9 -3 -4 -3 -3 -1 -1 -3 -1 -2 -3 -1 -1 -2 -2 -1 -3 -3 -2 -4 " +
            "-1  1  0  0 -3  5  2 -2  0 -3 -2  1  0 -3 -1  0 -1 -2 -1 -2  0  3 -1 -4 " +
            "-1  0  0  2 -4  2  5 -2  0 -3 -3  1 -2 -3 -1  0 -1 -3 -2 -2  1  4 -1 -4 " +
            " 0 -2  0 -1 -3 -2 -2  6 -2 -4 -4 -2 -3 -3 -2  0 -2 -2 -3 -3 -1 -2 -1 -4 " +
            "-2  0  1 -1 -3  0  0 -2  8 -3 -3 -1 -2 -1 -2 -1 -2 -2  2 -3  0  0 -1 -4 " +
            "-1 -3 -3 -3 -1 -3 -3 -4 -3  4  2 -3  1  0 -3 -2 -1 -3 -1  3 -3 -3 -1 -4 " +
            "-1 -2 -3 -4 -1 -2 -3 -4 -3  2  4 -2  2  0 -3 -2 -1 -2 -1  1 -4 -3 -1 -4 " +
            "-1  2  0 -1 -3  1  1 -2 -1 -3 -2  5 -1 -3 -1  0 -1 -3 -2 -2  0  1 -1 -4 " +
            "-1 -1 -2 -3 -1  0 -2 -3 -2  1  2 -1  5  0 -2 -1 -1 -1 -1  1 -3 -1 -1 -4 " +
            "-2 -3 -3 -3 -2 -3 -3 -3 -1  0  0 -3  0  6 -4 -2 -2  1  3 -1 -3 -3 -1 -4 " +
            "-1 -2 -2 -1 -3 -1 -1 -2 -2 -3 -3 -1 -2 -4  7 -1 -1 -4 -3 -2 -2 -1 -2 -4 " +
            " 1 -1  1  0 -1  0  0  0 -1 -2 -2  0 -1 -2 -1  4  1 -3 -2 -2  0  0  0 -4 " +
            " 0 -1  0 -1 -1 -1 -1 -2 -2 -1 -1 -1 -1 -2 -1  1  5 -2 -2  0 -1 -1  0 -4 " +
            "-3 -3 -4 -4 -2 -2 -3 -2 -2 -3 -2 -3 -1  1 -4 -3 -2 11  2 -3 -4 -3 -2 -4 " +
            "-2 -2 -2 -3 -2 -1 -2 -3  2 -1 -1 -2 -1  3 -3 -2 -2  2  7 -1 -3 -2 -1 -4 " +
            " 0 -3 -3 -3 -1 -2 -2 -3 -3  3  1 -2  1 -1 -2 -2  0 -3 -1  4 -3 -2 -1 -4 " +
            "-2 -1  3  4 -3  0  1 -1  0 -3 -4  0 -3 -3 -2  0 -1 -4 -3 -3  4  1 -1 -4 " +
            "-1  0  0  1 -3  3  4 -2  0 -3 -3  1 -1 -3 -1  0 -1 -3 -2 -2  1  4 -1 -4 " +
            " 0 -1 -1 -1 -2 -1 -1 -1 -1 -1 -1 -1 -1 -1 -2  0  0 -2 -1 -1 -1 -1 -1 -4 " +
            "-4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4 -4  1";

        /// <summary>
        /// Built once, when the class is first used. Every caller of GetMatrix gets the same
        /// instance, so the dictionaries inside it are shared.
        /// </summary>
        private static readonly Dictionary<BioConstants.BlastMatrixName, BlastMatrix> MATRICES =
            new Dictionary<BioConstants.BlastMatrixName, BlastMatrix>
            {
                { BioConstants.BlastMatrixName.NONE, new BlastMatrix(BioConstants.BlastMatrixName.NONE, "", "") },
                { BioConstants.BlastMatrixName.BLOSUM62, new BlastMatrix(BioConstants.BlastMatrixName.BLOSUM62, BLOSUM62_LETTERS, BLOSUM62) }
            };

        public readonly BioConstants.BlastMatrixName Name;

        /// <summary>The score of each pair, by the two residues' letters.</summary>
        public readonly Dictionary<byte, Dictionary<byte, sbyte>> Matrix = new Dictionary<byte, Dictionary<byte, sbyte>>();

        /// <summary>
        /// The constructor is private, so the only instances are the ones in MATRICES.
        /// </summary>
        private BlastMatrix(BioConstants.BlastMatrixName name, string letters, string scores)
        {
            Name = name;
            // RemoveEmptyEntries drops the empty pieces that double spaces would leave. Only
            // numbers remain, and their indexes line up as row × letters.Length + column.
            var values = scores.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < letters.Length; i++)
            {
                var row = new Dictionary<byte, sbyte>();
                for (int j = 0; j < letters.Length; j++)
                    row[(byte) letters[j]] = sbyte.Parse(values[i * letters.Length + j]);
                // Keys are the letters' char codes cast to byte, so lookups must use the same
                // upper-case bytes; a lower-case residue finds no row.
                Matrix[(byte) letters[i]] = row;
            }
        }

        public static BlastMatrix GetMatrix(BioConstants.BlastMatrixName name)
        {
            // A name without an entry throws ArgumentOutOfRangeException carrying that name,
            // rather than returning null.
            if (!MATRICES.TryGetValue(name, out var matrix))
                throw new ArgumentOutOfRangeException(nameof(name), name, "No scores are held for this matrix");
            return matrix;
        }
    }
}
