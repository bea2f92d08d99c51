/*
 * Serves plate data from the database. A dictionary of track loaders keyed by TrackType is filled
 * in the constructor and picks the loader for high-resolution loads in RefinePlateData. The
 * DataStore, ErrorLogger and MarkerMappingsStore setters push their value into the loaders
 * registered at the time of the call, so a loader registered later gets these values only if the
 * setter runs again. The other members run SQL that finds links between tracks, maps, markers and
 * annotations. Most instance methods open a connection with OpenConnection(true) inside a using
 * block and close it before returning.
 */
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Marker;
using NorveRel.Plate.Link;
using NorveRel.Synteny;
using NorveRel.Tree;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Plate {
    public class QualaraDbPlateDao : CrsDbDao, IPlateDao, IDao {
        /// <summary>
        /// One loader per TrackType. GetTrackLoader throws for any type with no entry here, and the
        /// Unknown entry lets tracks whose type parses to Unknown load as marker tracks.
        /// </summary>
        private readonly IDictionary<TrackType, ITrackLoader> trackLoaders;
        private IDataStore dataStore;
        private MarkerMappingsStore _markerMappingsStore;
        private IErrorLogger _errorLogger;

        public IDataStore DataStore {
            get { return dataStore; }
            set {
                dataStore = value;
                object[] val = { value };
                foreach (var trackLoader in trackLoaders.Values) {
                    // Each public instance property whose type can hold an IDataStore is set
                    // through its public setter. GetSetMethod() with no argument returns null for
                    // a private or missing setter, and such properties are skipped.
                    foreach (var prop in trackLoader.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => typeof(IDataStore).IsAssignableFrom(p.PropertyType))) {
                        var m = prop.GetSetMethod();
                        if (m != null) {
                            m.Invoke(trackLoader, val);
                        }
                    }
                }
            }
        }

        public MarkerMappingsStore MarkerMappingsStore {
            get { return _markerMappingsStore; }
            set {
                _markerMappingsStore = value;
                // Unlike the other two setters, this one uses a type test rather than property
                // reflection, so only MarkerTrackLoader instances and their subclasses receive the
                // store.
                foreach (var trackLoader in trackLoaders.Values) {
                    var markerTrackLoader = trackLoader as MarkerTrackLoader;
                    if (markerTrackLoader != null) {
                        markerTrackLoader.MarkerMappingsStore = _markerMappingsStore;
                    }
                }
            }
        }


        public IErrorLogger ErrorLogger {
            get { return _errorLogger; }
            set {
                _errorLogger = value;
                object[] val = { value };
                foreach (var trackLoader in trackLoaders.Values) {
                    // Same reflection walk as the DataStore setter, matching properties that can
                    // hold an IErrorLogger.
                    foreach (var prop in trackLoader.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => typeof(IErrorLogger).IsAssignableFrom(p.PropertyType))) {
                        var m = prop.GetSetMethod();
                        if (m != null) {
                            m.Invoke(trackLoader, val);
                        }
                    }
                }
            }
        }

        public QualaraDbPlateDao() {
            // The dictionary must exist before the RegisterTrackLoader calls below, which write
            // into it and hand this DAO to each loader through reflection.
            trackLoaders = new Dictionary<TrackType, ITrackLoader>();

            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.ANNOT_TRACK, new AnnotTrackLoader { LoadOrfs = true });
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.SYNTENY_TRACK, new SyntenyTrackLoader());
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.BLAST_RUN_TRACK, new BlastRunTrackLoader());
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.QUANT_TRACK, new QuantTrackLoader());
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.CYTOBAND_TRACK, new CytobandTrackLoader());

            // GENERIC_BP, HEAT, MARKER and Unknown each get their own MarkerTrackLoader instance,
            // constructed with the track type it serves.
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.GENERIC_BP_TRACK, new MarkerTrackLoader(NorveRel.CommonModels.Maps.TrackType.GENERIC_BP_TRACK));
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.DENSE_BP_MARKER_TRACK, new DenseBpMarkerTrackLoader { });
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.HEAT_TRACK, new MarkerTrackLoader(NorveRel.CommonModels.Maps.TrackType.HEAT_TRACK));
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.MARKER_TRACK, new MarkerTrackLoader(NorveRel.CommonModels.Maps.TrackType.MARKER_TRACK));

            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.QTL_TRACK, new QtlTrackLoader());

            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.SCAFFOLD_BP_TRACK, new ScaffoldBpTrackLoader());
            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.SCAFFOLD_TRACK, new ScaffoldTrackLoader());

            RegisterTrackLoader(NorveRel.CommonModels.Maps.TrackType.Unknown, new MarkerTrackLoader(NorveRel.CommonModels.Maps.TrackType.Unknown));
        }


        /// <summary>
        /// Registering a type again replaces its loader. Any public settable property typed as
        /// CrsDbDao or a subtype is set to this DAO by reflection, so the loader can share its
        /// connections.
        /// </summary>
        public void RegisterTrackLoader(TrackType trackType, ITrackLoader loader) {
            trackLoaders[trackType] = loader;
            // Invoke takes its arguments as an object array, so the array is built once and reused
            // for every matching property.
            object[] val = { this };
            foreach (var prop in loader.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => typeof(CrsDbDao).IsAssignableFrom(p.PropertyType))) {
                var m = prop.GetSetMethod();
                if (m != null) {
                    m.Invoke(loader, val);
                }
            }
        }

        /// <summary>
        /// Returns oldData itself when ValidateLoadPlateRequest rejects the request, and null when
        /// status reports cancellation. Otherwise it returns a clone with group metadata, the track
        /// list and high-res track data filled in as requiredItems asks. optionalItems is not read.
        /// </summary>
        public PlateData RefinePlateData(PlateData oldData, IList<NumId> trackIds, LoadPlateOptions requiredItems, LoadPlateOptions optionalItems, Interval nucRange, ICancellableTask status) {

            if (!PlateDaoExtensions.ValidateLoadPlateRequest(this, oldData, requiredItems))
                return oldData;

            // From here on changes go to the clone. oldData is returned only on the early
            // validation failure above.
            var newData = (PlateData) oldData.Clone();
            var mapId = oldData.MapItem.MapId;

            using (var conn = OpenConnection(true)) {

                // A map item missing any field that IsValidMapItem needs is replaced by the
                // grid-view row for the same map id.
                if (!PlateDaoExtensions.IsValidMapItem(this, newData.MapItem))
                    newData.MapItem = MapGridViewControlDb.GetGridViewItem(conn.Db, mapId, StorageConfigTableExists(conn.Db));

                // check if load was cancelled... 
                if (status != null && status.IsCancelled()) return null;

                // Flags are tested with a bitwise AND against zero, so any overlap with the mask
                // counts as requested.
                if ((requiredItems & LoadPlateOptions.GroupMetaData) > 0) {
                    newData.Groups = MapDb.GetAllGroups(conn.Db);
                }


                // numSteps stays -1 only when no track metadata, high-res data or track ids are
                // involved, and then no progress is reported.
                var numSteps = -1;
                var trackCount = trackIds == null ? 0 : trackIds.Count;

                // High-res loading looks tracks up in TrackItems, so requesting HighResTracks also
                // forces the track list to be present.
                var needTrackMetadata = (requiredItems & (LoadPlateOptions.TrackMetadata | LoadPlateOptions.HighResTracks)) > 0;
                if (needTrackMetadata || trackCount > 0) {
                    // Worked example: with 3 track ids, numSteps is 3*2+1 = 7, and the report
                    // below is step 1 of 7. No later step is reported in this method.
                    numSteps = (trackCount * 2) + 1; // 1 step for track meta, 2 steps for each track (low and high res of each track)

                    if (needTrackMetadata) {
                        // The track list is reread only when some requested id is missing from the
                        // cached items. A null trackIds asks for no ids, so cached items are kept.
                        if (newData.TrackItems == null || (trackIds != null && !trackIds.All(trackId => newData.TrackItems.Any(tr => tr.TrackId.HasValue && tr.TrackId.Value == trackId)))) {
                            newData.TrackItems = MapDb.ListAllTracks(conn.Db, mapId);
                        }
                    }

                    if (status != null) {
                        if (status.IsCancelled()) return null;
                        // The payload is another clone, so a progress listener gets its own
                        // PlateData object at this step.
                        status.Progress = new ProgressInfo(1, numSteps) { UserObject = newData.Clone() };
                    }

                    // When HighResTracks is requested, trackIds must be non-null, because it is
                    // enumerated directly below.
                    if ((requiredItems & LoadPlateOptions.HighResTracks) > 0) {
                        if (newData.TrackData == null) newData.TrackData = new Dictionary<NumId, ITrackData>();
                        foreach (var trackId in trackIds.Where(id => id.IsValid)) {
                            // Invalid ids are skipped, and a track whose cached data already has
                            // high-res content is not loaded again.
                            if (!newData.TrackData.TryGetValue(trackId, out ITrackData trackData) || !trackData.HasHighRes) {
                                // find the track item
                                var trackItem = newData.TrackItems.FirstOrDefault(ti => ti.TrackId == trackId);
                                trackData = LoadHighResTrack(conn, newData.MapItem, trackItem, nucRange);
                                // A null result leaves any existing entry for the id, such as
                                // low-res data, in place.
                                if (trackData != null) {
                                    newData.TrackData[trackId] = trackData;
                                }
                            }
                        }
                    }
                }
            }


            return newData;

        }





        /// <summary>
        /// The loader is fetched with validate set to false, so Validate is not called on this
        /// path.
        /// </summary>
        private ITrackData LoadHighResTrack(IQualaraDbConnection conn, IMapItem mapItem, TrackInfo trackItem, Interval nucRange) {
            var loader = GetTrackLoader(mapItem, trackItem, false);
            var trackData = loader.LoadHighRes(conn, QualaraDbFactory, mapItem, trackItem, nucRange);
            return trackData;
        }

        [NotNull]
        private ITrackLoader GetTrackLoader(IMapItem mapItem, TrackInfo trackItem, bool validate = true) {
            if (trackItem == null) throw new ArgumentNullException(nameof(trackItem));

            if (!trackLoaders.TryGetValue(TrackTypeFromString(trackItem.TrackType), out ITrackLoader loader))
                throw new ArgumentException("Unknown track type " + trackItem.TrackType, nameof(trackItem));
            if (validate) {
                loader.Validate(mapItem, trackItem);
            }

            return loader;
        }




        #region IPlateDao Members


        public bool TrackHasQtls(NumId trackId, ICollection<NumId> qtls) {
            // An empty or null qtls answers false without opening a connection.
            if (qtls == null || qtls.Count == 0)
                return false;
            using (var conn = OpenConnection(true)) {
                return MapDb.TrackHasQtls(conn.Db, trackId, qtls);
            }
        }

        private const string CONNECTED_MARKERS_QUERY = @"SELECT /*+ rule */ distinct mp1.marker_id
   FROM mk_mapping mp1
   WHERE mp1.track_id = :trackId1 
   AND EXISTS (SELECT 1 
         FROM mk_mapping mp2
         WHERE mp2.track_id = :trackId2
            AND mp2.marker_id = mp1.marker_id)";

        /// <summary>
        /// A shared column list. It starts and ends with spaces so it can be joined between other
        /// SQL fragments, and the optional element_color column is appended after it.
        /// </summary>
        private const string TRACK_CONNECTOR_COLUMNS = "  t.track_connector_id, t.display_name,   t.from_track_id, t.to_track_id,   t.from_start_pos, t.from_end_pos,  t.to_start_pos, t.to_end_pos ";


        /// <summary>
        /// Returns an empty list, not null, when the two tracks share no marker.
        /// </summary>
        public ICollection<NumId> GetConnectedMarkerIds(NumId fromTrackId, NumId toTrackId) {
            using (var conn = OpenConnection(true)) {
                var result = new List<NumId>();

                using (var rs = conn.Db.SelectB(
                        CONNECTED_MARKERS_QUERY,
                        "trackId1", fromTrackId,
                        "trackId2", toTrackId)) {
                    while (rs.NextRow()) {
                        result.Add(rs.GetNumId(0));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Runs the same query as GetConnectedMarkerIds but only asks whether any row exists.
        /// </summary>
        public bool AnyConnectedMarkerIds(NumId fromTrackId, NumId toTrackId) {
            using (var conn = OpenConnection(true)) {
                return conn.Db.ExistsB(
                        CONNECTED_MARKERS_QUERY,
                        "trackId1", fromTrackId,
                        "trackId2", toTrackId);
            }
        }

        /// <summary>
        /// Picks one of two query forms. When annotations can be loaded by track id, they are
        /// matched on gdna_annot.track_id directly. Otherwise each track is reached through its
        /// map's genome DNA id and the annotation method. Both forms count only relations ranked
        /// first in both directions, where rank_no and rank_no_rev are 1.
        /// </summary>
        static string GetAnnotLinkQuery(QualaraDb db) {
            return AnnotDb.CanLoadByTrackId(db) ?
@"select ga0.annot_id from_id, 
         ga1.annot_id to_id
  from gdna_annot ga0,
       marker_relation mr,
       gdna_annot ga1
 where ga0.track_id =:fromTrackId
   and ga1.track_id =:toTrackId
   and ga0.annot_id = mr.from_annot_id
   and ga1.annot_id = mr.to_annot_id 
   and mr.rank_no = 1
   and mr.rank_no_rev = 1" :
@"select /*+ first_rows */  ga0.annot_id from_id, 
         ga1.annot_id to_id
  from gdna_annot ga0,
       marker_relation mr,
       gdna_annot ga1,
       mk_map mp0, 
       mk_map mp1,
       track t0,
       track t1
 where ga0.genome_dna_id = mp0.genome_dna_id 
   and ga1.genome_dna_id = mp1.genome_dna_id
   and ga0.method = t0.method and t0.map_id = mp0.map_id
   and ga1.method = t1.method and t1.map_id = mp1.map_id  
   and t0.track_id =:fromTrackId
   and t1.track_id =:toTrackId
   and ga0.annot_id = mr.from_annot_id
   and ga1.annot_id = mr.to_annot_id 
   and mr.rank_no = 1
   and mr.rank_no_rev = 1";
        }


        public AnnotAnnotLinkResult GetLinkedAnnotsForTracks(NumId fromTrackId, NumId toTrackId) {

            using (var conn = OpenConnection(true)) {
                return GetLinkedAnnotsForTracks(conn.Db, fromTrackId, toTrackId);
            }
        }


        /// <summary>
        /// Tries the from-to direction first. If that finds no links, it reruns the query with the
        /// tracks swapped and returns that result even when it is empty, with FromTrackId and
        /// ToTrackId swapped to match. Example: links stored only as B to A, asked for with (A, B),
        /// come back with FromTrackId = B.
        /// </summary>
        public static AnnotAnnotLinkResult GetLinkedAnnotsForTracks(QualaraDb db, NumId fromTrackId, NumId toTrackId) {
            var query = GetAnnotLinkQuery(db);

            using (var rs = db.SelectB(query,
                    "fromTrackId", fromTrackId,
                    "toTrackId", toTrackId)) {

                var hits = MarkerDb.PopulateAnnotAnnotLinks(rs);
                if (hits.Count > 0) {
                    return new AnnotAnnotLinkResult { FromTrackId = fromTrackId, ToTrackId = toTrackId, LinkedAnnots = hits };
                }
            }

            using (var rs = db.SelectB(query,
                     "fromTrackId", toTrackId,
                    "toTrackId", fromTrackId)) {
                var hits = MarkerDb.PopulateAnnotAnnotLinks(rs);
                return new AnnotAnnotLinkResult { FromTrackId = toTrackId, ToTrackId = fromTrackId, LinkedAnnots = hits };
            }

        }

        /// <summary>
        /// Uses the same two-direction search as GetLinkedAnnotsForTracks, but returns true at the
        /// first row found in either direction.
        /// </summary>
        public bool AnyLinkedAnnots(NumId fromTrackId, NumId toTrackId) {
            using (var conn = OpenConnection(true)) {

                using (var rs0 = conn.Db.SelectB(1, GetAnnotLinkQuery(conn.Db),
                        "fromTrackId", fromTrackId,
                        "toTrackId", toTrackId)) {
                    if (rs0.MoveNext()) return true;
                }

                using (var rs1 = conn.Db.SelectB(1, GetAnnotLinkQuery(conn.Db),
                         "fromTrackId", toTrackId,
                        "toTrackId", fromTrackId)) {
                    if (rs1.MoveNext()) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Fills only what is missing from a clone of details: the map and connector metadata when
        /// HasMetadata() is false, and the qualifiers when HasQualifiers() is false. A null details
        /// starts from an empty object.
        /// </summary>
        public TrackConnectorRibbonDetails UpdateTrackConnectorDetails(NumId trackConnectorId, TrackConnectorRibbonDetails details) {
            using (var conn = OpenConnection(true)) {
                // The same flag picks the select list and is passed to CreateTrackConnectorRibbon,
                // so the columns and the row reader agree.
                var hasColor = SyntenyDb.HaveRibbonColor(conn.Db);
                var result = details == null ? new TrackConnectorRibbonDetails() : (TrackConnectorRibbonDetails) details.Clone();

                if (!result.HasMetadata()) {
                    using (var rs = QualaraDbHelper.SelectB(conn.Db, "select   ms1.display_name as from_map_set_name,   m1.map_name as from_map_name,   ms1.distance_unit as from_distance_unit,   m1.map_id as from_map_id,   ms2.display_name as to_map_set_name,   m2.map_name as to_map_name,   m2.map_id as to_map_id,   ms2.distance_unit as to_distance_unit," + TRACK_CONNECTOR_COLUMNS + (hasColor ? ", t.element_color " : "") + "from   track_connector t, track tr1, track tr2,   mk_map m1, map_set ms1,   mk_map m2, map_set ms2 where  ((t.from_track_id = tr1.track_id and t.to_track_id = tr2.track_id) or  (t.to_track_id = tr1.track_id and t.from_track_id = tr2.track_id)) and tr1.map_id = m1.map_id and m1.map_set_id = ms1.map_set_id and t.to_track_id = tr2.track_id and tr2.map_id = m2.map_id and m2.map_set_id = ms2.map_set_id and t.track_connector_id = :trackConId", "trackConId", trackConnectorId)) {
                        // Only the first row is used. If there is none, FromMap, ToMap and
                        // Connector keep their earlier values.
                        if (rs.NextRow()) {
                            result.FromMap = new TrackConnectorMapDetails {
                                MapId = rs.GetNumId("from_map_id"),
                                MapSetName = rs.GetString("from_map_set_name"),
                                MapName = rs.GetString("from_map_name"),
                                DistanceUnit = rs.GetString("from_distance_unit")
                            };
                            result.ToMap = new TrackConnectorMapDetails {
                                MapId = rs.GetNumId("to_map_id"),
                                MapSetName = rs.GetString("to_map_set_name"),
                                MapName = rs.GetString("to_map_name"),
                                DistanceUnit = rs.GetString("to_distance_unit")
                            };

                            result.Connector = SyntenyDb.CreateTrackConnectorRibbon(rs, hasColor);
                        }
                    }
                }

                if (!result.HasQualifiers()) {
                    // Qualifiers gets a fresh dictionary. A qual_name that repeats keeps the value
                    // from the last row read.
                    result.Qualifiers = new Dictionary<string, string>();
                    using (var rs = QualaraDbHelper.SelectB(conn.Db, "select qual_name, qual_value from track_connector_qualifier where track_connector_id = :trackConId", "trackConId", trackConnectorId)) {
                        while (rs.NextRow()) {
                            result.Qualifiers[rs.GetString("qual_name")] = rs.GetString("qual_value");
                        }
                    }
                }

                return result;
            }
        }

        public IList<TrackRibbonList> LoadSyntenyTrack(NumId fromTrackId) {
            using (var conn = OpenConnection(true)) {
                return SyntenyDb.LoadSyntenyTrack(conn.Db, fromTrackId);
            }
        }




        public IList<TrackRibbonList> GetTrackConnectors(NumId fromMapId, NumId toMapId) {
            // Passes NumId.INVALID_ID as the track id and filters by the two map ids only.
            return GetTrackConnectors(NumId.INVALID_ID, fromMapId, toMapId);
        }

        private IList<TrackRibbonList> GetTrackConnectors(NumId fromTrackId, NumId fromMapId, NumId toMapId) {
            using (var conn = OpenConnection(true)) {
                return SyntenyDb.LoadTrackConnectors(conn.Db, fromTrackId, fromMapId, toMapId);
            }
        }

        public bool AnyAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId markerTrackId) {
            using (var conn = OpenConnection(true)) {
                // Both forms ask whether any relation links a marker mapped on the marker track,
                // read from from_marker_id, to an annotation of the annotation track, read from
                // to_annot_id. The second form finds the annotation track through map genome DNA
                // and method.
                var sql = AnnotDb.CanLoadByTrackId(conn.Db) ?
@"select 1 from dual where exists(select /*+ first_rows */ 1
                 from marker_relation mr
                 join mk_mapping mk on MK.MARKER_ID=MR.FROM_MARKER_ID
                 join track tm on tm.track_id = mk.track_id
                 join gdna_annot ga on GA.ANNOT_ID=MR.TO_ANNOT_ID
                 where tm.TRACK_ID=:markerTrackId and ga.track_id = :annotTrackId)" :
@"select 1 from dual where exists(select /*+ first_rows */ 1
                 from marker_relation mr
                 join mk_mapping mk on MK.MARKER_ID=MR.FROM_MARKER_ID
                 join track tm on tm.track_id = mk.track_id
                 join gdna_annot ga on GA.ANNOT_ID=MR.TO_ANNOT_ID
                 join mk_map mp on mp.genome_dna_Id=ga.genome_dna_id
                 join track ta on ta.method = ga.method and ta.map_id = mp.map_id
                 where tm.TRACK_ID=:markerTrackId and ta.track_id = :annotTrackId)";
                return conn.Db.ExistsB(sql, "markerTrackId", markerTrackId, "annotTrackId", annotTrackId);
            }
        }

        public ICollection<MarkerAnnotLink> GetLinkedMarkers(NumId annotMapId, NumId geneticTrackId) {
            using (var conn = OpenConnection(true)) {
                return MarkerDb.GetLinkedMarkers(conn.Db, annotMapId, geneticTrackId);
            }
        }


        public ICollection<MarkerAnnotLink> GetAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId geneticTrackId) {
            using (var conn = OpenConnection(true)) {
                return MarkerDb.GetLinkedMarkersForTracks(conn.Db, annotTrackId, geneticTrackId);
            }
        }




        /// <summary>
        /// Reads the mv_track_links view first. Any DbException from that query leads to the
        /// fallback below, which computes the links from base tables on the same connection.
        /// </summary>
        public TrackIdLinkMatrix GetAllowedLinks(NumId fromMapId, NumId toMapId) {
            var result = new TrackIdLinkMatrix(fromMapId, toMapId);

            using (var conn = OpenConnection(true)) {
                try {
                    // The in-lists keep rows between the two maps in either direction, and the <>
                    // drops same-map pairs. Example: with maps 5 and 7, rows 5 to 7 and 7 to 5 are
                    // kept, but 5 to 5 is not.
                    using (var rs = conn.Db.SelectB("select /*+ first_rows */ from_map_id, from_track_id, to_map_id, to_track_id from mv_track_links where from_map_id in (:fromMapId, :toMapId)   and to_map_id in (:fromMapId, :toMapId)   and from_map_id <> to_map_id",
                            "fromMapId", fromMapId,
                            "toMapId", toMapId)) {
                        FillMatrix(result, rs);
                    }
                    return result;
                } catch (DbException) {
                    // The fallback unions three kinds of link: markers mapped on two different
                    // tracks, annotation-to-annotation relations, and relations that name both a
                    // marker and an annotation in either column. UNION removes duplicate rows
                    // across the three.
                    using (var rs = conn.Db.SelectB(@"select from_map_id, from_track_id, to_map_id, to_track_id from ( " +
                        (AnnotDb.CanLoadByTrackId(conn.Db) ?
@"SELECT DISTINCT mk1.track_id AS from_track_id,
                mk2.track_id AS to_track_id,
                t1.MAP_ID AS from_map_id,
                T2.MAP_ID AS to_map_id
  FROM mk_mapping mk1
  JOIN mk_mapping mk2 ON MK2.MARKER_Id = MK1.MARKER_ID
  JOIN track t1 ON MK1.TRACK_ID = T1.TRACK_ID
  JOIN track t2 ON MK2.TRACK_ID = T2.TRACK_ID AND MK1.TRACK_ID <> MK2.TRACK_ID
UNION
SELECT DISTINCT ga1.TRACK_ID AS from_track_id,
                ga2.TRACK_ID AS to_track_id,
                mp1.MAP_ID AS from_map_id,
                mp2.MAP_ID AS to_map_id
  FROM marker_relation
       JOIN gdna_annot ga1 ON ga1.annot_id = from_annot_id
       JOIN gdna_annot ga2 ON ga2.annot_id = to_annot_id
       JOIN mk_map mp1 ON GA1.GENOME_DNA_ID = MP1.GENOME_DNA_ID 
       JOIN mk_map mp2 ON GA2.GENOME_DNA_ID = MP2.GENOME_DNA_ID
UNION
SELECT DISTINCT MK1.TRACK_ID AS from_track_id,
                ga1.TRACK_ID AS to_track_id,
                t2.MAP_ID AS from_map_id,
                mp1.MAP_ID AS to_map_id
  FROM marker_relation
       JOIN gdna_annot ga1 ON ga1.annot_id IN (from_annot_id, to_annot_id)
       JOIN mk_mapping mk1 ON MK1.MARKER_ID IN (from_marker_id, to_marker_id)
       JOIN mk_map mp1 ON MP1.GENOME_DNA_ID = GA1.GENOME_DNA_ID
       JOIN track t2 ON MK1.TRACK_ID = T2.TRACK_ID" :
@"select distinct mk1.track_id as from_track_id, mk2.track_id as to_track_id, t1.MAP_ID as from_map_id,T2.MAP_ID as to_map_id 
from mk_mapping mk1
join mk_mapping mk2 on MK2.MARKER_Id=MK1.MARKER_ID and MK1.TRACK_ID!=MK2.TRACK_ID
join track t1 on MK1.TRACK_ID=T1.TRACK_ID
join track t2 on MK2.TRACK_ID=T2.TRACK_ID
and MK1.TRACK_ID<>MK2.TRACK_ID
union
select distinct T1.TRACK_ID as from_track_id, T2.TRACK_ID as to_track_id, T1.MAP_ID as from_map_id, T2.MAP_ID as to_map_id
from marker_relation
join gdna_annot ga1 on ga1.annot_id = from_annot_id
join gdna_annot ga2 on ga2.annot_id = to_annot_id
join mk_map mp1 on GA1.GENOME_DNA_ID=MP1.GENOME_DNA_ID
join mk_map mp2 on GA2.GENOME_DNA_ID=MP2.GENOME_DNA_ID
join track t1 on T1.MAP_ID=MP1.MAP_ID and T1.METHOD=GA1.METHOD
join track t2 on T2.MAP_ID=MP2.MAP_ID and T2.METHOD=GA2.METHOD
union
select distinct MK1.TRACK_ID as from_track_id, T1.TRACK_ID as to_track_id, t2.MAP_ID as from_map_id, t1.MAP_ID as to_map_id 
from marker_relation
join gdna_annot ga1 on ga1.annot_id in (from_annot_id,to_annot_id)
join mk_mapping mk1 on MK1.MARKER_ID in (from_marker_id,to_marker_id)
join mk_map mp1 on MP1.GENOME_DNA_ID=GA1.GENOME_DNA_ID
join track t1 on T1.MAP_ID=MP1.MAP_ID and T1.METHOD=GA1.METHOD
join track t2 on MK1.TRACK_ID=T2.TRACK_ID") + ") where from_map_id in (:fromMapId, :toMapId)   and to_map_id in (:fromMapId, :toMapId)   and from_map_id <> to_map_id",
                            "fromMapId", fromMapId,
                            "toMapId", toMapId)) {
                        FillMatrix(result, rs);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Marks each returned pair of map and track as linked, in the direction the row gives. A
        /// database that returns both directions fills both.
        /// </summary>
        public static void FillMatrix(TrackIdLinkMatrix result,QualaraResultSet rs)
        {
            while (rs.NextRow()) {
                result.SetLinked(rs.GetNumId("from_map_id"), rs.GetNumId("from_track_id"), rs.GetNumId("to_map_id"), rs.GetNumId("to_track_id"), true);
            }
        }

        #endregion
    }
}
