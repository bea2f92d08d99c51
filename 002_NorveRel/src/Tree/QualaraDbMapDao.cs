/*
 * Reads maps, map sets, tracks, chromosomes and match results from a relational database for the
 * map views, behind the IMapDao interface. Every public method opens its own connection through
 * OpenConnection and either runs its own queries or hands the open database to a static helper
 * such as MapDb or MapGridViewControlDb. The connection is disposed before the method returns.
 * Several methods first ask whether the storage_config table exists and pass that flag on, so the
 * helpers read storage columns only when the table is there. Long lists of search terms are cut
 * into blocks before they are bound into IN clauses, and the organism column checks are kept on
 * the instance between calls.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Collections.Generic;
using Qualara.Db.Query;
using NorveRel;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Match;
using NorveRel.Plate;
using NorveRel.Search;
using System.Text;
using System;
using System.Linq;

using System.Collections.Generic;
using System.Drawing;
using Humanizer;

namespace NorveRel.Tree
{
    /// <summary>
    /// Holds no connection between calls; its only state is the Strategy property and the two
    /// cached column checks used by GetMapSetProperties.
    /// </summary>
    public class QualaraDbMapDao: CrsDbDao,IMapDao
    {
        /// <summary>
        /// Base select for the match queries in both FindMatchingMaps overloads. It has no where
        /// clause: SimpleQueryBuilder adds the map set condition and the term conditions. Only
        /// map_set is an inner join, so a map with no organism, genome DNA row or chromosome still
        /// comes back, with nulls in those columns.
        /// </summary>
        private const string SelectMapGridViewItems = @"
select
   mp.map_name
   , mp.map_id
   , ms.distance_unit
   , mp.start_pos
   , mp.end_pos
   , mp.genome_dna_id
   , mp.description as map_description
   , mp.original_id
   , mp.accession_no as map_accession
   , mp.order_no as map_order_no
   , map_set_id
   , ms.display_name as map_set_name
   , ms.accession_no as map_set_accession
   , ms.description as map_set_description
   , ms.map_type
   , ms.organism_id
   , ms.chrom_version
   , o.name as organism_name
   , o.cultivar
   , gd.chromosome_id
   , ch.chrom_name
   , ch.centro_pos
   , gd.version_no as genome_version
   , gd.seq_len
from mk_map mp
   inner join map_set ms using (map_set_id)
   left outer join organism o on o.id = ms.organism_id
   left outer join genome_dna_vw gd on gd.genome_dna_id = mp.genome_dna_id
   left outer join chromosome ch on ch.chromosome_id = gd.chromosome_id ";

        /// <summary>
        /// Source of the matchers read by FindMatchingMaps(NumId, IList&lt;ExternalMapInfo&gt;,
        /// IList&lt;MatchCriteria&gt;). Nothing in this class assigns it, so it has to be set
        /// before that method is called.
        /// </summary>
        public ExternalMapMatchStrategy Strategy { get; set; }

        #region IMapDao Members

        /// <summary>
        /// Hands the open database to MapDb and returns its dictionary keyed by group id; the
        /// connection is disposed once the dictionary has been built.
        /// </summary>
        public IDictionary<NumId, GroupInfo> GetAllGroups()
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.GetAllGroups(conn.Db);
            }
        }

        /// <summary>
        /// Returns the track groups of one map set, ordered by order_no and then display_name, with
        /// each track row turned into a track/map pair of its group.
        /// </summary>
        public IList<GroupInfo> GetTrackIds(NumId mapSetId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                // The first branch yields one row per track of the set, with a null node_id. The
                // second climbs track_tree from each track's parent node up to nine levels through
                // t1..t9 and emits every node on that path, with null track columns. Distinct
                // removes ancestor rows shared by several tracks, and the ordering puts rows with
                // the same order_no and display_name next to each other for the grouping step.
                using (QualaraResultSet cursor = QualaraDbHelper.SelectB(
                    conn.Db,
                    @"
            select distinct  * from (
                select null as node_id, parent_node_id, track_id, track_type, map_id, track.order_no, track_name as display_name, is_shown_first 
                from track join mk_map using(map_id) 
                where map_set_id = :mapSetId
    
                union all
    
                select tt.node_id, tt.parent_node_id, null as track_id, null as track_type, null as map_id, tt.order_no, tt.display_name, null as is_shown_first 
                from track_tree t1
                left join track_tree t2 on (t1.parent_node_id = t2.node_id)
                left join track_tree t3 on (t2.parent_node_id = t3.node_id)
                left join track_tree t4 on (t3.parent_node_id = t4.node_id)
                left join track_tree t5 on (t4.parent_node_id = t5.node_id)
                left join track_tree t6 on (t5.parent_node_id = t6.node_id)
                left join track_tree t7 on (t6.parent_node_id = t7.node_id)
                left join track_tree t8 on (t7.parent_node_id = t8.node_id)
                left join track_tree t9 on (t8.parent_node_id = t9.node_id)
                join track_tree tt on tt.node_id in (t1.node_id, t2.node_id, t3.node_id, t4.node_id, t5.node_id, t6.node_id, t7.node_id, t8.node_id, t9.node_id)
                where t1.node_id in (
                    select parent_node_id 
                    from track join mk_map using(map_id) 
                    where map_set_id = :mapSetId
                )
            ) order by order_no, display_name",
                    new object[] { 
                        "mapSetId", mapSetId 
                    }))
                    return GetTrackIdsFromResultSet(cursor);
            }
        }

        /// <summary>
        /// Folds the ordered rows into GroupInfo objects. The first delegate builds a group from a
        /// row. The second decides whether a row belongs to group g by comparing its display_name
        /// with g.Name. The third adds the row's track and map to the group.
        /// </summary>
        private static IList<GroupInfo> GetTrackIdsFromResultSet(QualaraResultSet cursor)
        {
            // Counter for the ids of groups that have no tree node; it is local to the call, so
            // numbering starts again at -1 each time.
            int invalidIdIterator = -1;
            return cursor.AggregateByGroup(
                (rs) =>
                {
                    string displayName = rs.GetString("display_name");
                    NumId? nodeId = rs.GetNumIdNullable("node_id");
                    // Track rows have a null node_id, so a group started by one gets a negative id
                    // instead: the first such group gets -1, the next -2, and so on. Tree node
                    // rows keep their own node_id.
                    NumId groupId = nodeId ?? new NumId(invalidIdIterator--);
                    // The parent, order, shown-first flag and track type all come from the row
                    // that starts the group; node rows give a null track type and a null
                    // shown-first flag.
                    return new GroupInfo(
                        displayName,
                        groupId,
                        rs.GetNumIdNullable("parent_node_id"),
                        rs.GetInt32("order_no"),
                        rs.GetBooleanNullable("is_shown_first"),
                        rs.GetString("track_type")
                    );
                },
                (rs, g) => object.Equals(rs.GetString("display_name"), g.Name),
                (g, rs) =>
                {
                    NumId? trackId = rs.GetNumIdNullable("track_id");
                    NumId? mapId = rs.GetNumIdNullable("map_id");
                    // Only track rows carry both ids. Node rows have null track_id and map_id and
                    // add no pair, so a group made only of node rows ends with an empty
                    // TrackMapPairs list.
                    if (trackId.HasValue && mapId.HasValue)
                        g.TrackMapPairs.Add(new TrackMapPair
                        {
                            TrackId = trackId.Value,
                            MapId = mapId.Value
                        });
                    return g;
                }
            ).ToList();
        }

        /// <summary>
        /// maxMaps is passed on unchanged, null included; how it limits the result is decided by
        /// GetGridViewItems.
        /// </summary>
        public MapItemList GetGridViewItems(NumId mapSetId, int? maxMaps = null)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.GetGridViewItems(
                    conn.Db,
                    mapSetId,
                    maxMaps,
                    CrsDbDao.StorageConfigTableExists(conn.Db) 
                );
            }
        }

        /// <summary>
        /// Finds the maps of one map set whose accession number, name or both equal one of the
        /// given strings, querying in blocks and adding the rows of every block to one list.
        /// </summary>
        public ICollection<MapGridViewItem> FindExactMatchingMaps(NumId mapSetId, ICollection<string> mapNames, bool byAccession, bool byName)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                // When storage_config exists, the select also pulls storage_type and config_value
                // through genome_dna_vw.storage_id, and the same flag tells CreateMapGridViewItem
                // to read them.
                bool hasStorage = CrsDbDao.StorageConfigTableExists(conn.Db);

                // Both variants return a single blank for chrom_name, turn a missing chromosome id
                // into -1, and compute map_length as end_pos minus start_pos.
                string prefix = hasStorage
                    ? @"SELECT 
         storage_config.storage_type,
         storage_config.config_value, 
            mk_map.map_name,
            mk_map.map_id,
            mk_map.original_id,
            map_set.distance_unit,
            mk_map.start_pos,
            mk_map.end_pos,
            (mk_map.end_pos - mk_map.start_pos) as map_length,
            mk_map.genome_dna_id,
            mk_map.description   AS map_description,
            mk_map.accession_no  AS map_accession,
            mk_map.order_no      AS map_order_no,
            map_set.map_set_id,
            map_set.display_name AS map_set_name,
            map_set.accession_no AS map_set_accession,
            map_set.description  AS map_set_description,
            map_set.map_type,
            map_set.organism_id,
            map_set.chrom_version,
            organism.name AS organism_name,
            organism.cultivar,
            mk_map.centro_pos,
            genome_dna_vw.version_no AS genome_version,
            ' ' AS chrom_name,
            nvl(genome_dna_vw.chromosome_id,-1) as chromosome_id,
            genome_dna_vw.seq_len
         FROM organism
            INNER JOIN map_set ON organism.id = map_set.organism_id
            RIGHT OUTER JOIN mk_map ON map_set.map_set_id = mk_map.map_set_id
            LEFT OUTER JOIN genome_dna_vw ON mk_map.genome_dna_id = genome_dna_vw.genome_dna_id 
            LEFT OUTER JOIN storage_config ON genome_dna_vw.storage_id = storage_config.storage_id ":
                    @"SELECT 
            mk_map.map_name,
            mk_map.map_id,
            mk_map.original_id,
            map_set.distance_unit,
            mk_map.start_pos,
            mk_map.end_pos,
            (mk_map.end_pos - mk_map.start_pos) as map_length,
            mk_map.genome_dna_id,
            mk_map.description   AS map_description,
            mk_map.accession_no  AS map_accession,
            mk_map.order_no      AS map_order_no,
            map_set.map_set_id,
            map_set.display_name AS map_set_name,
            map_set.accession_no AS map_set_accession,
            map_set.description  AS map_set_description,
            map_set.map_type,
            map_set.organism_id,
            map_set.chrom_version,
            organism.name AS organism_name,
            organism.cultivar,
            mk_map.centro_pos,
            genome_dna_vw.version_no AS genome_version,
            ' ' AS chrom_name,
            nvl(genome_dna_vw.chromosome_id,-1) as chromosome_id,
            genome_dna_vw.seq_len
         FROM organism
            INNER JOIN map_set ON organism.id = map_set.organism_id
            RIGHT OUTER JOIN mk_map ON map_set.map_set_id = mk_map.map_set_id
            LEFT OUTER JOIN genome_dna_vw ON mk_map.genome_dna_id = genome_dna_vw.genome_dna_id ";

                // The map set filter sits in the prefix, so it is repeated in each half when the
                // name and accession selects are joined.
                prefix += " where MAP_SET.map_set_id = :mapSetId ";

                string suffix = " IN (:kw<list(varchar)>)";
                string accessionClause = null, nameClause = null;
                // Both clauses use the one :kw variable, so in the joined query the same block of
                // terms appears in both IN lists.
                if (byAccession)
                    accessionClause = prefix + " AND mk_map.ACCESSION_NO " + suffix;
                if (byName)
                    nameClause = prefix + " AND MAP_NAME " + suffix;
                int blockSize;
                string sql;
                // With both clauses the terms occur twice in the statement, so a block holds 250
                // terms and both IN lists together stay within 500. A map whose name and accession
                // both match shows up once from each half of the UNION ALL.
                if (accessionClause != null && nameClause != null)
                {
                    sql = accessionClause + "\n UNION ALL \n " + nameClause;
                    blockSize = Math.Max(1, 500 / 2);
                }
                else
                {
                    sql = accessionClause ?? nameClause;
                    blockSize = 500;
                }

                var result = new List<MapGridViewItem>();
                // Each block from SplitSequence runs as its own query on the same connection; rows
                // are appended in block order and no duplicate check is made.
                foreach (var terms in mapNames.SplitSequence(blockSize, true))
                {
                    using (QualaraResultSet cursor = conn.Db.SelectB(sql, 
                        "mapSetId", mapSetId, 
                        "kw", terms.ToList()))
                    {
                        while (cursor.MoveNext())
                            result.Add(MapGridViewControlDb.CreateMapGridViewItem(cursor, hasStorage));
                    }
                }
                return result;            
            }
        }

        /// <summary>
        /// Same pattern as GetGridViewItems: open, check for storage_config, delegate, dispose.
        /// </summary>
        public MapItemList GetChromosomeMaps(NumId mapSetId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.GetChromosomeMaps(
                    conn.Db,
                    mapSetId,
                    CrsDbDao.StorageConfigTableExists(conn.Db) 
                );
            }
        }
        #endregion

        #region IMapDao Members

        /// <summary>
        /// Passes true as the fourth argument to MapSetTreeDb.GetMapSetTreeHierarchy; null type
        /// filters and a null qualifier are passed through unchanged.
        /// </summary>
        public IList<MapSetTreeNode> GetTreeHierarchy(ICollection<MapType> includedMapTypes = null, 
            ICollection<MapType> excludedMapTypes = null, string qualityQualifier = null)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapSetTreeDb.GetMapSetTreeHierarchy(
                    conn.Db,
                    includedMapTypes,
                    excludedMapTypes,
                    true,
                    qualityQualifier
                );
            }
        }

        /// <summary>
        /// Builds the same tree as the overload above and sets the out parameter to null, so no
        /// maps are loaded here.
        /// </summary>
        public IList<MapSetTreeNode> GetTreeHierarchy(
            ICollection<MapType> includedMapTypes,
            ICollection<MapType> excludedMapTypes,
            out IEnumerable<KeyValuePair<NumId, MapItemList>> mapsByMapSet, string qualityQualifier = null
            )
        {
            mapsByMapSet = null;
            return GetTreeHierarchy(includedMapTypes, excludedMapTypes, qualityQualifier);
        }

        /// <summary>
        /// The result is keyed by the identifiers passed in; the matching itself is done by
        /// MapGridViewControlDb.MatchMaps.
        /// </summary>
        public IDictionary<MapIdentifier, MapItem> MatchMaps(IList<MapIdentifier> mapIndentifiers)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.MatchMaps(
                    conn.Db,
                    mapIndentifiers,
                    CrsDbDao.StorageConfigTableExists(conn.Db) 
                );
            }
        }

        /// <summary>
        /// Single map lookup; what comes back for an unknown id is decided by GetGridViewItem.
        /// </summary>
        public MapGridViewItem GetMapItem(NumId mapId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.GetGridViewItem(
                    conn.Db,
                    mapId,
                    CrsDbDao.StorageConfigTableExists(conn.Db) 
                );
            }
        }

        public IList<MapGridViewItem> GetMapsById(ICollection<NumId> mapIds)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.GetMapsById(
                    conn.Db,
                    mapIds,
                    CrsDbDao.StorageConfigTableExists(conn.Db) 
                );
            }
        }

        public IList<MapGridViewItem> GetMapsByAccession(ICollection<string> mapAccessions)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.GetMapsByAccession(
                    conn.Db,
                    mapAccessions,
                    CrsDbDao.StorageConfigTableExists(conn.Db) 
                );
            }
        }

        public IList<MapGridViewItem> GetMapsByGenomeDnaId(ICollection<NumId> genomeDnaIds)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.GetMapsByGenomeDnaId(
                    conn.Db,
                    genomeDnaIds,
                    CrsDbDao.StorageConfigTableExists(conn.Db) 
                );
            }
        }

        /// <summary>
        /// The id collection is converted with CastList before it goes to the helper.
        /// </summary>
        public IEnumerable<MapSetItem> LoadMapSetsById(ICollection<NumId> mapSetIds)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.LoadMapSetsById(
                    conn.Db,
                    mapSetIds.CastList<NumId>()
                );
            }
        }

        #endregion

        /// <summary>
        /// Returns the distinct track names of a map set in order_no order, optionally limited to
        /// the given track types.
        /// </summary>
        public IList<string> GetDistinctTrackNames(NumId mapSetId, params TrackType[] trackTypes)
        {
            // The {0} slot receives either nothing or the track type condition. Since distinct
            // covers both track_name and order_no, a name used with two different order numbers
            // appears twice in the result.
            const string trackQueryBase = @"select distinct track_name, t.order_no from map_set
            join mk_map using(map_set_id)
            join track t using(map_id)
            where map_set_id = :mapSetId {0}
            order by t.order_no";
            // Bind variables go to SelectB as a flat array of name, value, name, value and so on.
            List<object> bindVars = new List<object> { "mapSetId", mapSetId };
            string trackQuery;
            // Null or empty types mean no type filter at all, not an empty IN list.
            if (trackTypes == null || trackTypes.Length == 0)
                trackQuery = string.Format(trackQueryBase, "");
            else
            {
                trackQuery = string.Format(trackQueryBase, "\n and track_type in (:trackTypes<list(varchar)>)\n ");
                bindVars.Add("trackTypes");
                // Track types are bound by their enum names, so values in track.track_type must be
                // spelled the same way to match.
                bindVars.Add(trackTypes.Select(t => t.ToString()).ToArray());
            }
            List<string> result = new List<string>();
            using (IQualaraDbConnection conn = OpenConnection())
            {
                using (QualaraResultSet cursor = QualaraDbHelper.SelectB(conn.Db, trackQuery, bindVars.ToArray()))
                {
                    while (cursor.NextRow())
                    {
                        // Column 0 is track_name; order_no is selected only for sorting and is not
                        // returned.
                        result.Add(cursor.GetString(0));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns each distinct combination of name, type and method among the tracks of a map
        /// set. The query has no order by, so the list comes in whatever order the database
        /// returns.
        /// </summary>
        public IList<TrackInfo> GetDistinctTrackInfos(NumId mapSetId)
        {
            List<TrackInfo> result = new List<TrackInfo>();
            using (IQualaraDbConnection conn = OpenConnection())
            {
                using (QualaraResultSet cursor = QualaraDbHelper.SelectB(conn.Db, @"select distinct track_name, track_type, method 
                from map_set
                join mk_map using(map_set_id)
                join track t using(map_id)
                where map_set_id = :mapSetId",
                "mapSetId", mapSetId
                ))
                {
                    while (cursor.NextRow())
                    {
                        result.Add(new TrackInfo
                        {
                            TrackType = cursor.GetString("track_type"),
                            Name = cursor.GetString("track_name"),
                            Method = cursor.GetString("method")
                        });
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Set on the first GetMapSetProperties call and reused after that, so the column lookups
        /// run once per instance; a column added to ORGANISM later is not seen by an instance that
        /// has already checked.
        /// </summary>
        bool? organismTableHasAlternativeIdColumn;
        bool? organismTableHasCultivarColumn;

        /// <summary>
        /// Returns null when the map set id is not found; otherwise returns the set's properties
        /// plus map counts and lengths from one or two further queries.
        /// </summary>
        public MapSetPropertiesDb GetMapSetProperties(NumId mapSetId)
        {
            MapSetPropertiesDb result = null;
            using (IQualaraDbConnection conn = OpenConnection())
            {
                if (!organismTableHasAlternativeIdColumn.HasValue)
                    organismTableHasAlternativeIdColumn =
                        QualaraDbHelper.ColumnsExist(conn.Db, "ORGANISM", "ALTERNATIVE_ID");
                if (!organismTableHasCultivarColumn.HasValue)
                    organismTableHasCultivarColumn =
                        QualaraDbHelper.ColumnsExist(conn.Db, "ORGANISM", "CULTIVAR");

                // A missing column is replaced by a literal null under the same alias, so the
                // reader below can ask for alternative_id and cultivar either way. The inner joins
                // to organism and process_run mean a map set with no matching organism or run row
                // gives no result.
                string query = @"
SELECT
   ms.map_type
   , ms.display_name
   , ms.source_id
   , ms.accession_no
   , ms.distance_unit du
   , ms.description ms_desc
   , o.name organism
   , " + (organismTableHasAlternativeIdColumn.Value ? "o.alternative_id" : "null") + @" alternative_id
   , " + (organismTableHasCultivarColumn.Value ? "o.cultivar" : "null") + @" cultivar
   , pr.run_id
   , pr.description pr_desc
   , pr.date_created
FROM map_set ms
JOIN organism o ON o.id=ms.organism_id
JOIN process_run pr ON pr.run_id=ms.run_id
WHERE ms.map_set_id=:mapSetId";
                

                using (QualaraResultSet cursor = QualaraDbHelper.SelectB(conn.Db,
                    query,"mapSetId",mapSetId))
                {
                    if (cursor.NextRow())
                    {
                        // A null alternative id or cultivar, whether from a null value or a
                        // missing column, becomes an empty string; the distance unit text is
                        // converted by DistanceUnitFromDbString.
                        result = new MapSetPropertiesDb
                        {
                            MapSetName = cursor.GetString("display_name"),
                            Source = cursor.GetString("source_id"),
                            Accession = cursor.GetString("accession_no"),
                            Organism = cursor.GetString("organism"),
                            AlternativeOrganismId = cursor.GetString("alternative_id") ?? string.Empty,
                            Cultivar = cursor.GetString("cultivar") ?? string.Empty,
                            MapSetDescription = cursor.GetString("ms_desc"),
                            MapType = cursor.GetString("map_type"),
                            RunDescription = cursor.GetString("pr_desc"),
                            RunDate = cursor.GetDateTime("date_created"),
                            RunId = cursor.GetNumId("run_id"),
                            DistanceUnit = DistanceUnitFromDbString(cursor.GetString("du"))
                        };
                    }
                }
                // Counts are gathered only for a set that was found.
                if (result != null) 
                {
                    bool resultPopulated = false;
                    // Lengths count both end positions, so start_pos 1 and end_pos 100 give 100.
                    // The inner join lets only maps with a genome_dna_vw row take part, and the
                    // chromosome figures further keep only those whose chromosome_id is set.
                    using (QualaraResultSet cursor = QualaraDbHelper.SelectB(conn.Db, @"
    SELECT
       Sum(mm.end_pos - mm.start_pos + 1) as maps_length
       , Count(ms.map_set_id) as maps_count
       , Sum(case when gdna_vw.chromosome_id is not null then (mm.end_pos - mm.start_pos + 1) else 0 end) as chr_maps_length
       , Count(gdna_vw.chromosome_id) as chr_maps_count
    FROM map_set ms
     JOIN mk_map mm on mm.map_set_id = ms.map_set_id
     JOIN genome_dna_vw gdna_vw on gdna_vw.genome_dna_id = mm.genome_dna_id
    WHERE ms.map_set_id=:mapSetId
    GROUP BY ms.map_set_id",
                        "mapSetId", mapSetId ))
                    {
                        if ( cursor.NextRow() ) {
                            result.MapsCount = cursor.GetInt32("maps_count");
                            result.ChromosomeMapsCount = cursor.GetInt32("chr_maps_count");
                            result.MapsLength = cursor.GetInt64("maps_length");
                            result.ChromosomeMapsLength = cursor.GetInt64("chr_maps_length");
                            resultPopulated = true;
                        }
                    }
                    // If no map of the set has a genome DNA row, the grouped query returns no row.
                    // The plain count then still fills MapsCount, while the chromosome count and
                    // both lengths keep the values they had when the object was built.
                    if (!resultPopulated) 
                    {
                        using (QualaraResultSet cursor = QualaraDbHelper.SelectB(conn.Db, @"
    SELECT Count(map_set_id) as maps_count
    FROM mk_map WHERE map_set_id = :mapSetId",
                            "mapSetId", mapSetId))
                        {
                            if (cursor.NextRow())
                            {
                                result.MapsCount = cursor.GetInt32("maps_count");
                            }
                        }
                    }
				}
            }
            return result;
        }

        #region IMapDao Members

        /// <summary>
        /// Loads a set by id through the helper; the string overload below looks a set up by
        /// accession number.
        /// </summary>
        public MapSetItem LoadMapSet(NumId mapSetId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.LoadMapSet(conn.Db, mapSetId);
            }
        }

        /// <summary>
        /// Returns the map set that contains the given map, or null when no map has that id or its
        /// map set is not active (is_active = 1).
        /// </summary>
        public MapSetItem LoadMapSetForMap(NumId mapId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                using (QualaraResultSet cursor = QualaraDbHelper.SelectB(conn.Db, @"
select
   ms.map_set_id
   , ms.display_name as map_set_name
   , ms.distance_unit
   , ms.map_type
   , ms.accession_no as map_set_accession
   , ms.description as map_set_description
   , ms.organism_id
   , o.name as organism_name
   , o.cultivar
   , ms.chrom_version
from map_set ms
   left outer join organism o on o.id = ms.organism_id where ms.is_active = 1 and ms.map_set_id in (select map_set_id from mk_map where map_id = :mapId)"  ,"mapId", mapId))
                    if (cursor.NextRow())
                    {
                        MapSetItem result = new MapSetItem();
                        MapGridViewControlDb.PopulateMapSet(result, cursor, false);
                        return result;
                    }
                    else
                    {
                        return null;
                    }
            }
        }

        public MapSetItem LoadMapSet(string accessionNo)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapGridViewControlDb.LoadMapSet(conn.Db, accessionNo);
            }
        }

        /// <summary>
        /// Reads one qualifier value of the map set through MapDb; what a missing qualifier yields
        /// is decided there.
        /// </summary>
        public string LoadMapSetQualifier(NumId mapSetId, string qualifier)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.LoadMapSetQualifier(conn.Db, mapSetId, qualifier);
            }
        }

        #endregion

        #region IMapDao Members


        /// <summary>
        /// Two sources for chromosomes: this overload asks AnnotationSearchDb by organism, and the
        /// next one asks BlastDb by organism and genome DNA run.
        /// </summary>
        public IList<ChromosomeInfo> GetChromosomes(NumId organismId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return AnnotationSearchDb.GetChromosomes(conn.Db, organismId);
            }
        }

        public IList<ChromosomeInfo> GetChromosomes(NumId organismId, NumId genomeDnaRunId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return BlastDb.GetChromosomes(conn.Db, organismId, genomeDnaRunId);
            }
        }
        #endregion

        #region IMapDao Members


        /// <summary>
        /// Returns one interval per map of the set, as built by MapDb.
        /// </summary>
        public IList<IntervalF> GetMapSizesForMapSet(NumId mapSetId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.GetMapSizesForMapSet(conn.Db, mapSetId);
            }
        }

        #endregion

        #region IMapDao Members

        /// <summary>
        /// Looks up linked coordinates by map ids and track names; the overload below works from
        /// track ids and types.
        /// </summary>
        public IList<PointF> GetLinkedCoords(NumId mapIdX, NumId mapIdY, string trackNameX, string trackNameY)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.GetLinkedCoords(conn.Db, mapIdX, mapIdY, trackNameX, trackNameY);
            }
        }

        /// <summary>
        /// Any track type the caller leaves out is read from the track table first; types that are
        /// given are not checked against the table.
        /// </summary>
        public IList<PointF> GetLinkedCoords(NumId trackIdX, NumId trackIdY, TrackType? trackTypeX, TrackType? trackTypeY)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                List<NumId> idsToLoad = new List<NumId>(2);
                if (!trackTypeX.HasValue)
                    idsToLoad.Add(trackIdX);
                if (!trackTypeY.HasValue)
                    idsToLoad.Add(trackIdY);

                // When both types are given, no lookup query is run.
                if (idsToLoad.Count > 0)
                {
                    using (QualaraResultSet cursor = conn.Db.SelectB("select track_id, track_type from track " +
                        "where track_id in (:ids<list(numid)>) ", "ids", idsToLoad))
                    {
                        while (cursor.NextRow())
                        {
                            NumId id = cursor.GetNumId(0);
                            TrackType type = TrackTypeFromString(cursor.GetString(1));
                            // Both tests run for every row, so an id passed for both X and Y sets
                            // both types from one row.
                            if (id == trackIdX)
                                trackTypeX = type;
                            if (id == trackIdY)
                                trackTypeY = type;
                        }
                    }
                }
                // A track id not found in the table leaves its type unset, and the method then
                // returns null instead of a list.
                if (!trackTypeX.HasValue || !trackTypeY.HasValue)
                    return null;
                return MapDb.GetLinkedCoords(conn.Db, trackIdX, trackIdY, trackTypeX.Value, trackTypeY.Value);
            }
        }
        #endregion

        #region IMapDao Members

        /// <summary>
        /// Returns the length computed by MapDb for the genome DNA id, as an int.
        /// </summary>
        public int GetGenomeDnaLength(NumId genomeDnaId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.GetGenomeDnaLength(conn.Db, genomeDnaId);
            }
        }

        #endregion

        #region IMapDao Members

        /// <summary>
        /// Finds the maps of the selected set that match any of the external maps by the properties
        /// the strategy's matchers extract. Terms are split into queries of at most 500 bound
        /// values, and all rows are merged into one dictionary keyed by map id.
        /// </summary>
        public IDictionary<NumId, MapGridViewItem> FindMatchingMaps(
            NumId selectedMapSetId, IList<ExternalMapInfo> externalMaps, 
            IList<MatchCriteria> criteria)
        {
            SimpleQueryBuilder baseQuery = new SimpleQueryBuilder(SelectMapGridViewItems);
            baseQuery.AddWhere("map_set_id = :mapSetId", "mapSetId", selectedMapSetId);
            // Builds one entry per matcher from Strategy.GetMatchers(null), holding the values its
            // PropertyExtractor takes from each external map with nulls dropped. A matcher left
            // with no values is dropped and adds no clause.
            IList<KeyValuePair<ExternalMapMatcher, IList<object>>> inClauseTermsList = Strategy.GetMatchers(null).Select(
                    matcher => new
                    {
                        matcher = matcher,
                        thisInClauseTerms = externalMaps.Select(
                            extMap => new
                            {
                                extMap = extMap,
                                exVal = matcher.PropertyExtractor(extMap)
                            }).Where(a => a.exVal != null).Select(a => a.exVal)
                        .ToList<object>()
                    }).Where(a => a.thisInClauseTerms.Count > 0)
                    .Select(a =>
                    new KeyValuePair<ExternalMapMatcher, IList<object>>(a.matcher, a.thisInClauseTerms)
                    ).ToList();
            // Largest term lists come first; for example, counts 100, 400 and 300 become 400, 300
            // and 100.
            inClauseTermsList.Sort((ct1, ct2) => ct2.Value.Count - ct1.Value.Count);
            int inClauseTermsCount = 0;
            int orClauseBlockCount = 0;
            // Builder of the block being filled; the first block starts from baseQuery with only
            // the map set condition.
            SimpleQueryBuilder queryWithNoInClause = baseQuery;
            IList<string> orClauses = new List<string>();
            IDictionary<NumId, MapGridViewItem> results = new Dictionary<NumId, MapGridViewItem>();
            using (IQualaraDbConnection conn = OpenConnection()) 
            {
                int inClauseTermsListIndex = 0;
                // The index moves on only when a matcher's remaining terms all fit; otherwise the
                // same matcher is handled again in the next block with what is left of its list.
                while (inClauseTermsListIndex < inClauseTermsList.Count)
                {
                    ExternalMapMatcher matcher = inClauseTermsList[inClauseTermsListIndex].Key;
                    orClauseBlockCount++;
                    // Each matcher in a block gets its own variable (PROPS1, PROPS2 and so on),
                    // put into its where clause in place of PROPS; numbering starts again at 1 in
                    // each new block.
                    string bindVarName = "PROPS" + orClauseBlockCount.ToString();
                    orClauses.Add("("+matcher.WhereClause.Replace("PROPS", bindVarName)+")");

                    // Worked case with lists of 400, 300 and 100: 400 fits as PROPS1. 300 does not
                    // (700 > 500), so its last 100 terms become PROPS2 and the block runs with 500
                    // terms. The new block takes the 200 left as PROPS1 and the 100 as PROPS2, and
                    // runs after the loop.
                    if (inClauseTermsList[inClauseTermsListIndex].Value.Count
                        + inClauseTermsCount <= 500)
                    {
                        queryWithNoInClause.SetBindVar(bindVarName, inClauseTermsList[inClauseTermsListIndex].Value);
                        inClauseTermsCount += inClauseTermsList[inClauseTermsListIndex].Value.Count;
                        inClauseTermsListIndex++;
                    }
                    else
                    {
                        // Room left in the current block under the 500-term limit; 0 when the
                        // entries before filled the block exactly.
                        int remainingTerms = 500 - inClauseTermsCount;
                        int termsCnt = inClauseTermsList[inClauseTermsListIndex].Value.Count;
                        IList<object> remainingList = new List<object>();
                        // Moves the last remainingTerms values from the end of the matcher's list
                        // into remainingList, shrinking the list in place; the loop runs zero
                        // times when no room is left.
                        for (int j = termsCnt - 1; j >= termsCnt - remainingTerms; j--)
                        {
                            remainingList.Add(inClauseTermsList[inClauseTermsListIndex].Value[j]);
                            inClauseTermsList[inClauseTermsListIndex].Value.RemoveAt(j);
                        }
                        // With no room left, this matcher's group goes to the next block instead
                        // of running here with an empty list.
                        if (remainingTerms > 0)
                            queryWithNoInClause.SetBindVar(bindVarName, remainingList);
                        else
                            orClauses.RemoveAt(orClauses.Count - 1);

                        // Runs the filled block. The results dictionary is shared, so a map found
                        // by several blocks keeps the row from the last one.
                        RunSelectMapGridViewItemsQuery(queryWithNoInClause, orClauses, conn.Db, results);
                        inClauseTermsCount = 0;
                        orClauseBlockCount = 0;
                        // A new builder with only the map set condition, so the where clauses and
                        // bind variables of the block just run stay off the later blocks.
                        queryWithNoInClause = new SimpleQueryBuilder(SelectMapGridViewItems);
                        queryWithNoInClause.AddWhere("map_set_id = :mapSetId", "mapSetId", selectedMapSetId);
                        orClauses = new List<string>();
                    }
                }
                // Runs the last, partly filled block; when no matcher had any values, no query is
                // run and the dictionary comes back empty.
                if (orClauses.Count > 0)
                {
                    RunSelectMapGridViewItemsQuery(queryWithNoInClause, orClauses, conn.Db, results);
                }
            }
            return results;

        
        }

        /// <summary>
        /// Joins the block's clauses with or into one bracketed condition, added next to the map
        /// set condition already on the builder. Each returned map is stored by MapId, replacing
        /// any earlier entry for that id.
        /// </summary>
        void RunSelectMapGridViewItemsQuery(SimpleQueryBuilder query, 
            IList<string> orClauses, QualaraDb db, IDictionary<NumId, MapGridViewItem> resultsDict)
        {
            query.AddWhere("(" + orClauses.JoinString(" or ") + ")");
            using (QualaraResultSet cursor = QualaraDbHelper.SelectB(db, query.BuildSql(), query.BuildBindVars()))
            {
                var res = cursor.Select(MapGridViewControlDb.CreateMapGridViewItem).ToList();
                foreach (MapGridViewItem mapItem in res)
                    resultsDict[mapItem.MapId] = mapItem;
            }
        }

        /// <summary>
        /// Matches external contigs against one map set by mapped name, mapped accession or both,
        /// and returns a table with one cell per contig under each criterion; returns null when
        /// there are no contigs.
        /// </summary>
        public MatchTable FindMatchingMaps(CriteriaMapMatchRequest request)
        {
            if (request.ExternalContigs.Count == 0)
                return null;

            var baseQuery = new SimpleQueryBuilder(SelectMapGridViewItems);
            baseQuery.AddWhere("map_set_id = :mapSetId", "mapSetId", request.MapSetId);
            // Only the first selected criterion is used; none selected means NONE, which searches
            // and scores by both name and accession.
            MatchCriteria MatchCriteria = request.SelectedCriteria == null || request.SelectedCriteria.Count <= 0
                ? MatchCriteria.NONE
                : request.SelectedCriteria[0];

            MatchTable results = new MatchTable();

            var extContig = request.ExternalContigs[0];
            // The tolerances of the first contig are used for every contig in the request.
            var startPosTol = extContig.StartPosTolerance;
            var endPosTol = extContig.EndPosTolerance;

            IDictionary<ExternalMapInfo, string> mappedMapNameMap = new Dictionary<ExternalMapInfo, string>();
            IDictionary<ExternalMapInfo, string> mappedAccessionMap = new Dictionary<ExternalMapInfo, string>();

            // Both the name term and the accession term are built from the contig's MapName, each
            // passed through ReplacePrefix with the contig prefix and either the map name prefix
            // or the map accession prefix.
            foreach (ExternalMapInfo externalMap in request.ExternalContigs)
            {
                mappedMapNameMap[externalMap] = externalMap.MapName
                    .ReplacePrefix(request.MapNamePrefix, request.ContigPrefix);
                mappedAccessionMap[externalMap] = externalMap.MapName
                    .ReplacePrefix(request.MapAccessionPrefix, request.ContigPrefix);

                // Every contig starts as a NAME mismatch under both criteria, so a contig no query
                // finds stays marked that way; contigs that are found are overwritten below. Cells
                // are keyed by the contig's MapName, so two contigs with the same name share one
                // cell.
                results[MatchCriteria.MAP_NAME][externalMap.MapName] = new MatchGridCell(
                    null, MisMatchReason.NAME, externalMap.MapName);
                results[MatchCriteria.ACCESSION][externalMap.MapName] = new MatchGridCell(
                    null, MisMatchReason.NAME, externalMap.MapName);
            }

            bool byMapNames = false, byAccesions = false;
            if (MatchCriteria == MatchCriteria.MAP_NAME)
            {
                byMapNames = true;
                baseQuery.AddWhere(" (mp.map_name in (:mapNames<list(varchar)>)) ");
            }
            else if (MatchCriteria == MatchCriteria.ACCESSION)
            {
                byAccesions = true;
                baseQuery.AddWhere(" (mp.accession_no in (:accessions<list(varchar)>)) ");
            }
            else
            {
                baseQuery.AddWhere(
                    " ( (mp.map_name in (:mapNames<list(varchar)>))  or  (mp.accession_no in (:accessions<list(varchar)>)) ) ");
                byMapNames = true; byAccesions = true;
            }
            using (IQualaraDbConnection conn = OpenConnection())
            {
                int len = mappedMapNameMap.Count;
                // One less than the term limit, halved when both lists are bound because both
                // appear in the same statement; a limit of 1000 gives chunks of 499 with both
                // criteria and 999 with one.
                int chunkSize = (byMapNames && byAccesions ? conn.Db.CommandHelper.MaxTermsCount / 2 :
                    conn.Db.CommandHelper.MaxTermsCount) - 1;
                var mapNamesAll = mappedMapNameMap.Values.ToList();
                var accessionsAll = mappedAccessionMap.Values.ToList();

                // Names and accessions are cut at the same offsets, so each query carries the
                // terms of the same contigs; each pass sets the lists again on the same builder.
                for (int i = 0; i < len; i += chunkSize)
                {
                    if (byMapNames)
                        baseQuery.SetBindVar("mapNames", mapNamesAll.Skip(i).Take(chunkSize).ToList());
                    if (byAccesions)
                        baseQuery.SetBindVar("accessions", accessionsAll.Skip(i).Take(chunkSize).ToList());

                    using (QualaraResultSet cursor = QualaraDbHelper.SelectB(conn.Db, baseQuery.BuildSql(), baseQuery.BuildBindVars()))
                    {
                        var foundMaps = cursor.Select(MapGridViewControlDb.CreateMapGridViewItem).ToList();
                        // With criteria NONE, each found map is checked against both mappings;
                        // with one criterion, only that mapping is scored.
                        if (MatchCriteria == MatchCriteria.NONE || MatchCriteria == MatchCriteria.MAP_NAME)
                        {
                            foreach (var mapItem in foundMaps)
                            {
                                bool mapIsGenomic = NorveRel.CommonModels.Maps.DistanceUnitFromDbString(mapItem.DistanceUnit) == DistanceUnitTypes.BP_DU;
                                foreach (var kv in mappedMapNameMap)
                                {
                                    // The loop stops at the first contig whose mapped name equals
                                    // the map name, so when several contigs map to the same name
                                    // only that one gets this map's cell.
                                    if (kv.Value != null && kv.Value.Equals(mapItem.MapName))
                                    {
                                        // A name match still fails when the positions fall outside
                                        // the tolerances, and the cell becomes a RANGE mismatch.
                                        // The last argument is 1 for maps whose distance unit is
                                        // base pairs and 0 otherwise.
                                        if (CriteriaMapMatcher.MatchRange(mapItem.Start, mapItem.End, kv.Key.StartPos, kv.Key.EndPos,
                                            startPosTol, endPosTol, mapIsGenomic ? 1 : 0))
                                        {
                                            results[MatchCriteria.MAP_NAME][kv.Key.MapName] = new MatchGridCell(mapItem);
                                        }
                                        else
                                        {
                                            results[MatchCriteria.MAP_NAME][kv.Key.MapName] = new MatchGridCell(
                                                null, MisMatchReason.RANGE, kv.Key.MapName);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        if (MatchCriteria == MatchCriteria.NONE || MatchCriteria == MatchCriteria.ACCESSION)
                        {
                            foreach (var mapItem in foundMaps)
                            {
                                bool mapIsGenomic = NorveRel.CommonModels.Maps.DistanceUnitFromDbString(mapItem.DistanceUnit) == DistanceUnitTypes.BP_DU;
                                foreach (var kv in mappedAccessionMap)
                                {
                                    // Same scoring as for names, but against MapAccession, with
                                    // results written under ACCESSION.
                                    if (kv.Value != null && kv.Value.Equals(mapItem.MapAccession))
                                    {
                                        if (CriteriaMapMatcher.MatchRange(mapItem.Start, mapItem.End, kv.Key.StartPos, kv.Key.EndPos,
                                            startPosTol, endPosTol, mapIsGenomic ? 1 : 0))
                                        {
                                            results[MatchCriteria.ACCESSION][kv.Key.MapName] = new MatchGridCell(mapItem);
                                        }
                                        else
                                        {
                                            results[MatchCriteria.ACCESSION][kv.Key.MapName] = new MatchGridCell(
                                                null, MisMatchReason.RANGE, kv.Key.MapName);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// A null link from OrganismConfigDb becomes an empty string, so callers never get null.
        /// </summary>
        public string GetOrganismsLink()
        {
            string result = string.Empty;
            using (IQualaraDbConnection conn = OpenConnection())
            {
                result = OrganismConfigDb.GetOrganismsLink(conn.Db);
            }
            return result ?? string.Empty;
        }

        #endregion

        #region IMapDao Members


        /// <summary>
        /// Single and bulk track info lookups, both done by MapDb.
        /// </summary>
        public TrackInfo LoadTrackInfo(NumId trackId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.LoadTrackInfo(conn.Db, trackId);
            }
        }

        public IList<TrackInfo> LoadTrackInfos(ICollection<NumId> trackIds)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.LoadTrackInfos(conn.Db, trackIds);
            }
        }

        #endregion

        #region IMapDao Members

        /// <summary>
        /// Map properties for one map id, as loaded by MapDb.
        /// </summary>
        public MapPropertiesInfo LoadMapProperties(NumId mapId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.LoadMapProperties(conn.Db, mapId);
            }
        }
        #endregion


        #region IMapDao Members


        /// <summary>
        /// Reads the map's translation code through MapDb; what an unknown map yields is decided
        /// there.
        /// </summary>
        public int GetMapTranslationCode(NumId mapId)
        {
            using (IQualaraDbConnection conn = OpenConnection())
            {
                return MapDb.GetMapTranslationCode(conn.Db, mapId);
            }
        }


        #endregion
    }
}
