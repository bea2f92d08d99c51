/*
 * Reads track data for the track DAO from the relational database, each public method opening its
 * own connection with OpenConnection(true) and disposing it before returning. Options lists are
 * delegated to TracksDb and TrackSearchOptionDb; qualifier value lists and track type descriptions
 * come from direct SQL. QueryMarkers assembles a WHERE prefix from its optional filters plus a
 * parallel list of bind-variable name/value pairs, then returns matching mapping ids ordered by
 * start position. LoadTrackMapInfo reads one joined row into a map set, map and track object
 * graph, and its static overload lets callers reuse a database they already hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Db.Query;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Tracks
{
    public class CrsDbTrackDao : CrsDbDao, ITrackDao
    {
        public enum GenericListType
        {
            MarkerQualifiersValues = 1,
            LocationQualifiersValues = 2
        }

        /// <summary>
        /// TracksDb.GetTrackOptions returns an empty list when the TRACK_OPTIONS table is absent,
        /// so this never fails just because that table is missing.
        /// </summary>
        public IList<TrackOptions> LoadTrackOptions()
        {
            using (var connection = OpenConnection(true))
            {
                return TracksDb.GetTrackOptions(connection.Db);
            }
        }

        /// <summary>
        /// Returns an empty list on databases without the SEARCH_OPTIONS table, because
        /// GetSearchOptions checks for it first.
        /// </summary>
        public IList<SearchOptions> LoadSearchOptions()
        {
            using (var connection = OpenConnection(true))
            {
                return TrackSearchOptionDb.GetSearchOptions(connection.Db);
            }
        }

        /// <summary>
        /// Collects distinct qualifier values, sorted, for markers that have a mapping on the given
        /// track, walking mapping to track to marker to marker qualifier.
        /// </summary>
        public IList<string> GetMarkerQualifierValues(NumId trackId, string qualifier)
        {
            var ret = new List<string>();
            using (var connection = OpenConnection(true))
            {
                using (var resultSet = connection.Db.SelectB(
                    @"select distinct(mq.qual_value) from mk_mapping mg inner join track t on mg.track_id = t.track_id inner join marker mr on mg.marker_id = mr.marker_id inner join marker_qualifier mq on mq.marker_id = mr.marker_id where mq.qual_name = :qualifier and t.track_id = :trackId order by mq.qual_value",
                    "qualifier", qualifier, "trackId", trackId))
                {
                    // Each enumerated row is a QualaraResultSet and the strings are copied into
                    // the list before the result set and connection are disposed.
                    ret.AddRange(resultSet.Cast<QualaraResultSet>().Select(rs => rs.GetString("qual_value")));
                }
            }
            return ret;
        }

        public IList<string> GetMappingQualifierValues(NumId trackId, string qualifier)
        {
            using (var connection = OpenConnection(true))
            {
                string query;
                // "Analysis" is not stored as a mapping qualifier; its values come from the
                // analysis column of mk_mapping itself, numbered by the first selected column for
                // ordering.
                if (Equals(qualifier, "Analysis"))
                {
                    query = "select distinct mk.analysis qual_value from mk_mapping mk\r\nwhere track_id = :trackId\r\norder by 1";
                }
                else
                {
                    query =
                        "select distinct(mq.qual_value) from mk_mapping mm \r\ninner join mapping_qualifier mq using(mapping_id) \r\nwhere mm.track_id=:trackId and mq.qual_name=:qualifier";
                }
                // Both bind pairs are always passed, whichever of the two query texts was chosen.
                using (var resultSet = connection.Db.SelectB(query, "qualifier", qualifier, "trackId", trackId))
                {
                    // ToList materialises the values while the result set is still open, since the
                    // lazy Select would otherwise run after disposal.
                    return resultSet.Cast<QualaraResultSet>().Select(rs => rs.GetString("qual_value")).ToList();
                }
            }
        }

        /// <summary>
        /// Every filter piece ends in " and " so the pieces can simply be concatenated in front of
        /// the final "track_id = :trackId" condition; args holds alternating bind names and values
        /// in the form SelectB takes. Null or empty filter arguments add nothing.
        /// </summary>
        public IList<NumId> QueryMarkers(NumId trackId, ICollection<string> markerNames, IEnumerable<string> markerTypes,
            IEnumerable<NumId> sourceOrganism, IEnumerable<KeyValuePair<string, List<string>>> qualifiers, IEnumerable<KeyValuePair<string, List<string>>> mappingQualifiers, IList<string> markerSources, bool isBp)
        {
            var args = new List<object> {"trackId", trackId};
            var filters = new StringBuilder();
            if (markerNames != null && markerNames.Count > 0)
            {
                // Names are trimmed and lower-cased to match lower(primary_name), then converted
                // by ToLikeFormat; a converted name containing '%' is matched with LIKE, all
                // others go into one IN list.
                var names = markerNames.Select(name => SimpleQueryBuilder.ToLikeFormat(name.Trim().ToLower()));
                var namesInList = new List<string>();
                var namesLike = new List<string>();
                foreach (var name in names)
                {
                    if (name.Contains('%'))
                        namesLike.Add(name);
                    else
                        namesInList.Add(name);
                }
                // The outer parentheses keep the IN and LIKE alternatives as one OR group. For
                // example two exact names and one wildcard give "(lower(primary_name) in
                // (:inList...) or (lower(primary_name) like :likeName0 )) and ".
                if (namesInList.Count > 0 || namesLike.Count > 0)
                    filters.Append("(");
                if (namesInList.Count > 0)
                {
                    filters.Append("lower(primary_name) in (:inList<list(varchar)>)");
                    args.Add("inList");
                    args.Add(namesInList);
                    if (namesLike.Count() != 0)
                        filters.Append(" or ");
                }
                if (namesLike.Count > 0)
                {
                    filters.Append("(");
                    // The counter both decides when to insert " or " and numbers the bind names
                    // likeName0, likeName1 and so on, keeping each one unique.
                    var first = 0;
                    foreach (var wildCardName in namesLike)
                    {
                        if (first > 0)
                            filters.Append(" or ");
                        filters.AppendFormat("lower(primary_name) like :likeName{0} ", first);
                        args.Add("likeName" + first);
                        args.Add(wildCardName);
                        first++;
                    }
                    filters.Append(")");
                }
                if (namesInList.Count > 0 || namesLike.Count > 0)
                    filters.Append(") and ");
            }

            if (markerTypes != null)
            {
                // The sequence is materialised once so it is counted and bound from the same list.
                var types = markerTypes.ToList();
                if (types.Count > 0)
                {
                    filters.Append("marker_type in (:markerTypes<list(varchar)>) and ");
                    args.Add("markerTypes");
                    args.Add(types);
                }
            }

            if (sourceOrganism != null)
            {
                var filter = new StringBuilder();
                // Organism ids are written into the SQL text as formatted values, not bound; two
                // ids A and B give "source_organism_id in (A, B) and ", and an empty sequence adds
                // nothing.
                foreach (var orgId in sourceOrganism)
                {
                    if (filter.Length == 0)
                        filter.AppendFormat("source_organism_id in ({0}", orgId);
                    else
                        filter.AppendFormat(", {0}", orgId);
                }
                if (filter.Length > 0)
                    filter.Append(") and ");
                filters.Append(filter);
            }
            if (markerSources != null && markerSources.Count > 0)
            {
                filters.Append("source_id in (:markerSources<list(varchar)>) and ");
                args.Add("markerSources");
                args.Add(markerSources);
            }
            if (qualifiers != null)
            {
                var i = 0;
                foreach (var qualif in qualifiers)
                {
                    var qualifName = qualif.Key;
                    // "<--No value-->" asks for markers lacking this qualifier: alone in the list
                    // it produces a NOT EXISTS clause, while mixed with other values no clause is
                    // added for this qualifier at all.
                    if (qualif.Value.Contains("<--No value-->"))
                    {
                        if (qualif.Value.Count == 1)
                        {
                            args.Add("notQualName" + i);
                            args.Add(qualifName);
                            filters.AppendFormat("not exists (select 1 from marker_qualifier mq1 " +
                                        " where qual_name=:notQualName{0} and mq1.marker_id=m.marker_id) and ", i);
                        }
                    }
                    else
                    {
                        args.Add("qualifierName" + i);
                        args.Add(qualifName);
                        args.Add("qualValues" + i);
                        args.Add(qualif.Value);
                        filters.AppendFormat("m.marker_id in (select marker_id from marker_qualifier where qual_name = :qualifierName{0} and qual_value in (:qualValues{0}<list(varchar)>)) and ", i);
                    }
                    // i grows for every qualifier, including skipped ones, so the numbered bind
                    // names never collide.
                    i++;
                }
            }

            if (mappingQualifiers != null)
            {
                KeyValuePair<string, List<string>>? analysisFilter = null;
                var j = 0;
                foreach (var qualif in mappingQualifiers)
                {
                    var qualifName = qualif.Key;
                    // The Analysis entry is held back and applied to mg.analysis after the loop;
                    // if it appears more than once the last one wins.
                    if (Equals("Analysis", qualifName))
                    {
                        analysisFilter = qualif;
                    }
                    else if (qualif.Value.Count > 0)
                    {
                        args.Add("mapQualName" + j);
                        args.Add(qualifName);
                        args.Add("mapQualValues" + j);
                        args.Add(qualif.Value);
                        filters.AppendFormat("mg.mapping_id in (select mapping_id from mapping_qualifier where qual_name = :mapQualName{0} and qual_value in (:mapQualValues{0}<list(varchar)>)) and ", j);
                        // j only advances when a clause is added, and qualifiers with an empty
                        // value list are ignored.
                        j++;
                    }
                }

                if (analysisFilter != null)
                {
                    filters.Append("mg.analysis in (:analysisValues<list(varchar)>) and ");
                    args.Add("analysisValues");
                    // The first .Value unwraps the nullable pair, the second takes the pair's list
                    // of analysis values.
                    args.Add(analysisFilter.Value.Value);
                }
            }

            var ret = new List<NumId>();
            // With no filters the clause is just "where  track_id = :trackId"; only mapping_id is
            // read from the selected columns.
            var sql = string.Format(
                @"select   mg.score, m.marker_id, mg.map_start_pos, mg.map_end_pos,   m.primary_name, m.marker_type, mg.mapping_id from mk_mapping mg inner join marker m on m.marker_id = mg.marker_id where {0} track_id = :trackId order by mg.map_start_pos",
                filters);
            using (var connection = OpenConnection(true))
            {
                using (var resultSet = connection.Db.SelectB(sql, args.ToArray()))
                {
                    ret.AddRange(resultSet.Select(rs => new NumId(rs.GetNumId("mapping_id"))));
                }
            }
            return ret;
        }

        public IDictionary<TrackType, string> GetTrackTypeDescriptions()
        {
            // Rows are added in reader order, each key converted from the track_type text by
            // TrackTypeFromString.
            var ret = new SafeDictionary<TrackType, string>();
            using (var connection = OpenConnection(true))
            {
                using (var rs = connection.Db.SelectB(
                    "select track_type, description from track_type"))
                {
                    while (rs.NextRow())
                    {
                        ret.Add(TrackTypeFromString(rs.GetString("track_type")), rs.GetString("description"));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Inner joins mean a track without a map, map set or organism yields no row, while a
        /// missing track style only leaves the style columns null; Trim drops the leading line
        /// break.
        /// </summary>
        private static readonly string LOAD_TRACK_MAP_INFO_QUERY = "\r\nselect\r\n   tr.track_id\r\n   , tr.track_type\r\n   , tr.order_no as track_order_no\r\n   , tr.track_name\r\n   , tr.description as track_description\r\n   , tr.date_modified\r\n   , tr.is_shown_first\r\n   , tr.method\r\n   , tr.parent_node_id\r\n   , tr.descr_id\r\n   , ts.track_style_id\r\n   , ts.back_color\r\n   , ts.element_color\r\n   , ts.show_label\r\n   , ts.memo\r\n   , ts.width\r\n   , ts.alt_element_color\r\n   , mp.map_id\r\n   , mp.original_id\r\n   , mp.accession_no as map_accession_no\r\n   , mp.map_set_id\r\n   , mp.map_name\r\n   , mp.order_no as map_order_no\r\n   , mp.start_pos\r\n   , mp.end_pos\r\n   , mp.centro_pos\r\n   , mp.date_modified\r\n   , mp.genome_dna_id\r\n   , mp.description as map_description\r\n   , ms.map_set_id\r\n   , ms.accession_no as map_set_accession_no\r\n   , ms.chrom_version\r\n   , ms.description as map_set_description\r\n   , ms.display_name as map_set_display_name\r\n   , ms.distance_unit\r\n   , ms.father_organism_id\r\n   , ms.father_strain_id\r\n   , ms.genome_dna_run_id\r\n   , ms.germplasm_id\r\n   , ms.is_active\r\n   , ms.map_type\r\n   , ms.mother_organism_id\r\n   , ms.mother_strain_id\r\n   , ms.original_id\r\n   , ms.published_on\r\n   , ms.run_id\r\n   , ms.source_id\r\n   , ms.total_length\r\n   , o.id as organism_id\r\n   , o.name as organism_name\r\n   , o.cultivar\r\nfrom track tr\r\n   inner join mk_map mp on mp.map_id = tr.map_id\r\n   inner join map_set ms on ms.map_set_id = mp.map_set_id\r\n   inner join organism o on o.id = ms.organism_id\r\n   left join track_style ts on TS.TRACK_STYLE_ID = TR.TRACK_STYLE_ID\r\nwhere track_id = :TrackId"
    .Trim();

        public TrackMapInfo LoadTrackMapInfo(NumId trackId)
        {
            using (var _ = OpenConnection(true))
            {
                return LoadTrackMapInfo(_.Db, trackId);
            }
        }

        /// <summary>
        /// Usable inside an existing connection or transaction; returns null when no row matches
        /// trackId.
        /// </summary>
        public static TrackMapInfo LoadTrackMapInfo(QualaraDb db, NumId trackId)
        {
            using (var rs = db.SelectB(LOAD_TRACK_MAP_INFO_QUERY, "TrackId", trackId))
            {
                if (!rs.NextRow())
                    return null;
                MapType mapType;
                // The TryParse result is ignored, so an unknown or null map_type leaves mapType at
                // default(MapType).
                Enum.TryParse(rs.GetString("map_type"), out mapType);
                var cultivar = rs.GetString("cultivar");
                var mapSet = new MapSetItem
                {
                    Description = rs.GetString("map_set_description"),
                    MapSetId = rs.GetNumId("map_set_id"),
                    DisplayName = rs.GetString("map_set_display_name"),
                    Accession = rs.GetString("map_set_accession_no"),
                    ChromVersion = rs.GetInt32Nullable("chrom_version"),
                    DistanceUnit = rs.GetString("distance_unit"),
                    MapType = mapType,
                    OrganismId = rs.GetNumId("organism_id"),
                    OrganismName = rs.GetString("organism_name") + (string.IsNullOrEmpty(cultivar) ? "" : " (" + cultivar + ")")
                };
                var mapItem = new MapItem
                {
                    MapSet = mapSet,
                    MapId = rs.GetNumId("map_id"),
                    End = rs.GetDoubleNullable("end_pos"),
                    Start = rs.GetDoubleNullable("start_pos"),
                    GenomeDnaId = rs.GetNumIdNullable("genome_dna_id") ?? NumId.INVALID_ID,
                    MapAccession = rs.GetString("map_accession_no"),
                    MapName = rs.GetString("map_name"),
                    OrderNo = rs.GetInt32("map_order_no"),
                    OriginalId = rs.GetNumIdNullable("original_id"),
                    MapDescription = rs.GetString("map_description"),
                };
                var trInfo = new TrackInfo
                {
                    OrderNo = rs.GetInt32("track_order_no"),
                    Description = rs.GetString("track_description"),
                    Name = rs.GetString("track_name"),
                    MapId = rs.GetNumId("map_id"),
                    DateUpdated = rs.GetDateTimeNullable("date_modified"),
                    DescrId = rs.GetNumIdNullable("descr_id"),
                    TrackId = rs.GetNumId("track_id"),
                    TrackType = rs.GetString("track_type"),
                    MapSetId = mapItem.MapSetId,
                    MapName = rs.GetString("map_name")
                };
                return new TrackMapInfo {MapItem = mapItem, TrackInfo = trInfo};
            }
        }
    }
}
