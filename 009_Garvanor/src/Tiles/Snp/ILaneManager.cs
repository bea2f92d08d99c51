/*
 * Manages SNP lanes keyed by NumId. Lanes are added from a SnpChromLaneModel, and then each one
 * can be removed, invalidated, refreshed or asked for its BitmapStack by id. LaneIds lists them,
 * and AlwaysActive is a read-only flag.
 */
using System.Collections.Generic;
using Qualara.Db;
using Garvanor.Elements.Bitmaps;
using Garvanor.Tracks.Snp;

namespace Garvanor.Tiles.Snp
{
    public interface ILaneManager
    {
        bool AlwaysActive { get; }
        void AddLane(SnpChromLaneModel laneModel);
        void RemoveLane(NumId laneId);
        IEnumerable<NumId> LaneIds();
        void InvalidateLaneBitmap(NumId laneId);
        BitmapStack GetLaneBitmapStack(NumId laneId);
        void RefreshLane(NumId laneId);
        void Clear();
    }
}
