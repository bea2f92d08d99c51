namespace NorveRel.SnpModels.Vcf
{
    public class VcfSnpTile
    {
        public long VcfId { get; set; }

        public string ChromName { get; set; }

        public int Pos { get; set; }

        /// <summary>
        /// Byte length of the whole encoded tile; SampledBlockLength over this gives the proportion
        /// of chunks to take from a sampled tile.
        /// </summary>
        public long BlockLength { get; set; }
        
        public int SnpCount { get; set; }

        /// <summary>
        ///     Only applicable to low res tiles - this add information about the
        ///     sampled feed stream to make synthesized reads.  Since there are not all
        ///     SNP values in a low res encoded tile, the amount of data supplied must be
        ///     known to correctly produce a syntehized read by taking the base amount of 'chuncks' from a
        ///     whole tile and dividng that by the total bytes in a sampled tile to get a proportional amount
        ///     of chuncks to take.
        /// </summary>
        public long SampledBlockLength { get; set; }

        public long PairId { get; set; }
    }
}
