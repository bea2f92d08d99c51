/*
 * Builds and runs SQL over the QTL tables and turns the rows into QtlSearchHit objects.
 * CreateQuery joins the shared column list and left joins, then adds filters taken from a
 * MarkerSearchQuery. CreateQueryById and CreateQueryByKeywords add an id list or keyword clauses
 * on top of that. SearchById and BuildSearchHitList execute SQL and convert each row through
 * CreateSearchResult, which shortens descriptions to MAX_DESCRIPTION_LENGTH. GetQtlMapOptions
 * separately lists the organism and map type pairs that have QTL mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.Threading;
using NorveRel.QtlModels;

namespace NorveRel.Search
{
    // Not really a DAO but a helper class for it.
    public static class QtlSearchDb
    {
        /// <summary>
        /// The description column is added only when it is requested, and substr (one based)
        /// returns its first MAX_DESCRIPTION_LENGTH characters, that is, 60.
        /// </summary>
        private static SimpleQueryBuilder CreateQuery(MarkerSearchQuery options)
        {
            string q = QTL_COLUMNS;
            if (options.SearchDescriptions)
            {
                q += ", substr(q.description, 1, " + MAX_DESCRIPTION_LENGTH.ToString() +
                     ") as description ";
            }
            q += QTL_JOIN;
            SimpleQueryBuilder qb = new SimpleQueryBuilder(q);
            // INVALID_ID entries are dropped from Organisms. If none remain, the single OrganismId
            // is used instead. When Organisms itself is null, neither filter is added.
            if (options.Organisms != null)
            {
                IList<NumId> list = SearchUtils.RemoveDefaultValue(options.Organisms, NumId.INVALID_ID).ToList();
                if (list.Count > 0)
                {
                    qb.AddWhere("o.id in (:organismIds<list(numid)>)", "organismIds", list);
                }
                else if (options.OrganismId != null)
                {
                    qb.AddWhere("o.id = :organismId", "organismId", options.OrganismId);
                }
            }

            if (options.MapTypes != null)
            {
                // "Any" entries are removed, so a list holding only "Any" adds no map type filter.
                var mapTypes = SearchUtils.RemoveDefaultValue(options.MapTypes,
                    "Any").ToList();
                if (mapTypes.Count > 0)
                {
                    qb.AddWhere("ms.map_type in (:mapTypes<list(varchar)>)", "mapTypes", mapTypes);
                }
            }

            // Both sides of the comparison are lowercased, so the map set name matches regardless
            // of case; an empty trimmed value adds no filter.
            string trim = options.MapSetName  .SafeTrim();
            if (!String.IsNullOrEmpty(trim))
            {
                //assumes that call to FillInOrganismId has been called
                qb.AddWhere("lower(ms.display_name) = :msName",
                    "msName", trim.ToLowerInvariant());
            }

            trim = options.MapSetAccession .SafeTrim();
            if (!String.IsNullOrEmpty(trim))
            {
                qb.AddWhere("lower(ms.accession_no) = :msAccession", "msAccession",
                    trim.ToLowerInvariant());
            }

            //assumes that call to FillInOrganismId has been called
            if (!String.IsNullOrEmpty(options.OrganismName))
            {
                // The organism name is trimmed and lowercased to match lower(o.name).
                qb.AddWhere("lower(o.name) = :organismName", "organismName", options.OrganismName.Trim().ToLowerInvariant());
            }

            //assumes that call to FillInOrganismId has been called
            if (!String.IsNullOrEmpty(options.MapName))
            {
                // The map name is passed without lowering, unlike the map set and organism names.
                qb.AddWhere("m.map_name = :mapName", "mapName", options.MapName);
            }

            if (options.MapSetIds != null)
            {
                var msids = SearchUtils.RemoveDefaultValueSafe(options.MapSetIds, NumId.INVALID_ID).ToList();
                if (msids.Count > 0)
                {
                    qb.AddWhere("ms.map_set_id in (:mapSetIds<list(numid)>)", "mapSetIds", msids);
                }
            }

            return qb;
        }

        /// <summary>
        /// Organisms and MapTypes are cleared on the caller's options object before the base query
        /// is built, so they are not filtered on here and remain null afterwards.
        /// </summary>
        public static SimpleQueryBuilder CreateQueryById(IEnumerable<NumId> ids, MarkerSearchQuery options,
            bool addOrder = true)
        {
            options.Organisms = null;
            options.MapTypes = null;
            SimpleQueryBuilder qb = CreateQuery(options);

            qb.AddWhere("q.qtl_id in (:qtlIds<list(numid)>)", "qtlIds", ids);
            return qb;
        }

        /// <summary>
        /// These characters are stripped from both ends of each keyword before it is wrapped in
        /// '*'.
        /// </summary>
        static readonly char[] WILD_CHARS = new[] {'%', '*'};

        /// <summary>
        /// Matches the keywords against the QTL name, accession and trait name, and optionally
        /// against qualifier values and descriptions. All of these branches go into one OR group,
        /// and the result is a single-element list.
        /// </summary>
        public static IList<SimpleQueryBuilder> CreateQueryByKeywords(IList<string> wildCardKeywords,
            IList<string> noWildCardKeywords, MarkerSearchQuery searchQuery, ISqlContainsFilter containsFilter)
        {
            SimpleQueryBuilder qb = CreateQuery(searchQuery);

            var ands = new List<string>
            {
                //trait terms are matched exactly since we don't know which coding system they belong to
                qb.CreateKeywordClause(wildCardKeywords, noWildCardKeywords, "q.qtl_name"),
                qb.CreateKeywordClause(wildCardKeywords, noWildCardKeywords, "q.accession_no"),
                qb.CreateKeywordClause(wildCardKeywords, noWildCardKeywords, "trt.display_name")
            };
            var allKeywords = new List<String>();
            if (wildCardKeywords != null)
            {
                // Each keyword is trimmed of '%' and '*' and then wrapped, so "%abc" becomes
                // "*abc*". Wildcard keywords come first, followed by the others.
                allKeywords = wildCardKeywords.Select(kw => "*" + kw.Trim(WILD_CHARS) + "*").ToList();
            }

            if (noWildCardKeywords != null)
            {
                //we're going to wrap some things with * so we don't end up in full-text indexing path
                allKeywords =
                    allKeywords.Concat(noWildCardKeywords.Select(kw => "*" + kw.Trim(WILD_CHARS) + "*")
                        .ToList()).ToList();
            }

            if (allKeywords.Count > 0)
            {
                if (searchQuery.SearchQualifiers)
                {
                    // The qualifier branch is an exists subquery on qtl_qualifier rows for the
                    // same qtl_id; an empty like statement adds no branch.
                    string qualSql = qb.CreateLikeStatement("qq.qual_value", allKeywords, true, "kwx");
                    if (!String.IsNullOrEmpty(qualSql))
                    {
                        //{ ands... or <sql> }
                        ands.Add("exists (select 1 from qtl_qualifier qq " +
                                 "where qq.qtl_id = q.qtl_id and " + qualSql + ")");
                    }
                }

                if (searchQuery.SearchDescriptions)
                {
                    ands.Add(qb.CreateLikeStatement("q.description", allKeywords, true, "kwx"));
                }
            }

            // The OR group is parenthesised so that it combines as one condition with the earlier
            // filters.
            qb.AddWhere("( " + ands.JoinString(" or ") + ")");
            return new List<SimpleQueryBuilder>
            {
                qb
            };
        }

        /// <summary>
        /// Calls CreateSearchResult without options, so descriptions are never read on this path.
        /// </summary>
        public static List<QtlSearchHit> SearchById(IQualaraDbConnection conn, IEnumerable<NumId> ids,
            MarkerSearchQuery options)
        {
            SimpleQueryBuilder qb = CreateQueryById(ids, options);
            var results = new List<QtlSearchHit>();
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, qb.BuildSql(), qb.BuildBindVars()))
            {
                while (rs.MoveNext())
                {
                    results.Add(CreateSearchResult(rs));
                }
            }

            return results;
        }

        /// <summary>
        /// trait_name, qtl_name, study_name, qtl_id and mapping_id are read back by
        /// CreateSearchResult; map_length counts both ends of the map.
        /// </summary>
        private const string QTL_COLUMNS =
            "select " +
            "  o.name as organism_name, ms.display_name as map_set_name, " +
            "  t.map_id, t.track_id, t.track_name, t.track_type, ms.map_set_id, " +
            "  m.map_name, mm.map_start_pos, mm.map_end_pos, ms.distance_unit, " +
            "  q.qtl_id, mm.mapping_id, mm.score, " +
            "  q.qtl_name, " +
            "  trt.display_name as trait_name, " +
            "  s.study_name, " +
            "  abs(m.end_pos - m.start_pos) + 1 as map_length ";

        /// <summary>
        /// Left joins keep QTLs that have no mapping, trait or study, and leave those columns null.
        /// </summary>
        private const string QTL_JOIN =
            "from qtl q " +
            "left join mk_mapping mm on q.qtl_id = mm.qtl_id " +
            "left join track t on mm.track_id = t.track_id " +
            "left join mk_map m on t.map_id = m.map_id " +
            "left join map_set ms on ms.map_set_id = m.map_set_id " +
            "left join organism o on o.id = ms.organism_id " +
            "left join trait_term trt on q.term_id = trt.term_id " +
            "left join study s on q.study_id = s.study_id ";

        public static IList<QtlMapInfo> GetQtlMapOptions(IQualaraDbConnection conn)
        {
            // Returns distinct organism and map type pairs for LIMS organisms whose map set has at
            // least one QTL mapped onto it, ordered by organism name ignoring case.
            const string sql =
                "select /*+ order */ distinct o.id, o.name, ms.map_type from organism o " +
                "join map_set ms on ms.organism_id = o.id " +
                "where o.is_lims_organism = 1 and exists " +
                "  (select 1 from qtl q " +
                "   join mk_mapping mm on mm.qtl_id = q.qtl_id " +
                "   join track t on mm.track_id = t.track_id " +
                "   join mk_map m on t.map_id = m.map_id " +
                "   where m.map_set_id = ms.map_set_id) " +
                "order by lower(o.name) ";
            using(var result = conn.Db.SelectB(sql))
            {
                // ToList reads every row inside the using block, before the result set is
                // disposed.
                return result.Select(rs => new QtlMapInfo(rs.GetString("map_type"), new OrganismItem
                {
                    OrganismId = rs.GetNumId("id"),
                    OrganismName = rs.GetString("name")
                })).ToList();
            }
        }

        public const int MAX_DESCRIPTION_LENGTH = 60;
        /// <summary>
        /// Number of rows between cancellation checks in BuildSearchHitList.
        /// </summary>
        private const int CHECK_STATUS_INTERVAL = 25;

        /// <summary>
        /// Returns at once without querying when conn is null.
        /// </summary>
        public static void BuildSearchHitList(IQualaraDbConnection conn, string queryString,
    object[] parameters, MarkerSearchQuery searchQuery, ICollection<MarkerSearchHit> results,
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

            var count = 0;
            using (var rs = conn.Db.SelectB(queryString, parameters))
            {
                foreach (var row in rs)
                {
                    results.Add(CreateSearchResult(row, searchQuery));

                    // count++ yields the old value, so the check runs at rows 0, 25, 50 and so on.
                    // The current row has already been added when cancellation returns early.
                    if (count++ % CHECK_STATUS_INTERVAL == 0 && status != null)
                    {
                        if (status.IsCancelled())
                        {
                            return;
                        }
                    }
                }
            }
        }

        private static QtlSearchHit CreateSearchResult(Qualara.Db.QualaraResultSet rs,
MarkerSearchQuery options = null)
        {
            var hit = new QtlSearchHit
            {
                Id = rs.GetNumId("qtl_id"),
                TraitName = rs.GetString("trait_name"),
                DisplayName = rs.GetString("qtl_name"),
                StudyName = rs.GetString("study_name"),
                MappingId = rs.GetNumIdNullable("mapping_id")
            };
            // The identity fields are set first; the shared map and location fields are then
            // filled from the same row.
            SearchUtils.PopulateMarkerSearchHit(hit, rs);
            if (options != null)
            {
                if (options.SearchDescriptions)
                {
                    // Read only when options are given and SearchDescriptions is set, which
                    // matches when CreateQuery selected the column.
                    var desc = rs.GetString("Description");
                    if (desc != null && desc.Length >= MAX_DESCRIPTION_LENGTH)
                    {
                        desc = desc.Substring(0, MAX_DESCRIPTION_LENGTH) + "...";
                    }

                    hit.Description = desc;
                }
            }

            return hit;
        }
    }
}
