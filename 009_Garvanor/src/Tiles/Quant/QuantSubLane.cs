#region

using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.QuantModels;
using NorveRel.SnpModels;
using Qualara.Common;
using Qualara.Db;

#endregion

namespace Garvanor.Tiles.Quant
{
    /// <summary>
    /// A sub-lane that owns a coverage collection and the stack of quantitation maps built over it
    /// for zoom-dependent rendering.
    /// </summary>
    public class QuantSubLane : TileSubLane
    {
        public virtual INucQuantCollection Coverage { get; protected internal set; }

        internal IList<IQuantMap> QuantMaps;

        public QuantSubLane(NumId laneId, string name) : base(laneId, name)
        {
            QuantMaps = null;
            Coverage = null;
        }

        /// <summary>
        ///     Finds the appropriate quantitation map, given the given visualization parameters. The default assumption is that
        ///     the pix/nuc ratio tells us how much detail we are going to need in our rendering. If there are maps with lower
        ///     bin sizes,
        ///     we return those, otherwise we return everything we have.
        /// </summary>
        protected virtual IQuantMap FindMap(double pixPerNuc, Interval pixRegion)
        {
            if (pixRegion == null || !pixRegion.IsValid || QuantMaps == null || QuantMaps.Count < 1) return null;

            // Fallback is the last map, the full-resolution one BuildQuantMaps appends, used when
            // no binned map is coarse enough for the zoom.
            IQuantMap map = QuantMaps[QuantMaps.Count - 1];
            // Nucleotides covered by one pixel; at 0.01 pix/nuc this is 100, so the first map with
            // bins of 100 nucs or less is chosen.
            var binSize = 1 / pixPerNuc;
            // Relies on QuantMaps being ordered from largest to smallest bin size, as
            // BuildQuantMaps produces them.
            foreach (IQuantMap m in QuantMaps)
                if (binSize >= m.BinSizeNucs)
                {
                    map = m;
                    break;
                }

            return map;
        }


        public virtual IEnumerable<Bar> GetBars(double pixPerNuc, Interval pixRegion, double nucOffset, NormScale scale,
                                                int maxBarSize)
        {
            IQuantMap map = FindMap(pixPerNuc, pixRegion);
            if (map == null)
                return Enumerable.Empty<Bar>();
            return map.GetBars(pixPerNuc, pixRegion, nucOffset, scale.Min, scale.Max, maxBarSize);
        }


        public virtual IEnumerable<KeyValuePair<int, double>> GetSamples(double pixPerNuc, Interval pixRegion,
                                                                         double nucOffset)
        {
            IQuantMap map = FindMap(pixPerNuc, pixRegion);
            if (map == null)
                return Enumerable.Empty<KeyValuePair<int, double>>();
            return map.Sample(pixPerNuc, pixRegion, nucOffset);
        }

        /// <typeparam name="T">
        ///     The type we use to look up values. If our positions are integers, this should be <c>double</c>. The
        ///     coordinates here are integers.
        /// </typeparam>
        public virtual void BuildQuantMaps<T>(int maxLayers, int binSize, Interval nucRange, INucQuantCollection data)
        {
            // Bin sizes halve each layer while above 1; maxLayers 3 with binSize 1000 gives maps
            // of 1000, 500 and 250, then the full-resolution map.
            var maps = new List<IQuantMap>();
            // Build a decaying set of bins on the data.
            for (; maxLayers > 0 && binSize > 1; --maxLayers, binSize /= 2)
            {
                var map = new QuantMap(binSize, null);
                map.Populate(data, nucRange);
                maps.Add(map);
            }
            // Final, slow case w/sort.
            IQuantMap finalMap = new FullResSortedQuantMap<T>();
            finalMap.Populate(data, nucRange);
            maps.Add(finalMap);
            // Assigned only after every map is populated, so readers never see a partly built
            // list.
            QuantMaps = maps;
        }
    }
}
