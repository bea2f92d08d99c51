using System;

namespace NorveRel.Marker
{
    /// <summary>
    /// Selects which parts of the track marker information are loaded.
    /// </summary>
    [Flags]
    public enum TrackMarkerInfoOptions
    {
        None = 0,
        Generic = 1,
        MappingQualifiers = 2,
        MarkerQualifiers = 4,
        /// <summary>
        /// 255 sets all eight low bits, covering every flag above.
        /// </summary>
        All = 255
    }
}
