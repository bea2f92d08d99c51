/*
 * Extends the compressed block contract for marker mappings with a count, enumeration of simple
 * mappings, and decompressed mappings. It also holds a settable dictionary from marker id to an
 * integer for markers duplicated within the track.
 */
using System;
using System.Collections.Generic;

namespace NorveRel.CompressedDataBlock.Marker {
    public interface IMarkerMappingCompressedDataBlock : ICompressedDataBlock, IEquatable<ICompressedDataBlock>, Qualara.Common.ISizeAware, System.ICloneable {
        int Count { get; }
        IEnumerator<NorveRel.Marker.MarkerMappingSimple> GetEnumerator();

        IDictionary<Qualara.Db.NumId, int> MarkersDuplicatedWithinTrack { get; set; }

        IEnumerable<NorveRel.Marker.MarkerMappingSimple> GetDecompressedMappings();
    }
}
