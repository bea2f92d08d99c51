/*
 * Flags that choose which parts of a plate to load; members combine with bitwise OR into one byte.
 */
using System;

namespace NorveRel.Plate
{
    [Flags]
    public enum LoadPlateOptions : byte
    {
        None = 0,
        MapMetadata = 1,
        TrackMetadata = 2,
        HighResTracks = 8,
        GroupMetaData = 16,
        HighResTracksOnDisk = 32,
        /// <summary>
        /// 0xFF sets all eight bits, including bits that no named member uses.
        /// </summary>
        All = 0xFF
    }
}
