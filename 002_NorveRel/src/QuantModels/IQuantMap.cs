/*
 * Quantitative map that Populate fills from a coverage collection over a nucleotide span. Sample
 * and GetBars then turn a pixel region into values or bars, using a pixels-per-nucleotide scale
 * and a nucleotide offset. Clear empties the map.
 */
using System.Collections.Generic;
using Qualara.Common;
using NorveRel.SnpModels;
using JetBrains.Annotations;

namespace NorveRel.QuantModels
{
    public interface IQuantMap
    {
        /// <summary>
        /// The number of nucleotides in the average data point returned by this class.
        /// </summary>
        int BinSizeNucs { get; }

        /// <summary>
        /// Comparer used to order sample values.
        /// </summary>
        IComparer<double> ValueComparer { get; }

        void Populate(INucQuantCollection coverage, Interval spanNucs);
        /// <summary>
        /// dirtyRegionPix must not be null, as its NotNull annotation states.
        /// </summary>
        IEnumerable<KeyValuePair<int, double>> Sample(double pixPerNuc,
                                                      [NotNull] Interval dirtyRegionPix,
                                                      double nucOffset);

        /// <summary>
        /// Takes the same scale, region and offset as Sample, plus a minimum and maximum sample
        /// value and a pixel height.
        /// </summary>
        IEnumerable<Bar> GetBars(double pixPerNuc,
                                 [NotNull] Interval dirtyRegionPix,
                                 double nucOffset,
                                 double minSample,
                                 double maxSample,
                                 int maxHeightPixels);

        void Clear();
    }
}
