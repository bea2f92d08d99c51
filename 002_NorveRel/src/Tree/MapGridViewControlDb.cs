/*
 * Loads maps and map sets from the relational store and turns each result row into a
 * MapGridViewItem or MapSetItem. Map queries share one select list, QUERY_BASE or
 * QUERY_WITH_STORAGE_CONFIG (which adds the storage_config columns and join), and each method
 * appends its own where clause. CreateMapGridViewItem then reads every row by column alias and
 * calls PopulateMapSet for the map set fields. Map set queries use MAP_SET_QUERY_RAW with
 * PopulateMapSet in full mode. Most methods take an open QualaraDb from the caller; the overloads
 * without one open and dispose their own through CreateQualaraDb.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.Exceptions;
using NorveRel.CommonModels;
using NorveRel.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace NorveRel.Tree {
   /// <summary>
   /// database util functions and queries for the MapGridViewControl
   /// </summary>
   public static class MapGridViewControlDb {
      public const string MAP_ITEM_CACHE_NAME = "MapListModel.mapsByMapId";

      /// <summary>
      /// Kept without SELECT so it can be prefixed by QUERY_BASE. The right outer join keeps maps
      /// whose map set or organism row is missing, leaving those columns null. The left join to
      /// genome_dna_vw keeps maps with no genome DNA, and nvl turns their chromosome_id into -1.
      /// The trailing space matters because some callers append "where" with no leading space.
      /// Aliases here must match the names read in CreateMapGridViewItem and PopulateMapSet.
      /// </summary>
      public const string QUERY_BASE_RAW = @"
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
      /// <summary>
      /// Same columns and joins as QUERY_BASE_RAW, plus storage_type and config_value through a
      /// left join on storage_id. Rows without a storage config get nulls in those two columns, and
      /// CreateMapGridViewItem treats a null storage_type as database storage.
      /// </summary>
      public const string QUERY_WITH_STORAGE_CONFIG_RAW = @"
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
            LEFT OUTER JOIN storage_config ON genome_dna_vw.storage_id = storage_config.storage_id ";
      /// <summary>
      /// Both full queries end in the joins, so callers only append a where clause and optional
      /// ordering.
      /// </summary>
      public const string QUERY_BASE = "SELECT " + QUERY_BASE_RAW;
      public const string QUERY_WITH_STORAGE_CONFIG = "SELECT " + QUERY_WITH_STORAGE_CONFIG_RAW;

      /// <summary>
      /// Aliases match the map set fields read by PopulateMapSet in full mode. The left join keeps
      /// map sets with no organism, and those rows read organism_name and organism_id as null.
      /// </summary>
      public const string MAP_SET_QUERY_RAW = @"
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
   left outer join organism o on o.id = ms.organism_id ";

      // Environment variable used by filesystem storage to specify location where sequences are stored
      private static readonly string OverrideFileStorageConfig = Environment.GetEnvironmentVariable("SEQUENCE_DATA_FOLDER");

      /// <summary>
      /// get all maps in a map set
      /// </summary>
      /// <param name="db"></param>
      /// <param name="mapSetId"></param>
      /// <param name="maxMaps">if given, only return the N largest maps</param>
      /// <returns></returns>
      public static MapItemList GetGridViewItems(QualaraDb db, NumId mapSetId, int? maxMaps = null, bool useStorageConfig = false) {
         // The first pass orders chromosome maps first and then by length. If the limit is filled
         // only by chromosomes, more chromosomes may exist. For example, with maxMaps 3 and three
         // chromosome rows returned, the second pass drops the chromosome_id ordering so that the
         // three longest chromosomes are kept.
         MapItemList maps = GetMapSetMaps(db, mapSetId, maxMaps, useStorageConfig, false);
         // When maxMaps is null, the lifted comparison with an int is false, so there is no retry
         // and TotalCount falls through to the list size.
         if(maxMaps == maps.Maps.Count) { // only chromosomes in the selection of maps
            if (maps.Maps.All(m=>m.IsChromosome)) {
               // try again, only selecting maps that were chromosomes
               maps = GetMapSetMaps(db, mapSetId, maxMaps, useStorageConfig, true);
            }
         }
         // Exactly maxMaps rows means more may exist, so the whole set is counted separately. A
         // set holding exactly maxMaps maps gives the same number either way.
         if (maxMaps == maps.Maps.Count) { // probably ran into the limit
            maps.TotalCount = CountGridViewItems(db, mapSetId);
         } else {
            maps.TotalCount = maps.Maps.Count;
         }

         return maps;
      }

      /// <summary>
      /// Ordering is added only when a limit applies, because only then does it decide which rows
      /// are kept.
      /// </summary>
      private static MapItemList GetMapSetMaps(QualaraDb db, NumId mapSetId, int? maxMaps, bool useStorageConfig, bool chromosomesOnly) {
         var queryBuilder = new StringBuilder(useStorageConfig ? QUERY_WITH_STORAGE_CONFIG : QUERY_BASE);
         queryBuilder.Append(" where MAP_SET.map_set_id = :mapSetId");
         if(chromosomesOnly) {
            // Keeps only rows with a chromosome id of zero or more, which leaves out maps without
            // one.
            queryBuilder.Append(" and chromosome_id >= 0");
         }
         if (maxMaps != null) {
            // Descending chromosome_id puts rows with a chromosome ahead of the -1 rows, and
            // map_length breaks ties so that larger maps come first.
            queryBuilder.Append(" order by ");
            if (!chromosomesOnly) {
               queryBuilder.Append("chromosome_id desc, ");
            }
            queryBuilder.Append("map_length desc");
         }

         MapItemList maps = new MapItemList();
         // The limited path passes maxMaps.Value to the SelectB overload that takes a count;
         // otherwise all matching rows are read.
         using (QualaraResultSet rs = maxMaps != null ? db.SelectB(maxMaps.Value, queryBuilder.ToString(), "mapSetId", mapSetId) : db.SelectB(queryBuilder.ToString(), "mapSetId", mapSetId)) {
            while (rs.MoveNext()) {
               maps.Maps.Add(CreateMapGridViewItem(rs, useStorageConfig));
            }
         }
         return maps;
      }

      /// <summary>
      /// Not limited and not sorted by length: every chromosome map of the set comes back in
      /// order_no order.
      /// </summary>
      public static MapItemList GetChromosomeMaps(QualaraDb db, NumId mapSetId, bool useStorageConfig = false) {
         string sql = (useStorageConfig ? QUERY_WITH_STORAGE_CONFIG : QUERY_BASE)
                    + "  where MAP_SET.map_set_id = :mapSetId and chromosome_id >= 0 order by order_no";

         MapItemList maps = new MapItemList();
         using (QualaraResultSet rs = db.SelectB(sql, "mapSetId", mapSetId)) {
            while (rs.MoveNext()) {
               maps.Maps.Add(CreateMapGridViewItem(rs, useStorageConfig));
            }
         }
         return maps;
      }

      /// <summary>
      /// Null or empty input returns an empty list without touching the database. SplitInClause
      /// cuts the ids into batches, and results are appended batch by batch. Output order therefore
      /// follows the database, not the input, and ids with no map add nothing.
      /// </summary>
      public static IList<MapGridViewItem> GetMapsById(QualaraDb db, ICollection<NumId> mapIds, bool useStorageConfig = false) {
         var maps = new List<MapGridViewItem>();
         if(mapIds == null || mapIds.Count == 0) return maps;

         var sql = useStorageConfig ? QUERY_WITH_STORAGE_CONFIG : QUERY_BASE;
         sql += " where map_id in (:mapIds<list(numid)>)";
          foreach (var batch in mapIds.SplitInClause()) {
            using(var rs = db.SelectB(sql, "mapIds", batch)) {
               while(rs.NextRow()) {
                  maps.Add(CreateMapGridViewItem(rs, useStorageConfig));
               }
            }
         }

         return maps;
      }

      /// <summary>
      /// All accessions are bound as one list in a single query. Matching is exact on accession_no,
      /// and the result order follows the database.
      /// </summary>
      public static IList<MapGridViewItem> GetMapsByAccession(QualaraDb db, ICollection<string> mapAccessions, bool useStorageConfig = false) {
         var maps = new List<MapGridViewItem>();
         if (mapAccessions == null || mapAccessions.Count == 0) return maps;

         var sql = useStorageConfig ? QUERY_WITH_STORAGE_CONFIG : QUERY_BASE;
         sql += " where mk_map.accession_no in (:mapAccessions<list(string)>)";
         using (var rs = db.SelectB(sql, "mapAccessions", mapAccessions)) {
            while (rs.NextRow()) {
               maps.Add(CreateMapGridViewItem(rs, useStorageConfig));
            }
         }
         return maps;
      }

      /// <summary>
      /// An empty collection returns at once. Every map that shares one of the genome DNA ids is
      /// returned, so one id can yield several items.
      /// </summary>
      public static IList<MapGridViewItem> GetMapsByGenomeDnaId(QualaraDb db, ICollection<NumId> genomeDnaIds, bool useStorageConfig = false) {
         var maps = new List<MapGridViewItem>();
         if (genomeDnaIds.Count == 0) return maps;

         var sql = useStorageConfig ? QUERY_WITH_STORAGE_CONFIG : QUERY_BASE;
         sql += "where mk_map.genome_dna_id in (:ids<list(numid)>)";
         using (var rs = db.SelectB(sql, "ids", genomeDnaIds)) {
            while (rs.NextRow()) {
               maps.Add(CreateMapGridViewItem(rs, useStorageConfig));
            }
         }
         return maps;
      }

      public static IList<MapGridViewItem> GetMapsByName(QualaraDb db, NumId mapSetId, ICollection<string> mapNames) {
         var maps = new List<MapGridViewItem>();
         if (mapNames.Count == 0) return maps;
         return maps;
      }

      /// <summary>
      /// Count how many maps are in the map set
      /// </summary>
      /// <param name="db"></param>
      /// <param name="mapSetId"></param>
      /// <returns></returns>
      public static int CountGridViewItems(QualaraDb db, NumId mapSetId) {
         // Counts mk_map rows of the set directly, with no chromosome filter, so it is the total
         // that GetGridViewItems reports when its limit is reached.
         using (QualaraResultSet rs = db.SelectB("select count(map_set_id) c from mk_map where map_set_id = :mapSetId", "mapSetId", mapSetId)) {
            rs.NextRow();
            return rs.GetInt32("c");
         }
      }

      /// <summary>
      /// find maps which have matching map names
      /// </summary>
      /// <param name="db"></param>
      /// <param name="mapIndentifiers"></param>
      /// <returns></returns>
      public static IDictionary<MapIdentifier, MapItem> MatchMaps(QualaraDb db, ICollection<MapIdentifier> mapIndentifiers, bool useStorageConfig = false) {
         // Identifiers are grouped by map set and keyed by lowercased name, then one query runs
         // per set and batch of names. Rows are matched back to the identifier that asked for
         // them. Identifiers with a null or empty name are ignored. Two identifiers in one set
         // that differ only in case, such as "Chr1" and "chr1", share the key "chr1", and only the
         // later one stays.
         var results = new Dictionary<MapIdentifier, MapItem>();
         var mapSetIds = new Dictionary<NumId, IDictionary<string, MapIdentifier>>();
         foreach (var ident in mapIndentifiers.Where(ident => !string.IsNullOrEmpty(ident.MapName))) {
            IDictionary<string, MapIdentifier> mapNames;
            if(!mapSetIds.TryGetValue(ident.MapSetId, out mapNames)) {
               mapNames = new Dictionary<string, MapIdentifier>();
               mapSetIds[ident.MapSetId] = mapNames;
            }
            mapNames[ident.MapName.ToLowerInvariant()] = ident;
         }

         // With no usable names, no query is run and the empty dictionary is returned.
         if (mapSetIds.Count == 0) {
            return results;
         }

         string sql = useStorageConfig ? QUERY_WITH_STORAGE_CONFIG : QUERY_BASE;
         // lower(map_name) is compared against the already lowercased keys, so matching ignores
         // case on both sides.
         sql += "where mk_map.map_set_id = :mapSetId and lower(map_name) in (:mapNames<list(varchar)>) ";
         foreach (var mapSetGroup in mapSetIds) {
            // SplitInClause batches the names of one set; each batch is bound together with that
            // set's id.
            foreach (IEnumerable<string> batch in mapSetGroup.Value.Keys.ToList().SplitInClause()) {
               using (QualaraResultSet rs = db.SelectB(sql, "mapSetId", mapSetGroup.Key, "mapNames", batch.CastList<string>())) {
                  while (rs.NextRow()) {
                     // The storage-config columns may be selected here, and the rows then carry
                     // the storage details as well.
                     MapGridViewItem item = CreateMapGridViewItem(rs, useStorageConfig);
                     IDictionary<string, MapIdentifier> matchingNames;
                     MapIdentifier ident;
                     // The row's own map set id and lowercased name locate the identifier. If the
                     // database holds two maps whose names differ only in case, the later row
                     // overwrites the earlier result.
                     if (mapSetIds.TryGetValue(item.MapSetId, out matchingNames) &&
                         matchingNames.TryGetValue(item.MapName.ToLowerInvariant(), out ident)) {
                        results[ident] = item;
                     }
                  }
               }
            }
         }
         return results;
      }

      /// <summary>
      /// Opens a dedicated connection that is disposed on return and never reads storage columns.
      /// </summary>
      public static MapItemList GetGridViewItems(NumId mapSetId, int? maxMaps = null) {
         using (QualaraDb db = CreateQualaraDb()) {
            return GetGridViewItems(db, mapSetId, maxMaps, false);
         }
      }

      /// <summary>
      /// get the map set ID from a map ID, returns false if not found
      /// </summary>
      public static bool GetMapSetId(NumId mapId, out NumId mapSetId) {
         // When MapDb reports no match, mapSetId is reset to INVALID_ID whatever MapDb wrote into
         // it.
         if (MapDb.GetMapSetId(mapId, out mapSetId)) return true;
         mapSetId = NumId.INVALID_ID;
         return false;
      }

      /// <summary>
      /// query a single map and return the item, returns null if not found
      /// </summary>
      public static MapGridViewItem GetGridViewItem(QualaraDb db, NumId mapId, bool useStorageConfig = false) {
         var sql = useStorageConfig ? QUERY_WITH_STORAGE_CONFIG : QUERY_BASE;
         sql += " where map_id = :mapId";
         using (QualaraResultSet rs = db.SelectB(sql, "mapId", mapId)) {
            // Only the first row is used, and an empty result gives null.
            if (!rs.NextRow()) return null;
            return CreateMapGridViewItem(rs, useStorageConfig);
         }
      }

      /// <summary>
      /// query a single map and return the item, returns null if not found
      /// </summary>
      public static MapGridViewItem GetGridViewItem(NumId mapId) {
         using (QualaraDb db = CreateQualaraDb()) {
            return GetGridViewItem(db, mapId);
         }
      }

      private static QualaraDb CreateQualaraDb() {
         // The connection string comes from MapDb, and the provider is the managed Oracle client.
         return new QualaraDb(MapDb.ConnectionString, false, "Oracle.ManagedDataAccess.Client", null, false);
      }

      /// <summary>
      /// Suited to rows from QUERY_BASE, which lack the storage columns.
      /// </summary>
      public static MapGridViewItem CreateMapGridViewItem(QualaraResultSet rs) {
         return CreateMapGridViewItem(rs, false);
      }

      /// <summary>
      /// Reads the current row only; the caller advances the result set. The row must carry every
      /// alias of the map select lists, and the storage columns too when useStorageConfig is true.
      /// </summary>
      public static MapGridViewItem CreateMapGridViewItem(QualaraResultSet rs, bool useStorageConfig) {
         var genomeDnaId = rs.GetNumIdNullable("genome_dna_id");
         string distanceUnit = rs.GetString("distance_unit");
         decimal startPos = rs.GetDecimal("start_pos");
         decimal? endPos = rs.GetDecimalNullable("end_pos");
         // Only "bp" maps are shifted by one; other units and a null unit keep their stored
         // values. For example, start 1 and end 100 become 0 and 99.
         if ("bp".Equals( distanceUnit)) {
            startPos--; // convert base 1 pos to base 0
            if(endPos.HasValue) {
               endPos = endPos - 1;
            }
         }

         MapGridViewItem item = new MapGridViewItem(
            rs.GetNumId("map_id"),
            rs.GetString("map_name"),
            rs.GetNumId("map_set_id"),
            rs.GetString("map_set_name"),
            distanceUnit,
            startPos,
            endPos) {
            GenomeDnaId = genomeDnaId ?? NumId.INVALID_ID,
            MapDescription = rs.GetString("map_description"),
            OriginalId = rs.GetNumIdNullable("original_id"),
            MapAccession = rs.GetString("map_accession"),
            GenomeVersion = rs.GetNumIdNullable("genome_version"),
            OrderNo = rs.GetInt32("map_order_no")
         };

         // Sequence details apply only to maps linked to genome DNA. Without seq_len, the length
         // is derived from the already shifted bounds: 0 and 99 give 99 - 0 + 1 = 100.
         if(genomeDnaId != null) {
            int? seqLength = rs.GetInt32Nullable("seq_len");
            if (seqLength == null && item.End != null && item.Start != null) {
               seqLength = (int)(item.End - item.Start + 1);
            }
            if (seqLength != null) {
               item.SequenceInfo = new SequenceInfo(){StorageType = StorageType.Database, SequenceLength = seqLength.Value};
            }

            // Storage details are written only when SequenceInfo was set just above, which needs
            // either seq_len or both bounds. If neither is present, the item has no SequenceInfo
            // to write the storage type into.
            if(useStorageConfig && item.SequenceInfo != null) {
               var stType = rs.GetString("storage_type");
               // A null storage_type, as left by the outer join when no config row exists, stays
               // database storage; any other value is converted by Maps.StorageTypeFromDbString.
               item.SequenceInfo.StorageType = stType == null ? StorageType.Database : Maps.StorageTypeFromDbString(stType);
               // The SEQUENCE_DATA_FOLDER value replaces config_value only for filesystem storage
               // and only when that variable was set at type initialisation.
               if(item.SequenceInfo.StorageType == StorageType.Filesystem && OverrideFileStorageConfig != null) {
                  item.SequenceInfo.StorageConfig = OverrideFileStorageConfig;
               } else {
                  item.SequenceInfo.StorageConfig = rs.GetString("config_value");
               }
            }
         }

         // Partial mode skips map set id, display name and distance unit, and fills the remaining
         // map set fields from this row.
         PopulateMapSet(item.MapSet, rs, true);
         // Rows with no chromosome carry -1 from the nvl in the select list, and the name is
         // always the blank literal from the query.
         var chromId = rs.GetNumIdNullable("chromosome_id");
         var chromosomeId = chromId ?? NumId.INVALID_ID;
         if(chromosomeId.IsValid) {
            item.Chromosome = new ChromosomeItem {
               ChromosomeId = chromosomeId,
               Name = rs.GetString("chrom_name"),
               GenomeDnaId = item.GenomeDnaId,
               MapId = item.MapId,
               CentroPos = rs.GetDoubleNullable("centro_pos")
            };
         }

         return item;
      }

      /// <summary>
      /// gets a list of all the map sets and includes the organism name
      /// </summary>
      /// <returns></returns>
      public static IList<MapSetItem> LoadMapSets(QualaraDb db, string mapSetNameOrId = null, string trackName = null) {
         // Both filters are optional and joined with "and"; with neither, every map set is
         // returned, active or not. Bind variables are passed as alternating name and value
         // entries. Input that parses as a number matches either field: "42" binds msA as "42" and
         // msI as 42.
         var result = new List<MapSetItem>();
         var msId = NumId.INVALID_ID;
         var query = MAP_SET_QUERY_RAW;
         string where = null;
         List<object> bindVars = new List<object>(4);
         if (!string.IsNullOrEmpty(mapSetNameOrId)) {
            bindVars.Add("msA"); bindVars.Add(mapSetNameOrId);
            if (NumId.TryParse(mapSetNameOrId, out msId)) {
               bindVars.Add("msI"); bindVars.Add(msId);
               where = " where (accession_no = :msA or map_set_id = :msI) ";
            } else {
               where = " where accession_no = :msA ";
            }
         }
         if (!string.IsNullOrEmpty(trackName)) {
            // The exists subquery is correlated on ms.map_set_id, so a set qualifies when any of
            // its maps has a track with that name.
            if (where == null) { where = " where "; } else { where += " and "; }
            where += @" exists
 (select 1
   from track
   join mk_map using (map_id)
   where map_set_id = ms.map_set_id
     and track_name = :trackName)";
            bindVars.Add("trackName");
            bindVars.Add(trackName);
         }
         // A null where adds nothing to the concatenation, which leaves the bare query.
         using (QualaraResultSet rs = db.SelectB(query + where, bindVars.ToArray())) {
            while (rs.NextRow()) {
               MapSetItem item = new MapSetItem();
               PopulateMapSet(item, rs);
               result.Add(item);
            }
         }
         return result;
      }

      /// <summary>
      /// Only an active map set is returned; otherwise the result is null.
      /// </summary>
      public static MapSetItem LoadMapSet(QualaraDb db, NumId mapSetId) {
         using (QualaraResultSet rs = db.SelectB(MAP_SET_QUERY_RAW
                                            +" where ms.is_active = 1 and ms.map_set_id = :mapSetId", "mapSetId", mapSetId)) {

            if(rs.NextRow()) {
               MapSetItem item = new MapSetItem();
               PopulateMapSet(item, rs);
               return item;
            }
            return null;
         }
      }

      /// <summary>
      /// All ids are bound as one list, inactive sets are skipped, and ids with no active set add
      /// nothing.
      /// </summary>
      public static ICollection<MapSetItem> LoadMapSetsById(QualaraDb db, IList<NumId> mapSetIds) {
         using(QualaraResultSet rs = db.SelectB(MAP_SET_QUERY_RAW
                              +" where ms.is_active = 1 and ms.map_set_id in (:mapSetIds<list(numid)>)", "mapSetIds", mapSetIds)) {
            var items = new List<MapSetItem>();
            while(rs.NextRow()) {
               MapSetItem item = new MapSetItem();
               PopulateMapSet(item, rs);
               items.Add(item);
            }
            return items;
         }
      }

      /// <summary>
      /// Builds a like condition over the given column for the keywords and keeps only active map
      /// sets.
      /// </summary>
      private static IList<MapSetItem> SearchMapSetsByColumn(QualaraDb db, string column, ICollection<string> keywords) {
         var queryBuilder = new SimpleQueryBuilder(MAP_SET_QUERY_RAW);
         queryBuilder.AddWhere(queryBuilder.CreateLikeStatement(column, keywords, true));
         queryBuilder.AddWhere("ms.is_active = 1");
         var mapSets = new List<MapSetItem>();
         using(QualaraResultSet rs = db.SelectB(queryBuilder.BuildSql(), queryBuilder.BuildBindVars())) {
            while(rs.NextRow()) {
               MapSetItem item = new MapSetItem();
               PopulateMapSet(item, rs);
               mapSets.Add(item);
            }
         }
         return mapSets;
      }

      public static IList<MapSetItem> SearchMapSetsByAccession(QualaraDb db, ICollection<string> keywords) {
         return SearchMapSetsByColumn(db, "accession_no", keywords);
      }

      public static IList<MapSetItem> SearchMapSetsByName(QualaraDb db, string name) {
         // Wraps the single name in an array so it goes through the same keyword search.
         return SearchMapSetsByColumn(db, "display_name", new []{name});
      }

      public static IList<MapSetItem> SearchMapSetsByName(QualaraDb db, ICollection<string> keywords) {
         return SearchMapSetsByColumn(db, "display_name", keywords);
      }

      /// <summary>
      /// Unlike the id overload, this one does not filter on is_active. A missing accession gives
      /// null, and a duplicate accession throws instead of picking one.
      /// </summary>
      public static MapSetItem LoadMapSet(QualaraDb db, string mapSetAccession) {
         using (QualaraResultSet rs = db.SelectB(MAP_SET_QUERY_RAW
                                            + " where ms.accession_no = :mapSetAccession", "mapSetAccession", mapSetAccession)) {

            if (rs.NextRow()) {
               MapSetItem item = new MapSetItem();
               PopulateMapSet(item, rs);
               if (rs.NextRow()) {
                  throw new QualaraException("More than one map set found with accession_no \"" + mapSetAccession + "\"");
               }
               return item;
            }
            return null;
         }
      }

      /// <summary>
      /// With partial set, id, display name and distance unit are left untouched, and only the
      /// remaining fields are read from the row. The organism name gets the cultivar in brackets
      /// when one is present: "Oryza" and "X" give "Oryza (X)". A null organism_id becomes
      /// INVALID_ID.
      /// </summary>
      public static void PopulateMapSet(MapSetItem item, QualaraResultSet rs, bool partial = false) {
         if(!partial) {
            item.MapSetId = rs.GetNumId("map_set_id");
            item.DisplayName = rs.GetString("map_set_name");
            item.DistanceUnit = rs.GetString("distance_unit");
         }

         string cultivar = rs.GetString("cultivar");

         item.MapType = Maps.MapTypeFromString(rs.GetString("map_type"));
         item.Accession = rs.GetString("map_set_accession");
         item.Description = rs.GetString("map_set_description");
         item.OrganismId = rs.GetNumIdNullable("organism_id") ?? NumId.INVALID_ID;
         item.OrganismName = rs.GetString("organism_name") + (string.IsNullOrEmpty(cultivar) ? "" : " (" + cultivar + ")");
         item.ChromVersion = rs.GetInt32Nullable("chrom_version");
      }
   }

}
