using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Plate;
 using NorveRel.Tree;
 using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Plate {

    /// <summary>
    /// Defines a request to load a plate and various tracks.
    /// The tracks that are always included in the response are:
    ///   - Ruler track.
    /// The tracks that are included in the response only if there are tracks
    /// defined at the least resolution (i.e. ORI=/).
    ///   - Alignment tracks (currently only at the least resolution, CONSENSUS ORI).
    ///   - Marker tracks (currently only at the least resolution, MARKER ORI).
    ///   - Collapsed probe tracks (currently only at the least resolution, SINGLE ORI).
    ///   - Multitier tracks (HaploResults, etc) (currently only at the least resolution, SINGLE ORI).
    ///   - Least resolution region tracks, if LoadHeatData is set.
    /// </summary>
    [Api("Loads various elements of a plate: metadata, track list, low and high resolution tracks.")]
    [Route("/plate")]
    [Route("/plate/{MapId}")]
    [DataContract]
    public class LoadPlate {
        /// <summary>
        /// The ID of the plate.
        /// </summary>
        [ApiMember(Description="Defines the plate to be loaded.", IsRequired=true)]
        [DataMember(Order=1, IsRequired=true)]
        public NumId MapId { get; set; }

        /// <summary>
        /// Lists the track IDs that are being loaded. The IDs must be for one of the following types: an alignment track,
        /// a marker track, a region track, a collapsed probesdetail track, or a multitier track. All listed tracks will be loaded,
        /// whether or not they're shown at the requested ORI. If this set is not empty, the ORI is ignored. If this set is empty,
        /// already-viewable track data is returned along with other data described by the load options.
        /// </summary>
        [DataMember(Order=2, IsRequired=false)]
        [ApiMember(Description = "Lists the tracks to be loaded, if any.", IsRequired = false)]
        public IList<NumId> TrackIds { get; set; }
        
        /// <summary>
        /// Options for what data should be required from the plate. These options pertain to prerequisite data that
        /// are needed for the request in general, not to the plate itself. This means, for instance, that these options
        /// can be used to tell the server to load new svg data if necessary, but not to load new map layouts.
        /// </summary>
        [ApiMember(Description="Describes parts of the plate that must be loaded.", IsRequired=false)]
        [DataMember(Order=3, IsRequired=false)]
        public LoadPlateOptions RequiredItems { get; set; }

        /// <summary>
        /// Options for what data can be optionally returned. Only things that can be returned quickly will be returned
        /// if they're optional.
        /// </summary>
        [ApiMember(Description="Describes parts of the plate that may be retrieved from cache, but only if they are already available.", IsRequired=false)]
        [DataMember(Order=4, IsRequired=false)]
        public LoadPlateOptions OptionalItems { get; set; }

        /// <summary>
        /// Backing field, so the setter can drop ranges that cover no real span.
        /// </summary>
        private Interval _nucRange;
        /// <summary>
        /// Only track data for this nucRange will be returned. Derived tracks (e.g. high-res tracks) will still waste resources to
        /// to be computed for the full plate data. This value can be null to specify not to return track data (useful if a request
        /// is just to load a track list or plate metadata). SEQ_ORIGIN or STRAND oris can also be used to build partial tracks
        /// from the full plate data. If NucRange is null, all results that were not filtered by TrackIds and that are toggled with
        /// <see cref="LoadPlateOptions.LoadHeatData"/> and <see cref="LoadPlateOptions.LoadBaseTracks"/> will be loaded.
        /// </summary>
        [ApiMember(Description="If not null, only loads data for the given nuc range", IsRequired=false)]
        [DataMember(Order=5, IsRequired = false)]
        public Interval NucRange {
            // Null means no range limit, as described above.
            get { return _nucRange; }
            set {
                // A SEQ_ORIGIN range of length 0 is stored as null; a length 1 range is kept, so
                // it loads that one position.
                if (value != null && value.Ori == ORI.NO && value.Length < 1) {
                    _nucRange = null;
                    return;
                }
                // Other orientations are kept even at length 1.
                _nucRange = value;
            }
        }

        /// <summary>
        /// Runs the setter so the default goes through the same rule as a set value.
        /// </summary>
        public LoadPlate() {
            // Null is the default, so track data loads for the whole plate unless a range is
            // given.
            this.NucRange = null;
        }
    }

    /// <summary>
    /// Encapsulates a plate data for the browser client.
    /// </summary>
    [DataContract]
    public class LoadPlateResponse : IApiResponse {
        /// <summary>
        /// Order 1 is kept for the error status, as in the other responses.
        /// </summary>
        [DataMember(Order=1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The map's ID, size, etc.
        /// </summary>
        [DataMember(Order=2)]
        public MapGridViewItem MapItem {
            // The cast throws if PlateData.MapItem holds a different type that is not a
            // MapGridViewItem.
            get { return (MapGridViewItem) this.PlateData.MapItem; }
            set { this.PlateData.MapItem = value; }
        }

        /// <summary>
        /// Basic information about all known tracks loaded on this plate.
        /// </summary>
        [DataMember(Order=3)]
        public IList<TrackInfo> TrackItems {
            // This property reads and writes PlateData directly, so there is only one copy of the
            // data.
            get { return this.PlateData.TrackItems; }
            set { this.PlateData.TrackItems = value; }
        }

        /// <summary>
        /// Annotation Track related data.
        /// </summary>
        [DataMember(Order=4)]
        public IDictionary<NumId/*MapId*/, AnnotTrackData> AnnotTracks {
            // Each typed track dictionary is a view over the one shared PlateData.TrackData,
            // filtered to type T.
            get { return this.GetTrackData<AnnotTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Cytoband Track related data.
        /// </summary>
        [DataMember(Order=5)]
        public IDictionary<NumId/*MapId*/, CytobandTrackData> CytobandTracks {
            get { return this.GetTrackData<CytobandTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Generic BP Track related data.
        /// </summary>
        [DataMember(Order=6)]
        public IDictionary<NumId/*MapId*/, GenericBpTrackData> GenericBpTracks {
            get { return this.GetTrackData<GenericBpTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Heat Track related data.
        /// </summary>
        [DataMember(Order=7)]
        public IDictionary<NumId/*MapId*/, HeatTrackData> HeatTracks {
            get { return this.GetTrackData<HeatTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Marker Track related data.
        /// </summary>
        [DataMember(Order=8)]
        public IDictionary<NumId/*MapId*/, MarkerTrackData> MarkerTracks {
            get { return this.GetTrackData<MarkerTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Qtl Track related data.
        /// </summary>
        [DataMember(Order=9)]
        public IDictionary<NumId/*MapId*/, QtlTrackData> QtlTracks {
            get { return this.GetTrackData<QtlTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Scaffold Track related data (protocol buffer version).
        /// This track does not utilize the protocol buffer standard, but has its own special indexing mechanism.
        /// </summary>
        [DataMember(Order=10)]
        public IDictionary<NumId/*MapId*/, ScaffoldBpTrackData> ScaffoldBpTracks {
            get { return this.GetTrackData<ScaffoldBpTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Scaffold Track related data (SVG).
        /// </summary>
        [DataMember(Order=11)]
        public IDictionary<NumId/*MapId*/, ScaffoldTrackData> ScaffoldTracks {
            get { return this.GetTrackData<ScaffoldTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Quant Run Track related data.
        /// </summary>
        [DataMember(Order=12)]
        public IDictionary<NumId/*MapId*/, QuantRunTrackData> QuantRunTracks {
            get { return this.GetTrackData<QuantRunTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Blast Run Track related data.
        /// </summary>
        [DataMember(Order=13)]
        public IDictionary<NumId/*MapId*/, BlastRunTrackData> BlastRunTrackDatas {
            get { return this.GetTrackData<BlastRunTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Dense Marker Blast Run Track related data.
        /// </summary>
        [DataMember(Order=14)]
        public IDictionary<NumId/*MapId*/, DenseBpMarkerTrackData> DenseBpMarkerTrackDatas {
            get { return this.GetTrackData<DenseBpMarkerTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// Group information about tracks in the plate data.
        /// </summary>
        [DataMember(Order=15)]
        public IDictionary<NumId/*MapId*/, GroupInfo> Groups {
            // Groups are stored in PlateData, not in this response object.
            get { return this.PlateData.Groups; }
            set { this.PlateData.Groups = value; }
        }

        /// <summary>
        /// Synteny Track related data.
        /// </summary>
        [DataMember(Order=16)]
        public IDictionary<NumId/*MapId*/, SyntenyTrackData> SyntenyTracks {
            get { return this.GetTrackData<SyntenyTrackData>(); }
            set { this.SetTrackData(value); }
        }

        /// <summary>
        /// The encapsulated <see cref="NorveRel.Plate.PlateData"/>.
        /// </summary>
        [IgnoreDataMember]
        public PlateData PlateData { get; set; }

        /// <summary>
        /// PlateData must exist before any property runs, because the deserializer calls setters
        /// that write straight into it.
        /// </summary>
        public LoadPlateResponse() {
            // Replacing PlateData later swaps the data seen by every track property at once.
            this.PlateData = new PlateData();
        }

        /// <summary>
        /// Returns a typed view over the mixed dictionary, or null when no track data exists yet.
        /// </summary>
        private IDictionary<NumId, T> GetTrackData<T>() where T : ITrackData {
            // A new adapter is built on each get, so changes through it write to the shared
            // dictionary.
            if (this.PlateData.TrackData != null)
                return new HeteroDictionaryAdapter<NumId, ITrackData, T>(this.PlateData.TrackData);
            return null;
        }

        /// <summary>
        /// Merges the given entries into the shared dictionary, keyed by track ID.
        /// </summary>
        private void SetTrackData<T>(IEnumerable<KeyValuePair<NumId, T>> trackData) where T : ITrackData {
            // Null clears only entries of type T, so setting one track kind to null leaves the
            // other kinds in place.
            if (trackData == null) {
                // If there is no dictionary yet, there is nothing to clear.
                if (this.PlateData.TrackData != null) {
                    // ReSharper disable RedundantEnumerableCastCall - ReSharper is unhappy about ToArray because it believes there's an implicit cast here.
                    foreach (var id in this.PlateData.TrackData.Where(kvp => kvp.Value?.GetType() == typeof(T)).Select(kvp => kvp.Key).ToArray()) {
                        // The keys are copied with ToArray first, because removing from the
                        // dictionary while enumerating it would throw.
                        this.PlateData.TrackData.Remove(id);
                    }
                    // ReSharper restore RedundantEnumerableCastCall
                }
                // Returning here avoids creating an empty dictionary just to clear it.
                return;
            }
            // The dictionary is made on the first non-null set, so an empty input still leaves a
            // non-null TrackData.
            if (this.PlateData.TrackData == null)
                this.PlateData.TrackData = new Dictionary<NumId, ITrackData>();
            // The new entries are merged without clearing old entries of type T, so setting a
            // collection adds to what is there.
            foreach (var kvp in trackData) {
                // The indexer overwrites on a duplicate ID, so the last value wins, even over an
                // entry of another track type with the same ID.
                this.PlateData.TrackData[kvp.Key] = kvp.Value;
            }
        }
    }
}
