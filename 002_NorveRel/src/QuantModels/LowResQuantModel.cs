/*
 * Holds bins keyed by an int, the bin size in nucleotides, and an aggregate MaxBin built by
 * feeding every bin to SumMaxBin.Update. The constructor builds MaxBin once. Assigning Bins later
 * does not rebuild it, so CalculateMaxBin must be called again.
 */
using System.Collections.Generic;
using NorveRel.SnpModels;

namespace NorveRel.QuantModels {
    /// <summary>
    /// Binned quantitative data with the aggregate of all bins
    /// </summary>
    public class LowResQuantModel {
        public IDictionary<int, SumMaxBin> Bins { get; set; }

        public int BinSizeNucs { get; set; }

        public SumMaxBin MaxBin { get; set; }

        public LowResQuantModel( Dictionary<int, SumMaxBin> bins, int binSizeNucs ) {
            Bins = bins;
            BinSizeNucs = binSizeNucs;
            CalculateMaxBin();
        }

        /// <summary>
        /// Starts from a fresh SumMaxBin, so the result reflects only the bins present now.
        /// </summary>
        public void CalculateMaxBin() {
            MaxBin = new SumMaxBin();
            foreach( SumMaxBin bin in Bins.Values ) {
                MaxBin.Update( bin );
            }
        }
    }
}
