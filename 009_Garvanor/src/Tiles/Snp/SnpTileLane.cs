/*
 * Represents one SNP lane inside a tile and is identified by origin plus lane id. It keeps the
 * compressed chunk it came from, the unpacked SNPs and indel data keyed by int. GetSnps relies on
 * Snps being sorted by position. It binary-searches for the first SNP at or after the range start,
 * then lazily yields the shown SNPs until one lies past the range end.
 */
using System;
using System.Collections.Generic;
using ServiceStack;
using Qualara.Db;
using Garvanor.Elements.Bitmaps;
using Garvanor.Tracks;
using Qualara.Common;
using Qualara.Common.ByteString;
using NorveRel;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using Qualara.Threading;

namespace Garvanor.Tiles.Snp
{
    public class SnpTileLane : TileSubLane
    {
        /// <summary>
        /// Orders SNPs by position only, which is what the binary search in GetSnps needs.
        /// </summary>
        private static readonly IComparer<SnpModel> COORD_COMPARER = new SnpCoordComparer();

        protected internal SnpTile CompressedChunk { get; set; }  // The source
        public SnpModel[] Snps { get; protected internal set; }   // Unpackaged

        protected internal int VisibleSnpCount;
        public readonly NorveRel.CommonModels.Origin Origin;
        public GenotypeKey LaneKey { get; }
        public Dictionary<int, ByteString[]> Indels { get; set; }

        public SnpTileLane(NumId laneId, string name, NorveRel.CommonModels.Origin origin)
            : base(laneId, name)
        {
            CompressedChunk = null;
            Snps = null;
            VisibleSnpCount = 0;
            Origin = origin;
            LaneKey = new GenotypeKey(origin, laneId);
        }

        public IEnumerable<SnpModel> GetSnps(Interval nucRange)
        {
            if (Snps != null)
            {
                // Binary search for the first SNP to be visible in this tile...
                var searchKey = new SnpModel(nucRange.Left, 'a');
                // The comparer looks only at Pos, so the 'a' in the search key has no effect.
                int idx = Array.BinarySearch(Snps, searchKey, COORD_COMPARER);
                // A negative result is the complement of the insertion point. On a hit,
                // BinarySearch may land on any of several SNPs at that position, so the loop walks
                // back to the first one. For example, with SNPs at 10, 20, 20, 20 and a start of
                // 20, the index moves back to 1.
                if (idx < 0)
                    idx = ~idx;
                else
                    while (idx > 0 && COORD_COMPARER.Compare(Snps[idx - 1], searchKey) == 0)
                        idx--;

                while (idx < Snps.Length)
                {
                    var snp = Snps[idx];
                    // Hidden SNPs are skipped without a position check, so the end test stops the
                    // scan only at a shown SNP past the range.
                    if (snp.IsShown)
                    {
                        if (snp.Pos > nucRange.Right)
                            break;  // current element no longer within the tile - probably the last one!

                        yield return snp;  // Return visible (included) SNPs
                    }
                    idx++;
                }
            }
        }

        private class SnpCoordComparer : IComparer<SnpModel>
        {
            public int Compare(SnpModel x, SnpModel y)
            {
                // The sign of the difference orders by Pos alone, and the allele and other fields
                // are ignored.
                return x.Pos - y.Pos;
            }
        }
    }
}
