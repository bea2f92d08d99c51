/*
 * Reads marker data from the database for detail pages, location lists, track summaries and batch
 * lookups by name or id. Instance methods open a connection through OpenConnection and dispose it
 * before returning. The static helpers take an open QualaraDb instead, so a caller can run them on
 * its own connection. Positions on maps whose distance unit is "bp" are lowered by one when read,
 * and range bounds are raised by one before querying, so callers see positions one below the
 * stored values. Batch methods split their id or name lists with QueryUtils.SplitInClause, run one
 * query per chunk on the same connection, and merge the rows into dictionaries keyed by NumId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Common;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Qualifier;
using JetBrains.Annotations;

namespace NorveRel.Marker
{
    public class CrsDbMarkerDao : CrsDbDao, IMarkerDao
    {

        /// <summary>
        /// Tolerance LoadBpMappings uses to decide whether a mapping's end differs from its start;
        /// a difference at or below it produces a single-point marker.
        /// </summary>
        private const double EPSILON = 0.000000000000001;

        /// <summary>
        /// Returns at most the basic fields of one marker. Organism and assay type are
        /// outer-joined, so a marker lacking them still yields a row with nulls there, while the
        /// inner join on marker_type yields no row for a marker whose type has no marker_type
        /// entry. nvl falls back to the raw type names when no display text is set.
        /// </summary>
        private static readonly String SELECT_MARKER = @"
select nvl(mt.display_text, mt.type_name) marker_type, 
o.name source_organism, source_id, m.description, m.primary_name, 
nvl(at.display_text, at.assay_type_name) as assay_type,
o.id o_id
from marker m 
left outer join organism o on m.source_organism_id = o.id 
left outer join assay_type at on at.assay_type_name = m.assay_type 
inner join marker_type mt on mt.type_name = m.marker_type 
where m.marker_id = :markerId".Trim();

        /// <summary>
        /// Matches on both the marker id and the mapping id, so a mapping that belongs to another
        /// marker returns no row. The chain of inner joins from track to map, map set and organism
        /// also returns no row if any link is missing.
        /// </summary>
        private static readonly String GET_MARKER_MAPPING_QUERY = @"
select mk.map_start_pos, mk.map_end_pos, mk.score,
       mp.map_name, mpset.display_name, o.name,
       MPSET.MAP_SET_ID,
       o.id organism_id,
       MPSET.CHROM_VERSION, 
       mpset.distance_unit
from marker m 
inner join mk_mapping mk on mk.marker_id = m.marker_id and mk.mapping_id = :mappingId
inner join track tk on tk.track_id = mk.track_id 
inner join mk_map mp on mp.map_id = tk.map_id 
inner join map_set mpset on mpset.map_set_id = mp.map_set_id
inner join organism o on o.id = mpset.organism_id
where m.marker_id = :markerId".Trim();

        /// <summary>
        /// Fills the given object in place and returns the same instance. Each flag in infoToLoad
        /// enables one query, and all enabled queries share one connection. With an invalid marker
        /// id or MarkerLoadInfo.None, nothing is touched, not even MarkerQualifierModel.
        /// </summary>
        public MarkerDetails PopulateMarkerDetails(MarkerDetails markerDetails, MarkerLoadInfo infoToLoad = MarkerLoadInfo.All)
        {
            NumId markerId = markerDetails.MarkerId;
            if (!markerId.IsValid || infoToLoad == MarkerLoadInfo.None)
            {
                return markerDetails;
            }

            // Replaced before any query runs, so any qualifier model already on the object is
            // discarded whenever at least one kind of information is loaded.
            markerDetails.MarkerQualifierModel = new QualifierFormattingModel();

            using (IQualaraDbConnection conn = OpenConnection())
            {
                if ((infoToLoad & MarkerLoadInfo.BasicDetails) > 0)
                {
                    using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, SELECT_MARKER, "markerId", markerId))
                    {
                        // If the marker has no row, the basic fields keep whatever values they had
                        // before the call.
                        if (rs.NextRow())
                        {
                            markerDetails.MarkerType = rs.GetString("marker_type");
                            markerDetails.SourceOrganism = rs.GetString("source_organism");
                            markerDetails.Source = rs.GetString("source_id");
                            markerDetails.Description = rs.GetString("description");
                            markerDetails.AssayType = rs.GetString("assay_type");
                            markerDetails.PrimaryName = rs.GetString("primary_name");
                            // This is the source organism; it is overwritten below by the map
                            // set's organism when mapping details load.
                            markerDetails.MarkerQualifierModel.OrganismId = rs.GetNumIdNullable("o_id");
                        }
                    }
                }

                if ((infoToLoad & MarkerLoadInfo.MarkerQualifiers) > 0)
                {
                    markerDetails.MarkerQualifierModel.Qualifiers = MarkerDetailsDb.GetMarkerQualifiers(conn.Db, markerId);
                }

                if ((infoToLoad & MarkerLoadInfo.MarkerNames) > 0)
                {
                    IList<MarkerName> listNames = MarkerDetailsDb.GetMarkerNames(conn.Db, markerId);
                    // A null or empty name list gives an empty string rather than null.
                    markerDetails.Names = listNames != null && listNames.Count > 0 ? QualaraUtil.JoinString(listNames, ", ") : string.Empty;
                }

                // Checked only after the marker-level loads, so returning here keeps the basic
                // details, qualifiers and names already read; the check applies even when
                // MappingDetails is not requested.
                NumId mappingId = markerDetails.MappingId;
                if (!mappingId.IsValid)
                {
                    return markerDetails;
                }

                if ((infoToLoad & MarkerLoadInfo.MappingDetails) > 0)
                {
                    using (var rs = QualaraDbHelper.SelectB(conn.Db, GET_MARKER_MAPPING_QUERY, "markerId", 
                        markerId, "mappingId", mappingId))
                    {
                        // No mapping row for this marker and mapping pair: return with the mapping
                        // fields unchanged.
                        if (!rs.NextRow())
                        {
                            return markerDetails;
                        }

                        markerDetails.StartPos = rs.GetDoubleNullable("map_start_pos");
                        markerDetails.EndPos = rs.GetDoubleNullable("map_end_pos");
                        markerDetails.Score = rs.GetDoubleNullable("score");
                        markerDetails.MapOrganism = rs.GetString("name");
                        markerDetails.MapSetName = rs.GetString("display_name");
                        markerDetails.MapName = rs.GetString("map_name");
                        markerDetails.MarkerQualifierModel.MapSetId = rs.GetNumIdNullable("map_set_id");
                        // Overrides the source organism id set earlier with the organism of the
                        // map set holding the mapping.
                        markerDetails.MarkerQualifierModel.OrganismId = rs.GetNumIdNullable("organism_id");
                        markerDetails.MarkerQualifierModel.GenomeVersion = rs.GetInt32Nullable("CHROM_VERSION");

                        // The comparison is exact and case-sensitive. For a "bp" map a stored
                        // start of 1001 becomes 1000; null positions stay null, and Score is not
                        // shifted.
                        if ("bp".Equals(rs.GetString("distance_unit")))
                        {
                            if (markerDetails.StartPos.HasValue)
                            {
                                markerDetails.StartPos = markerDetails.StartPos.Value - 1;
                            }

                            if (markerDetails.EndPos.HasValue)
                            {
                                markerDetails.EndPos = markerDetails.EndPos.Value - 1;
                            }
                        }                        
                    }
                }
            }

            return markerDetails;
        }


        /// <summary>
        /// Both lists are read on one connection, locations first, then the mapping qualifiers.
        /// </summary>
        public MarkerLocationInfo GetMarkerLocationInfo(NumId markerId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return new MarkerLocationInfo
                {
                    MarkerLocations = GetMarkerLocations(conn.Db, markerId),
                    MappingQualifiers = MarkerDetailsDb.GetMarkerMappingQualifiers(conn.Db, markerId)
                };
            }
        }


        /// <summary>
        /// Lists every mapping of the marker on active map sets, ordered by organism, map set and
        /// map name. map_length is the absolute span of the whole map and min_coord is the map's
        /// start, both used by CreateMarkerLocation.
        /// </summary>
        public static IList<MarkerLocation> GetMarkerLocations(QualaraDb crsDb, NumId markerId)
        {
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(crsDb, @"select o.name as organism_name, o.id as o_id, ms.chrom_version as genome_version, ms.display_name as map_set_name, t.map_id, ms.map_set_id, m.map_name, mm.map_start_pos, mm.map_end_pos, mm.mapping_id, ms.distance_unit, mm.score, abs(m.end_pos - m.start_pos) as map_length, mm.accession_no, mm.mapping_type, mm.analysis, mm.pct_identity, mm.pct_coverage, mm.alignment_length, mm.description, mm.date_created, mm.pvalue, mm.log10_pvalue, mm.is_best, mm.lod_score, mm.lod_code, mm.date_modified, t.track_name, t.track_type, t.track_id, m.start_pos as min_coord from mk_mapping mm inner join track t on mm.track_id = t.track_id inner join mk_map m on m.map_id = t.map_id inner join map_set ms on ms.map_set_id = m.map_set_id inner join organism o on o.id = ms.organism_id where ms.is_active = 1 and mm.marker_id = :markerId order by organism_name, map_set_name, map_name",
                "markerId", markerId))
            {
                // ToList runs inside the using block, so every row is read before the result set
                // is disposed; returning the lazy Select would enumerate after disposal.
                return rs.Cast<QualaraResultSet>().Select(row => CreateMarkerLocation(row)).ToList();
            }
        }


        /// <summary>
        /// Builds one location from the current row. For "bp" maps, positions and the map's minimum
        /// coordinate drop by one and the length grows by one, because map_length is end minus
        /// start. Example: a map spanning 1 to 100 gives map_length 99, which becomes 100 with
        /// minCoord 0, and a mapping stored at 1001 to 1050 becomes 1000 to 1049.
        /// </summary>
        private static MarkerLocation CreateMarkerLocation(QualaraResultSet rs)
        {
            double startPos = rs.GetDouble("map_start_pos");
            double? endPos = rs.GetDoubleNullable("map_end_pos");
            String distanceUnit = rs.GetString("distance_unit");
            double minCoord = rs.GetDouble("min_coord");
            double mapLength = rs.GetDouble("map_length");

            if ("bp".Equals(distanceUnit))
            {
                startPos -= 1;
                // A null end stays null, because subtraction on a double? is lifted.
                endPos -= 1;
                mapLength += 1;
                minCoord -= 1;
            }

            // Position text is built from the already shifted values, so it agrees with StartPos
            // and EndPos.
            MarkerLocation mapMapping = new MarkerLocation
            {
                Organism = rs.GetString("organism_name"),
                MapSetName = rs.GetString("map_set_name"),
                MapName = rs.GetString("map_name"),
                TrackName = rs.GetString("track_name"),
                TrackType = rs.GetString("track_type"),
                StartPos = startPos,
                EndPos = endPos,
                DistanceUnit = distanceUnit,
                Position = ModelUtils.GetLocationText(startPos, endPos, distanceUnit),
                MapId = rs.GetNumId("map_id"),
                MapSetId = rs.GetNumId("map_set_id"),
                MinCoord = minCoord,
                MapLength = mapLength,
                MappingId = rs.GetNumId("mapping_id"),
                AccessionNo = rs.GetInt32Nullable("accession_no"),
                Description = rs.GetString("description"),
                PValue = rs.GetDoubleNullable("pvalue"),
                PctIdentity = rs.GetDoubleNullable("pct_identity"),
                PctCoverage = rs.GetDoubleNullable("pct_coverage"),
                MappingType = rs.GetString("mapping_type"),
                Log10Pvalue = rs.GetDoubleNullable("log10_pvalue"),
                LodScore = rs.GetDoubleNullable("lod_score"),
                LodCode = rs.GetString("lod_code"),
                IsBest = rs.GetBooleanNullable("is_best"),
                DateModified = rs.GetDateTimeNullable("date_modified"),
                DateCreated = rs.GetDateTimeNullable("date_created"),
                Analysis = rs.GetString("analysis"),
                AlignmentLength = rs.GetDoubleNullable("alignment_length"),
                TrackId = rs.GetNumIdNullable("track_id"),
                OrganismId = rs.GetNumId("o_id"),
                GenomeVersion = rs.GetInt32Nullable("genome_version")
            };

            // Score is assigned only when the column is not null; otherwise the property keeps its
            // default.
            double? score = rs.GetDoubleNullable("score");
            if (score.HasValue)
            {
                mapMapping.Score = score.Value;
            }

            return mapMapping;
        }


        /// <summary>
        /// Lists genomic annotations related to the marker with log10_pvalue at or below -50, on
        /// active physical map sets only. Results are ordered by organism, then p-value, map name
        /// and annotation id. Here map_length is the inclusive span end minus start plus one, and
        /// positions are returned as stored, without the one-off shift used elsewhere in this
        /// class. Returns an empty list when nothing matches.
        /// </summary>
        public IList<RelatedAnnotation> GetRelatedAnnotations(NumId markerId)
        {
            var relatedAnnotations = new List<RelatedAnnotation>();

            using (var conn = OpenConnection())
            using (var rs = QualaraDbHelper.SelectB(conn.Db, @"SELECT mr.to_annot_id,
         ga.method,
         map_set_id,
         mm.map_id,
         o.name,
         MM.MAP_NAME,
         ABS (mm.end_pos - mm.start_pos + 1) AS map_length,
         (annot_start) AS startPos,
         (annot_end) AS endPos,
         mr.pvalue
    FROM marker_relation mr
         INNER JOIN gdna_annot ga on GA.ANNOT_ID=MR.TO_ANNOT_ID
         -- INNER JOIN gdna g using(gdna_id)
         INNER JOIN genome_dna_vw gdv on ga.genome_dna_id=gdv.genome_dna_id
         INNER JOIN mk_map mm on mm.genome_dna_id=ga.genome_dna_id
         join map_set ms using(map_set_id)
         INNER JOIN organism o 
            ON o.id = gdv.organism_id
   WHERE     ms.is_active = 1
         AND mr.from_marker_id = :markerId
         AND ms.map_type = 'Physical'
        -- AND c.chrom_no = mm.chrom_no
         AND mr.log10_pvalue <= -50
ORDER BY o.name,
         mr.pvalue,
         MM.MAP_NAME,
         mr.to_annot_id", "markerId", markerId))
            {
                // Enumerating the result set yields the same object advanced to each row in turn.
                foreach (QualaraResultSet rs2 in rs)
                {
                    var r = new RelatedAnnotation
                    {
                        Organism = rs2.GetString("name"),
                        ChromosomeName = rs2.GetString("map_name"),
                        AnnotId = rs2.GetNumId("to_annot_id"),
                        Method = rs2.GetString("method"),
                        StartPos = rs2.GetInt32("startPos"),
                        EndPos = rs2.GetInt32("endPos"),
                        MapSetId = rs2.GetNumId("map_set_id"),
                        MapId = rs2.GetNumId("map_id"),
                        PValue = rs2.GetDouble("pValue"),
                        MapLength = rs2.GetInt32("map_length")
                    };
                    relatedAnnotations.Add(r);
                }
            }

            return relatedAnnotations;
        }


        /// <summary>
        /// Opens a connection only for the single MarkerDetailsDb call.
        /// </summary>
        public IList<MarkerSequence> GetMarkerSequences(NumId markerId)
        {
            using (var conn = OpenConnection())
            {
                return MarkerDetailsDb.GetMarkerSequences(conn.Db, markerId);
            }
        }


        /// <summary>
        /// Builds one row per marker found by display name, in four phases that share one
        /// connection: names to ids, then qualifiers, sequences and all names. Returns null if the
        /// task is cancelled before starting or between phases; cancellation is not checked inside
        /// a phase. Progress adds one step per processed row against names.Count times four, using
        /// integer division. Example: 5 names give 20 steps, so 3 rows report 15.
        /// </summary>
        public IList<MarkerDetailsRow> GetMarkerDetailsRow(IList<string> names, ICancellableTask status = null)
        {
            if (status != null && status.IsCancelled())
            {
                return null;
            }

            // A marker matched by several names keeps only the last row in markers, while
            // markerIds records every match, so one id can occur more than once in the id lists.
            Dictionary<NumId, MarkerDetailsRow> markers = new Dictionary<NumId, MarkerDetailsRow>();
            var markerIds = new List<NumId>();

            var totalSteps = names.Count * 4;
            int step = 0;

            using (var conn = OpenConnection())
            {
                // One query per chunk of names; the chunk is copied to a list for the IN
                // parameter.
                foreach (var sublist in QueryUtils.SplitInClause(names))
                {
                    using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select 
                      marker_id, marker_type, source_id, common_name, display_name
                   from marker_name 
                      join marker m using(marker_id)
                      join organism o on o.id=M.SOURCE_ORGANISM_ID
                      where display_name in (:names<list(varchar)>)", "names", sublist.ToList()))
                    {
                        while (rs.NextRow())
                        {
                            var r = new MarkerDetailsRow();
                            r.Name = rs.GetString("display_name");
                            r.MarkerId = rs.GetNumId("marker_id");
                            r.OrganismName = rs.GetString("common_name");
                            r.MarkerType = rs.GetString("marker_type");
                            markerIds.Add(r.MarkerId);
                            markers[r.MarkerId] = r;


                            if (null != status)
                            {
                                step++;
                                status.Progress = new ProgressInfo((step * 100) / totalSteps, 100) { UserObject = "Loading markers" };
                            }
                        }
                    }
                }

                if (null != status && status.IsCancelled())
                {
                    return null;
                }

                // The id list is split once here, and the same chunks are reused by the qualifier,
                // sequence and name phases.
                var markerIdLists = QueryUtils.SplitInClause(markerIds).Select(QualaraUtil.CastList<NumId>).Cast<IList<NumId>>().ToList();
                foreach (var idList in markerIdLists)
                {
                    using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select marker_id, qual_name,qual_value from marker_qualifier where marker_id in (:idList<list(numid)>)", "idList", idList))
                    {
                        while (rs.NextRow())
                        {
                            MarkerDetailsRow r;
                            // Skips rows whose id is not among the markers found in the first
                            // phase.
                            if (markers.TryGetValue(rs.GetNumId("marker_id"), out r))
                            {
                                // One value per qualifier name is kept: a later row with the same
                                // qual_name replaces the earlier one.
                                r.Qualifiers[rs.GetString("qual_name")] = rs.GetString("qual_value");
                                if (null != status)
                                {
                                    step++;
                                    status.Progress = new ProgressInfo((step * 100) / totalSteps, 100) { UserObject = "Loading qualifiers" };
                                }
                            }
                        }
                    }
                }

                if (null != status && status.IsCancelled())
                {
                    return null;
                }

                foreach (var idList in markerIdLists)
                {
                    using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select marker_id, seq_type, seq from marker_sequence where marker_id in (:idList<list(numid)>)", "idList", idList))
                    {
                        while (rs.NextRow())
                        {
                            MarkerDetailsRow r;
                            if (markers.TryGetValue(rs.GetNumId("marker_id"), out r))
                            {
                                // As with qualifiers, a later sequence of the same seq_type
                                // replaces the earlier one.
                                r.Sequences[rs.GetString("seq_type")] = rs.GetString("seq");
                                if (null != status)
                                {
                                    step++;
                                    status.Progress = new ProgressInfo((step * 100) / totalSteps, 100) { UserObject = "Loading sequences" };
                                }
                            }
                        }
                    }
                }

                if (null != status && status.IsCancelled())
                {
                    return null;
                }

                // One builder per marker id collects that marker's names across all chunks. Each
                // query orders rows by is_primary descending, so within a chunk a marker's primary
                // name comes first.
                var names1 = new LinkedDictionary<NumId, System.Text.StringBuilder>();

                foreach (var idList in markerIdLists)
                {
                    using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select marker_id, display_name from marker_name where marker_id in (:idList<list(numid)>) order by is_primary desc", "idList", idList))
                    {
                        while (rs.NextRow())
                        {
                            MarkerDetailsRow r;

                            if (markers.TryGetValue(rs.GetNumId("marker_id"), out r))
                            {
                                System.Text.StringBuilder b;
                                // The first name creates the builder with no separator, and later
                                // names are prefixed with ", ". Example: primary "A" followed by
                                // "B" and "C" gives "A, B, C".
                                if (!names1.TryGetValue(r.MarkerId, out b))
                                {
                                    b = new System.Text.StringBuilder();
                                    names1[r.MarkerId] = b;
                                }
                                else if (b.Length > 0)
                                {
                                    b.Append(", ");
                                }
                                b.Append(rs.GetString("display_name"));

                                if (null != status)
                                {
                                    step++;
                                    status.Progress = new ProgressInfo((step * 100) / totalSteps, 100) { UserObject = "Loading names" };
                                }
                            }
                        }

                        // Runs after each chunk and rewrites Names for every builder gathered so
                        // far, so after the last chunk every marker has its full joined string.
                        // Markers with no name rows keep their default Names.
                        foreach (KeyValuePair<NumId, System.Text.StringBuilder> kvp in names1)
                        {
                            markers[kvp.Key].Names = kvp.Value.ToString();
                        }
                    }
                }
            }

            // The list follows dictionary enumeration order, not the order of the input names.
            return markers.Values.ToList();
        }


        /// <summary>
        /// Returns start and end coordinates of the given markers on one map, keyed by marker id.
        /// Values are rounded to 11 decimals in SQL, then narrowed to float, with no "bp" shift. A
        /// marker mapped more than once on the map keeps the last row read, and markers with no
        /// mapping there are absent from the result.
        /// </summary>
        public IDictionary<NumId, MarkerCoordinatesInfo> GetMarkerCoordinates(NumId mapId, ICollection<NumId> markerIds)
        {

            using (var conn = OpenConnection())
            {
                var result = new Dictionary<NumId, MarkerCoordinatesInfo>();

                foreach (var idList in QueryUtils.SplitInClause(markerIds))
                {
                    using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select   marker_id, round(map_start_pos, 11) as start_pos, round(map_end_pos, 11) as end_pos from mk_mapping join track using (track_id) where map_id = :mapId  and marker_id in (:markerIds<list(numid)>) ", "mapId", mapId, "markerIds", idList.ToList()))
                    {
                        while (rs.NextRow())
                        {
                            var rsStartPos = rs.GetDoubleNullable("start_pos");
                            var rsEndPos = rs.GetDoubleNullable("end_pos");
                            result[rs.GetNumId("marker_id")] = new MarkerCoordinatesInfo
                            {
                                Start = rsStartPos.HasValue ? (float?)rsStartPos.Value : null,
                                End = rsEndPos.HasValue ? (float?)rsEndPos.Value : null
                            };
                        }
                    }
                }

                return result;
            }
        }


        /// <summary>
        /// Groups the maps of active map sets that carry any of the given markers, keyed by map set
        /// id.
        /// </summary>
        public IDictionary<NumId, ICollection<NumId>> GetMapIdsWithMarkers(ICollection<NumId> markerIds)
        {
            using (var conn = OpenConnection())
            {
                var mapIdsWithMarkers = new Dictionary<NumId, ICollection<NumId>>();
                // This grouping state lives outside the chunk loop, so a chunk that starts with
                // the same map set id as the previous chunk's last row appends straight to that
                // list.
                var currentMapSetId = NumId.INVALID_ID;
                ICollection<NumId> currentMapIds = null;

                foreach (var idList in QueryUtils.SplitInClause(markerIds))
                {

                    using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select distinct map_set_id, map_id from map_set join mk_map using (map_set_id) join track using(map_id) join mk_mapping using (track_id) where marker_id in (:markerIds<list(numid)>) and is_active = 1 order by map_set_id", "markerIds", idList.ToList()))
                    {
                        while (rs.NextRow())
                        {
                            var mapSetId = rs.GetNumId("map_set_id");

                            // Grouping relies on the query's order by map_set_id. The map set's
                            // list is looked up, or started if it has none yet, each time the map
                            // set id changes from the previous row.
                            if (null == currentMapIds || !mapSetId.Equals(currentMapSetId))
                            {
                                currentMapSetId = mapSetId;
                                if (!mapIdsWithMarkers.TryGetValue(mapSetId, out currentMapIds))
                                {
                                    currentMapIds = new List<NumId>();
                                    mapIdsWithMarkers[mapSetId] = currentMapIds;
                                }

                            }
                            currentMapIds.Add(rs.GetNumId("map_id"));
                        }
                    }
                }

                return mapIdsWithMarkers;
            }
        }


        /// <summary>
        /// Runs one UNION query whose third column tags each row's kind. Tag 0 gives marker type to
        /// display text, tag 2 gives source organism id as text to organism name, and tag 3 gives a
        /// source id with empty text. The tag indexes actionArray to pick the handler. UNION drops
        /// duplicate rows across and within branches.
        /// </summary>
        private TrackMarkerInfo GetTrackMarkerInfoGeneric(TrackMarkerInfo info, NumId trackId)
        {

            var queryString = @"select distinct(m.marker_type), nvl(mt.display_text, mt.type_name) as display_text, 0 from track t inner join mk_mapping mm on mm.track_id = t.track_id inner join marker m on m.marker_id = mm.marker_id inner join marker_type mt on mt.type_name = m.marker_type where t.track_id = :trackId UNION select distinct(TO_CHAR(o.id)), o.name, 2 from track t inner join mk_mapping mm on mm.track_id = t.track_id inner join marker m on m.marker_id = mm.marker_id inner join organism o on o.id = m.source_organism_id where t.track_id = :trackId UNION select distinct(m.source_id), '', 3 from track t inner join mk_mapping mm using(track_id) inner join marker m using(marker_id) where track_id = :trackId";

            #region delegates
            // The array index equals the tag value. Slot 1 is empty, and no branch of the query
            // yields tag 1.
            var actionArray = new Action<object, string>[] {
                (o, s) =>
                {
                    info.MarkerTypes[(string)o] = s;
                },
                (o, s) =>
                {
                },
                (o, s) =>
                {
                    // The organism id arrives as text from TO_CHAR and is turned back into a
                    // NumId.
                    info.SrcOrganisms[new NumId(o)] = s;
                },
                (o, s) =>
                {
                    info.MarkerSources.Add((string)o);
                }
            };
            #endregion


            using (var conn = OpenConnection())
            using (var resultSet = QualaraDbHelper.SelectB(conn.Db, queryString, "trackId", trackId))
            {
                while (resultSet.NextRow())
                {
                    // Columns are read by position: the tag from the third column, the key from
                    // the first and the text from the second.
                    var i = resultSet.GetInt32(2);
                    var id = resultSet.GetString(0);
                    var displayText = resultSet.GetString(1);
                    actionArray[i].Invoke(id, displayText);
                }
            }

            return info;

        }


        /// <summary>
        /// Fills the dictionary with qualifier name to display name for the qualifiers found on the
        /// track, either mapping qualifiers or marker qualifiers. The display-name join is produced
        /// by QualifierDb.JoinQualifierDisplay with alias "qd", which both select lists reference.
        /// A repeated qualifier name overwrites the earlier entry.
        /// </summary>
        private void GetTrackMarkerQualifiers(IDictionary<String, String> dictionary, NumId trackId, bool isMappingQualifier)
        {
            using (var conn = OpenConnection())
            {
                string queryString;
                if (isMappingQualifier)
                {
                    queryString = @"select distinct(mq.qual_name), nvl(qd.display_name,mq.qual_name) as display_text 
  from mk_mapping mm 
  inner join mapping_qualifier mq using(mapping_id) " +
                      QualifierDb.JoinQualifierDisplay(conn.Db, "mq.qual_name", QualifierTables.MAPPING_QUALIFIER, "qd") +
                      " where mm.track_id=:trackId ";
                    // The DUAL row adds Analysis to the mapping results for every track, even one
                    // with no mapping qualifiers.
                    queryString += " union select 'Analysis', 'Analysis' from DUAL";
                }
                else
                {
                    queryString = @"select distinct(mq.qual_name), nvl(qd.display_name, mq.qual_name) as display_text 
  from track t 
  inner join mk_mapping mm on mm.track_id=t.track_id 
  inner join marker_qualifier mq on mq.marker_id=mm.marker_id " +
                      QualifierDb.JoinQualifierDisplay(conn.Db, "mq.qual_name", QualifierTables.MARKER_QUALIFIER, "qd") +
                      @" where t.track_id = :trackId
   order by mq.qual_name";
                }

                using (var resultSet = QualaraDbHelper.SelectB(conn.Db, queryString, "trackId", trackId))
                {
                    while (resultSet.NextRow())
                    {
                        var name = resultSet.GetString("display_text");
                        var qualName = resultSet.GetString("qual_name");
                        // Falls back to the raw name in code as well when the display text comes
                        // back empty.
                        if (string.IsNullOrEmpty(name))
                        {
                            name = qualName;
                        }

                        dictionary[qualName] = name;
                    }
                }
            }
        }


        /// <summary>
        /// Sends mapping qualifiers into info.MappingQualifiers and returns the same info.
        /// </summary>
        private TrackMarkerInfo GetTrackMarkerInfoMappingsQ(TrackMarkerInfo info, NumId trackId)
        {
            GetTrackMarkerQualifiers(info.MappingQualifiers, trackId, true);
            return info;
        }


        /// <summary>
        /// Sends marker qualifiers into info.MarkerQualifiers and returns the same info.
        /// </summary>
        private TrackMarkerInfo GetTrackMarkerInfoMarkerQ(TrackMarkerInfo info, NumId trackId)
        {
            GetTrackMarkerQualifiers(info.MarkerQualifiers, trackId, false);
            return info;
        }


        /// <summary>
        /// Starts from a freshly initialised info and runs one loader per flag set in options, each
        /// opening its own connection. With no flags set, the initialised empty info comes back;
        /// this method returns the new object in every case.
        /// </summary>
        [CanBeNull]
        public TrackMarkerInfo GetTrackMarkerInfo(NumId trackId, TrackMarkerInfoOptions options)
        {

            var info = new TrackMarkerInfo().Init();

            // Get generic info
            if ((options & TrackMarkerInfoOptions.Generic) != TrackMarkerInfoOptions.None)
            {
                GetTrackMarkerInfoGeneric(info, trackId);
            }

            // Get mapping qualifiers
            if ((options & TrackMarkerInfoOptions.MappingQualifiers) != TrackMarkerInfoOptions.None)
            {
                GetTrackMarkerInfoMappingsQ(info, trackId);
            }

            // Get marker qualifiers
            if ((options & TrackMarkerInfoOptions.MarkerQualifiers) != TrackMarkerInfoOptions.None)
            {
                GetTrackMarkerInfoMarkerQ(info, trackId);
            }

            return info;
        }


        /// <summary>
        /// Maps mapping id to marker name, using display_name with primary_name as fallback, for
        /// mappings on the track whose start or end lies inside the range, bounds included. For
        /// BP_DU the bounds are raised by one to match stored values, so a range of 0 to 99 queries
        /// stored positions 1 to 100. A mapping is matched only when its start or its end falls
        /// inside the range.
        /// </summary>
        public IDictionary<NumId, String> GetMarkerNamesByMapping(NumId trackId, IntervalD mapRange, DistanceUnitTypes du)
        {
            var markerMappings = new Dictionary<NumId, string>();

            using (var conn = OpenConnection())
            using (var rs = QualaraDbHelper.SelectB(conn.Db, @"select /*+ rule */ mapping_id, nvl(display_name, primary_name) marker_name
  from mk_mapping join marker using (marker_id)
 where track_id = :trackId
   and ((:startPos <= map_start_pos and map_start_pos <= :endPos) or
     (:startPos <= map_end_pos and map_end_pos <= :endPos))", "trackId", trackId, "startPos", mapRange.Left + (du == DistanceUnitTypes.BP_DU ? 1 : 0), "endPos", mapRange.Right + (du == DistanceUnitTypes.BP_DU ? 1 : 0)))
            {
                while (rs.NextRow())
                {
                    markerMappings[rs.GetNumId("mapping_id")] = rs.GetString("marker_name");
                }
            }

            return markerMappings;
        }


        /// <summary>
        /// Treats positions as "bp" unconditionally: the bounds are raised by one before the query,
        /// and each row is lowered by one afterwards. Rows come ordered by start. Example: stored
        /// 1001 to 1050 becomes a LongBpMarker from 1000 to 1049, and stored 1001 to 1001 becomes a
        /// ShortBpMarker at 1000.
        /// </summary>
        public static IList<LightMarkerIntervalModel> LoadBpMappings(QualaraDb db, NumId trackId, Interval mapRange)
        {

            var markers = new List<LightMarkerIntervalModel>();

            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, @"select /*+ rule */
    mapping_id, map_start_pos, map_end_pos,
    nvl(display_name, primary_name) marker_name
from mk_mapping join marker using (marker_id)
where track_id = :trackId
   and ((:startPos <= map_start_pos and map_start_pos <= :endPos)
     or (:startPos <= map_end_pos and map_end_pos <= :endPos))
order by map_start_pos ", 
"trackId", trackId, "startPos", mapRange.Left + 1, "endPos", mapRange.Right + 1))
            {
                while (rs.NextRow())
                {
                    // This holds the mapping id, read from mapping_id.
                    var markerId = rs.GetNumId("mapping_id");
                    var markerName = rs.GetString("marker_name");
                    var startPos = rs.GetDouble("map_start_pos")-1;
                    // A null end stays null after the lifted subtraction and leads to a
                    // ShortBpMarker.
                    var endPos = rs.GetDoubleNullable("map_end_pos") - 1;
                    LightMarkerIntervalModel marker;
                    if (endPos != null && Math.Abs(endPos.Value - startPos) > EPSILON)
                    {
                        // The int casts truncate toward zero, so fractional positions lose their
                        // fraction.
                        marker = new LongBpMarker(markerId, (int)startPos, (int)endPos.Value);
                    }
                    else
                    {
                        marker = new ShortBpMarker(markerId, (int)startPos);
                    }
                    marker.Name = markerName;
                    markers.Add(marker);
                }
            }

            return markers;
        }


        /// <summary>
        /// The tile's bounds are the requested range, not the extent of the markers loaded; loading
        /// goes through the overload that opens its own connection.
        /// </summary>
        public DenseBpMarkerTile LoadDenseBpMarkerTile(NumId trackId, Interval mapRange)
        {
            return new DenseBpMarkerTile
            {
                StartPos = mapRange.Left,
                EndPos = mapRange.Right,
                Markers = LoadBpMappings(trackId, mapRange)
            };
        }


        public IList<LightMarkerIntervalModel> LoadBpMappings(NumId trackId, Interval mapRange)
        {
            using (var conn = OpenConnection())
            {
                return LoadBpMappings(conn.Db, trackId, mapRange);
            }
        }

        /// <summary>
        /// Returns INVALID_ID when no mapping has that id.
        /// </summary>
        public NumId GetMarkerId(NumId mappingId)
        {
            using (var conn = OpenConnection())
            {
                NumId mkrId;
                if (QualaraDbHelper.SelectScalarNumIdB(conn.Db, 
                    "select /*+ first_rows */ marker_id from mk_mapping where mapping_id = :mappingId", out mkrId, 
                    "mappingId", mappingId))
                {

                    return mkrId;
                }

                return NumId.INVALID_ID;
            }
        }


        /// <summary>
        /// Each wrapper from here on holds a connection only for the duration of its single
        /// MarkerDb call.
        /// </summary>
        public IList<NumId> GetMarkersOfType(List<NumId> markerIds, string markerType)
        {
            using (var conn = OpenConnection())
            {
                return MarkerDb.GetMarkersOfType(conn.Db, markerIds, markerType);
            }
        }


        public IList<NumId> GetMarkersWithQualifiers(List<NumId> markerIds, string qualName)
        {
            using (var conn = OpenConnection())
            {
                return MarkerDb.GetMarkersWithQualifiers(conn.Db, markerIds, qualName);
            }

        }


        public IEnumerable<MapMapping> GetMainTracksForMapSet(NumId mapSetId)
        {
            using (var conn = OpenConnection())
            {
                return MarkerDb.GetMainTracksForMapSet(conn.Db, mapSetId);
            }

        }


        public IList<string> GetMarkerQualifierNamesForMapSet(NumId mapSetId)
        {
            using (var conn = OpenConnection())
            {
                return MarkerDb.GetMarkerQualifierNamesForMapSet(conn.Db, mapSetId);
            }

        }


        public IList<String> GetMapSetMarkerTypes(NumId mapSetId)
        {
            using (var conn = OpenConnection())
            {
                return MarkerDb.GetMapSetMarkerTypes(conn.Db, mapSetId);
            }

        }


        public string GetGiemsaStainFromMarkerId(NumId markerId)
        {
            using (var conn = OpenConnection())
            {
                return MarkerDb.GetGiemsaStainFromMarkerId(conn.Db, markerId);
            }
        }


        /// <summary>
        /// Resolves names to marker ids through MarkerDb.SelectMarkerIds, then loads details for
        /// each marker with the requested flags, keyed by the name returned from that lookup. A
        /// null or empty names list returns an empty dictionary without opening a connection.
        /// </summary>
        public IDictionary<string, MarkerDetails> FindMarkersByName(IList<String> names, bool searchAliases, NumId? mapId, NumId? sourceOrganismId, bool lookThroughAllmarkers, MarkerLoadInfo infoToLoad = MarkerLoadInfo.All)
        {
            var res = new Dictionary<string, MarkerDetails>();
            if (names == null || names.Count == 0)
            {
                return res;
            }

            using (var conn = OpenConnection())
            {
                var markers = MarkerDb.SelectMarkerIds(conn.Db, names, searchAliases, mapId, sourceOrganismId, lookThroughAllmarkers);
                foreach (var pair in markers)
                {
                    var mkrDetails = new MarkerDetails { MarkerId = pair.Value };

                    if (infoToLoad != MarkerLoadInfo.None)
                    {
                        // PopulateMarkerDetails opens its own connection while this one stays
                        // open, so N markers use N+1 connections in total.
                        PopulateMarkerDetails(mkrDetails, infoToLoad);
                    }
                    res.Add(pair.Key, mkrDetails);
                }
            }

            return res;
        }
    }
}
