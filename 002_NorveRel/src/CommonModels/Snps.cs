using System;

namespace NorveRel.CommonModels {
    public static class Snps  {
        /// <summary>
        /// COLOR types for a single cell of an SNP glyph
        /// </summary>
        public const Byte ColorTypeUnknown = 0;
        /// <summary>
        /// The color types run 0 to 3 and fit in a byte per cell.
        /// </summary>
        public const Byte ColorTypeReference = 1;
        public const Byte ColorTypeAntiReference = 2;
        public const Byte ColorTypeHetero = 3;

        // snp track related 
        public const string SNP_TRACK_NAME = "SNP track";
        public const string COVERAGE_TRACK_NAME = "Coverage track";

        /// <summary>
        /// Each of the four insertion and deletion markers is a different character.
        /// </summary>
        public const char INSERTION_START_SYMBOL = '[';
        public const char INSERTION_END_SYMBOL = ']';
        public const char DELETION_SYMBOL = '-';
        public const char INSERTION_SYMBOL = '+';
        public const int MAX_ALLELES = 4;


        /// <summary>
        /// Defines different SNP coloring mode
        /// </summary>
        public enum ColorMode {
            /// <summary>
            /// RefGenome is declared first, so it is the default mode.
            /// </summary>
            RefGenome,
            SelGenotype,
            TwoParents
        }
        /// <summary>
        /// SNP_TILE_SIZE, 6,400,000, is exactly 100 bins of 64,000, so a tile always holds whole
        /// bins.
        /// </summary>
        public const int COVERAGE_BIN_SIZE = 64000;
        public const int SNP_BIN_SIZE = 64000;

        // The new tile size for SNP and Coverage tracks
        public const int SNP_TILE_SIZE = 6400000;
    }
}
