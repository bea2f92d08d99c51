/*
 * Holds a marker track either as a live list or as compressed bytes, reusing GenericBpTrackData's
 * static compress and decompress helpers. Unlike GenericBpTrackData, its stream format is the bare
 * compressed marker data, with no flags byte or histogram.
 */
using System.Collections.Generic;
using Qualara.Cache.Object;
using Qualara.Db;
using NorveRel;
using Qualara.IO;
using NorveRel.CommonModels;


namespace NorveRel.Plate
{
    public class MarkerTrackData : TrackData, IMarkerTrackData, IStreamSerializable, IHasCacheCategory
    {
        public override int? ElementCount => Markers?.Count;

        public override bool HasHighRes => Markers != null;

        private IList<MarkerIntervalModel> _markers;

        /// <summary>
        /// The setter turns null into an empty list.
        /// </summary>
        public IList<MarkerIntervalModel> Markers {
            get { return _markers; }
            set { _markers = value ?? new List<MarkerIntervalModel>(); }
        }

        public byte[] CompressedMarkers { get; set; }

        public ICollection<NumId> DuplicateMarkerIds { get; set; }

       
        /// <summary>
        /// A null CompressedMarkers leaves everything unchanged; on success the bytes are dropped
        /// and the live list replaces them.
        /// </summary>
        public override void Decompress()
        {
            IList<MarkerIntervalModel> markers;
            ICollection<NumId> duplicateMarkerIds;
            GenericBpTrackData.DecompressMarkers(CompressedMarkers, out markers, out duplicateMarkerIds);
            if (markers != null)
            {
                CompressedMarkers = null;
                DuplicateMarkerIds = duplicateMarkerIds;
                _markers = markers;
            }
        }

        public string CacheCategory { get; set; }


        /// <summary>
        /// Compresses live markers for this write without keeping the bytes; with no data in either
        /// form, nothing is written.
        /// </summary>
        public void WriteBytes(System.IO.Stream outputStream)
        {
            byte[] compressedMarkers = CompressedMarkers;
            if (compressedMarkers == null && _markers != null)
                compressedMarkers = GenericBpTrackData.CompressMarkers(_markers);
            if (compressedMarkers == null)
                return;
            outputStream.WriteBuffer(compressedMarkers);
        }

        /// <summary>
        /// Reads markers straight from the stream, replacing any current list.
        /// </summary>
        public void ReadBytes(System.IO.Stream inputStream)
        {
            ICollection<NumId> duplicateMarkerIds;
            GenericBpTrackData.DecompressMarkers(inputStream, out _markers, out duplicateMarkerIds);
            DuplicateMarkerIds = duplicateMarkerIds;
        }

        }
}
