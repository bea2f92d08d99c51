/*
 * Per-library coverage lane that holds a raw compressed block until it is decoded; DnaLibraryId is
 * the base LaneId, and IsLoaded stays false until CoverageTile.Load fills the lane.
 */
using System;
using Qualara.Db;

namespace Garvanor.Tiles.Quant
{
    public class CoverageSubLane : QuantSubLane
    {
        public const int MAX_LAYERS = 3;
        internal Tuple<byte[], bool> CompressedBlock;

        public NumId DnaLibraryId
        {
            get { return LaneId; }
        }

        public bool IsLoaded { get; internal set; }

        public CoverageSubLane(NumId dnaLibraryId, String name)
            : base(dnaLibraryId, name)
        {
            CompressedBlock = null;
            IsLoaded = false;
        }
    }
}
