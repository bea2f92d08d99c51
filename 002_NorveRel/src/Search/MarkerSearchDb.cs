/*
 * Builds and runs the SQL for marker searches and maps result rows to hit objects.
 * CreateSqlQueryCommon starts every query from a marker-to-organism left-join chain and adds
 * filters taken from MarkerSearchQuery. When a name clause or an Oracle Text contains keyword is
 * involved, it switches to a base that inner-joins a mark_score subquery built by
 * CreateInnerJoinMarkerScore, which supplies c_score. CreateQueryByKeywords and CreateQueryById
 * return prepared builders. BuildSearchHitList runs a SQL string with parameters, converting rows
 * through CreateSearchResult and stopping early on cancellation, while GetMapping loads one
 * mapping by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.Threading;
using NorveRel.CommonModels;

namespace NorveRel.Search
{
    public static class MarkerSearchDb
    {
        public const string ANY = "Any";

        /// <summary>
        /// Used when no keyword scoring applies, so every row gets the fixed c_score 100. Left
        /// joins keep markers with no mapping, so map, track and map set columns can be null.
        /// </summary>
        private const string QUERY_BASE
            = "select /*+first_rows*/  o.name as organism_name, ms.display_name as map_set_name, map_id, track_id, " +
              "t.track_name, t.track_type, map_set_id,   m.map_name, mm.map_start_pos, mm.map_end_pos, ms.distance_unit, " +
              "marker_id, mm.score,   nvl(mm.display_name, mr.primary_name) as marker_display_name,   mr.marker_type as type_name, " +
              "abs(m.end_pos - m.start_pos) + 1 as map_length,   mm.mapping_id, " +
              "m.order_no as m_order_no,   100 as c_score " +
              "from marker mr " +
              "left join mk_mapping mm using(marker_id) " +
              "left join track t using(track_id) " +
              "left join mk_map m using(map_id) " +
              "left join map_set ms using(map_set_id) " +
              "left join organism o on o.id = ms.organism_id ";

        /// <summary>
        /// Same columns, but c_score comes from mark_score, so this text must be followed by the
        /// join from CreateInnerJoinMarkerScore for that alias to resolve.
        /// </summary>
        private const string QUERY_BASE_C_SCORE
            = "select /*+first_rows*/  o.name as organism_name, ms.display_name as map_set_name, map_id, track_id, " +
              "t.track_name, t.track_type, map_set_id,   m.map_name, mm.map_start_pos, mm.map_end_pos, ms.distance_unit, " +
              "marker_id, mm.score,   nvl(mm.display_name, mr.primary_name) as marker_display_name,   mr.marker_type as type_name, " +
              "abs(m.end_pos - m.start_pos) + 1 as map_length,   mm.mapping_id, " +
              "m.order_no as m_order_no,   mark_score.c_score " +
              "from marker mr " +
              "left join mk_mapping mm using(marker_id) " +
              "left join track t using(track_id) " +
              "left join mk_map m using(map_id) " +
              "left join map_set ms using(map_set_id) " +
              "left join organism o on o.id = ms.organism_id ";

        /// <summary>
        /// Row cap applied to each keyword query through SetLimit; as a mutable static, a change
        /// affects every later query in the process.
        /// </summary>
        public static int MAX_ROWS = 10000;

        /// <summary>
        /// BuildSearchHitList checks for cancellation once every 25 rows rather than on each row.
        /// </summary>
        private const int CHECK_STATUS_INTERVAL = 25;

        /// <summary>
        /// Assembles the base SELECT and the filter clauses shared by keyword and id searches. A
        /// name clause or a non-null containsListIndex selects the scored base and its inner join;
        /// canUseContainsClause is only consulted inside that join builder.
        /// </summary>
        private static SimpleQueryBuilder CreateSqlQueryCommon(MarkerSearchQuery options, bool canUseContainsClause,
            bool addOrder = true, string markerNameClause = null, int? containsListIndex = null)
        {
            bool containsClause = containsListIndex != null;

            var query = new SimpleQueryBuilder((!string.IsNullOrEmpty(markerNameClause) || containsClause)
                ? QUERY_BASE_C_SCORE + CreateInnerJoinMarkerScore(markerNameClause, containsListIndex,
                                               canUseContainsClause)
                : QUERY_BASE);

            // nvl treats a null is_active as active, so markers whose left-joined map set is
            // missing are kept.
            query.AddWhere("nvl(ms.is_active, 1) = 1");

            List<NumId> organismIds = options.Organisms.RemoveDefaultValueSafe(NumId.INVALID_ID).ToList();
            // A non-empty organism id list wins; the single OrganismId is used only when the list,
            // after INVALID_ID entries are removed, is empty.
            if (organismIds.Count > 0)
            {
                query.AddWhere("organism_id in (:organismIds<list(numid)>)", "organismIds", organismIds);
            }
            else if (options.OrganismId.HasValue)
            {
                query.AddWhere("organism_id = :organismId", "organismId", options.OrganismId);
            }

            List<string> mapTypes = options.MapTypes.RemoveDefaultValueSafe(string.Empty).ToList();
            if (mapTypes.Count > 0)
            {
                query.AddWhere("map_type in (:mapTypes<list(varchar)>)", "mapTypes", mapTypes);
            }

            List<string> markerTypes = options.MarkerTypes.RemoveDefaultValueSafe(string.Empty).ToList();
            if (markerTypes.Count > 0)
            {
                query.AddWhere("marker_type in (:markerTypes<list(varchar)>)", "markerTypes", markerTypes);
            }

            string mapSetName = QualaraUtil.SafeTrim(options.MapSetName);
            if (!string.IsNullOrEmpty(mapSetName))
            {
                // The value is lowered in C# and the column in SQL, giving case-insensitive
                // equality; accession and organism name follow the same pattern.
                query.AddWhere("lower(ms.display_name) = :msName", "msName", mapSetName.ToLowerInvariant());
            }

            string mapSetAccession = QualaraUtil.SafeTrim(options.MapSetAccession);
            if (!string.IsNullOrEmpty(mapSetAccession))
            {
                query.AddWhere("lower(ms.accession_no) = :msAccession", "msAccession",
                    mapSetAccession.ToLowerInvariant());
            }

            string organism = QualaraUtil.SafeTrim(options.OrganismName);
            if (!string.IsNullOrEmpty(organism))
            {
                query.AddWhere("lower(o.name) = :organismName", "organismName",
                    organism.Trim().ToLowerInvariant());
            }

            string mapName = QualaraUtil.SafeTrim(options.MapName);
            if (!string.IsNullOrEmpty(mapName))
            {
                // Unlike the map set and organism fields, map name is compared case-sensitively.
                query.AddWhere("m.map_name = :mapName", "mapName", mapName);
            }

            List<NumId> mapSetIds = options.MapSetIds.RemoveDefaultValueSafe(NumId.INVALID_ID).ToList();
            if (mapSetIds.Count > 0)
            {
                query.AddWhere("map_set_id in (:mapSetIds<list(numid)>)", "mapSetIds", mapSetIds);
            }

            // With addOrder false OrderBy ends up null; with a contains index, c_score desc
            // becomes the last tiebreaker.
            string orderBy = null;
            if (addOrder)
            {
                orderBy = "map_set_id, organism_name, map_set_name, m_order_no, map_start_pos";
                if (containsClause)
                {
                    orderBy += ", c_score desc";
                }
            }

            query.OrderBy = orderBy;

            return query;
        }

        /// <summary>
        /// Produces one query per Oracle Text contains entry, or a single query when there are
        /// none. The first query carries the display-name keyword clause plus contains entry 0;
        /// each later entry i gets its own query using only :contains_kwi. E.g. three contains
        /// entries yield three queries, each capped at MAX_ROWS.
        /// </summary>
        public static IList<SimpleQueryBuilder> CreateQueryByKeywords(IList<string> wildCardKeywords,
            IList<string> noWildCardKeywords, MarkerSearchQuery searchQuery,
            ISqlContainsFilter containsFilter, bool canUseContainsClause)
        {
            var result = new List<SimpleQueryBuilder>();

            IList<string> containsList = new List<string>();
            // Qualifier text search is prepared only when the query asks for it; otherwise
            // containsList stays empty and only the name clause applies.
            if (searchQuery.SearchQualifiers)
            {
                noWildCardKeywords = noWildCardKeywords ?? new List<string>();
                // When wildCardKeywords is null the ?. chain yields null and only the no-wildcard
                // keywords feed the contains list.
                containsList = SimpleQueryBuilder.CreateContainList(wildCardKeywords?.Concat(noWildCardKeywords).ToList() ??
                                                                    noWildCardKeywords,
                    containsFilter);
            }

            SimpleQueryBuilder query;

            IList<KeyValuePair<string, object>> nameBindings;
            // The clause targets display_name inside the marker_name subquery; its bind variables
            // come back in nameBindings and are set on the builder below.
            string makerNameClause = SimpleQueryBuilder.CreateKeywordClause(wildCardKeywords, noWildCardKeywords,
                "display_name", out nameBindings);

            // Index 0 is passed only when contains entries exist; with null and an empty name
            // clause the plain QUERY_BASE is used.
            query =
                CreateSqlQueryCommon(
                    searchQuery, canUseContainsClause, true, makerNameClause, containsList.Count > 0
                        ? 0
                        : null);

            if (nameBindings != null)
            {
                foreach (KeyValuePair<string, object> pair in nameBindings)
                {
                    query.SetBindVar(pair.Key, pair.Value);
                }
            }

            if (containsList.Count > 0)
            {
                // This name must match the :contains_kw0 placeholder written by
                // CreateInnerJoinMarkerScore.
                query.SetBindVar("contains_kw0", containsList[0]);
            }

            query.SetLimit(MAX_ROWS);

            result.Add(query);

            // Later queries carry no name clause, so each one's hits are scored by a single
            // contains entry.
            for (int index = 1; index < containsList.Count; index++)
            {
                query = CreateSqlQueryCommon(searchQuery, canUseContainsClause, containsListIndex: index);
                query.SetLimit(MAX_ROWS);
                query.SetBindVar(string.Format("contains_kw{0}", index), containsList[index]);
                result.Add(query);
            }

            return result;
        }

        /// <summary>
        /// Wraps the builder's contains clause on qual_value for the given index in a marker_id IN
        /// subquery over marker_qualifier.
        /// </summary>
        private static string GenerateQualValueSubQuery(SimpleQueryBuilder query, string containKeywords,
            int indexContains)
        {
            const string qualValue = "qual_value";

            string sqlBindVar = query.BuildSingleWhereContainClause(containKeywords, qualValue, false, indexContains);

            var sb = new StringBuilder();
            sb.Append("marker_id in (select distinct marker_id from marker_qualifier where ")
                .Append(sqlBindVar)
                .Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Builds a query for explicit marker ids with the usual filters, unscored (c_score 100)
        /// and without Oracle Text; a null ids sequence throws ArgumentNullException.
        /// </summary>
        public static SimpleQueryBuilder CreateQueryById(IEnumerable<NumId> ids, MarkerSearchQuery searchQuery,
            bool addOrder = true)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            var query = CreateSqlQueryCommon(searchQuery, false, addOrder);

            query.AddWhere("marker_id in (:markerIds<list(numid)>)", "markerIds", ids);
            return query;
        }

        /// <summary>
        /// Runs queryString with parameters and appends each row as a hit to results. A null
        /// connection returns without adding anything, and a null results collection is replaced by
        /// a new local list.
        /// </summary>
        public static void BuildSearchHitList(IQualaraDbConnection conn, string queryString, object[] parameters,
            MarkerSearchQuery searchQuery, ICollection<MarkerSearchHit> results,
            ICancellableTask status = null)
        {
            if (conn == null)
            {
                return;
            }

            if (results == null)
            {
                results = new List<MarkerSearchHit>();
            }

            int rowIndex = 0;

            using (var rs = conn.Db.SelectB(queryString, parameters))
            {
                foreach (QualaraResultSet qualaraResultSet in rs)
                {
                    results.Add(CreateSearchResult(qualaraResultSet));

                    // The check follows the Add, so the 1st, 26th, 51st row and so on trigger it;
                    // on cancellation rows already added stay in results and the using block
                    // disposes the result set.
                    if (rowIndex++ % CHECK_STATUS_INTERVAL == 0 && status != null && status.IsCancelled())
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Fills identity, name and type here and leaves the remaining columns to
        /// SearchUtils.PopulateMarkerSearchHit.
        /// </summary>
        public static MarkerSearchHit CreateSearchResult(QualaraResultSet rs)
        {
            var result = new MarkerSearchHit
            {
                Id = rs.GetNumId("marker_id"),
                MappingId = rs.GetNumIdNullable("mapping_id"),
                DisplayName = rs.GetString("marker_display_name"),
                Type = rs.GetString("type_name")
            };
            SearchUtils.PopulateMarkerSearchHit(result, rs);

            return result;
        }

        /// <summary>
        /// Loads one mapping with its track, map, map set and organism, converting start and end to
        /// 0-based according to the distance unit. Returns the first row tied to a marker or QTL,
        /// or null if there is none.
        /// </summary>
        public static MappingSearchHit GetMapping(IQualaraDbConnection conn, NumId mappingId)
        {
            // The is_active test also accepts null, since the left joins can leave the map set
            // columns empty.
            using (QualaraResultSet rs = conn.Db.SelectB(
                       "select " +
                       "  mm.mapping_id, " +
                       "  o.name as organism_name, " +
                       "  ms.map_set_id, ms.display_name as map_set_name, " +
                       "  t.map_id, t.track_id, m.map_name, " +
                       "  mm.map_start_pos, mm.map_end_pos, ms.distance_unit, mm.marker_id, mm.qtl_id, mm.score " +
                       "from mk_mapping mm  " +
                       "left join track t on mm.track_id = t.track_id " +
                       "left join mk_map m on t.map_id = m.map_id " +
                       "left join map_set ms on ms.map_set_id = m.map_set_id " +
                       "left join organism o on o.id = ms.organism_id " +
                       "where mm.mapping_id = :mappingId and (ms.is_active = 1 or ms.is_active is null) ",
                       "mappingId", mappingId))
            {
                while (rs.MoveNext())
                {
                    string distanceUnit = rs.GetString("distance_unit");
                    var result = new MappingSearchHit
                    {
                        Id = rs.GetNumId("mapping_id"),
                        DistanceUnit = distanceUnit,
                        MapId = rs.GetNumIdNullable("map_id"),
                        MapName = rs.GetString("map_name"),
                        MapSetId = rs.GetNumIdNullable("map_set_id"),
                        MapSetName = rs.GetString("map_set_name"),
                        OrganismName = rs.GetString("organism_name"),
                        TrackId = rs.GetNumIdNullable("track_id"),
                        Start = rs.GetDoubleNullable("map_start_pos").ToZeroBased(distanceUnit),
                        End = rs.GetDoubleNullable("map_end_pos").ToZeroBased(distanceUnit),
                        Score = rs.GetDoubleNullable("score"),
                        MarkerId = rs.GetNumIdNullable("marker_id"),
                        QtlId = rs.GetNumIdNullable("qtl_id")
                    };

                    // need to return only "Mapping" items associated with markers or QTLs
                    if (result.MarkerId != null || result.QtlId != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an inner join on a mark_score subquery of marker_id and c_score. The name part
        /// scores every match 100; the contains part uses Oracle Text, where one label number ties
        /// score(n) to contains(..., n), e.g. index 2 gives score(2) and :contains_kw2. When both
        /// parts are set they are combined with UNION. Only called when at least one part is set.
        /// </summary>
        private static string CreateInnerJoinMarkerScore(string markerNameClause, int? containsIndex,
            bool canUseContainsClause)
        {
            var query = "";

            bool mapNameClauseDefined = !string.IsNullOrEmpty(markerNameClause);

            if (mapNameClauseDefined)
            {
                query = "select /*+ INDEX(MARKER_NAME MARKER_NAME_DISPLAY_IDX) */ " +
                        " distinct marker_id, 100 as c_score " +
                        " from marker_name where " + markerNameClause;
            }

            if (containsIndex != null)
            {
                if (!canUseContainsClause)
                {
                    // Contains queries need Oracle Text; without it the search stops with
                    // NoResultException instead of running.
                    throw new NoResultException("Database does not support Oracle Text for Marker Search", null);
                }

                if (mapNameClauseDefined)
                {
                    query += " union ";
                }

                query += string.Format(
                    "select marker_id, score({0}) as c_score from marker_qualifier where (contains(qual_value, :contains_kw{1}, {2}) > 0)",
                    containsIndex, containsIndex, containsIndex);
            }

            return " inner join (" + query + ") mark_score using (marker_id) ";
        }
    }
}
