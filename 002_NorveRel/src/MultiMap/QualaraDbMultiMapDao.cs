using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Orth;
using NorveRel.Plate;
using NorveRel.Plate.Link;
using NorveRel.Synteny;
using NorveRel.Tree;
using JetBrains.Annotations;

namespace NorveRel.MultiMap
{
   /// <summary>
   /// Serves the marker side (mapping table and marker rows) and the annotation side (gdna_annot,
   /// gdna_annot_group, marker_relation and multi_map_ortholog) behind several interfaces. Its only
   /// instance state is the newColumnsExist cache; useGroupByForCount is static and therefore
   /// shared by every instance in the process.
   /// </summary>
   public class QualaraDbMultiMapDao : CrsDbDao, IMultiMapDao, IDao, IMultiMapConnectorDao
   {
      #region Line Queries

      /// <summary>
      /// Column list shared by the line queries. CreateLine reads these aliases by name, so any
      /// query passed to it must produce track_id, map_set_id, map_set_name, distance_unit,
      /// organism_name, map_name, track_name, track_type, map_len, start_pos, map_id and order_no.
      /// The text ends after order_no without a comma, so an extra column must bring its own
      /// leading comma, as GetLineSelectCountSql does. map_len is END_POS minus START_POS; for
      /// example 1 and 1000 give 999.
      /// </summary>
      internal const string LINE_SELECT_COLUMNS =
         @"SELECT track_id,
                  map_set_id,
                  MS.DISPLAY_NAME map_set_name,
                  ms.distance_unit,
                  o.name organism_name,
                  map_name,
                  track_name,
                  track_type,
                  MP.END_POS - MP.START_POS map_len,
                  MP.START_POS,
                  map_id,
                  mp.order_no ";

      /// <summary>
      /// Joins each track to its map, map set and organism. The USING joins depend on map_id and
      /// map_set_id having the same column names in both joined tables. The text starts with a
      /// space so it can follow the column list directly, and ends with a space so a WHERE clause
      /// can be appended. The track table is aliased t, which the correlated count subqueries rely
      /// on.
      /// </summary>
      internal const string LINE_SELECT_JOIN =
         @" FROM track t
                  JOIN mk_map mp USING(map_id)
                  JOIN map_set ms USING(map_set_id)
                  JOIN organism o ON o.id = ms.organism_id ";

      /// <summary>
      /// Line query without a feature_count column, so rows from it must be read with
      /// CreateLine(rs, false).
      /// </summary>
      internal const string LINE_SELECT_BASE = LINE_SELECT_COLUMNS + LINE_SELECT_JOIN;

      /// <summary>
      /// Optional view probed at run time; when it exists it replaces mk_mapping as the source of
      /// marker mappings in most marker queries.
      /// </summary>
      private const string MULTI_MAPPING_VIEW = "MV_MULTI_MAPPING";
      /// <summary>
      /// Tree query with two format slots: {0} is appended after the joins of the map-set branch (a
      /// WHERE or extra JOIN text) and {1} sits right after the hint, where callers put "distinct"
      /// or nothing. The first branch yields folder nodes (rows with no map set) and pads the
      /// map-set columns with nulls so both union branches have the same columns. Ordering puts
      /// roots first through nvl(parent_id, -1), then order_no, then the map-type rank: folders 0,
      /// Physical 1, Scaffold 2, Genetic 3, any other type 99, then names.
      /// </summary>
      internal const string TREE_QUERY_FORMAT = @"
select * from(
select mst.id, mst.order_no, mst.display_name, mst.map_set_id, mst.parent_id, null as source_id,
null as map_set_name, null as map_type, null as is_active, null as description, null as organism_id,
null as genome_dna_run_id, null as organism_name, null as quality
from map_set_tree mst
where map_set_id is null
union all
select /*+ first_rows */ {1} mst.id, mst.order_no, mst.display_name, mst.map_set_id, mst.parent_id, ms.source_id,
ms.display_name as map_set_name, ms.map_type, ms.is_active, ms.description, ms.organism_id,
ms.genome_dna_run_id, o.name as organism_name, null as quality
from map_set_tree mst
join map_set ms on ms.map_set_id = mst.map_set_id
join organism o on o.id = ms.organism_id
{0}
) order by
   nvl(parent_id, -1),
   order_no,
   decode(map_type, null, 0, 'Physical', 1, 'Scaffold', 2, 'Genetic', 3, 99),
   map_set_name,
   display_name";

      /// <summary>
      /// Probes for the view on every call and falls back to mk_mapping; it behaves like the
      /// two-argument overload with forceNonMultiMap false.
      /// </summary>
      private static string GetMappingTableName(QualaraDb db)
      {
         return QualaraDbHelper.TablesExist(db, MULTI_MAPPING_VIEW) ?
            MULTI_MAPPING_VIEW : "mk_mapping";
      }

      /// <summary>
      /// Builds a correlated subquery that counts the mapping rows of track t whose marker has no
      /// other mapping row on the same track. Example: marker A mapped twice and marker B mapped
      /// once on one track give a count of 1, because both A rows have a sibling with a different
      /// mapping_id and are excluded. The text refers to alias t, so it only works inside a query
      /// that names the track table t, and it returns the column feature_count.
      /// </summary>
      private static string GetLineFeatureCountSql(QualaraDb db)
      {
         var mappingTable = GetMappingTableName(db);

         return string.Format(@"       (SELECT COUNT (0)
          FROM {0} m
         WHERE m.track_id = t.track_id
               AND NOT EXISTS
                          (SELECT 1
                             FROM {0} m1
                            WHERE     m1.track_id = t.track_id
                                  AND m1.marker_id = m.marker_id
                                  AND m.mapping_id <> m1.mapping_id))
          feature_count",
                              mappingTable);
      }

      /// <summary>
      /// Inserts the count column between the shared columns and the joins, adding the comma that
      /// LINE_SELECT_COLUMNS lacks. Callers append their WHERE clause to the result. This form runs
      /// one correlated subquery per track row; LoadAvailableMarkerLines and
      /// LoadMarkerLineFeatureCount switch to the group-by form once it throws.
      /// </summary>
      private static string GetLineSelectCountSql(QualaraDb db)
      {
         string lineCount = GetLineFeatureCountSql(db);
         return LINE_SELECT_COLUMNS + ", " +
            lineCount + LINE_SELECT_JOIN;
      }

      /// <summary>
      /// Group-by form of the line count query: the inner query counts distinct marker ids per
      /// track over the mapping table (the view when it exists) and the outer query joins the
      /// counts back to track, map, map set and organism. whereClause is inserted into the inner
      /// WHERE and may use aliases t (track), mp (mk_map) and m (mapping). Tracks with no mapping
      /// row drop out, because the inner join to the mapping table yields no group for them.
      /// </summary>
      private static string GetLineSelectCountSqlNoSub(QualaraDb db,
         string whereClause, ICollection<string> trackNames)
      {
         var mappingTable = GetMappingTableName(db, false);
         var noWhere = string.IsNullOrEmpty(whereClause);
         var haveTracks = trackNames != null && trackNames.Count > 0;
         string trackNameClause = string.Empty;
         // With no caller where clause the track-name test stands alone, so the leading "and" is
         // added only when whereClause is present. Example: " mp.map_set_id = :mapSetId " with two
         // names yields "mp.map_set_id = :mapSetId and t.track_name in (...)". Whenever names are
         // passed, the caller must bind trackNames as well.
         if (haveTracks)
         {
            if (!noWhere)
               trackNameClause += " and ";
            trackNameClause += " t.track_name in (:trackNames<list(varchar)>)";
         }

         return string.Format(@"SELECT /*+ index (mp map_id_pk) index (t track_id_pk) index (ms map_set_id_pk) */
       x.track_id,
       ms.map_set_id,
       MS.DISPLAY_NAME map_set_name,
       ms.distance_unit,
       o.name organism_name,
       mp.map_name,
       t.track_name,
       t.track_type,
       MP.END_POS - MP.START_POS map_len,
       MP.START_POS,
       mp.map_id,
       mp.order_no, 
       x.feature_count
  FROM (  SELECT /*+ index (mp map_id_pk) index (t track_id_pk)  */ 
            t.track_id, COUNT(DISTINCT m.marker_id) feature_count
          FROM track t 
            JOIN mk_map mp ON mp.map_id = t.map_id
            JOIN {0} m ON m.track_id = t.track_id
            WHERE {1} {2}
          GROUP BY t.track_id) x
       JOIN track t ON t.track_id = x.track_id
       JOIN mk_map mp ON mp.map_id = t.map_id
       JOIN map_set ms ON ms.map_set_id = mp.map_set_id
       JOIN organism o ON o.id = ms.organism_id ",
                          mappingTable, whereClause, trackNameClause);
      }

      public MultiConnectedTrackInfo GetConnectorCountByMapSet(TrackInfo trackInfo,
                                                                bool enableMultiMap)
      {
         return null;
      }

      /// <summary>
      /// Loads lines by track id without feature counts. One connection serves every portion, and
      /// results are appended in portion order; ids with no track row are simply absent from the
      /// list.
      /// </summary>
      public IList<IVarietyLine> LoadLineInfo(IEnumerable<NumId> trackIds)
      {
         var results = new List<IVarietyLine>();
         using (var sentry = OpenConnection(true))
            foreach (var portion in QueryUtils.SplitInClause(trackIds))
            {
               using (var rs = sentry.Db.SelectB(
                  LINE_SELECT_BASE +
                  " WHERE track_id in (:trackIds<list(numid)>)", "trackIds", portion.ToList()))
               {
                  while (rs.NextRow())
                  {
                     results.Add(CreateLine(rs, false));
                  }
               }
            }

         return results;
      }

      /// <summary>
      /// Maps one row of a line query to a VarietyLine, reading the LINE_SELECT_COLUMNS aliases by
      /// name. selectCount must be true only when the query also selected feature_count, and
      /// isLegacy is copied onto the line unchanged. map_len is passed through without adjustment,
      /// while the start position is shifted as explained below.
      /// </summary>
      internal static IVarietyLine CreateLine(QualaraResultSet rs, bool selectCount, bool isLegacy = false)
      {
         var distanceUnit =
            Maps.DistanceUnitFromDbString(rs.GetString("distance_unit"));
         // Base-pair maps are shifted to zero-based, their length kept. Example: START_POS 1 and
         // END_POS 1000 give 0 and 999 (the last base at 999), as the map stage's map model has it.
         var start = distanceUnit == DistanceUnitTypes.BP_DU ? 1 : 0;

         var item = new VarietyLine(
            rs.GetNumId("track_id"),
            rs.GetNumId("map_set_id"),
            rs.GetString("map_set_name"),
            rs.GetString("organism_name"),
            rs.GetString("map_name"),
            rs.GetString("track_name"),
            rs.GetDouble("start_pos") - start,
            rs.GetDouble("map_len"))
         {
            MapId = rs.GetNumId("map_id"),
            DistanceUnit = distanceUnit,
            TrackType = Maps.TrackTypeFromString(rs.GetString("track_type")),
            IsLegacy = isLegacy,
            OrderNo = rs.GetInt32Nullable("order_no")
         };
         // Only read when requested, since LINE_SELECT_BASE and some other callers do not select
         // this column.
         if (selectCount)
            item.FeatureCount = rs.GetInt32("feature_count");

         return item;
      }

      #endregion Line Queries

      #region Highlight Queries

      /// <summary>
      /// Maps each mapping id to its marker id, reading from the view when it exists. Rows with a
      /// null marker are skipped, so unknown or marker-less mapping ids are absent from the result.
      /// GetMappingTableName probes the schema again for every portion.
      /// </summary>
      public IDictionary<NumId, NumId> LoadMarkerIdsForMappings([NotNull] ICollection<NumId> mappingIds)
      {
         var results = new Dictionary<NumId, NumId>();
         using (var sentry = OpenConnection(true))
         {
            foreach (var portion in QueryUtils.SplitInClause(mappingIds))
               using (var rs = sentry.Db.SelectB(
                  "select mapping_id, marker_id from " + GetMappingTableName(sentry.Db) +
                  " where mapping_id in (:ids<list(numid)>) " +
                  " and marker_id is not null",
                  "ids", portion.ToList()))
               {
                  while (rs.NextRow())
                  {
                     results[rs.GetNumId("mapping_id")] = rs.GetNumId("marker_id");
                  }
               }
         }

         return results;
      }

      /// <summary>
      /// Returns null, not an empty dictionary, when gdna_annot_group does not exist, so callers
      /// must tell "unsupported" from "nothing found". Each group maps to its primary annotation
      /// and to a map sharing that annotation's genome_dna_id. If several maps share the genome,
      /// the last row read wins for that group.
      /// </summary>
      public IDictionary<NumId, AnnotInfo> LoadAnnotsForGroups(
         [NotNull] ICollection<NumId> groupIds)
      {
         var results = new Dictionary<NumId, AnnotInfo>();
         using (var sentry = OpenConnection(true))
         {
            if (!CanLoadAnnotGroups(sentry.Db))
            {
               return null;
            }

            foreach (var portion in QueryUtils.SplitInClause(groupIds))
               using (var rs = sentry.Db.SelectB(
                  @"select g.group_id, a.annot_id, m.map_id from gdna_annot_group g
 join gdna_annot a on a.annot_id = g.primary_annot_id
 join mk_map m on m.genome_dna_id = a.genome_dna_id
 where g.group_id in (:ids<list(numid)>) ",
                  "ids", portion.ToList()))
               {
                  while (rs.NextRow())
                  {
                     results[rs.GetNumId("group_id")] = new AnnotInfo(
                        rs.GetNumId("annot_id"), rs.GetNumId("map_id"));
                  }
               }
         }

         return results;
      }

      /// <summary>
      /// Maps annotation ids to their group. As with LoadAnnotsForGroups, null means the group
      /// table is missing; annotations without a group_id are filtered out in SQL and are absent
      /// from the result.
      /// </summary>
      public IDictionary<NumId, AnnotGroupInfo> LoadGroupsForAnnots(
         [NotNull] ICollection<NumId> annotIds)
      {
         var results = new Dictionary<NumId, AnnotGroupInfo>();
         using (var sentry = OpenConnection(true))
         {
            if (!CanLoadAnnotGroups(sentry.Db))
            {
               return null;
            }

            foreach (var portion in QueryUtils.SplitInClause(annotIds))
               using (var rs = sentry.Db.SelectB(
                  @"select annot_id, group_id from gdna_annot where annot_id in (:ids<list(numid)>) " +
                  "  and group_id is not null ",
                  "ids", portion.ToList()))
               {
                  while (rs.NextRow())
                  {
                     var annotId = rs.GetNumId("annot_id");
                     results[annotId] = new AnnotGroupInfo(
                        rs.GetNumId("group_id"), annotId);
                  }
               }
         }

         return results;
      }

      /// <summary>
      /// Options passed as the first SelectB argument by every query here that reads
      /// compressed_block or other LOB columns.
      /// </summary>
      private static CommandOptions GetLobCommandOptions(QualaraDb db)
      {
         return new CommandOptions() { InitialLobFetchSize = -1 };
      }

      /// <summary>
      /// Column sets read by CreateAnnotFeature. The _TRACK_ID variants add track_id for the batch
      /// loader, which groups rows by that column. The NO_NAMES variant omits primary_name and must
      /// be paired with loadFeatureNames false, because CreateAnnotFeature reads primary_name only
      /// when names are requested.
      /// </summary>
      private const string SELECT_ANNOT_FEATURE_SQL =
         @"select group_id, primary_annot_id, primary_name, start_pos, end_pos from gdna_annot_group ";

      private const string SELECT_ANNOT_FEATURE_SQL_TRACK_ID =
         @"select group_id, primary_annot_id, primary_name, start_pos, end_pos, track_id from gdna_annot_group ";

      private const string SELECT_ANNOT_FEATURE_SQL_NO_NAMES_TRACK_ID =
         @"select group_id, primary_annot_id, start_pos, end_pos, track_id from gdna_annot_group ";

      /// <summary>
      /// Resolves an annotation to its group's track, map, map set and organism. Only the first row
      /// is used, because the loop returns on its first iteration. Null is returned when the group
      /// table is missing or the annotation has no group row.
      /// </summary>
      public AnnotGroupItem LoadAnnotGroup(NumId annotId)
      {
         using (var sentry = OpenConnection(true))
         {
            if (!CanLoadAnnotGroups(sentry.Db))
            {
               return null;
            }

            using (var rs = sentry.Db.SelectB(
               @"select gdna_annot_group.track_id, track_type, track_name, organism.name organism_name, map_id, map_set_id, primary_annot_id 
 from gdna_annot
 join gdna_annot_group using(group_id)
 join track on track.track_id = gdna_annot_group.track_id
 join mk_map using (map_id) 
 join map_set using (map_set_id)
 join organism on organism.id = map_set.organism_id
 where annot_id = :annotId", "annotId", annotId))
            {
               while (rs.NextRow())
               {
                  return new AnnotGroupItem()
                  {
                     MapId = rs.GetNumId("map_id"),
                     MapSetId = rs.GetNumId("map_set_id"),
                     PrimaryAnnotId = rs.GetNumId("primary_annot_id"),
                     TrackId = rs.GetNumId("track_id"),
                     TrackType = Maps.TrackTypeFromString(rs.GetString("track_type")),
                     OrganismName = rs.GetString("organism_name"),
                     TrackName = rs.GetString("track_name")
                  };
               }
            }
         }

         return null;
      }

      /// <summary>
      /// Finds lines linked to a reference line through multi_map_ortholog rows. Annotation ids
      /// from the given features and range decide whether compressed blocks are loaded and whether
      /// a hash filter narrows the rows. Each returned line carries its ortholog count and, when
      /// blocks were loaded, a CompressedTrackRelationSet built from the same row. With no features
      /// and no valid range, every ortholog row of the track is used and no block is read.
      /// </summary>
      public static ICollection<RelatedLineResult> LoadRelatedAnnotLines(
         QualaraDb db, NumId referenceLineId, IntervalD mapRange = null,
         ICollection<IItemHighlight> featuresInMapRange = null)
      {
         var results = new List<RelatedLineResult>();
         var annotIds = GetFilteredAnnotFeatureIdsOnTrack(db, referenceLineId, featuresInMapRange, mapRange);
         bool hasAnnots;
         long hash = -1;
         var parameters = new List<object> { "refTrackId", referenceLineId };
         if (annotIds != null && annotIds.Count > 0)
         {
            hasAnnots = true;
            // Hashes are computed only for fewer than 256 ids. Larger sets, and a ComputeHash
            // result of -1, leave hash at -1, so BuildOrthQuery adds no bitand filter and the hash
            // parameter is never bound.
            if (annotIds.Count < 256)
            {
               hash = OrthCompression.ComputeHash(annotIds);
               if (hash != -1)
               {
                  parameters.Add("hash");
                  parameters.Add(hash);
               }
            }
         }
         else
         {
            hasAnnots = false;
            hasAnnots = false;
         }

         // When multi_map_ortholog has the from_map_set_id column, only rows whose map set columns
         // are null are read. Those are the rows this method's per-track hash and block handling
         // understands.
         var query = BuildOrthQuery(
            hash, hasAnnots, QualaraDbHelper.ColumnsExist(db, "multi_map_ortholog", "from_map_set_id"));

         using (var rs = db.SelectB(GetLobCommandOptions(db), query, parameters.ToArray()))
         {
            while (rs.NextRow())
            {
               // The union query can return the reference track itself when a row links a track to
               // itself, so that row is skipped.
               if (rs.GetNumId("track_id") == referenceLineId)
                  continue;

               var line = CreateLine(rs, true);
               var orthCount = rs.GetInt32("ortholog_count");

               CompressedTrackRelationSet relationSet = null;
               // compressed_block exists in the result only when hasAnnots is true, because
               // BuildOrthQuery adds the column only then. A null block still yields a result
               // line, just without a relation set.
               if (hasAnnots)
               {
                  var block = rs.GetBytes("compressed_block");
                  if (block != null)
                  {
                     relationSet = new CompressedTrackRelationSet
                     {
                        FromTrackId = rs.GetNumId("from_track_id"),
                        ToTrackId = rs.GetNumId("to_track_id"),
                        Count = orthCount,
                        HashFrom = rs.GetInt64Nullable("hash_from") ?? -1L,
                        HashTo = rs.GetInt64Nullable("hash_to") ?? -1L,
                        CompressedBlock = block
                     };
                  }
               }

               // Rows with no analysis text are labelled "MultiMap". NeedLinkedFeatureIds marks
               // these results as needing their feature ids loaded later.
               var item = new RelatedLineResult(line, orthCount, relationSet, rs.GetString("analysis") ?? "MultiMap",
                  !hasAnnots)
               { NeedLinkedFeatureIds = true };
               results.Add(item);
            }
         }

         return results;
      }

      private const string ORTH_BLOB_CLAUSE = ", compressed_block ";

      /// <summary>
      /// Ortholog rows are stored once per track pair, with the reference on either side, so the
      /// query is the union of two halves. The first half matches the reference in from_track_id
      /// and reports the to side; the second does the reverse. Each half tests the hash column of
      /// the reference's own side: hash_from in the first half, hash_to in the second.
      /// </summary>
      private static string BuildOrthQuery(long hash, bool loadBlobs, bool oldFormatOnly)
      {
         var blobClause = loadBlobs ?
            ORTH_BLOB_CLAUSE : string.Empty;

         var fromQuery = FormatOrthQuery(
            "from_track_id", "to_track_id", "hash_from", blobClause,
            hash, oldFormatOnly);

         var toQuery = FormatOrthQuery(
            "to_track_id", "from_track_id", "hash_to", blobClause,
            hash, oldFormatOnly);
         return fromQuery + " union all " + toQuery;
      }

      /// <summary>
      /// Format slots: {0} is the column compared with :refTrackId, {1} is the column joined to
      /// track to describe the other line, and {2} is the optional blob column. Example:
      /// ("to_track_id", "from_track_id", ...) returns rows where the reference is the to side and
      /// describes the from track. feature_count counts the other track's rows in gdna_annot_group.
      /// </summary>
      private static string FormatOrthQuery(
         string fromTrackId, string toTrackId, string hashFrom, string blobClause,
         long hash, bool oldFormatOnly)
      {
         var query = string.Format(
            @"select
      t.track_id,
      map_set_id,
      MS.DISPLAY_NAME map_set_name,
      ms.distance_unit,
      o.name organism_name,
      map_name,
      track_name,
      MP.END_POS - MP.START_POS map_len,
      MP.START_POS,
      map_id,
      (SELECT COUNT (0) FROM gdna_annot_group
       where track_id = t.track_id) feature_count,
      mmo.from_track_id,
      mmo.to_track_id,
      mmo.ortholog_count,
      mmo.hash_from,
      mmo.hash_to,
      mmo.analysis,
      t.track_type,
      mp.order_no {2}
    from multi_map_ortholog mmo
    join track t on t.track_id = mmo.{1}
    join mk_map mp using (map_id)
    join map_set ms using (map_set_id)
    join organism o on o.id = ms.organism_id 
    where mmo.{0} = :refTrackId ",
            fromTrackId, toTrackId, blobClause);
         // The stored hash is tested as a bit mask: a row passes when it shares at least one bit
         // with :hash. Example: :hash 5 (binary 101) against a stored 4 (100) gives 4 and the row
         // is kept, while a stored 10 (1010) gives 0 and the row is dropped.
         if (hash != -1L)
         {
            query += " and bitand(mmo." + hashFrom + ", :hash) <> 0 ";
         }
         if (oldFormatOnly)
         {
            query += " and from_map_set_id is null and to_map_set_id is null";
         }
         return query;
      }

      #endregion Highlight Queries

      #region Config Methods

      /// <summary>
      /// Reads the multi-map configuration: organism and track names from multi_map_organisms and
      /// multi_map_tracks, plus flags telling which ortholog formats exist. A background task on
      /// its own connection checks marker_relation for annotation-to-annotation rows while the main
      /// connection runs the other queries. Null is returned when either config table is missing.
      /// </summary>
      public IMultiMapControllerConfig LoadMultiMapConfig()
      {
         var newOrthExistsTask = Task.Factory.StartNew(() =>
         {
            using (var sentry = OpenConnection(true))
            using (var rs = sentry.Db.SelectB(
               @"select 1 from dual where exists (select 1 from marker_relation where from_annot_id is not null and to_annot_id is not null)"))
            {
               // NextRow is true only if the exists query produced its single row, i.e. at least
               // one marker_relation row links two annotations.
               var newOrthExists = rs.NextRow();
               return newOrthExists;
            }
         });
         using (var sentry = OpenConnection(true))
         {
            if (!QualaraDbHelper.TablesExist(sentry.Db, "multi_map_tracks", "multi_map_organisms"))
            {
               return null;
            }

            var result = new MultiMapConfig()
            {
               LineOrganismNames = new List<string>(),
               LineTrackNames = new List<string>()
            };

            using (var rs = sentry.Db.SelectB(
               "select organism_name from multi_map_organisms"))
            {
               while (rs.NextRow())
               {
                  result.LineOrganismNames.Add(rs.GetString(0));
               }
            }

            using (var rs = sentry.Db.SelectB(
               "select track_name from multi_map_tracks"))
            {
               while (rs.NextRow())
               {
                  result.LineTrackNames.Add(rs.GetString(0));
               }
            }

            // OnlyLegacyOrthologs is set when multi_map_ortholog is missing or empty. Only
            // otherwise are the new meta columns examined, and OnlyLegacyOrthLobs is set when
            // those columns are missing or no row fills both from_map_set_id and from_track_name.
            if (!CanLoadOrthologs(sentry.Db))
            {
               result.OnlyLegacyOrthologs = true;
            }
            else
            {
               using (var rs = sentry.Db.SelectB(
                  @"select 1 from dual where exists (select 1 from multi_map_ortholog)"))
               {
                  if (!rs.NextRow())
                  {
                     result.OnlyLegacyOrthologs = true;
                  }
               }

               if (!result.OnlyLegacyOrthologs)
               {
                  if (!MultiMapOrthologTableHasNewColumns(sentry.Db))
                  {
                     result.OnlyLegacyOrthLobs = true;
                  }
                  else
                  {
                     using (var rs = sentry.Db.SelectB(
                        @"select 1 from dual where exists 
  (select 1 from multi_map_ortholog where from_map_set_id is not null and from_track_name is not null)"))
                     {
                        if (!rs.NextRow())
                        {
                           result.OnlyLegacyOrthLobs = true;
                        }
                     }
                  }
               }
            }

            // Result blocks until the background check finishes; an exception thrown inside the
            // task surfaces here wrapped in an AggregateException.
            var getNewOrthExistsResult = newOrthExistsTask.Result;

            result.AnyLegacyOrthologs = getNewOrthExistsResult;
            return result;
         }
      }

      public bool CanLoadRawConnectors
      {
         get
         {
            return true;
         }
      }

      public static bool CanLoadOrthologs(QualaraDb db)
      {
         return QualaraDbHelper.TablesExist(db, "MULTI_MAP_ORTHOLOG");
      }

      public static bool CanLoadAnnotGroups(QualaraDb db)
      {
         return QualaraDbHelper.TablesExist(db, "GDNA_ANNOT_GROUP");
      }
      #endregion Config Methods

      #region Link Queries

      /// <summary>
      /// Lists the track pairs between two maps that have ortholog rows. Without the ortholog table
      /// an empty matrix is returned rather than null.
      /// </summary>
      public TrackIdLinkMatrix GetAllowedTrackLinks(NumId fromMapId, NumId toMapId)
      {
         var result = new TrackIdLinkMatrix(fromMapId, toMapId);

         using (var sentry = OpenConnection(true))
         {
            if (!CanLoadOrthologs(sentry.Db))
            {
               return result;
            }

            // Ortholog rows may store either map's track as from_track_id, so the second half
            // swaps the columns. In every output row from_map_id is then the :fromMapId map, which
            // is the orientation FillMatrix receives.
            const string SQL =
               @"select t1.map_id from_map_id, t1.track_id from_track_id, 
       t2.map_id to_map_id, t2.track_id to_track_id
from multi_map_ortholog o
join track t1 on t1.track_id = o.from_track_id
join track t2 on t2.track_id = o.to_track_id
where t1.map_id = :fromMapId 
  and t2.map_id = :toMapId
union all
select t1.map_id from_map_id, t1.track_id from_track_id, 
       t2.map_id to_map_id, t2.track_id to_track_id
from multi_map_ortholog o
join track t1 on t1.track_id = o.to_track_id
join track t2 on t2.track_id = o.from_track_id
where t1.map_id = :fromMapId 
  and t2.map_id = :toMapId
";
            using (var rs = sentry.Db.SelectB(
               SQL,
               "fromMapId", fromMapId, "toMapId", toMapId))
            {
               QualaraDbPlateDao.FillMatrix(result, rs);
            }
         }

         return result;
      }

      /// <summary>
      /// Returns physical maps of the target organism whose genome shares ortholog rows with the
      /// given genome, ordered by ortholog count descending. An empty list is returned when the
      /// ortholog table is missing.
      /// </summary>
      public IList<SyntenyMapItem> GetSynteny(NumId genomeDnaId, NumId targetOrganismId)
      {
         var results = new List<SyntenyMapItem>();
         using (var sentry = OpenConnection(true))
         {
            if (!CanLoadOrthologs(sentry.Db))
            {
               return results;
            }

            using (var rs = QualaraDbHelper.SelectB(sentry.Db, SYNTENY_QUERY,
               "genomeDnaId", genomeDnaId, "targetOrganismId", targetOrganismId))
            {
               while (rs.MoveNext())
               {
                  results.Add(new SyntenyMapItem()
                  {
                     MapItem = MapGridViewControlDb.CreateMapGridViewItem(rs),
                     MatchCount = rs.GetInt32("ortholog_count")
                  });
               }
            }
         }

         return results;
      }

      /// <summary>
      /// Built once when the type is initialised. {0} is the map-grid column list together with its
      /// FROM clause and {1} is MapType.Physical formatted as text. Every ortholog row that links a
      /// genome pair becomes its own result row, because nothing is grouped. A map tied to the
      /// reference genome through several track pairs therefore appears once per pair, each time
      /// with that pair's count.
      /// </summary>
      private static readonly string SYNTENY_QUERY =
         string.Format(@"
select
   mmox.ortholog_count,
{0}
   inner join (
      select
         m1.genome_dna_id from_genome_dna_id
         , m2.genome_dna_id to_genome_dna_id
         , ortholog_count
      from multi_map_ortholog mmo
         join track t1 on t1.track_id = mmo.from_track_id
         join mk_map m1 on m1.map_id = t1.map_id
         join track t2 on t2.track_id = mmo.to_track_id
         join mk_map m2 on m2.map_id = t2.map_id
      ) mmox on mk_map.genome_dna_id in (mmox.from_genome_dna_id, mmox.to_genome_dna_id)
where :genomeDnaId in (from_genome_dna_id, to_genome_dna_id)
   and map_set.organism_id = :targetOrganismId 
   and map_set.map_type = '{1}'
order by ortholog_count desc",
            @"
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
            LEFT OUTER JOIN genome_dna_vw ON mk_map.genome_dna_id = genome_dna_vw.genome_dna_id ", MapType.Physical
           );
      #endregion Link Queries

      #region WS Connector Queries

      /// <summary>
      /// Runs a connector-count query and appends one TrackConnectorCountInfo per row. The query
      /// must select map_set_id, map_id, track_id and cnt. It must contain :mid exactly when
      /// mapSetIds is non-null, because mid is bound only then and the whole collection is bound as
      /// one list.
      /// </summary>
      internal static void CollectTrackConnectorCounts(IList<TrackConnectorCountInfo> results,
         QualaraDb db, string query, NumId trackId, ICollection<NumId> mapSetIds)
      {
         var param = new List<object> { "trackId", trackId };
         if (mapSetIds != null)
         {
            param.Add("mid");
            param.Add(mapSetIds);
         }

         using (var rs = db.SelectB(query, param.ToArray()))
         {
            while (rs.NextRow())
            {
               results.Add(new TrackConnectorCountInfo()
               {
                  MapSetId = rs.GetNumId("map_set_id"),
                  MapId = rs.GetNumId("map_id"),
                  TrackId = rs.GetNumId("track_id"),
                  ConnectorCount = rs.GetInt32("cnt")
               });
            }
         }
      }

      /// <summary>
      /// Loads names and details for map sets, maps and tracks in parallel. Each of the up to three
      /// tasks opens its own connection and writes only its own dictionary. The dictionaries are
      /// read only after every task has been waited on. A null or empty id collection starts no
      /// task and leaves its dictionary empty.
      /// </summary>
      public MultiConnectedTrackNameInfo LoadConnectedTrackMetadata(ICollection<NumId> mapSetIds,
                                                                 ICollection<NumId> mapIds,
                                                                 ICollection<NumId> trackIds)
      {
         var mapSets = new Dictionary<NumId, MapSetItem>();
         var maps = new Dictionary<NumId, LightMapItem>();
         var tracks = new Dictionary<NumId, TrackInfo>();

         var tasks = new List<Task>(3);
         if (mapSetIds != null && mapSetIds.Count > 0)
         {
            tasks.Add(Task.Factory.StartNew(() =>
            {
               using (var sentry = OpenConnection(true))
                  foreach (var portion in QueryUtils.SplitInClause(mapSetIds))
                  {
                     var msList = MapGridViewControlDb.LoadMapSetsById(sentry.Db,
                        portion.ToList().CastList<NumId>());

                     if (msList != null)
                     {
                        foreach (var ms in msList)
                        {
                           mapSets[ms.MapSetId] = ms;
                        }
                     }
                  }
            }));
         }

         if (mapIds != null && mapIds.Count > 0)
         {
            tasks.Add(Task.Factory.StartNew(() =>
            {
               using (var sentry = OpenConnection(true))
                  foreach (var portion in QueryUtils.SplitInClause(mapIds))
                  {
                     using (var rs = sentry.Db.SelectB(
                        @"select map_id, map_name from mk_map where map_id in (:ids<list(numid)>)",
                        "ids", portion.ToList()))
                     {
                        while (rs.NextRow())
                        {
                           var map = new LightMapItem()
                           {
                              MapId = rs.GetNumId("map_id"),
                              MapName = rs.GetString("map_name")
                           };

                           maps[map.MapId] = map;
                        }
                     }
                  }
            }));
         }

         if (trackIds != null && trackIds.Count > 0)
         {
            tasks.Add(Task.Factory.StartNew(() =>
            {
               using (var sentry = OpenConnection(true))
                  foreach (var portion in QueryUtils.SplitInClause(trackIds))
                  {
                     using (var rs = sentry.Db.SelectB(@"select 
   t.map_id, mp.map_set_id, mp.map_name,
   t.order_no, t.track_type, t.track_name, t.method, t.track_id, t.parent_node_id, t.is_shown_first,
   ts.track_style_id, ts.show_label, ts.width, t.date_modified, element_color, alt_element_color, back_color,
   gam.R as Rgm, gam.G as Ggm, gam.B as Bgm,
   nvl(t.description,d.description) descr
from track t
left join description d on d.descr_id = t.descr_id
left join track_style ts on ts.track_style_id = t.track_style_id
left join gdna_annot_method gam on gam.method=t.method
left join mk_map mp on mp.map_id = t.map_id 
where track_id in (:ids<list(numid)>)",
                        "ids", portion.ToList()))
                     {
                        while (rs.NextRow())
                        {
                           // Tracks whose TrackId comes back null cannot be keyed and are dropped.
                           var track = MapDb.CreateTrackInfo(
                              NumId.INVALID_ID, rs);
                           if (track.TrackId != null)
                           {
                              tracks[track.TrackId.Value] = track;
                           }
                        }
                     }
                  }
            }));
         }

         // Wait rethrows a task's failure as an AggregateException, so a failing query aborts the
         // whole call instead of returning partial dictionaries.
         foreach (var task in tasks)
         {
            task.Wait();
         }

         return new MultiConnectedTrackNameInfo()
         {
            MapSets = mapSets,
            Maps = maps,
            Tracks = tracks
         };
      }

      #endregion WS Connector Queries

      #region Marker Line Features

      /// <summary>
      /// Builds an overlap test for a feature against :leftPos..:rightPos: the feature's start lies
      /// in the range, or its end does, or the feature covers the whole range. least and greatest
      /// make the covering test work for reversed features. Example with range 100..200: 150..300
      /// matches by start, 50..120 by end, 300..50 covers it, and 10..90 does not match. Callers
      /// must bind both leftPos and rightPos.
      /// </summary>
      internal static string BuildRangeClause(string startPosCol, string endPosCol)
      {
         return
            $@" ({startPosCol} between :leftPos and :rightPos or 
{endPosCol} between :leftPos and :rightPos or 
(least({startPosCol}, {endPosCol}) <= :leftPos and " +
            $"greatest({startPosCol}, {endPosCol}) >= :rightPos))";
      }

      private static readonly string MARKER_RANGE_CLAUSE =
         BuildRangeClause("map_start_pos", "map_end_pos");

      /// <summary>
      /// These names must match the bind placeholders written literally into BuildRangeClause.
      /// </summary>
      internal const string LEFT_POS_BIND_VAR = "leftPos";
      internal const string RIGHT_POS_BIND_VAR = "rightPos";

      /// <summary>
      /// Returns (start on trackIdX, start on trackIdY) points for annotation pairs linked in
      /// marker_relation by reciprocal best ranks, with rank_no and rank_no_rev both 1. The first
      /// query reads track_id directly from gdna_annot; the second resolves each annotation's track
      /// through its genome map and method.
      /// </summary>
      public IList<Point> GetLegacyLinkedAnnotCoords(NumId trackIdX, NumId trackIdY)
      {
         var results = new List<Point>();
         using (var sentry = OpenConnection(true))
         {
            var sql = AnnotDb.CanLoadByTrackId(sentry.Db) ?
               @"select ga0.annot_start st1, ga1.annot_start st2
  from
       gdna_annot       ga0,
       marker_relation  mr,
       gdna_annot       ga1
where ga0.track_id=:trackIdX 
  and ga1.track_id=:trackIdY
  and ga0.annot_id=mr.from_annot_id
  and ga1.annot_id = mr.to_annot_id
  and mr.rank_no = 1
  and mr.rank_no_rev = 1"
               :
               @"select /*+ordered*/ga0.annot_start st1, ga1.annot_start st2
  from
       track            t0,
       track            t1,
       mk_map           mm0,
       mk_map           mm1,
       gdna_annot       ga0,
       marker_relation  mr,
       gdna_annot       ga1
where t0.track_id=:trackIdX and t1.track_id=:trackIdY
   and t0.method=GA0.METHOD
   and ga0.annot_id=mr.from_annot_id
   and mm0.genome_dna_id=ga0.genome_dna_id
   and mm0.map_id=t0.map_id
   and mr.From_Marker_id is null
   and mr.rank_no = 1
   and mr.rank_no_rev = 1
   and t1.method=ga1.method
   and ga1.annot_id=mr.to_annot_id
   and mm1.genome_dna_id=ga1.genome_dna_id
   and mm1.map_id=t1.map_id";

            using (var rs = QualaraDbHelper.SelectB(sentry.Db, sql,
               "trackIdX", trackIdX, "trackIdY", trackIdY))
            {
               while (rs.NextRow())
               {
                  results.Add(new Point(rs.GetInt32(0), rs.GetInt32(1)));
               }
            }

            // If no pair is stored in the X-to-Y direction, the query is run with the tracks
            // swapped and the two coordinates are swapped back, so X still belongs to trackIdX.
            // Example: a stored relation from Y's annotation at 500 to X's annotation at 800
            // yields Point(800, 500).
            if (results.Count == 0)
            {
               using (var rs = QualaraDbHelper.SelectB(sentry.Db, sql,
                  "trackIdX", trackIdY, "trackIdY", trackIdX))
               {
                  while (rs.NextRow())
                  {
                     results.Add(new Point(rs.GetInt32(1), rs.GetInt32(0)));
                  }
               }
            }

            return results;
         }
      }

      /// <summary>
      /// Loads the marker features of one line: first from the view (unless isMultiMap is false),
      /// then from mk_mapping when that gave nothing and allowLegacy is true. With isMultiMap false
      /// and allowLegacy false, Features is null.
      /// </summary>
      public LoadLineFeaturesResult LoadMarkerLineFeatures(
         VarietyLineKey line,
         DistanceUnitTypes distanceUnit, IntervalD mapRange = null, bool allowLegacy = true, bool isMultiMap = true)
      {
         using (var sentry = OpenConnection(true))
         {
            var features = isMultiMap ? DoLoadMarkerLineFeatures(
                  sentry.Db, line.LineId, distanceUnit, mapRange) : null;

            if ((features == null || features.Count == 0) && allowLegacy)
            {
               features = DoLoadMarkerLineFeatures(
                  sentry.Db,
                  line.LineId, distanceUnit, mapRange, forceNonMultiMap: true);
            }

            return new LoadLineFeaturesResult() { Line = line, Features = features, };
         }
      }

      /// <summary>
      /// Batch form of LoadMarkerLineFeatures. LoadedFeaturesCollector tracks which lines still
      /// lack features, so the legacy pass only queries lines the first pass did not fill. Results
      /// are sorted by the collector before being returned.
      /// </summary>
      public ICollection<LoadLineFeaturesResult> LoadMarkerLineFeaturesBatch(
         ICollection<VarietyLineKey> lines,
         DistanceUnitTypes distanceUnit, IntervalD mapRange, bool allowLegacy = false,
         bool loadFeatureNames = true, bool isMultiMap = true)
      {
         LoadedFeaturesCollector loadResults = new LoadedFeaturesCollector(lines);
         using (var sentry = OpenConnection(true))
         {
            if (isMultiMap)
            {
               loadResults.AppendFeatures(
                  DoLoadMarkerLineFeaturesBatch(
                     sentry.Db, loadResults.MissingLineIds, distanceUnit,
                     mapRange, forceNonMultiMap: false));
            }

            if (loadResults.AnyMissingLines & allowLegacy)
            {
               loadResults.AppendFeatures(
                  DoLoadMarkerLineFeaturesBatch(
                     sentry.Db, loadResults.MissingLineIds, distanceUnit,
                     mapRange, forceNonMultiMap: true));
            }
         }

         loadResults.SortResults();

         return loadResults.Results;
      }

      /// <summary>
      /// Loads features for several tracks in one query. When more than one track is requested,
      /// track_id is selected and rows are ordered by it, so each track's rows arrive contiguously
      /// and a new list starts whenever the id changes. Tracks with no rows get no dictionary
      /// entry.
      /// </summary>
      private IDictionary<NumId, IList<ILineFeature>> DoLoadMarkerLineFeaturesBatch(
         QualaraDb db, ICollection<NumId> lineIds, DistanceUnitTypes distanceUnit, IntervalD mapRange,
         bool forceNonMultiMap)
      {
         // With a single track no track_id column is selected, so every row is assigned to that
         // one id. An empty lineIds collection binds an empty list and returns an empty
         // dictionary.
         bool byTrack = lineIds.Count > 1;

         var queryBuilder = BuildMarkerFeaturesQuery(
            db, "mp.track_id in (:tid<list(numid)>)", distanceUnit, mapRange, forceNonMultiMap, byTrack);

         if (byTrack)
         {
            queryBuilder.OrderBy = "mp.track_id";
         }
         queryBuilder.SetBindVar("tid", lineIds);

         var results = new Dictionary<NumId, IList<ILineFeature>>();
         NumId lastTrackId = NumId.INVALID_ID;
         IList<ILineFeature> curList = null;
         using (var rs = db.SelectB(queryBuilder.BuildSql(), queryBuilder.BuildBindVars()))
         {
            if (byTrack)
            {
               while (rs.NextRow())
               {
                  var trackId = rs.GetNumId("track_id");
                  if (!Equals(trackId, lastTrackId))
                  {
                     lastTrackId = trackId;
                     curList = new List<ILineFeature>();
                     results[lastTrackId] = curList;
                  }

                  curList.Add(CreateMarkerFeature(rs, distanceUnit));
               }
            }
            else
            {
               curList = new List<ILineFeature>();
               while (rs.NextRow())
               {
                  curList.Add(CreateMarkerFeature(rs, distanceUnit));
               }

               if (lineIds.Count > 0)
               {
                  results[lineIds.First()] = curList;
               }
            }
         }
         return results;
      }

      /// <summary>
      /// Loads one track's marker features and sorts them by left position, because the query
      /// itself has no ORDER BY.
      /// </summary>
      private IList<ILineFeature> DoLoadMarkerLineFeatures(
         QualaraDb db, NumId lineId, DistanceUnitTypes distanceUnit, IntervalD mapRange = null,
         bool forceNonMultiMap = false)
      {
         var result = new List<ILineFeature>();

         var queryBuilder = BuildMarkerFeaturesQuery(
            db, "mp.track_id = :trackId", distanceUnit, mapRange, forceNonMultiMap);

         queryBuilder.SetBindVar("trackId", lineId);

         using (var rs = db.SelectB(queryBuilder.BuildSql(), queryBuilder.BuildBindVars()))
         {
            while (rs.NextRow())
            {
               result.Add(CreateMarkerFeature(rs, distanceUnit));
            }

            result.Sort((f1, f2) => f1.Left.CompareTo(f2.Left));
            return result;
         }
      }

      /// <summary>
      /// With forceNonMultiMap true the view probe is skipped and mk_mapping is used even when the
      /// view exists.
      /// </summary>
      private static string GetMappingTableName(QualaraDb db, bool forceNonMultiMap)
      {
         return !forceNonMultiMap && QualaraDbHelper.TablesExist(db, MULTI_MAPPING_VIEW) ?
            MULTI_MAPPING_VIEW : "mk_mapping";
      }

      /// <summary>
      /// Builds the marker feature SELECT. The mapping table is aliased mp and joined to marker m.
      /// When selectDistanceUnit is true, each row also joins its track, map and map set to supply
      /// distance_unit, so CreateMarkerFeature can convert rows of mixed units. Format slots: {0}
      /// extra column, {1} mapping table, {2} extra FROM tables, {3} optional track_id column.
      /// </summary>
      private static SimpleQueryBuilder GetSelectMarkerFeatureSql(QualaraDb db,
         bool selectDistanceUnit, bool forceNonMultiMap, bool selectTrackId = false)
      {
         string mappingTableName = GetMappingTableName(db, forceNonMultiMap);
         var trackIdClause = selectTrackId ? ", mp.track_id " : string.Empty;
         var queryBuilder = new SimpleQueryBuilder(selectDistanceUnit ?
            string.Format(@"select /*+ INDEX (m MARKER_ID_PK) */
               mp.mapping_id, mp.marker_id, primary_name, map_start_pos, map_end_pos {0} {3}
                   from marker m, {1} mp {2}",
               ", msd.distance_unit ", mappingTableName,
               ", track trd, mk_map md, map_set msd ", trackIdClause)
            :
            string.Format(@"select /*+ INDEX (m MARKER_ID_PK) */
               mp.mapping_id, mp.marker_id, primary_name, map_start_pos, map_end_pos {0} {3}
                   from marker m, {1} mp {2}",
               string.Empty, mappingTableName, string.Empty, trackIdClause));

         //fill the where
         queryBuilder.AddWhere("m.marker_id = mp.marker_id");

         // These conditions turn the comma-listed tables from {2} into joins; without them the
         // extra tables would multiply every row.
         if (selectDistanceUnit)
         {
            queryBuilder.AddWhere("trd.track_id = mp.track_id");
            queryBuilder.AddWhere("md.map_id = trd.map_id");
            queryBuilder.AddWhere("msd.map_set_id = md.map_set_id");
         }

         return queryBuilder;
      }

      /// <summary>
      /// Adds the caller's where clause, which must use mp as the mapping table alias. The distance
      /// unit is selected per row only when the caller passes UNKNOWN_DU. When a valid range is
      /// given, the overlap clause and its two binds are added.
      /// </summary>
      private SimpleQueryBuilder BuildMarkerFeaturesQuery(QualaraDb db, string whereClause, DistanceUnitTypes distanceUnit,
                                                          IntervalD mapRange, bool forceNonMultiMap, bool selectTrackId = false)
      {
         var queryBuilder = GetSelectMarkerFeatureSql(
            db, distanceUnit == DistanceUnitTypes.UNKNOWN_DU,
            forceNonMultiMap, selectTrackId);

         queryBuilder.AddWhere(whereClause);

         //add the range
         if (mapRange != null && mapRange.IsValid)
         {
            queryBuilder.AddWhere(MARKER_RANGE_CLAUSE);
            var left = mapRange.Left;
            var right = mapRange.Right;
            // Base-pair ranges are zero-based in memory while stored positions are one-based, so
            // both ends move up by one; for example 0..999 is bound as 1..1000. Other units,
            // including UNKNOWN_DU, are bound unchanged.
            if (distanceUnit == DistanceUnitTypes.BP_DU)
            {
               left++;
               right++;
            }

            queryBuilder.BindVars[LEFT_POS_BIND_VAR] = left;
            queryBuilder.BindVars[RIGHT_POS_BIND_VAR] = right;
         }

         return queryBuilder;
      }

      /// <summary>
      /// Builds a marker feature from one row. A null or equal end gives a point feature. A start
      /// greater than the end is swapped and flagged OppStrand. Base-pair positions are then
      /// shifted to zero-based. With UNKNOWN_DU the unit is read from the row's distance_unit
      /// column, which only the selectDistanceUnit query provides.
      /// </summary>
      private static MarkerLineFeature CreateMarkerFeature(
         QualaraResultSet rs, DistanceUnitTypes distanceUnit)
      {
         var start = rs.GetDouble("map_start_pos");

         var end = rs.GetDoubleNullable("map_end_pos");

         if (distanceUnit == DistanceUnitTypes.UNKNOWN_DU)
         {
            distanceUnit = Maps.DistanceUnitFromDbString(rs.GetString("distance_unit"));
         }

         FeatureFlags flags = FeatureFlags.None;

         double left;
         double right;
         if (end == null || end.Value == start)
         {
            //end was not selected, pos is a single point
            left = right = start;
            flags |= FeatureFlags.Point;
         }
         else
         {
            // Example: start 500 and end 200 give left 200, right 500 with OppStrand; in base
            // pairs they then become 199 and 499.
            if (start <= end)
            {
               left = start;
               right = end.Value;
            }
            else
            {
               right = start;
               left = end.Value;
               flags |= FeatureFlags.OppStrand;
            }
         }

         // The one-based to zero-based shift, the inverse of the +1 applied to range binds in
         // BuildMarkerFeaturesQuery.
         if (distanceUnit == DistanceUnitTypes.BP_DU)
         {
            left--;
            right--;
         }

         return new MarkerLineFeature(rs.GetNumId("mapping_id"), rs.GetNumId("marker_id"), rs.GetString("primary_name"), left, right, flags);
      }
      #endregion Marker Line Features

      #region Marker Relations

      /// <summary>
      /// Static and never reset: once a correlated-count query throws, every later count in the
      /// process, on any instance, uses the group-by SQL from GetLineSelectCountSqlNoSub.
      /// </summary>
      private static bool useGroupByForCount = false;

      /// <summary>
      /// Lists the lines of a map set that have marker mappings, with feature counts, marking every
      /// line as legacy. With the view present and allowLegacy false, tracks must appear in the
      /// view; otherwise tracks need an mk_mapping row with a marker, optionally limited to the
      /// given track names.
      /// </summary>
      public ICollection<IVarietyLine> LoadAvailableMarkerLines(NumId mapSetId, ICollection<string> trackNames, bool allowLegacy)
      {
         using (var sentry = OpenConnection(true))
         {
            var results = new List<IVarietyLine>();

            QualaraResultSet rs = null;

            string sql;
            var param = new List<object> { "mapSetId", mapSetId };
            var haveTrackNames = trackNames != null && trackNames.Count > 0;
            if (haveTrackNames)
            {
               param.Add("trackNames");
               param.Add(trackNames);
            }

            if (!useGroupByForCount)
            {
               sql = GetLineSelectCountSql(sentry.Db) + " WHERE map_set_id = :mapSetId ";
               try
               {
                  if (QualaraDbHelper.TablesExist(sentry.Db, MULTI_MAPPING_VIEW) && !allowLegacy)
                  {
                     rs = sentry.Db.SelectB(sql +
                        @" and exists (   select 1 from MV_MULTI_MAPPING mp    where mp.track_id = t.track_id)",
                        "mapSetId", mapSetId);
                  }
                  else
                  {
                     if (haveTrackNames)
                     {
                        sql += " and track_name in (:trackNames<list(varchar)>) ";
                     }

                     rs = sentry.Db.SelectB(sql +
                        @" and exists (   select 1 from mk_mapping mp    where mp.track_id = t.track_id and marker_id is not null)",
                        param.ToArray());
                  }
               }
               catch
               {
                  // Any exception, whatever its type, sets the static flag, and this call
                  // continues with the group-by query below.
                  useGroupByForCount = true;
               }
            }
            // Runs both after an earlier failure in the process and directly after a failure in
            // this same call.
            if (useGroupByForCount)
            {
               sql = GetLineSelectCountSqlNoSub(
                  sentry.Db, " mp.map_set_id = :mapSetId ", trackNames);

               rs = sentry.Db.SelectB(sql, param.ToArray());
            }

            // AddRange enumerates the result set completely before the using block disposes it.
            using (rs)
            {
               results.AddRange(rs.Select(rs1 => CreateLine(rs1, true, true)));
            }

            return results;
         }
      }

      /// <summary>
      /// Finds lines sharing markers with the reference line, counting distinct shared markers per
      /// track as common_count and ordering by it descending. With the view present, the markers
      /// come either from highlighted features or from the reference track's mappings; without it,
      /// mk_mapping is queried with optional track-name, organism and range filters. The reference
      /// track itself is removed from the results.
      /// </summary>
      public ICollection<RelatedLineResult> LoadRelatedMarkerLines(
         VarietyLineKey referenceLine, DistanceUnitTypes referenceDistanceUnit, ICollection<string> organismNames,
         ICollection<string> trackNames, IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null)
      {
         string sql;
         var IdList = new List<object>(6);
         var results = new List<RelatedLineResult>();

         var haveTrackNames = trackNames != null && trackNames.Count > 0;
         var haveOrganismNames = organismNames != null && organismNames.Count > 0;
         var haveRange = mapRange != null && mapRange.IsValid;

         IdList.Add("refTrackId");
         IdList.Add(referenceLine.LineId);

         using (var sentry = OpenConnection(true))
         {
            if (QualaraDbHelper.TablesExist(sentry.Db, MULTI_MAPPING_VIEW))
            {
               // Only MarkerInfo highlights with a valid marker id count; other highlight types
               // are ignored.
               var markerIds = featuresInMapRange != null ?
                  featuresInMapRange.OfType<MarkerInfo>()
                  .Select(mi => mi.MarkerId)
                  .Where(id => id != NumId.INVALID_ID).ToList() : null;

               // Explicit marker ids are bound as a list only for 1 to 499 ids (LOB_BATCH_COUNT
               // minus one); otherwise the reference track's markers are selected by subquery.
               if (markerIds != null && markerIds.Count > 0 && markerIds.Count < LOB_BATCH_COUNT)
               {
                  // Slot {1} becomes the list bind and {0} is empty, so the IN list is
                  // ":mids<list(numid)>" alone.
                  sql = string.Format(
                     @"
SELECT /*+ INDEX(TRACK,TRACK_MAP_IDX) INDEX(MP,MAP_ID_PK) INDEX(MS,MAP_SET_ID_PK) */
      x.track_id,      
      map_set_id,
      MS.DISPLAY_NAME map_set_name,
      ms.distance_unit,
      o.name organism_name,
      map_name,
      track_name,
      MP.END_POS - MP.START_POS map_len,
      MP.START_POS,
      map_id,
      mp.order_no,
      (SELECT COUNT(distinct marker_id) 
       FROM mv_multi_mapping m where track_id = x.track_id) feature_count,
      common_count,
      track_type
   FROM (SELECT track_id, COUNT(distinct marker_id) common_count
            FROM mv_multi_mapping
            WHERE marker_id IN ({1} {0})
         GROUP BY track_id) x
      JOIN track ON track.track_id = x.track_id
      JOIN mk_map mp USING (map_id)
      JOIN map_set ms USING (map_set_id)
      JOIN organism o ON o.id = ms.organism_id
ORDER BY common_count DESC",
                     ":mids<list(numid)>", "");
                  IdList.Add("mids");
                  IdList.Add(markerIds);
               }
               else
               {
                  // Slot {1} is the subquery over the reference track and {0} appends the optional
                  // range clause inside that subquery's WHERE. The range therefore limits which
                  // reference markers count, not where they lie on the other tracks.
                  sql = string.Format(
                     @"
SELECT /*+ INDEX(TRACK,TRACK_MAP_IDX) INDEX(MP,MAP_ID_PK) INDEX(MS,MAP_SET_ID_PK) */
      x.track_id,      
      map_set_id,
      MS.DISPLAY_NAME map_set_name,
      ms.distance_unit,
      o.name organism_name,
      map_name,
      track_name,
      MP.END_POS - MP.START_POS map_len,
      MP.START_POS,
      map_id,
      mp.order_no,
      (SELECT COUNT(distinct marker_id) 
       FROM mv_multi_mapping m where track_id = x.track_id) feature_count,
      common_count,
      track_type
   FROM (SELECT track_id, COUNT(distinct marker_id) common_count
            FROM mv_multi_mapping
            WHERE marker_id IN ({1} {0})
         GROUP BY track_id) x
      JOIN track ON track.track_id = x.track_id
      JOIN mk_map mp USING (map_id)
      JOIN map_set ms USING (map_set_id)
      JOIN organism o ON o.id = ms.organism_id
ORDER BY common_count DESC",
                     (haveRange ? " and " + MARKER_RANGE_CLAUSE : ""),
                     @"SELECT marker_id FROM mv_multi_mapping m2
            WHERE m2.track_id = :refTrackId ");
               }
            }
            else
            {
               // Slots: {0} track-name filter, {1} organism filter, {2} range clause on the
               // reference track's mappings. Each filter's bind is added below only when its
               // clause was inserted.
               sql = string.Format(
                  @"
select
   x.track_id,
   map_set_id,
   MS.DISPLAY_NAME map_set_name,
   ms.distance_unit,
   o.name organism_name,
   map_name,
   track_name,
   MP.END_POS - MP.START_POS map_len,
   MP.START_POS,
   map_id,
   mp.order_no,
   (SELECT COUNT(distinct marker_id) FROM mk_mapping m where track_id = x.track_id) feature_count,
   common_count,
   track_type
   from (                  
select /*+ rule */ track_id, count(distinct marker_id) common_count from (
   select track.track_id, mk_mapping.marker_id
   from mk_mapping
   join track on track.track_id = mk_mapping.track_id
   join mk_map using (map_id)
   join map_set using (map_set_id)
   join organism o on o.ID = map_set.organism_id
   where 1=1 {0}
   {1}
     and marker_id in (SELECT marker_id from mk_mapping WHERE track_id = :refTrackId {2})
   )
   group by track_id) x 
join track on track.track_id = x.track_id
JOIN mk_map mp USING(map_id)
JOIN map_set ms USING(map_set_id)
JOIN organism o ON o.id = ms.organism_id
order by common_count desc",
                  (haveTrackNames ? " and track.track_name in (:trackNames<list(varchar)>) " : ""),
                  (haveOrganismNames ? " and o.name in (:organismNames<list(varchar)>) " : ""),
                  (haveRange ? " and " + MARKER_RANGE_CLAUSE : ""));

               if (haveTrackNames)
               {
                  IdList.Add("trackNames");
                  IdList.Add(trackNames);
               }
               if (haveOrganismNames)
               {
                  IdList.Add("organismNames");
                  IdList.Add(organismNames);
               }
            }

            if (haveRange)
            {
               // Shifts the range by one for base pairs and for an unknown unit. Example: 0..999
               // becomes 1..1000, matching the one-based stored positions.
               var add = referenceDistanceUnit == DistanceUnitTypes.UNKNOWN_DU ||
                  referenceDistanceUnit == DistanceUnitTypes.BP_DU ? 1 : 0;

               IdList.Add(LEFT_POS_BIND_VAR);
               IdList.Add(mapRange.Left + add);
               IdList.Add(RIGHT_POS_BIND_VAR);
               IdList.Add(mapRange.Right + add);
            }
            using (var rs = sentry.Db.SelectB(sql, IdList.ToArray()))
            {
               while (rs.NextRow())
               {
                  // The reference track also shares all its own markers, so it appears in the
                  // grouped result and is skipped here.
                  if (rs.GetNumId("track_id") != referenceLine.LineId)
                  {
                     var toLine = CreateLine(rs, true, false);
                     results.Add(new RelatedLineResult(
                        toLine, rs.GetInt32("common_count"), null, "MultiMap", true) { NeedLinkedFeatureIds = false });
                  }
               }
            }

            return results;
         }
      }

      /// <summary>
      /// Returns the feature count per track. The correlated form returns every requested track,
      /// even with a count of 0; the group-by form omits tracks with no mapping rows. Portions
      /// share one connection.
      /// </summary>
      public IDictionary<NumId, int> LoadMarkerLineFeatureCount(ICollection<VarietyLineKey> lines)
      {
         var results = new Dictionary<NumId, int>();
         using (var sentry = OpenConnection(true))
         {
            foreach (var portion in QueryUtils.SplitInClause(lines))
            {
               QualaraResultSet rs = null;

               var lineIds = portion.Select(f => f.LineId).ToList();
               // The first portion that throws switches the static flag, and that portion is
               // immediately re-run with the group-by SQL.
               if (!useGroupByForCount)
               {
                  try
                  {
                     rs = sentry.Db.SelectB(
                        GetLineSelectCountSql(sentry.Db) + "WHERE t.track_id in (:trackIds<list(numid)>)",
                        "trackIds", lineIds);
                  }
                  catch
                  {
                     useGroupByForCount = true;
                  }
               }
               if (useGroupByForCount)
               {
                  rs = sentry.Db.SelectB(
                     GetLineSelectCountSqlNoSub(
                        sentry.Db, " t.track_id in (:trackIds<list(numid)>) ", null),
                     "trackIds", lineIds);
               }

               if (rs == null)
               {
                  return null;
               }

               using (rs)
                  while (rs.NextRow())
                  {
                     results[rs.GetNumId("track_id")] = rs.GetInt32("feature_count");
                  }
            }
         }

         return results;
      }

      /// <summary>
      /// Loads marker features by marker id, reading each row's distance unit because markers may
      /// sit on maps of different units. A marker with several mapping rows yields several
      /// features. The SQL is built once and rerun for every portion.
      /// </summary>
      public IList<ILineFeature> LoadMarkerLineFeaturesByGlobalId(ICollection<NumId> ids)
      {
         using (var sentry = OpenConnection(true))
         {
            var queryBuilder = GetSelectMarkerFeatureSql(sentry.Db, true, false);
            queryBuilder.AddWhere("m.marker_id in (:ids<list(numid)>)");

            var sql = queryBuilder.BuildSql();

            var results = new List<ILineFeature>();

            foreach (var portion in QueryUtils.SplitInClause(ids))
            {
               using (var rs = sentry.Db.SelectB(sql,
                  "ids", portion.ToList().CastList<NumId>()))
               {
                  while (rs.NextRow())
                  {
                     results.Add(CreateMarkerFeature(rs, DistanceUnitTypes.UNKNOWN_DU));
                  }
               }
            }

            return results;
         }
      }

      /// <summary>
      /// Counts the distinct markers the reference track shares with each sub track.
      /// </summary>
      public IDictionary<NumId, int> CountDistinctMarkerConnectors(NumId referenceTrackId, ICollection<NumId> subTrackIds)
      {
         var results = new Dictionary<NumId, int>();
         // Every sub track starts at 0 so that tracks with no shared marker, which the grouped
         // query omits, still appear; duplicate ids collapse to one entry.
         foreach (var trackId in subTrackIds)
         {
            results[trackId] = 0;
         }
         using (var sentry = OpenConnection(true))
         {
            foreach (var portion in QueryUtils.SplitInClause(subTrackIds))
            {
               using (var rs = sentry.Db.SelectB(
                     string.Format(@"select m2.track_id, count(distinct m1.marker_id) cnt from 
               (select marker_id from {0} 
               where track_id = :refTrackId) m1,  
               (select track_id, marker_id from {0} 
               where track_id in (:otIds<list(numid)>)) m2
               where m1.marker_id = m2.marker_id
               group by m2.track_id", GetMappingTableName(sentry.Db, false)),
                     "refTrackId", referenceTrackId, "otIds", portion.ToList()))
               {
                  while (rs.NextRow())
                  {
                     results[rs.GetNumId("track_id")] = rs.GetInt32("cnt");
                  }
               }
            }

            return results;
         }
      }

      /// <summary>
      /// Builds the map-set tree for marker lines, using the view-based query when the view exists
      /// and the legacy one otherwise, then passes the nodes to MapSetTreeDb.FormatTreeHierarchy.
      /// </summary>
      public IList<MapSetTreeNode> GetMarkerTreeHierarchy(ICollection<string> includedOrganismNames,
                                                  ICollection<string> includedTrackNames)
      {
         using (var sentry = OpenConnection(true))
         {
            IList<MapSetTreeNode> results;
            if (QualaraDbHelper.TablesExist(sentry.Db, MULTI_MAPPING_VIEW))
            {
               results = GetMarkerTreeHierarchyFast(sentry.Db, includedOrganismNames, includedTrackNames);
            }
            else
            {
               results = GetMarkerTreeHierarchyLegacy(sentry.Db, includedOrganismNames, includedTrackNames);
            }

            return MapSetTreeDb.FormatTreeHierarchy(results, true);
         }
      }

      /// <summary>
      /// Keeps the map-set nodes whose map set has rows in the view; folder nodes come from the
      /// first union branch of TREE_QUERY_FORMAT and are always kept. Slot {1} is empty, so no
      /// distinct is applied.
      /// </summary>
      private IList<MapSetTreeNode> GetMarkerTreeHierarchyFast(
         QualaraDb db,
         ICollection<string> includedOrganismNames,
         ICollection<string> includedTrackNames)
      {
         var sql = string.Format(TREE_QUERY_FORMAT,
            "where exists(select 1 from mv_multi_mapping where map_set_id = mst.map_set_id)", string.Empty);

         using (var rs = db.SelectB(sql))
         {
            return MapSetTreeDb.CreateTreeNodes(rs);
         }
      }

      /// <summary>
      /// Reads the whole tree with left joins, so folder nodes keep null map set and organism
      /// columns. It then optionally filters by organism in SQL and by track name with a second
      /// query. Ordering matches TREE_QUERY_FORMAT.
      /// </summary>
      private IList<MapSetTreeNode> GetMarkerTreeHierarchyLegacy(
         QualaraDb db,
         ICollection<string> includedOrganismNames,
         ICollection<string> includedTrackNames)
      {
         var queryBuilder = new SimpleQueryBuilder(
            @"select mst.id, mst.display_name, mst.map_set_id, mst.parent_id,
               ms.source_id, ms.display_name as map_set_name, ms.map_type, ms.is_active, ms.description,
               ms.organism_id, ms.genome_dna_run_id,
               o.name as organism_name, mst.order_no , null as quality
               from map_set_tree mst 
               left outer join map_set ms on ms.map_set_id = mst.map_set_id
               left outer join organism o on o.id = ms.organism_id ");

         IList<MapSetTreeNode> results;
         if (includedOrganismNames != null && includedOrganismNames.Count > 0)
         {
            // Example: ["Rice"] becomes ["Rice", "*"]; a folder row has a null organism, nvl turns
            // it into '*', and the row is kept.
            var criteria = includedOrganismNames.ToList();
            criteria.Add("*");    //for some reason when parent is part of a multimap family the parents organism shows up as null
            queryBuilder.AddWhere("nvl(o.name, '*') in (:organismNames<list(varchar)>)",
                                  "organismNames", criteria);
         }
         queryBuilder.OrderBy =
            "nvl(mst.parent_id, -1), mst.order_no, " +
            "decode(ms.map_type, null, 0, 'Physical', 1, 'Scaffold', 2, 'Genetic', 3, 99), " +
            "ms.display_name, mst.display_name ";

         using (var rs = QualaraDbHelper.SelectB(db, queryBuilder.BuildSql(), queryBuilder.BuildBindVars()))
         {
            results = MapSetTreeDb.CreateTreeNodes(rs);
         }

         // Map-set nodes are kept only if their map set has a track with one of the names; nodes
         // without a map set (folders) are always kept. Candidate ids are de-duplicated before
         // being split into portions.
         if (includedTrackNames != null && includedTrackNames.Count > 0)
         {
            var includedMapSetIdCandidates = results
               .Where(node => node.MapSet != null)
               .Select(node => node.MapSet.MapSetId).ToList();

            var unique = new HashSet<NumId>(includedMapSetIdCandidates);
            var includedMapSetIds = new HashSet<NumId>();
            foreach (var portion in QueryUtils.SplitInClause(unique))
            {
               using (var rs = db.SelectB(
                  @"select ms.map_set_id from map_set ms
where ms.map_set_id in (:mapSetIds<list(numid)>)
and exists(select 1 from track join mk_map using (map_id)
   where map_set_id = ms.map_set_id
   and track_name in (:trackNames<list(varchar)>))",
                   "mapSetIds", portion.ToList(), "trackNames", includedTrackNames))
               {
                  while (rs.NextRow())
                  {
                     includedMapSetIds.Add(rs.GetNumId(0));
                  }
               }
            }

            results = results
               .Where(node => node.MapSet == null || includedMapSetIds.Contains(node.MapSet.MapSetId))
               .ToList();
         }

         return results;
      }

      /// <summary>
      /// Counts, per other track, the mapping rows whose marker also lies on the given track,
      /// optionally limited to the given map sets. The view is used only when allowLegacy is true
      /// and the view exists; otherwise mk_mapping joined to track and mk_map supplies map_set_id
      /// and map_id. count(1) counts rows, so a marker mapped twice on a track counts twice.
      /// </summary>
      public ICollection<TrackConnectorCountInfo> CountAllMarkerTrackConnectors(NumId trackId,
                                                                               ICollection<NumId> mapSetIds,
                                                                               bool allowLegacy)
      {
         using (var sentry = OpenConnection(true))
         {
            var query = allowLegacy && QualaraDbHelper.TablesExist(sentry.Db, MULTI_MAPPING_VIEW) ?
               @"select map_set_id, map_id, track_id, count(1) cnt
from MV_MULTI_MAPPING
where marker_id in (select marker_id from MV_MULTI_MAPPING m where m.track_id = :trackId) "
               :
               @"select /*+ INDEX (TRACK TRACK_MAP_IDX) */ map_set_id, map_id, track_id, count(1) cnt
from mk_mapping
join track using (track_id)
join mk_map using (map_id)
where marker_id in (select marker_id from mk_mapping m where m.track_id = :trackId) ";
            // Excludes the reference track. The :trackId placeholder appears twice but is bound
            // once by name in CollectTrackConnectorCounts.
            query += " and track_id <> :trackId";
            if (mapSetIds != null)
            {
               query += @" and map_set_id in (:mid<list(numid)>) ";
            }
            query += " group by map_set_id, map_id, track_id ";

            var results = new List<TrackConnectorCountInfo>();

            CollectTrackConnectorCounts(results, sentry.Db, query, trackId, mapSetIds);

            return results;
         }
      }
      #endregion Marker Relations

      #region Annot Line Feature

      /// <summary>
      /// Loads one line's annotation features. Without allowLegacy, both the ortholog and the group
      /// tables must exist, otherwise an empty list is returned. The multi-map load runs unless
      /// isMultiMap is false. The legacy reload runs when that gave nothing and allowLegacy is
      /// true. Features are sorted by left position before returning.
      /// </summary>
      public IList<ILineFeature> LoadAnnotLineFeatures(VarietyLineKey line, IntervalD mapRange = null,
         bool allowLegacy = false, bool isMultiMap = true)
      {
         using (var sentry = OpenConnection(true))
         {
            bool canLoadGroups = CanLoadAnnotGroups(sentry.Db);
            if (!allowLegacy)
            {
               if (!CanLoadOrthologs(sentry.Db) || !canLoadGroups)
               {
                  return new List<ILineFeature>();
               }
            }

            var lineId = line.LineId;

            var features = isMultiMap ?
               DoLoadAnnotLineFeatures(sentry.Db, lineId, mapRange, canLoadGroups, allowLegacy) : null;

            if ((features == null || features.Count == 0) && allowLegacy)
            {
               features = DoLoadAnnotLineFeatures(
                  sentry.Db, lineId, mapRange, canLoadGroups, true);
            }

            if (features != null)
               features.Sort((x, y) => x.Left.CompareTo(y.Left));

            return features;
         }
      }

      /// <summary>
      /// Loads annotation features of one track from gdna_annot_group, or from gdna_annot when
      /// groups are unavailable. The gdna_annot query aliases its columns to the group names, so
      /// CreateAnnotFeature reads both alike; each annotation then acts as its own group and
      /// primary annotation.
      /// </summary>
      private static IList<ILineFeature> DoLoadAnnotLineFeatures(
         QualaraDb db, NumId lineId, IntervalD mapRange, bool canLoadGroups,
         bool allowLegacy)
      {
         var result = new List<ILineFeature>();

         SimpleQueryBuilder queryBuilder;

         string rangeClauseFormat;
         if (canLoadGroups)
         {
            queryBuilder = new SimpleQueryBuilder(SELECT_ANNOT_FEATURE_SQL);

            rangeClauseFormat = ANNOT_RANGE_CLAUSE;
         }
         else
         {
            var query = @"select   annot_id as group_id,   annot_id as primary_annot_id,   null as primary_name,   annot_start as start_pos, annot_end as end_pos from gdna_annot ga ";

            // Without a track_id column in gdna_annot, an annotation is tied to a track through a
            // map on its genome and a track with the same method.
            if (!QualaraDbHelper.ColumnsExist(db, "GDNA_ANNOT", "TRACK_ID"))
               query += "join mk_map mp on mp.genome_dna_id = ga.genome_dna_id "
                  + "join track tr on tr.map_id = mp.map_id and tr.method = ga.method ";

            queryBuilder = new SimpleQueryBuilder(query);

            rangeClauseFormat = OLD_ANNOT_RANGE_CLOSE;
         }

         //fill the where
         queryBuilder.AddWhere("track_id = :lineId", "lineId", lineId);

         // Annotation ranges are always shifted by one, as for base-pair units; for example 0..999
         // is bound as 1..1000.
         if (mapRange != null && mapRange.IsValid)
         {
            queryBuilder.AddWhere(rangeClauseFormat);
            queryBuilder.BindVars[LEFT_POS_BIND_VAR] = mapRange.Left + 1;
            queryBuilder.BindVars[RIGHT_POS_BIND_VAR] = mapRange.Right + 1;
         }

         using (var rs = db.SelectB(queryBuilder.BuildSql(), queryBuilder.BuildBindVars()))
         {
            while (rs.NextRow())
            {
               result.Add(CreateAnnotFeature(rs));
            }
         }

         // An empty group result with legacy allowed triggers one retry against gdna_annot; the
         // retry passes canLoadGroups false, so it cannot recurse again.
         if (result.Count == 0 && canLoadGroups && allowLegacy)
         {
            return DoLoadAnnotLineFeatures(db, lineId, mapRange,
               canLoadGroups: false, allowLegacy: true);
         }

         return result;
      }

      /// <summary>
      /// Batch form of DoLoadAnnotLineFeatures. Rows are ordered by track_id and grouped by runs of
      /// equal ids, as in the marker batch loader. Lines without rows get no entry, and lineIds is
      /// bound as a single list.
      /// </summary>
      private static IDictionary<NumId, IList<ILineFeature>> DoLoadLineFeaturesBatch(
         QualaraDb db, ICollection<NumId> lineIds, IntervalD mapRange, bool loadFeatureNames,
         bool canLoadGroups)
      {
         SimpleQueryBuilder queryBuilder;

         string rangeClauseFormat;
         if (canLoadGroups)
         {
            queryBuilder = new SimpleQueryBuilder(loadFeatureNames ?
               SELECT_ANNOT_FEATURE_SQL_TRACK_ID :
               SELECT_ANNOT_FEATURE_SQL_NO_NAMES_TRACK_ID);

            rangeClauseFormat = ANNOT_RANGE_CLAUSE;
         }
         else
         {
            var query = "select" +
               @"   annot_id as group_id,   annot_id as primary_annot_id, " +
                  (loadFeatureNames ? "  null as primary_name, " : "")
                  + "  annot_start as start_pos, annot_end as end_pos," +
                  "  track_id" + " from gdna_annot ga ";

            if (!QualaraDbHelper.ColumnsExist(db, "GDNA_ANNOT", "TRACK_ID"))
               query += "join mk_map mp on mp.genome_dna_id = ga.genome_dna_id "
                  + "join track tr on tr.map_id = mp.map_id and tr.method = ga.method ";

            queryBuilder = new SimpleQueryBuilder(query);

            rangeClauseFormat = OLD_ANNOT_RANGE_CLOSE;
         }

         //fill the where
         queryBuilder.AddWhere("track_id in (:lid<list(numid)>)", "lid", lineIds);
         queryBuilder.OrderBy = " track_id ";

         if (mapRange != null && mapRange.IsValid)
         {
            queryBuilder.AddWhere(rangeClauseFormat);
            queryBuilder.BindVars[LEFT_POS_BIND_VAR] = mapRange.Left + 1;
            queryBuilder.BindVars[RIGHT_POS_BIND_VAR] = mapRange.Right + 1;
         }

         Dictionary<NumId, IList<ILineFeature>> results =
            new Dictionary<NumId, IList<ILineFeature>>(lineIds.Count);
         NumId lastTrackId = NumId.INVALID_ID;
         IList<ILineFeature> curList = null;
         using (var rs = db.SelectB(queryBuilder.BuildSql(), queryBuilder.BuildBindVars()))
         {
            while (rs.NextRow())
            {
               var trackId = rs.GetNumId("track_id");
               if (!Equals(trackId, lastTrackId))
               {
                  lastTrackId = trackId;
                  curList = new List<ILineFeature>();
                  results[trackId] = curList;
               }

               curList.Add(CreateAnnotFeature(rs, loadFeatureNames));
            }
         }

         return results;
      }

      /// <summary>
      /// Loads annotation features for many lines in up to three passes: the multi-map pass over
      /// every line when isMultiMap is true, then, with allowLegacy, the same source again for
      /// lines still missing, and finally gdna_annot directly for lines missing after that. Without
      /// allowLegacy, a missing ortholog or group table returns an empty list.
      /// </summary>
      public ICollection<LoadLineFeaturesResult> LoadAnnotLineFeaturesBatch(ICollection<VarietyLineKey> lines,
                                                                            IntervalD mapRange, bool allowLegacy = false, bool loadFeatureNames = true,
                                                                            bool isMultiMap = true)
      {
         LoadedFeaturesCollector loadResults = new LoadedFeaturesCollector(lines);
         using (var sentry = OpenConnection(true))
         {
            bool canLoadGroups = CanLoadAnnotGroups(sentry.Db);
            if (!allowLegacy)
            {
               if (!CanLoadOrthologs(sentry.Db) || !canLoadGroups)
               {
                  return new List<LoadLineFeaturesResult>();
               }
            }

            if (isMultiMap)
            {
               loadResults.AppendFeatures(
                  DoLoadLineFeaturesBatch(sentry.Db,
                     lines.Select(l => l.LineId).ToList(),
                     mapRange, loadFeatureNames, canLoadGroups));
            }

            if (loadResults.AnyMissingLines & allowLegacy)
            {
               loadResults.AppendFeatures(
                  DoLoadLineFeaturesBatch(sentry.Db,
                     loadResults.MissingLineIds,
                     mapRange, loadFeatureNames,
                     canLoadGroups));
               if (loadResults.AnyMissingLines)
               {
                  loadResults.AppendFeatures(
                     DoLoadLineFeaturesBatch(sentry.Db,
                        loadResults.MissingLineIds,
                        mapRange, loadFeatureNames, canLoadGroups: false));
               }
            }
         }

         loadResults.SortResults();

         return loadResults.Results;
      }

      /// <summary>
      /// Looks features up by primary annotation id in gdna_annot_group; annotations that are not a
      /// group's primary yield nothing.
      /// </summary>
      public IList<ILineFeature> LoadAnnotLineFeaturesByGlobalId(ICollection<NumId> ids)
      {
         using (var sentry = OpenConnection(true))
         {
            var results = new List<ILineFeature>();

            foreach (var portion in QueryUtils.SplitInClause(ids))
            {
               using (var rs = sentry.Db.SelectB(
                  SELECT_ANNOT_FEATURE_SQL + " where primary_annot_id in (:ids<list(numid)>)",
                  "ids", portion.ToList().CastList<NumId>()))
               {
                  while (rs.NextRow())
                  {
                     results.Add(CreateAnnotFeature(rs));
                  }
               }
            }

            return results;
         }
      }

      /// <summary>
      /// Overlap tests for the group table's positions and for gdna_annot's positions, used
      /// respectively with and without group support.
      /// </summary>
      private static readonly string ANNOT_RANGE_CLAUSE = BuildRangeClause("start_pos", "end_pos");

      private static readonly string OLD_ANNOT_RANGE_CLOSE = BuildRangeClause("annot_start", "annot_end");

      /// <summary>
      /// Builds an annotation feature from one-based integer positions. Both ends are shifted down
      /// by one before comparing; a reversed pair is swapped and flagged OppStrand, and equal ends
      /// make a point. Example: start 1200 and end 1000 become 1199 and 999, giving left 999, right
      /// 1199, OppStrand. The name is empty when not requested or when primary_name is null.
      /// </summary>
      private static AnnotLineFeature CreateAnnotFeature(
         QualaraResultSet rs, bool loadFeatureNames = true)
      {
         FeatureFlags flags = FeatureFlags.None;

         var start = rs.GetInt32("start_pos") - 1;
         var end = rs.GetInt32("end_pos") - 1;
         int left, right;
         if (start > end)
         {
            flags |= FeatureFlags.OppStrand;
            left = end;
            right = start;
         }
         else if (start < end)
         {
            left = start;
            right = end;
         }
         else
         {
            flags |= FeatureFlags.Point;
            right = left = start;
         }

         var groupId = rs.GetNumId("group_id");
         var annotId = rs.GetNumId("primary_annot_id");
         var name = loadFeatureNames ? (rs.GetString("primary_name") ?? string.Empty) : string.Empty;

         return new AnnotLineFeature(groupId, annotId, name, left, right, flags);
      }
      #endregion Annot Line Feature

      #region Annot Relations

      /// <summary>
      /// Count subqueries correlated to alias t, each returning feature_count. The group-table
      /// version counts groups; the legacy ones count annotations, by track_id or, when that column
      /// is missing, through the genome map and method.
      /// </summary>
      private const string FEATURE_COUNT_SQL =
         " (select count(0) from GDNA_ANNOT_GROUP where track_id = t.track_id) feature_count ";

      private const string LEGACY_FEATURE_COUNT_SQL =
         " (select count(0) from GDNA_ANNOT where track_id = t.track_id) feature_count ";

      private const string OLD_LEGACY_FEATURE_COUNT_SQL =
         @" (select count(0) from GDNA_ANNOT gac 
      join mk_map mpc on mpc.genome_dna_id = gac.genome_dna_id
      join track trc on trc.map_id = mpc.map_id and trc.method = gac.method
      where trc.track_id = t.track_id) feature_count ";

      /// <summary>
      /// Line query with method and an annotation feature count. legacy selects a gdna_annot-based
      /// count, choosing between the two forms by whether gdna_annot has track_id.
      /// </summary>
      private static string GetLineSelectCountSql(QualaraDb db, bool legacy)
      {
         return LINE_SELECT_COLUMNS + ", method, " +
            (legacy ?
               (QualaraDbHelper.ColumnsExist(db, "gdna_annot", "track_id") ?
                  LEGACY_FEATURE_COUNT_SQL : OLD_LEGACY_FEATURE_COUNT_SQL) : FEATURE_COUNT_SQL)
            + LINE_SELECT_JOIN;
      }

      /// <summary>
      /// Lists annotation lines of a map set with feature counts. Null is returned when legacy is
      /// not allowed and groups are unsupported; an empty list when legacy is not allowed and the
      /// ortholog table is missing. With allowLegacy, a map set with no matching lines is
      /// re-queried without counts or ortholog requirements.
      /// </summary>
      public ICollection<IVarietyLine> LoadAvailableAnnotLines(
         NumId mapSetId, ICollection<string> trackNames, bool allowLegacy)
      {
         using (var sentry = OpenConnection(true))
         {
            bool canLoadGroups = CanLoadAnnotGroups(sentry.Db);
            if (!allowLegacy && !canLoadGroups)
            {
               return null;
            }
            var results = new List<IVarietyLine>();
            if (!allowLegacy && !CanLoadOrthologs(sentry.Db))
            {
               return results;
            }

            // Counts come from gdna_annot when group support is missing, otherwise from
            // gdna_annot_group.
            var sql = GetLineSelectCountSql(sentry.Db, !canLoadGroups) + " where map_set_id = :mapSetId ";
            var param = new List<object> { "mapSetId", mapSetId };
            if (trackNames != null && trackNames.Count > 0)
            {
               sql += " and track_name in (:trackNames<list(varchar)>) ";
               param.Add("trackNames");
               param.Add(trackNames);
            }
            else if (QualaraDbHelper.TablesExist(sentry.Db, "MULTI_MAP_TRACKS"))
            {
               // Without explicit names, multi_map_tracks, when present, limits which track names
               // qualify.
               sql += " and track_name in (select track_name from multi_map_tracks) ";
            }

            // Without legacy, a line must occur on one side of an ortholog row. The appended text
            // has no leading space because every earlier fragment ends with one.
            if (!allowLegacy)
            {
               sql += "and exists (select 1 from multi_map_ortholog " +
                  " where from_track_id = t.track_id or to_track_id = t.track_id)";
            }

            var p = param.ToArray();
            using (var rs = sentry.Db.SelectB(sql, p))
            {
               while (rs.NextRow())
               {
                  // Lines are marked legacy exactly when allowLegacy was passed; method is read
                  // because the legacy annotation queries match tracks by it.
                  var org = (VarietyLine)CreateLine(rs, true, allowLegacy);
                  org.TrackMethod = rs.GetString("method");
                  results.Add(org);
               }
            }

            //no new line available, check the old
            if (allowLegacy && results.Count == 0)
            {
               // Fallback query with feature_count fixed at 0, so CreateLine can still read the
               // column.
               sql = @"SELECT track_id,
                  map_set_id,
                  MS.DISPLAY_NAME map_set_name,
                  ms.distance_unit,
                  o.name organism_name,
                  map_name,
                  track_name,
                  track_type,
                  MP.END_POS - MP.START_POS map_len,
                  MP.START_POS,
                  map_id,
                  mp.order_no , method, 0 as feature_count";
               sql += LINE_SELECT_JOIN;
               // This clause follows the last JOIN's ON condition and becomes part of it; on an
               // inner join that filters rows as a WHERE term would. The bind array p from the
               // first query is reused, so trackNames is bound when names were given.
               if (trackNames != null && trackNames.Count > 0)
               {
                  sql += " and track_name in (:trackNames<list(varchar)>) ";
               }
               sql += " where map_set_id = :mapSetId ";
               using (var rs = sentry.Db.SelectB(sql, p))
               {
                  while (rs.NextRow())
                  {
                     var org = (VarietyLine)CreateLine(rs, true, isLegacy: true);
                     org.TrackMethod = rs.GetString("method");
                     results.Add(org);
                  }
               }
            }
            return results;
         }
      }

      /// <summary>
      /// Counts annotation groups per track. An empty dictionary is returned when the ortholog
      /// table is missing, and tracks without a track row are absent.
      /// </summary>
      public IDictionary<NumId, int> LoadAnnotLineFeatureCount(ICollection<VarietyLineKey> lines)
      {
         using (var sentry = OpenConnection(true))
         {
            var results = new Dictionary<NumId, int>();
            if (!CanLoadOrthologs(sentry.Db))
            {
               return results;
            }

            foreach (var portion in QueryUtils.SplitInClause(lines))
            {
               using (var rs = sentry.Db.SelectB(
                  GetLineSelectCountSql(sentry.Db, false) + " WHERE t.track_id in (:trackIds<list(numid)>) ",
                  "trackIds", portion.Select(f => f.LineId).ToList()))
               {
                  while (rs.NextRow())
                  {
                     results[rs.GetNumId("track_id")] = rs.GetInt32("feature_count");
                  }
               }
            }

            return results;
         }
      }

      /// <summary>
      /// Reads the stored ortholog_count for the reference track against each sub track, starting
      /// each sub track at 0. An empty result is returned when the ortholog table is missing. The
      /// two queries assume the smaller track id sits in from_track_id, the same ordering
      /// LoadOldFormatLobConnectors uses.
      /// </summary>
      public IDictionary<NumId, int> CountDistinctAnnotConnectors(NumId referenceTrackId,
                                                              ICollection<NumId> subTrackIds)
      {
         var results = new Dictionary<NumId, int>();
         foreach (var trackId in subTrackIds)
         {
            results[trackId] = 0;
         }
         using (var sentry = OpenConnection(true))
         {
            if (!CanLoadOrthologs(sentry.Db))
            {
               return results;
            }

            // lower collects sub tracks whose id exceeds the reference (reference is the from
            // side); higher collects the rest. Example: reference 50 with sub tracks 30 and 70
            // puts 70 in lower (from 50, to 70) and 30 in higher (from 30, to 50).
            var lower = new List<NumId>();
            var higher = new List<NumId>();
            foreach (var otId in subTrackIds)
            {
               if (referenceTrackId.Value < otId.Value)
               {
                  lower.Add(otId);
               }
               else
               {
                  higher.Add(otId);
               }
            }
            {
               var queries = new List<KeyValuePair<string, object[]>>();
               if (lower.Count > 0)
               {
                  queries.Add(new KeyValuePair<string, object[]>(@"select to_track_id, ortholog_count from multi_map_ortholog 
                  where from_track_id = :refTrackId 
                  and to_track_id in (:tid<list(numid)>)",
                              new object[] { "refTrackId", referenceTrackId, "tid", lower }));
               }
               if (higher.Count > 0)
               {
                  queries.Add(new KeyValuePair<string, object[]>(@"select from_track_id, ortholog_count from multi_map_ortholog 
                  where from_track_id in (:fid<list(numid)>)
                  and to_track_id = :refTrackId",
                              new object[] { "refTrackId", referenceTrackId, "fid", higher }));
               }

               foreach (var query in queries)
               {
                  // Value[3] is the id list; each portion is re-bound with the first three entries
                  // (list bind name first, then reference id, then the list name) and the portion
                  // in place of the whole list.
                  foreach (var portion in QueryUtils.SplitInClause((IList<NumId>)query.Value[3]))
                  {
                     using (var rs = sentry.Db.SelectB(query.Key,
                        new object[] {
                     query.Value[0], query.Value[1], query.Value[2],
                     portion.ToList()
                        }))
                     {
                        while (rs.NextRow())
                        {
                           // Columns are read by position: the other track's id, then its
                           // ortholog_count.
                           results[rs.GetNumId(0)] = rs.GetInt32(1);
                        }
                     }
                  }
               }
            }

            return results;
         }
      }

      /// <summary>
      /// Builds the tree for annotation lines. Only map sets qualify that have an annotation track
      /// named in multi_map_tracks, belong to an organism in multi_map_organisms, and occur in an
      /// ortholog row. An empty list is returned when the ortholog table is missing.
      /// </summary>
      public IList<MapSetTreeNode> GetAnnotTreeHierarchy(ICollection<string> includedOrganismNames,
                                                 ICollection<string> includedTrackNames)
      {
         using (var sentry = OpenConnection(true))
         {
            if (!CanLoadOrthologs(sentry.Db))
            {
               return new List<MapSetTreeNode>();
            }
            // The joins produce one row per qualifying track, so TREE_QUERY_FORMAT's {1} slot
            // receives "distinct" to collapse map sets that have several.
            string topClause = @"join mk_map mp on mp.map_set_id = ms.map_set_id
join track tr on tr.map_id = mp.map_id
where tr.track_type = '" + TrackType.ANNOT_TRACK + @"'
and tr.track_name in (select track_name from multi_map_tracks)
and o.name in (select organism_name from multi_map_organisms)
and exists (select 1 from multi_map_ortholog where from_track_id = tr.track_id or to_track_id = tr.track_id) ";
            string sql = string.Format(TREE_QUERY_FORMAT, topClause, "distinct");
            using (var rs = sentry.Db.SelectB(sql))
            {
               return MapSetTreeDb.FormatTreeHierarchy(MapSetTreeDb.CreateTreeNodes(rs), true);
            }
         }
      }

      /// <summary>
      /// Returns null when the group table is missing; otherwise delegates to the static overload
      /// with the reference line's id, range and highlighted features.
      /// </summary>
      public ICollection<RelatedLineResult> LoadRelatedAnnotLines(VarietyLineKey referenceLine,
                                                                  ICollection<string> organismNames,
                                                                  ICollection<string> trackNames,
                                                                  IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null)
      {
         using (var sentry = OpenConnection(true))
         {
            if (!CanLoadAnnotGroups(sentry.Db))
            {
               return null;
            }
            return LoadRelatedAnnotLines(sentry.Db, referenceLine.LineId, mapRange, featuresInMapRange);
         }
      }

      #endregion Annot Relations

      #region Annot Connectors

      public ITrackRelationSet LoadAnnotLineConnectors(NumId fromLineId, VarietyLineKey toLine)
      {
         using (var sentry = OpenConnection(true))
         {
            return LoadAnnotLineConnectors(sentry.Db, fromLineId, toLine);
         }
      }

      /// <summary>
      /// Builds the relation set between two annotation tracks from the linked annotations. Null is
      /// returned when GetLinkedAnnotsForTracks gives no result or no linked list.
      /// </summary>
      private ITrackRelationSet LoadAnnotLineConnectors(QualaraDb db, NumId fromLineId, VarietyLineKey toLine)
      {
         var sqlResults = QualaraDbPlateDao.GetLinkedAnnotsForTracks(db, fromLineId, toLine.LineId);

         if (sqlResults?.LinkedAnnots == null)
         {
            return null;
         }

         bool fromToPairsInOrder;
         TrackRelationSet results;
         // The set is always keyed with the smaller track id first. Each pair is swapped together
         // with the track ids. Example: from 80 to 20 gives a set (20, 80) whose pairs are
         // (AnnotId2, AnnotId1).
         if (sqlResults.FromTrackId.Value <= sqlResults.ToTrackId.Value)
         {
            results = new TrackRelationSet(sqlResults.FromTrackId, sqlResults.ToTrackId);
            fromToPairsInOrder = false;
         }
         else
         {
            results = new TrackRelationSet(sqlResults.ToTrackId, sqlResults.FromTrackId);
            fromToPairsInOrder = true;
         }

         if (!fromToPairsInOrder)
         {
            results.Populate(sqlResults.LinkedAnnots.Select(al =>
               new RelatedFeaturePair(al.AnnotId1, al.AnnotId2)));
         }
         else
         {
            results.Populate(sqlResults.LinkedAnnots.Select(al =>
               new RelatedFeaturePair(al.AnnotId2, al.AnnotId1)));
         }

         return results;
      }

      /// <summary>
      /// Loads compressed connector blocks for line pairs. Stored LOB rows are tried first unless
      /// the config says only legacy data exists, and are returned directly when found or when
      /// legacy is not allowed. Otherwise pairs are recomputed from linked annotations, in parallel
      /// with a second LOB load when both kinds of pair exist. Pairs found by neither method are
      /// absent from the result.
      /// </summary>
      public ICollection<KeyValuePair<VarietyLinePair, CompressedTrackRelationSet>> LoadCompressedLineConnectors(
         ICollection<VarietyLinePair> linePairs, IMultiMapControllerConfig multiMapConfig, bool allowLegacy)
      {
         using (var sentry = OpenConnection(true))
         {
            ICollection<VarietyLinePair> legacyPairs;
            ICollection<VarietyLinePair> oldPairs;
            IDictionary<VarietyLinePair, CompressedTrackRelationSet> results;
            bool haveLegacyPairs;
            bool haveUpdatedPairs;

            // A null config counts as "new data may exist". The early return may hand back null,
            // when the ortholog table is missing, or a partial result that omits pairs with no
            // stored row.
            if (multiMapConfig == null || (!multiMapConfig.OnlyLegacyOrthologs && !multiMapConfig.OnlyLegacyOrthLobs))
            {
               var oldResults = LoadOldFormatLobConnectors(sentry.Db, linePairs);

               if ((oldResults != null && oldResults.Count > 0) || !allowLegacy)
                  return oldResults;
            }

            // Without the ortholog table, or with only legacy data, every pair is recomputed.
            if ((multiMapConfig != null && multiMapConfig.OnlyLegacyOrthologs) || !CanLoadOrthologs(sentry.Db))
            {
               legacyPairs = linePairs;
               oldPairs = null;
            }
            else
            {
               //filter by legacy flags
               var oldFormatPairs = new HashSet<VarietyLinePair>();
               var newFormatPairs = new HashSet<VarietyLinePair>();
               // Every pair goes into newFormatPairs; pairs with a legacy line are also added to
               // oldFormatPairs when allowLegacy is true. Those assigned to legacyPairs are
               // recomputed, and the rest (oldPairs) are read from stored LOBs.
               foreach (var pair in linePairs)
               {
                  if (allowLegacy && (pair.FromLine.IsLegacy || pair.ToLine.IsLegacy))
                  {
                     oldFormatPairs.Add(pair);
                  }

                  newFormatPairs.Add(pair);
               }

               legacyPairs = oldFormatPairs;
               oldPairs = newFormatPairs;
            }

            results = null;

            haveLegacyPairs = legacyPairs != null && legacyPairs.Count > 0;
            haveUpdatedPairs = oldPairs != null && oldPairs.Count > 0;

            if (haveLegacyPairs)
            {
               if (oldPairs == null || oldPairs.Count == 0)
               {
                  results = LoadLegacyCompressedLineConnectors(sentry.Db, legacyPairs);
               }
               else
               {
                  Task<IDictionary<VarietyLinePair, CompressedTrackRelationSet>>
                     legacyLoadTask = null;

                  var cancelSource = new CancellationTokenSource();

                  // The legacy recompute runs on its own connection so it can overlap the LOB load
                  // on the main connection.
                  legacyLoadTask = new Task<IDictionary<VarietyLinePair, CompressedTrackRelationSet>>(
                     (object o) =>
                     {
                        using (var conn = OpenConnection(true))
                        {
                           return LoadLegacyCompressedLineConnectors(
                              conn.Db, (ICollection<VarietyLinePair>)o);
                        }
                     }, legacyPairs, cancelSource.Token);

                  legacyLoadTask.Start();

                  results = LoadOldFormatLobConnectors(sentry.Db, oldPairs);
                  if (results == null)
                     results = new Dictionary<VarietyLinePair, CompressedTrackRelationSet>();

                  //while legacyLoadTask is still running merge results from both loads
                  var getNewCount = results.Where(kvp => kvp.Value.Count > 0).Count();
                  // The legacy result is awaited only when fewer pairs have a non-empty stored
                  // block than were requested. It then fills pairs that are missing or have a
                  // count of 0. Example: 5 pairs with 3 non-empty blocks wait for the recompute
                  // and take it for the other 2.
                  if (getNewCount < oldPairs.Count)
                  {
                     foreach (var kvp in legacyLoadTask.Result)
                     {
                        CompressedTrackRelationSet existing;
                        if (!results.TryGetValue(kvp.Key, out existing) || existing.Count == 0)
                        {
                           results[kvp.Key] = kvp.Value;
                        }
                     }
                  }
                  else
                  {
                     // The token is passed only to the Task constructor and the delegate never
                     // checks it. Cancelling therefore stops the task only if it has not begun
                     // running; a load already under way completes on its own connection and its
                     // result is never read.
                     cancelSource.Cancel();
                  }

                  cancelSource.Dispose();
               }
            }
            else if (haveUpdatedPairs)
            {
               results = LoadOldFormatLobConnectors(sentry.Db, oldPairs);
            }
            else
            {
               results = new Dictionary<VarietyLinePair, CompressedTrackRelationSet>();
            }

            return results;
         }
      }

      /// <summary>
      /// Reads stored old-format blocks for annotation-to-annotation pairs. It returns null without
      /// the ortholog table and an empty dictionary when no pair has two annotation tracks. Each
      /// query ORs up to 200 (from_track_id, to_track_id) tests, binding the smaller id as from.
      /// Example: the pair (90, 40) binds :f0 = 40 and :t0 = 90.
      /// </summary>
      private IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadOldFormatLobConnectors(QualaraDb db,
                                                                           ICollection<VarietyLinePair> pairsToLoad)
      {
         if (!CanLoadOrthologs(db))
         {
            return null;
         }

         // The lookup is keyed by the pair's own orientation; rows are matched back in both orders
         // below.
         var pairsLookup = new Dictionary<LoadOrthKey, VarietyLinePair>();
         foreach (VarietyLinePair pair in pairsToLoad)
         {
            pairsLookup[new LoadOrthKey(pair.FromLine.LineId, pair.ToLine.LineId)] = pair;
         }
         var results = new Dictionary<VarietyLinePair, CompressedTrackRelationSet>();

         List<object> parameterList = new List<object>();
         StringBuilder sb = new StringBuilder();
         foreach (var portion in pairsToLoad.Where(p =>
            p.FromLine.TrackType == TrackType.ANNOT_TRACK && p.ToLine.TrackType == TrackType.ANNOT_TRACK)
            .SplitSequence(200, true))
         {
            parameterList.Clear();
            sb.Clear();
            {

               int index = 0;
               foreach (var pair in portion)
               {
                  if (index > 0)
                  {
                     sb.Append(" or ");
                  }

                  sb.Append("(from_track_id = :f").Append(index);
                  sb.Append(" and to_track_id = :t").Append(index).Append(")");

                  NumId lowerId, higherId;
                  if (pair.FromLine.LineId < pair.ToLine.LineId)
                  {
                     lowerId = pair.FromLine.LineId;
                     higherId = pair.ToLine.LineId;
                  }
                  else
                  {
                     lowerId = pair.ToLine.LineId;
                     higherId = pair.FromLine.LineId;
                  }

                  parameterList.Add("f" + index);
                  parameterList.Add(lowerId);
                  parameterList.Add("t" + index);
                  parameterList.Add(higherId);
                  index++;
               }

               // When the table has meta columns, only rows with no from_map_set_id (the
               // per-track-pair format) are read. The OR list is wrapped in parentheses so the AND
               // applies to all of it.
               if (MultiMapOrthologTableHasNewColumns(db))
               {
                  const string ManualMetaClause = "from_map_set_id is null";

                  if (sb.Length > 0)
                  {
                     sb.Insert(0, ManualMetaClause + " and (");
                     sb.Append(")");
                  }
                  else
                  {
                     sb.Append(ManualMetaClause);
                  }
               }

               using (QualaraResultSet rs = db.SelectB(GetLobCommandOptions(db),
                  "select from_track_id, to_track_id, ortholog_count, compressed_block, hash_from, hash_to from multi_map_ortholog where " +
                  sb, parameterList.ToArray()))
               {
                  while (rs.NextRow())
                  {
                     CompressedTrackRelationSet loadItem = CreateOldFormatCompressedTrackRelationSet(rs);

                     VarietyLinePair pair;
                     // The row stores the smaller id first while the requested pair may be in
                     // either order, so both key orders are tried.
                     if (pairsLookup.TryGetValue(
                        new LoadOrthKey(loadItem.FromTrackId, loadItem.ToTrackId), out pair) ||
                        pairsLookup.TryGetValue(
                        new LoadOrthKey(loadItem.ToTrackId, loadItem.FromTrackId), out pair))
                     {
                        results.Add(pair, loadItem);
                     }
                  }
               }
            }
         }

         return results;
      }

      /// <summary>
      /// Maps a row with track ids, count, block and hashes; a null hash becomes -1.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static CompressedTrackRelationSet CreateOldFormatCompressedTrackRelationSet(QualaraResultSet rs)
      {
         return new CompressedTrackRelationSet
         {
            FromTrackId = rs.GetNumId("from_track_id"),
            ToTrackId = rs.GetNumId("to_track_id"),
            Count = rs.GetInt32("ortholog_count"),
            CompressedBlock = rs.GetBytes("compressed_block"),
            HashFrom = rs.GetInt64Nullable("hash_from") ?? -1L,
            HashTo = rs.GetInt64Nullable("hash_to") ?? -1L,
         };
      }

      /// <summary>
      /// Value key for an ordered pair of line ids; (a, b) and (b, a) are different keys.
      /// </summary>
      private struct LoadOrthKey : IEquatable<LoadOrthKey>
      {
         public readonly NumId FromLineId;
         public readonly NumId ToLineId;

         public LoadOrthKey(NumId fromLineId, NumId toLineId)
         {
            FromLineId = fromLineId;
            ToLineId = toLineId;
         }

         public bool Equals(LoadOrthKey other)
         {
            return FromLineId.Equals(other.FromLineId) && ToLineId.Equals(other.ToLineId);
         }

         public override bool Equals(object obj)
         {
            if (ReferenceEquals(null, obj)) return false;
            return obj is LoadOrthKey && Equals((LoadOrthKey)obj);
         }

         /// <summary>
         /// Combines the two hashes with the common multiply-by-397 and XOR pattern; unchecked lets
         /// the multiplication wrap instead of throwing.
         /// </summary>
         public override int GetHashCode()
         {
            unchecked
            {
               return (FromLineId.GetHashCode() * 397) ^ ToLineId.GetHashCode();
            }
         }
      }

      /// <summary>
      /// Recomputes each pair from linked annotations and compresses it, one database round trip
      /// per pair, keyed by the pair.
      /// </summary>
      private IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadLegacyCompressedLineConnectors(
         QualaraDb db, ICollection<VarietyLinePair> pairsToLoad)
      {
         var results = new Dictionary<VarietyLinePair, CompressedTrackRelationSet>();
         foreach (VarietyLinePair pair in pairsToLoad)
         {
            var loadItem = CompressedTrackRelationSet.Compress(
               LoadAnnotLineConnectors(db, pair.FromLine.LineId, pair.ToLine)
            );

            results.Add(pair, loadItem);
         }

         return results;
      }

      /// <summary>
      /// Counts connectors from a track to other tracks. Without allowLegacy and with the ortholog
      /// table, the stored counts are read for both directions at once, the second on its own
      /// connection in a task. Otherwise marker_relation is counted in both directions, matching
      /// annotations to tracks by track_id when gdna_annot has it and by genome and method
      /// otherwise.
      /// </summary>
      public ICollection<TrackConnectorCountInfo> CountAllAnnotTrackConnectors(
         NumId trackId, ICollection<NumId> mapSetIds, bool allowLegacy)
      {
         using (var sentry = OpenConnection(true))
         {
            var results = new List<TrackConnectorCountInfo>();
            if (!allowLegacy && CanLoadOrthologs(sentry.Db))
            {
               var legacyTask = Task.Factory.StartNew(() =>
               {
                  var legacyResults = new List<TrackConnectorCountInfo>();
                  using (var legacyConn = OpenConnection(true))
                  {
                     AppendOrthConnectorCounts(legacyResults, legacyConn.Db,
                                                "to_track_id", "from_track_id",
                                                trackId, mapSetIds);
                  }

                  return legacyResults;
               });

               AppendOrthConnectorCounts(results, sentry.Db,
                                          "from_track_id", "to_track_id",
                                          trackId, mapSetIds);

               // Result waits for the second direction and rethrows its failure as an
               // AggregateException.
               results.AddRange(legacyTask.Result);
            }
            else
            {
               if (QualaraDbHelper.ColumnsExist(sentry.Db, "GDNA_ANNOT", "TRACK_ID"))
               {
                  AppendMRTrackIdConnectorCounts(results, sentry.Db,
                                                  "from_annot_id", "to_annot_id",
                                                  trackId, mapSetIds);

                  AppendMRTrackIdConnectorCounts(results, sentry.Db,
                                                  "to_annot_id", "from_annot_id",
                                                  trackId, mapSetIds);
               }
               else
               {
                  AppendMRMethodConnectorCounts(results, sentry.Db, "f", "t",
                                                 trackId, mapSetIds);
                  AppendMRMethodConnectorCounts(results, sentry.Db, "t", "f",
                                                 trackId, mapSetIds);
               }
            }
            return results;
         }
      }

      /// <summary>
      /// f and t are alias prefixes choosing which side of marker_relation holds the reference.
      /// With ("f", "t"), ft.track_id is the reference and counts are grouped by tm and tt (the to
      /// side); with ("t", "f"), the roles swap. Only reciprocal best pairs (rank_no and
      /// rank_no_rev both 1) count.
      /// </summary>
      private void AppendMRMethodConnectorCounts(
         IList<TrackConnectorCountInfo> results, QualaraDb db,
         string f, string t, NumId trackId, ICollection<NumId> mapSetIds)
      {
         var fromClause =
            string.Format(
               @"select /*+ INDEX (FT TRACK_ID_PK) INDEX (TT TRACK_ID_PK) INDEX (FA GDNA_ANNOT_PK2) INDEX (FA GDNA_ANNOT_GD_IDX) INDEX (TA GDNA_ANNOT_PK2) INDEX (TA GDNA_ANNOT_GD_IDX) */ 
  {1}m.map_set_id, {1}m.map_id, {1}t.track_id, count(1) cnt 
from marker_relation mr
join gdna_annot fa on fa.annot_id = mr.from_annot_id
join gdna_annot ta on ta.annot_id = mr.to_annot_id
join mk_map fm on fm.genome_dna_id = fa.genome_dna_id 
join track ft on (ft.method = fa.method and ft.map_id = fm.map_id)
join mk_map tm on tm.genome_dna_id = ta.genome_dna_id 
join track tt on (tt.method = ta.method and tt.map_id = tm.map_id)
where {0}t.track_id = :trackId 
  and mr.rank_no = 1
  and mr.rank_no_rev = 1 ", f, t);

         if (mapSetIds != null)
         {
            fromClause += " and " + t + @"m.map_set_id in (:mid<list(numid)>)";
         }
         fromClause += " group by " + t + "m.map_set_id, " + t + "m.map_id, " + t + "t.track_id ";

         CollectTrackConnectorCounts(results, db, fromClause, trackId, mapSetIds);
      }

      /// <summary>
      /// {0} is the marker_relation column holding the reference track's annotations and {1} the
      /// column whose annotations are counted per track. Example: ("from_annot_id", "to_annot_id")
      /// counts relations leaving the track. The map-set filter applies to the counted side.
      /// </summary>
      private void AppendMRTrackIdConnectorCounts(
         IList<TrackConnectorCountInfo> results, QualaraDb db,
         string fromTrackId, string toTrackId, NumId trackId, ICollection<NumId> mapSetIds)
      {
         var fromClause =
            string.Format(
               @"select /*+ INDEX(FA GDNA_ANNOT_PK2) INDEX(TA GDNA_ANNOT_PK2) INDEX (T TRACK_ID_PK) */ 
   m.map_set_id, m.map_id, t.track_id, count(1) cnt 
from marker_relation mr
join gdna_annot ta on ta.annot_id = mr.{1}
join track t on t.track_id = ta.track_id
join mk_map m on m.map_id = t.map_id
where mr.{0} IN (select annot_id from gdna_annot where track_id = :trackId) 
  and mr.rank_no = 1
  and mr.rank_no_rev = 1 ", fromTrackId, toTrackId);

         if (mapSetIds != null)
         {
            fromClause += @" and m.map_set_id in (:mid<list(numid)>)";
         }
         fromClause += " group by m.map_set_id, m.map_id, t.track_id ";

         CollectTrackConnectorCounts(results, db, fromClause, trackId, mapSetIds);
      }

      /// <summary>
      /// Each ortholog row gives one result with its stored count; nothing is grouped, because a
      /// track pair has a single row. {0} is the column matched to the track and {1} the other
      /// side, reported as track_id.
      /// </summary>
      private void AppendOrthConnectorCounts(
         IList<TrackConnectorCountInfo> results, QualaraDb db,
         string fromTrackId, string toTrackId, NumId trackId,
         ICollection<NumId> mapSetIds)

      {
         var querySql =
                              string.Format(
                                 @"select /*+ first_rows */ m.map_set_id, m.map_id, o.{1} track_id, ortholog_count cnt
from multi_map_ortholog o
join track t on t.track_id = o.{1}
join mk_map m on m.map_id = t.map_id
where o.{0} = :trackId ", fromTrackId, toTrackId);

         if (mapSetIds != null)
         {
            querySql += " and m.map_set_id in (:mid<list(numid)>)";
         }

         CollectTrackConnectorCounts(results, db, querySql, trackId, mapSetIds);
      }
      #endregion Annot Connectors

      #region Shared Utility

      public ICollection<NumId> LoadFilteredAnnotFeatureIdsOnTrack(
         NumId referenceLineId, ICollection<IItemHighlight> featuresInMapRange,
         IntervalD mapRange)
      {
         using (var senty = OpenConnection(true))
         {
            return GetFilteredAnnotFeatureIdsOnTrack(senty.Db,
               referenceLineId, featuresInMapRange, mapRange);
         }
      }

      /// <summary>
      /// Unites annotation ids from the highlighted features and from the range; a HashSet drops
      /// ids found by both. With no features and no valid range, the set is empty.
      /// </summary>
      private static ICollection<NumId> GetFilteredAnnotFeatureIdsOnTrack(
         QualaraDb db, NumId referenceLineId, ICollection<IItemHighlight> featuresInMapRange,
         IntervalD mapRange)
      {
         ICollection<NumId> annotIds = new HashSet<NumId>();
         if (featuresInMapRange != null)
         {
            annotIds.AddRange(GetAnnotFeatureIdsFromCollection(db, featuresInMapRange));
         }

         if (mapRange != null && mapRange.IsValid)
         {
            annotIds.AddRange(GetAnnotFeatureIdsInMapRange(db, referenceLineId, mapRange));
         }

         return annotIds;
      }

      /// <summary>
      /// Resolves highlighted features to primary annotation ids of their groups. A group whose
      /// primary id is valid is taken directly. A group without one is looked up by group id. An
      /// annotation is looked up through its group, so annotations outside any group yield nothing.
      /// Items of other types, or without valid ids, are ignored.
      /// </summary>
      private static ICollection<NumId> GetAnnotFeatureIdsFromCollection(QualaraDb db,
         [NotNull] ICollection<IItemHighlight> features)
      {
         var results = new HashSet<NumId>();

         var lookupAnnotIds = new List<NumId>();
         var lookupGroupIds = new List<NumId>();
         foreach (var item in features)
         {
            AnnotInfo annotInfo = item as AnnotInfo;
            if (annotInfo != null)
            {
               if (annotInfo.AnnotId.IsValid)
               {
                  lookupAnnotIds.Add(annotInfo.AnnotId);
                  // continue keeps a resolved annotation from also being examined as a group item.
                  continue;
               }
            }

            AnnotGroupInfo groupInfo = item as AnnotGroupInfo;
            if (groupInfo != null)
            {
               if (groupInfo.PrimaryAnnotId.IsValid)
               {
                  results.Add(groupInfo.PrimaryAnnotId);
               }
               else if (groupInfo.GroupId.IsValid)
               {
                  lookupGroupIds.Add(groupInfo.GroupId);
               }
            }
         }

         if (lookupAnnotIds.Count > 0)
         {
            foreach (var annotIds in QueryUtils.SplitInClause(lookupAnnotIds))
            {
               using (var rs = db.SelectB(@"select distinct primary_annot_id from gdna_annot_group join gdna_annot using (group_id)
where annot_id in (:ids<list(numid)>)",
                  "ids", annotIds.CastList<NumId>()))
               {
                  while (rs.NextRow())
                  {
                     results.Add(rs.GetNumId(0));
                  }
               }
            }
         }
         if (lookupGroupIds.Count > 0)
         {
            foreach (var groupIds in QueryUtils.SplitInClause(lookupGroupIds))
            {
               using (var rs = db.SelectB(@"select distinct primary_annot_id from gdna_annot_group where group_id in (:ids<list(numid)>)",
                  "ids", groupIds.CastList<NumId>()))
               {
                  while (rs.NextRow())
                  {
                     results.Add(rs.GetNumId(0));
                  }
               }
            }
         }

         return results;
      }

      /// <summary>
      /// Returns the primary annotation ids of the groups on a track that overlap the range, each
      /// id once thanks to distinct.
      /// </summary>
      private static ICollection<NumId> GetAnnotFeatureIdsInMapRange(
         QualaraDb db, NumId referenceLineId, [NotNull] IntervalD mapRange)
      {
         // The interval test uses least/greatest, so reverse-strand groups compare correctly. The
         // range is zero-based as the view's and the stored positions one-based, so it is shifted
         // up by one.
         using (var rs = db.SelectB(
            @"select distinct annot_id
    from (select 
      primary_annot_id annot_id, 
      least(start_pos, end_pos) left_pos, 
      greatest(start_pos, end_pos) right_pos 
      from gdna_annot_group 
      where track_id = :trackId) 
    where (left_pos >= :leftEdge and left_pos <= :rightEdge) 
       or (right_pos >= :leftEdge and right_pos <= :rightEdge)
       or (left_pos <= :leftEdge and right_pos >= :rightEdge)",
            "trackId", referenceLineId,
            "leftEdge", mapRange.Left + 1,
            "rightEdge", mapRange.Right + 1))
         {
            var results = new List<NumId>();
            while (rs.NextRow())
            {
               results.Add(rs.GetNumId(0));
            }

            return results;
         }
      }
      #endregion ShareUtility

      #region New Format Related Lines
      
      /// <summary>
      /// Loads relation records of the new and old ortholog formats in one of three modes. Without
      /// both sides it loads from the from side; without track pairs it loads between the two
      /// map-set tracks; otherwise it loads per track pair. Arguments are cloned first because the
      /// chunk callbacks overwrite ToTrackIds, TrackPairs and ExcludeMultiMapOrthologIds.
      /// </summary>
      public ICollection<MultiMapRelationResult> LoadMapSetRelatedLines(MultiMapLoadRelationArguments args)
      {
         if (args == null)
         {
            throw new ArgumentNullException("args", "LoadMapSetRelatedLines: arguments object is not valid");
         }
         args = args.Clone();

         if (!args.HaveBothFromAndToParts)
         {
            // Chunk size is the bind budget (LOB_BATCH_COUNT, 500) minus the binds the other
            // filters use, never below 10. Example: a from track, 20 excluded ids, 3 map sets and
            // 2 track names leave 500 - 1 - 20 - 3 - 2 = 474 ids per chunk.
            var maxStackLoadCount = Math.Max(10, LOB_BATCH_COUNT - (args.FromTrackId.HasValue ? 1 : 0) -
               (args.ExcludeMultiMapOrthologIds?.Count ?? 0) - (args.ToMapSetIds?.Count ?? 0) -
               (args.ToOrganisms?.Count ?? 0) - (args.ToTrackNames?.Count ?? 0));
            return LoadResultsBySplittingArgumentCollection(args.ToTrackIds, maxStackLoadCount, (toTrackIdsSubCollection, excludeIds) =>
            {
               args.ToTrackIds = toTrackIdsSubCollection;
               // The growing set of ids already returned is merged into the exclusions, so later
               // chunks skip records earlier chunks produced.
               args.ExcludeMultiMapOrthologIds = ConcatCollections(args.ExcludeMultiMapOrthologIds, excludeIds);
               return LoadMultiMapRelationsFrom(args);
            });
         }

         if (args.TrackPairs == null || args.TrackPairs.Count == 0)
         {
            var maxStackLoadCount = Math.Max(10, LOB_BATCH_COUNT - (args.FromTrackId.HasValue ? 1 : 0) -
               (args.ExcludeMultiMapOrthologIds?.Count ?? 0));
            return LoadResultsBySplittingArgumentCollection(args.ToTrackIds, maxStackLoadCount, (toTrackIdsSubCollection, excludeIds) =>
            {
               args.ToTrackIds = toTrackIdsSubCollection;
               args.ExcludeMultiMapOrthologIds = ConcatCollections(args.ExcludeMultiMapOrthologIds, excludeIds);
               return LoadMapSetRelatedLinesFromTo(args);
            });
         }

         // Each pair binds two ids, so the remaining budget is halved; 20 exclusions give (500 -
         // 20) / 2 = 240 pairs per chunk.
         var maxStackLoadCountForTrackPairs = Math.Max(10, (LOB_BATCH_COUNT - (args.ExcludeMultiMapOrthologIds?.Count ?? 0)) / 2);
         return LoadResultsBySplittingArgumentCollection(args.TrackPairs, maxStackLoadCountForTrackPairs, (pairsSubCollection, excludeIds) =>
         {
            args.TrackPairs = pairsSubCollection;
            args.ExcludeMultiMapOrthologIds = ConcatCollections(args.ExcludeMultiMapOrthologIds, excludeIds);
            return LoadMapSetRelatedLinesForPairs(args);
         });
      }

      /// <summary>
      /// Loads relation records touching the track of one annotation, without track or map-set
      /// metadata. New-format rows match when one side has the annotation's map set and track name
      /// and its track id range contains the track. Old-format rows match when either side's track
      /// id equals it.
      /// </summary>
      public ICollection<MultiMapRelationResult> LoadMapSetRelatedLines(NumId annotId)
      {
         var parameterList = new List<object> { "annotId", annotId };

         const bool EXPAND_NEW_FROM_TRACK = true;
         const bool EXPAND_NEW_TO_TRACK = true;

         var sqlArgs = new LoadMultiMapOrthologRecordSqlArguments { Parameters = parameterList };

         // A new-format row covers a range of track ids: from_track_id is the smallest and
         // from_track_id_max the largest. Example: 100..120 contains track 110.
         string fromNewClause =
            "from_map_set_id = gamp.map_set_id AND from_track_name = gat.track_name AND "
               + (EXPAND_NEW_FROM_TRACK ? "from_track_id <= gat.track_id AND from_track_id_max >= gat.track_id"
                  : "from_track_id = gat.track_id");

         string toNewClause =
            "to_map_set_id = gamp.map_set_id AND to_track_name = gat.track_name AND "
               + (EXPAND_NEW_TO_TRACK ? "to_track_id <= gat.track_id AND to_track_id_max >= gat.track_id"
                  : "to_track_id = gat.track_id");

         string fromOldClause = "from_track_id = gat.track_id";
         string toOldClause = "to_track_id = gat.track_id";

         // Joins the annotation to its track and map so the conditions can refer to gat and gamp;
         // the text is inserted into both the new and the old SELECT.
         sqlArgs.ExtraJoin =
            "join gdna_annot ga on(ga.annot_id=:annotId)"
               + " join track gat on(gat.track_id=ga.track_id)"
               + " join mk_map gamp on(gamp.map_id=gat.map_id)";

         sqlArgs.NewRecordConditions = "((" + fromNewClause + ") OR (" + toNewClause + "))";
         sqlArgs.OldRecordConditions = "((" + fromOldClause + ") OR (" + toOldClause + "))";

         return LoadMultiMapRelationsWithArguments(sqlArgs, new MultiMapLoadRelationArguments());
      }

      /// <summary>
      /// Runs loadChunk once when the collection is null or small enough, passing null exclusions.
      /// Otherwise it runs one call per slice and keeps the first result seen for each ortholog id.
      /// The same resultIds set, growing as results arrive, is passed to every later chunk as extra
      /// exclusions.
      /// </summary>
      private static ICollection<MultiMapRelationResult> LoadResultsBySplittingArgumentCollection<TItem>(
         ICollection<TItem> bigCollection, int maxInClause,
         Func<ICollection<TItem>, ICollection<NumId>,
            IDictionary<NumId, MultiMapRelationResult>> loadChunk)
      {
         if ((bigCollection?.Count ?? 0) <= maxInClause)
            return loadChunk(bigCollection, null).Values;
         var allResults = new Dictionary<NumId, MultiMapRelationResult>();
         var resultIds = new HashSet<NumId>();
         foreach (var toTrackIdPortion in bigCollection.SplitSequence(maxInClause, true))
         {
            foreach (var chunkResult in loadChunk(toTrackIdPortion.CastList<TItem>(), resultIds))
            {
               if (!allResults.ContainsKey(chunkResult.Key))
               {
                  allResults.Add(chunkResult.Key, chunkResult.Value);
                  resultIds.Add(chunkResult.Key);
               }
            }
         }
         return allResults.Values;
      }

      /// <summary>
      /// Loads records on the from side's map set and track name. New-format rows may hold that
      /// track on either side, so two condition strings are ORed into NewRecordConditions:
      /// newRecordConditions for the from side and oldRecordConditions for the to side.
      /// oldFieldLimiting and newFieldLimiting do the same for old-format rows by exact track id or
      /// through the track and map joins.
      /// </summary>
      private IDictionary<NumId, MultiMapRelationResult> LoadMultiMapRelationsFrom(
         MultiMapLoadRelationArguments args)
      {
         var parameters = new List<object>
         {
            "mapSetId", args.FromMapSetTrack.MapSetId,
            "trackName", args.FromMapSetTrack.TrackName
         };

         const bool EXPAND_NEW_TO = true;
         const bool EXPAND_NEW_FROM = true;

         var sqlArgs = new LoadMultiMapOrthologRecordSqlArguments { Parameters = parameters };

         var newRecordConditions = "FROM_MAP_SET_ID=:mapSetId AND FROM_TRACK_NAME=:trackName";
         var oldRecordConditions = "TO_MAP_SET_ID=:mapSetId and TO_TRACK_NAME=:trackName";

         string oldFieldLimiting;
         string newFieldLimiting;

         // With a from track id, new-format rows must contain it in the matching side's id range,
         // and old-format rows must have it exactly.
         if (args.FromTrackId != null)
         {
            parameters.Add("ft");
            parameters.Add(args.FromTrackId.Value);

            newRecordConditions += " and " + (EXPAND_NEW_TO ? "from_track_id <= :ft AND from_track_id_max >= :ft" : "from_track_id = :ft");
            oldRecordConditions += " and " + (EXPAND_NEW_FROM ? "to_track_id <= :ft AND to_track_id_max >= :ft" : "to_track_id = :ft");

            oldFieldLimiting = "from_track_id = :ft";
            newFieldLimiting = "to_track_id = :ft";
         }
         else
         {
            // Without a from track id, old-format rows are matched by map set and track name
            // through the mp_ and t_ joins, which the old SELECT always includes.
            oldFieldLimiting = "mp_from.map_set_id=:mapSetId AND t_from.track_name=:trackName";
            newFieldLimiting = "mp_to.map_set_id=:mapSetId AND t_to.track_name=:trackName";

            sqlArgs.NeedMapSetIdFiltering = sqlArgs.NeedTrackFiltering = true;
         }

         // Target tracks override the map-set, organism and track-name filters, which apply only
         // when no target track ids are given. Each target binds one :ttN used by both forms; in
         // new-format rows it must lie in the other side's id range.
         if (args.ToTrackIds?.Count > 0)
         {
            var newTracksRecordConditions = new List<String>();
            var oldTracksRecordConditions = new List<String>();
            var tracksList = new List<String>();
            var i = 0;
            foreach (var toTrackId in args.ToTrackIds)
            {
               //track expansion param limiting.
               newTracksRecordConditions.Add(string.Format(
                  EXPAND_NEW_TO
                     ? "(to_track_id <= :tt{0} AND to_track_id_max >= :tt{1})"
                     : "to_track_id = :tt{0}", i, i));

               oldTracksRecordConditions.Add(string.Format(
                  EXPAND_NEW_FROM
                     ? "(from_track_id <= :tt{0} AND from_track_id_max >= :tt{1})"
                     : "from_track_id = :tt{0}", i, i));

               tracksList.Add(string.Format(":tt{0}", i));

               parameters.Add("tt" + i);
               parameters.Add(toTrackId);
               i++;
            }

            newRecordConditions += " AND (" + string.Join(" OR ", newTracksRecordConditions) + ")";
            oldRecordConditions += " AND (" + string.Join(" OR ", oldTracksRecordConditions) + ")";

            oldFieldLimiting += " AND to_track_id in (" + string.Join(",", tracksList) + ")";
            newFieldLimiting += " AND from_track_id in (" + string.Join(",", tracksList) + ")";
         }
         else
         {
            if (args.ToMapSetIds?.Count > 0)
            {
               var list = new List<String>();
               var i = 0;
               foreach (var id in args.ToMapSetIds)
               {
                  list.Add(string.Format(":toMs{0}", i));
                  parameters.Add("toMs" + i);
                  parameters.Add(id);
                  i++;
               }

               var organisms = "(" + string.Join(",", list) + ")";
               newRecordConditions += " AND TO_MAP_SET_ID in " + organisms;
               oldRecordConditions += " AND FROM_MAP_SET_ID in " + organisms;

               oldFieldLimiting += " AND mp_to.map_set_id in " + organisms;
               newFieldLimiting += " AND mp_from.map_set_id in " + organisms;

               sqlArgs.NeedMapSetIdFiltering = true;
            }

            // Organism filters refer to o_from and o_to, so NeedOrganismFiltering is set to keep
            // the organism and map-set joins when metadata is not loaded.
            if (args.ToOrganisms?.Count > 0)
            {
               var list = new List<String>();
               var i = 0;
               foreach (var toOrganism in args.ToOrganisms)
               {
                  list.Add(string.Format(":toOrg{0}", i));
                  parameters.Add("toOrg" + i);
                  parameters.Add(toOrganism);
                  i++;
               }

               var organisms = "(" + string.Join(",", list) + ")";
               newRecordConditions += " AND o_to.name in " + organisms;
               oldRecordConditions += " AND o_from.name in " + organisms;

               oldFieldLimiting += " AND o_to.name in " + organisms;
               newFieldLimiting += " AND o_from.name in " + organisms;

               sqlArgs.NeedOrganismFiltering = true;
            }

            if (args.ToTrackNames?.Count > 0)
            {
               var list = new List<String>();
               var i = 0;
               foreach (var toTrackName in args.ToTrackNames)
               {
                  list.Add(string.Format(":ttName{0}", i));
                  parameters.Add("ttName" + i);
                  parameters.Add(toTrackName);
                  i++;
               }

               var organisms = "(" + string.Join(",", list) + ")";
               newRecordConditions += " AND TO_TRACK_NAME in " + organisms;
               oldRecordConditions += " AND FROM_TRACK_NAME in " + organisms;

               oldFieldLimiting += " AND t_to.track_name in " + organisms;
               newFieldLimiting += " AND t_from.track_name in " + organisms;

               sqlArgs.NeedTrackFiltering = true;
            }
         }

         // New-format rows use the two range-based strings and old-format rows the two exact-id
         // strings. Results are keyed by ortholog id.
         sqlArgs.NewRecordConditions = "((" + newRecordConditions + ") OR (" + oldRecordConditions + "))";
         sqlArgs.OldRecordConditions = "((" + oldFieldLimiting + ") OR (" + newFieldLimiting + "))";

         var multiMapOrthologResults = LoadMultiMapRelationsWithArguments(sqlArgs, args);
         return multiMapOrthologResults.ToDictionary(x => x.Key.MultiMapOrthologId, x => x);
      }

      /// <summary>
      /// Loads records between two specific map-set tracks. New-format rows are matched with the
      /// key's From and To in the key's orientation. fromToPairsReversed records whether the key's
      /// From is the caller's from track, and decides which id-range columns the optional track
      /// filters are tested against.
      /// </summary>
      private IDictionary<NumId, MultiMapRelationResult> LoadMapSetRelatedLinesFromTo(
         MultiMapLoadRelationArguments args)
      {
         var highestMapSetIdFromTo = new MapSetTrackToMapSetTrackKey(
            args.FromMapSetTrack, args.ToMapSetTrack);
         var fromToPairsReversed = highestMapSetIdFromTo.From.Equals(args.FromMapSetTrack);

         var parameters = new List<object>
         {
            "fromMs", highestMapSetIdFromTo.From.MapSetId,
            "fromTName", highestMapSetIdFromTo.From.TrackName,
            "toMs", highestMapSetIdFromTo.To.MapSetId,
            "toTName", highestMapSetIdFromTo.To.TrackName
         };

         const bool EXPAND_NEW_FROM_TRACK = true;
         const bool EXPAND_NEW_TO_TRACK = true;

         var sqlArgs = new LoadMultiMapOrthologRecordSqlArguments { Parameters = parameters };

         var newRecordConditions =
            "FROM_MAP_SET_ID=:fromMs AND FROM_TRACK_NAME=:fromTName" +
               " AND TO_MAP_SET_ID=:toMs AND TO_TRACK_NAME=:toTName";

         bool haveFilterTrackFrom = args.FromTrackId != null;
         bool haveFilterTrackTo = args.ToTrackIds != null && args.ToTrackIds.Count > 0;

         String ftParam = null;
         const string ftName = "ft";

         string tracks = "";

         if (haveFilterTrackFrom)
         {
            ftParam = ":" + ftName;
            parameters.Add(ftName);
            parameters.Add(args.FromTrackId.Value);

            // When the key's From is the caller's from track, the from track id is tested against
            // the from_track_id range, otherwise against the to range.
            if (fromToPairsReversed)
            {
               newRecordConditions +=
                  " AND " + (EXPAND_NEW_FROM_TRACK
                     ? "from_track_id <= " + ftParam + " AND from_track_id_max >= " + ftParam
                     : "from_track_id = " + ftParam);
            }
            else
            {
               newRecordConditions +=
                  " AND " + (EXPAND_NEW_TO_TRACK
                     ? "to_track_id <= " + ftParam + " AND to_track_id_max >= " + ftParam
                     : "to_track_id = " + ftParam);
            }
         }

         if (haveFilterTrackTo)
         {
            //track expansion param limiting.
            List<string> trackFilterClauses = new List<string>();
            List<string> paramList = new List<string>();
            var index = 0;
            foreach (var toTrackId in args.ToTrackIds)
            {
               if (fromToPairsReversed)
               {
                  trackFilterClauses.Add(string.Format(
                     EXPAND_NEW_TO_TRACK
                        ? "(to_track_id <= :tt{0} AND to_track_id_max >= :tt{1})"
                        : "to_track_id = :tt{0}", index, index));
               }
               else
               {
                  trackFilterClauses.Add(string.Format(
                     EXPAND_NEW_FROM_TRACK
                        ? "(from_track_id <= :tt{0} AND from_track_id_max >= :tt{1})"
                        : "from_track_id = :tt{0}", index, index));
               }

               paramList.Add(string.Format(":tt{0}", index));

               parameters.Add("tt" + index);
               parameters.Add(toTrackId);
               index++;
            }

            newRecordConditions += " AND (" + string.Join(" OR ", trackFilterClauses) + ")";
            tracks = string.Join(",", paramList);
         }

         String oldRecordConditions;
         // With both filters, old-format rows are matched by exact ids in either orientation, with
         // no map-set or name test.
         if (haveFilterTrackFrom && haveFilterTrackTo)
         {
            //Single direction, single track from to track both exist,
            //track should hit all mapsets here, no need for mapset filtering condition
            oldRecordConditions =
               "((from_track_id=" + ftParam + " AND to_track_id in (" + tracks + "))" +
                  " OR (to_track_id=" + ftParam + " AND from_track_id in (" + tracks + ")))";
         }
         else
         {
            sqlArgs.NeedMapSetIdFiltering = true;
            sqlArgs.NeedTrackFiltering = true;
            // When the key holds the two given tracks in either order, both ternaries resolve to
            // the map set and track name of args.ToMapSetTrack, the side opposite the fixed from
            // track id.
            if (haveFilterTrackFrom)
            {
               var fromMs = fromToPairsReversed ? ":toMs" : ":fromMs";
               var fromTName = fromToPairsReversed ? ":toTName" : ":fromTName";

               oldRecordConditions =
                  "((from_track_id=" + ftParam + " AND mp_to.map_set_id=" + fromMs + " AND t_to.track_name=" + fromTName + ")" +
                     " OR (mp_from.map_set_id=" + fromMs + " AND t_from.track_name=" + fromTName + " AND to_track_id=" + ftParam + "))";
            }
            else if (haveFilterTrackTo)
            {
               // Mirror of the case above: the ternaries resolve to args.FromMapSetTrack, the side
               // opposite the target track ids.
               var toMs = fromToPairsReversed ? ":fromMs" : ":toMs";
               var toTName = fromToPairsReversed ? ":fromTName" : ":toTName";

               oldRecordConditions =
                  "((mp_from.map_set_id=" + toMs + " AND t_from.track_name=" + toTName + " AND to_track_id in (" + tracks + ")) OR" +
                     " (from_track_id in (" + tracks + ") AND mp_to.map_set_id=" + toMs + " AND t_to.track_name=" + toTName + "))";
            }
            else //neither track filter
            {
               oldRecordConditions =
                  "((mp_from.map_set_id=:fromMs AND t_from.track_name=:fromTName AND mp_to.map_set_id=:toMs AND t_to.track_name=:toTName) OR" +
                     " (mp_to.map_set_id=:fromMs AND t_to.track_name=:fromTName AND mp_from.map_set_id=:toMs AND t_from.track_name=:toTName))";
            }
         }

         sqlArgs.NewRecordConditions = newRecordConditions;
         sqlArgs.OldRecordConditions = oldRecordConditions;

         var ret = LoadMultiMapRelationsWithArguments(sqlArgs, args);
         return ret.ToDictionary(x => x.Key.MultiMapOrthologId, x => x);
      }

      /// <summary>
      /// Loads records for explicit track pairs between two map-set tracks. Pairs are first flipped
      /// to the key's orientation. New-format rows must contain both ids in their id ranges, while
      /// old-format rows must match the pair exactly with the smaller id stored as from.
      /// </summary>
      private IDictionary<NumId, MultiMapRelationResult> LoadMapSetRelatedLinesForPairs(
         MultiMapLoadRelationArguments args)
      {
         var highestMapSetIdFromTo = new MapSetTrackToMapSetTrackKey(
            args.FromMapSetTrack, args.ToMapSetTrack);
         // When the key's From is the caller's to track, every pair is flipped so FromTrackId
         // belongs to the key's From side.
         var pairsReversed = highestMapSetIdFromTo.From.Equals(args.ToMapSetTrack);

         var filterPairs = args.TrackPairs;
         if (pairsReversed)
         {
            filterPairs = filterPairs
               .Select(p => new TrackRelationKey(p.ToTrackId, p.FromTrackId))
               .ToList();
         }

         var parameters = new List<object>
         {
            "fromMs", highestMapSetIdFromTo.From.MapSetId,
            "fromTName", highestMapSetIdFromTo.From.TrackName,
            "toMs", highestMapSetIdFromTo.To.MapSetId,
            "toTName", highestMapSetIdFromTo.To.TrackName
         };

         var newRecordConditions =
            @"(FROM_MAP_SET_ID=:fromMs AND FROM_TRACK_NAME=:fromTName AND
TO_MAP_SET_ID=:toMs AND TO_TRACK_NAME=:toTName AND ";

         List<string> trackFilterClauses = new List<string>();
         List<string> pairFilterList = new List<string>();

         var index = 0;
         foreach (var pair in filterPairs)
         {
            //track expansion param limiting.
            trackFilterClauses.Add(string.Format(
               @"(from_track_id <= :ft{0} AND from_track_id_max >= :ft{1} AND" +
                  @" to_track_id <= :tt{0} AND to_track_id_max >= :tt{1})", index, index));

            //track ID orientation lookup
            if (pair.FromTrackId < pair.ToTrackId)
            {
               // Example: pair (ft 70, tt 40) produces from_track_id = :tt0 and to_track_id =
               // :ft0, matching a row stored from 40 to 70.
               pairFilterList.Add(string.Format("(from_track_id = :ft{0} AND to_track_id = :tt{1})", index, index));
            }
            else
            {
               pairFilterList.Add(string.Format("(from_track_id = :tt{0} AND to_track_id = :ft{1})", index, index));
            }

            parameters.Add("ft" + index);
            parameters.Add(pair.FromTrackId);
            parameters.Add("tt" + index);
            parameters.Add(pair.ToTrackId);

            index++;
         }

         // Closes both the OR list and the parenthesis opened at the start of newRecordConditions.
         newRecordConditions += "(" + string.Join(" OR ", trackFilterClauses) + "))";

         var oldRecordConditions = "(" + string.Join(" OR ", pairFilterList) + ")";

         var sqlArgs = new LoadMultiMapOrthologRecordSqlArguments
         {
            Parameters = parameters,
            NewRecordConditions = newRecordConditions,
            OldRecordConditions = oldRecordConditions
         };

         var multiMapOrthologResults = LoadMultiMapRelationsWithArguments(sqlArgs, args);
         return multiMapOrthologResults.ToDictionary(x => x.Key.MultiMapOrthologId, x => x);
      }

      /// <summary>
      /// Runs the combined relation query. One SELECT reads new-format rows (from_map_set_id not
      /// null) with their meta columns. The other reads old-format rows and fills the same columns
      /// from joins: map sets from maps, track names from tracks, the max ids equal to the min ids,
      /// and meta_block null. Both share column order, so union all lines them up, and each row
      /// becomes a MultiMapRelationResult. An empty list is returned when the ortholog table is
      /// missing.
      /// </summary>
      private ICollection<MultiMapRelationResult> LoadMultiMapRelationsWithArguments(
         LoadMultiMapOrthologRecordSqlArguments sqlArgs, MultiMapLoadRelationArguments args)
      {
         using (var sentry = OpenConnection(true))
         {
            // With SlowLobFix the work runs inside a transaction that is rolled back at the end;
            // nothing is written, so the rollback only ends it.
            if (sentry.Db.SlowLobFix)
            {
               sentry.Db.BeginTransaction();
            }

            if (!CanLoadOrthologs(sentry.Db))
            {
               return new List<MultiMapRelationResult>();
            }

            // Batch blob loading replaces reading LOB columns in the main query when the
            // connection supports it.
            bool canLoadMetaBlocks =
               sentry.Db.SlowLobFix && sentry.Db.CommandHelper.CanSelectBatchBlobs;

            var newTableHasMetaFields = MultiMapOrthologTableHasNewColumns(sentry.Db);

            var newRecordColumnsOrdered = new List<string>
            {
               "multi_map_ortholog_id",
               "from_track_id",
               "to_track_id",
               "ortholog_count",
               "analysis",
               "hash_from",
               "hash_to",
            };

            var metaColumnsOrdered = new List<string>
            {
               "mmo.from_map_set_id",
               "mmo.to_map_set_id",
               "mmo.from_track_name",
               "mmo.to_track_name",
               "mmo.from_track_id_max",
               "mmo.to_track_id_max",
               "mmo.meta_block",
            };
            // Placeholders must stay in the same order as metaColumnsOrdered, since union all
            // matches columns by position.
            var oldRecordColumnsForNewTableColumnPlaceholder = new List<string>
            {
               "mp_from.map_set_id from_map_set_id",
               "mp_to.map_set_id to_map_set_id",
               "t_from.track_name from_track_name",
               "t_to.track_name to_track_name",
               "mmo.from_track_id from_track_id_max",
               "mmo.to_track_id to_track_id_max",
               "null meta_block",
            };

            // compressed_block is selected inline only when pairs are wanted and blobs are not
            // loaded later in batches.
            if (!args.SkipLoadingPairs && !canLoadMetaBlocks)
            {
               newRecordColumnsOrdered.Add("mmo.compressed_block");
            }

            if (args.LoadTrackAndMapsetMetaData)
            {
               newRecordColumnsOrdered.AddRange(new[]
               {
                  "ms_from.display_name from_ms_name",
                  "ms_from.distance_unit from_ms_distance_unit",
                  "ms_from.accession_no from_ms_accession",
                  "ms_to.display_name to_ms_name",
                  "ms_to.distance_unit to_ms_distance_unit",
                  "ms_to.accession_no to_ms_accession",

                  "o_from.id from_organism_id",
                  "o_from.name from_organism_name",
                  "o_to.id to_organism_id",
                  "o_to.name to_organism_name",

                  "mp_from.map_id from_map_id",
                  "mp_from.map_name from_map_name",
                  "mp_from.order_no from_map_order_no",
                  "mp_from.start_pos from_map_start",
                  "(mp_from.end_pos - mp_from.start_pos) from_map_len",

                  "t_from.track_type from_track_type",
                  "(SELECT COUNT (0) FROM gdna_annot_group where track_id = from_track_id) from_track_feature_count",

                  "mp_to.map_id to_map_id",
                  "mp_to.map_name to_map_name",
                  "mp_to.order_no to_map_order_no",
                  "mp_to.start_pos to_map_start",
                  "(mp_to.end_pos - mp_to.start_pos) to_map_len",

                  "t_to.track_type to_track_type",
                  "(SELECT COUNT (0) FROM gdna_annot_group where track_id = to_track_id) to_track_feature_count"
               });
            }

            // Hash filters apply only to old-format rows; 0 and -1 both mean "no hash". A row
            // passes if either stored hash shares a bit with the given one.
            if (args.FromFeatureIdHash != 0L && args.FromFeatureIdHash != -1L)
            {
               sqlArgs.Parameters.Add("fromHash");
               sqlArgs.Parameters.Add(args.FromFeatureIdHash);

               sqlArgs.OldRecordConditions += " and (bitand(mmo.hash_from, :fromHash) <> 0 or bitand(mmo.hash_to, :fromHash) <> 0)";
            }

            if (args.ToFeatureIdHash != 0L && args.ToFeatureIdHash != -1L)
            {
               sqlArgs.Parameters.Add("toHash");
               sqlArgs.Parameters.Add(args.ToFeatureIdHash);

               sqlArgs.OldRecordConditions += " and (bitand(mmo.hash_from, :toHash) <> 0 or bitand(mmo.hash_to, :toHash) <> 0)";
            }

            var appliedLimit = false;
            var exList = args.ExcludeMultiMapOrthologIds;
            if (exList != null && exList.Count > 0)
            {
               const int reservedIds = LOB_BATCH_COUNT;

               // Parameters alternates names and values, so half its count is the number of binds
               // already used. Example: 12 entries are 6 binds, leaving 494 exclusions bindable.
               // Any beyond that are dropped from the SQL and filtered after reading
               // (appliedLimit). A negative allowance makes Take return nothing, so every
               // exclusion is then filtered after reading.
               var parameterAvailableLimit = reservedIds - sqlArgs.Parameters.Count / 2;
               appliedLimit = exList.Count > parameterAvailableLimit;

               var clauseList = new List<string>();

               var index = 0;
               foreach (var id in exList.Take(parameterAvailableLimit))
               {
                  clauseList.Add($"(mmo.multi_map_ortholog_id != :ex{index})");

                  sqlArgs.Parameters.Add("ex" + index);
                  sqlArgs.Parameters.Add(id);

                  index++;
               }

               if (clauseList.Count > 0)
               {
                  var extraClause = " AND (" + string.Join(" AND ", clauseList) + ")";

                  sqlArgs.NewRecordConditions += extraClause;

                  sqlArgs.OldRecordConditions += extraClause;
               }
            }

            string newRecordJoinClause =
               "join track t_from on(t_from.track_id=mmo.from_track_id)" +
                  " join track t_to on(t_to.track_id=mmo.to_track_id)";
            string oldRecordJoinClause =
               "join mk_map mp_from on(mp_from.map_id=t_from.map_id)" +
                  " join mk_map mp_to on(mp_to.map_id=t_to.map_id)";
            string metaJoinClause =
               "join map_set ms_from on(ms_from.map_set_id=mmo.from_map_set_id)" +
                  " join map_set ms_to on(ms_to.map_set_id= mmo.to_map_set_id)";
            string organismJoinClause =
               "join organism o_from on(o_from.id=ms_from.organism_id)" +
                  " join organism o_to on(o_to.id=ms_to.organism_id)";

            // Copies taken before blanking: the old SELECT always needs the track and map joins,
            // because its placeholder columns and conditions use t_ and mp_ aliases.
            var nJoin = newRecordJoinClause;
            var oJoin = oldRecordJoinClause;
            var oMJoin =
               "join map_set ms_from on(ms_from.map_set_id = mp_from.map_set_id)" +
                  " join map_set ms_to on(ms_to.map_set_id = mp_to.map_set_id)";
            var oOJoin = organismJoinClause;

            // Without metadata the new SELECT skips the track and map joins. The map-set and
            // organism joins are also skipped in both SELECTs unless organism filtering needs
            // them.
            if (!args.LoadTrackAndMapsetMetaData)
            {
               newRecordJoinClause = oldRecordJoinClause = "";

               if (!sqlArgs.NeedOrganismFiltering)
               {
                  organismJoinClause = oOJoin = metaJoinClause = oMJoin = "";
               }
            }

            // When the table has meta columns, the old SELECT keeps only rows whose meta columns
            // are all null, so no row is returned by both SELECTs.
            var toHashWhereClause = newTableHasMetaFields ? "(mmo.from_map_set_id is null AND mmo.from_track_name is null AND mmo.to_map_set_id is null AND mmo.to_track_name is null) AND " : "";

            Dictionary<NumId, MultiMapRelationResult> tempResultKeyMap = null;
            // The LOB column is dropped and meta_block becomes a 1-or-null flag, so
            // CreateRelationPackFromResult can tell the row format without reading a LOB; blobs
            // are fetched afterwards by id.
            if (canLoadMetaBlocks)
            {
               newRecordColumnsOrdered.RemoveWhere(c => c.Contains("compressed_block"));

               int metaBlockIndex = metaColumnsOrdered.IndexOf("mmo.meta_block");
               if (metaBlockIndex >= 0)
               {
                  metaColumnsOrdered[metaBlockIndex] = "(case when mmo.meta_block is not null then 1 else null end) meta_block";
               }

               tempResultKeyMap = new Dictionary<NumId, MultiMapRelationResult>();
            }

            var selectSqlNew = "SELECT " + string.Join(",", newRecordColumnsOrdered.Concat(metaColumnsOrdered))
               + "\r\nFROM multi_map_ortholog mmo\r\n" + sqlArgs.ExtraJoin
               + "\r\n" + newRecordJoinClause + "\r\n" + oldRecordJoinClause + "\r\n" + metaJoinClause + "\r\n" + organismJoinClause
               + "\r\nWHERE mmo.from_map_set_id is not null AND "
               + sqlArgs.NewRecordConditions;

            var selectSqlOld = "SELECT " + string.Join(",", newRecordColumnsOrdered.Concat(oldRecordColumnsForNewTableColumnPlaceholder))
               + "\r\nFROM multi_map_ortholog mmo\r\n" + sqlArgs.ExtraJoin
               + "\r\n" + nJoin + "\r\n" + oJoin + "\r\n" + oMJoin + "\r\n" + oOJoin
               + "\r\nWHERE " + toHashWhereClause + " " + sqlArgs.OldRecordConditions;
            
            var queryBuilder = new StringBuilder();
            // OnlyNewLobs omits old-format rows, and a table without meta columns omits the new
            // SELECT.
            if (!args.OnlyNewLobs)
            {
               queryBuilder.Append(selectSqlOld);
            }
            if (newTableHasMetaFields)
            {
               if (queryBuilder.Length > 0)
               {
                  queryBuilder.Append("\n union all \n");
               }
               queryBuilder.Append(selectSqlNew);
            }

            var results = new List<MultiMapRelationResult>();
            using (var rs = sentry.Db.SelectB(GetLobCommandOptions(sentry.Db),
               queryBuilder.ToString(), sqlArgs.Parameters.ToArray()))
            {
               while (rs.NextRow())
               {
                  var lookupId = rs.GetNumId("multi_map_ortholog_id");
                  // Only exclusions that did not fit into the bind budget need this check; the
                  // rest were removed in SQL.
                  if (appliedLimit && exList.Contains(lookupId))
                  {
                     continue;
                  }

                  var relationResult = CreateRelationPackFromResult(
                     rs, args.SkipLoadingPairs, args.LoadTrackAndMapsetMetaData,
                     loadLobs: !canLoadMetaBlocks);

                  results.Add(relationResult);

                  if (canLoadMetaBlocks)
                  {
                     tempResultKeyMap[lookupId] = relationResult;
                  }
               }
            }

            if (canLoadMetaBlocks)
            {
               var haveMetaLobLoad = QualaraDbHelper.ColumnsExist(
                  sentry.Db, "multi_map_ortholog", "meta_block");
               IDictionary<NumId, LoadedLobInfo> lobResults;
               // More than 500 records are fetched in parallel slices on separate connections;
               // smaller sets use this connection.
               if (tempResultKeyMap.Count > LOB_BATCH_COUNT)
               {
                  lobResults = LoadLobsParallel(tempResultKeyMap.Keys, haveMetaLobLoad);
               }
               else
               {
                  lobResults = LoadLobs(sentry, tempResultKeyMap.Keys, haveMetaLobLoad);
               }

               // Blocks are copied into whichever container the row created; a multi-set row also
               // receives its meta block as HeaderBytes.
               foreach (var lobResult in lobResults)
               {
                  MultiMapRelationResult tempTargetForBlock;
                  var lobInfo = lobResult.Value;
                  if (tempResultKeyMap.TryGetValue(lobResult.Key, out tempTargetForBlock))
                  {
                     if (tempTargetForBlock.SingleSet != null)
                     {
                        tempTargetForBlock.SingleSet.CompressedBlock = lobInfo.Block;
                     }
                     if (tempTargetForBlock.MultiSetContainer != null)
                     {
                        tempTargetForBlock.MultiSetContainer.HeaderBytes = lobInfo.MetaBlock;
                        tempTargetForBlock.MultiSetContainer.SetsBytes = lobInfo.Block;
                     }
                  }
               }
            }

            if (sentry.Db.SlowLobFix)
            {
               sentry.Db.Rollback();
            }
            return results;
         }
      }
    
      /// <summary>
      /// Blob pair for one ortholog record; MetaBlock is null when the meta column was not
      /// requested.
      /// </summary>
      private struct LoadedLobInfo
      {
         public readonly byte[] Block;
         public readonly byte[] MetaBlock;

         public LoadedLobInfo(byte[] block, byte[] metaBlock)
         {
            Block = block;
            MetaBlock = metaBlock;
         }
      }

      /// <summary>
      /// Fetches blobs for many ids in slices of 500 using one thread per slice queue, each thread
      /// with its own connection and a transaction rolled back at the end. Every thread writes only
      /// its own result dictionary. Failures are collected and thrown together as an
      /// AggregateException after every thread has been joined.
      /// </summary>
      private IDictionary<NumId, LoadedLobInfo> LoadLobsParallel(
         ICollection<NumId> ids, bool haveNewColumn)
      {
         var totalBatchCount = LOB_BATCH_COUNT;
         var sliceIds = ids.SplitSequence(
            Math.Min(LOB_BATCH_COUNT, totalBatchCount), true).ToList();

         // Thread count is the number of slices, capped at one less than the processor count but
         // allowing at least 2. Example: 1,700 ids give slices of 500, 500, 500 and 200; 8 cores
         // give min(4, 7) = 4 threads, while 2 cores give 2 threads with slices 0 and 2 on thread
         // 0 and slices 1 and 3 on thread 1.
         var maxThreads = Math.Min(
            sliceIds.Count, Math.Max(Environment.ProcessorCount - 1, 2));
         var threads = new Thread[maxThreads];
         var queues = new List<ICollection<NumId>>[maxThreads];
         var results = new Dictionary<NumId,LoadedLobInfo>[maxThreads];
         var errors = new ConcurrentBag<Exception>();
         
         for (int i = 0; i < maxThreads; i++)
         {
            queues[i] = new List<ICollection<NumId>>();
            results[i] = new Dictionary<NumId, LoadedLobInfo>();

         
               threads[i] = new Thread((object o) =>
               {
                  try
                  {
                     var threadIndex = (int) o;
                     var localQueue = queues[threadIndex];
                     var localResult = results[threadIndex];

                     using (var sentry = OpenConnection(true))
                     {
                        sentry.Db.BeginTransaction();
                        foreach (var portion in localQueue)
                        {
                           var loadResults = LoadLobs(sentry, portion, haveNewColumn);
                           localResult.AddRange(loadResults);
                        }
                        sentry.Db.Rollback();
                     }
                  }
                  catch (Exception e)
                  {
                     errors.Add(e);
                  }
               });
         }

         // Slices are dealt round-robin into the queues before any thread starts, so each thread
         // sees its complete queue.
         var index = 0;
         foreach (var sliceId in sliceIds)
         {
            queues[index].Add(sliceId.ToList());
            if (++index >= maxThreads)
            {
               index = 0;
            }
         }

         for (int i = 0; i < threads.Length; i++)
         {
            threads[i]?.Start(i);
         }

         foreach (var thread in threads)
         {
            thread?.Join();
         }
         
         if (errors.Count > 0)
         {
            throw new AggregateException(errors.ToArray());
         }

         {
            var fullResult = new Dictionary<NumId, LoadedLobInfo>();
            foreach (var portion in results)
            {
               fullResult.AddRange(portion);
            }

            return fullResult;
         }
      }

      /// <summary>
      /// Fetches compressed_block, plus meta_block when requested, for the given ids through the
      /// batch blob helper. The ids are written into the IN list as literal text rather than bound.
      /// Values are read by position in the order of columnsToSelect. An empty or null id list
      /// returns an empty dictionary without querying.
      /// </summary>
      private IDictionary<NumId, LoadedLobInfo> LoadLobs(IQualaraDbConnection conn,
         ICollection<NumId> lobIds, bool haveNewColumn)
      {
         var results = new Dictionary<NumId, LoadedLobInfo>();
         if (lobIds == null || lobIds.Count == 0)
            return results;
         
         var columnsToSelect = new List<string> { "compressed_block" };
         if (haveNewColumn)
         {
            columnsToSelect.Add("meta_block");
         }
         string lobWhere =
            "multi_map_ortholog_id in (" + lobIds.JoinString(", ") + ")";

         foreach (var pair in conn.Db.CommandHelper.SelectBatchBlobs(
            conn.Db, "multi_map_ortholog", "multi_map_ortholog_id",
            columnsToSelect, lobWhere))
         {
            results[pair.Key] = new LoadedLobInfo(
               pair.Value[0], haveNewColumn ? pair.Value[1] : null);
         }

         return results;
      }

      private byte[] ReadBlob(QualaraResultSet rs, string columnName)
      {
         using (var inStream = rs.GetBlob(columnName))
         using (var ms = new MemoryStream())
         {
            QualaraUtil.CopyStream(ms, inStream);
            ms.Flush();
            return ms.ToArray();
         }
      }
      #endregion New Format Related Lines

      #region Shared

      /// <summary>
      /// Turns one row of either union branch into a MultiMapRelationResult. Old-format rows become
      /// a single CompressedTrackRelationSet on the minimum track ids, and new-format rows become a
      /// multi-set container. Map-set and line details are added when metadata was selected.
      /// </summary>
      private static MultiMapRelationResult CreateRelationPackFromResult(
         QualaraResultSet rs, bool skipLoadingPairs, bool loadTrackAndMapSetMetaData, bool loadLobs)
      {
         var queryKey = new MultiMapOrthologRecordKey
         {
            MultiMapOrthologId = rs.GetNumId("multi_map_ortholog_id"),
            FromMapSetTrack = new MapSetTrackKey(
               rs.GetNumId("from_map_set_id"),
               rs.GetString("from_track_name")),
            ToMapSetTrack = new MapSetTrackKey(
               rs.GetNumId("to_map_set_id"),
               rs.GetString("to_track_name")),
            FromTrackIdMin = rs.GetNumId("from_track_id"),
            FromTrackIdMax = rs.GetNumId("from_track_id_max"),
            ToTrackIdMin = rs.GetNumId("to_track_id"),
            ToTrackIdMax = rs.GetNumId("to_track_id_max")
         };

         byte[] block = null;
         byte[] metaBlock = null;
         bool oldTableFormatRow;

         // With inline LOBs, the format is decided by whether meta_block holds bytes. Otherwise
         // meta_block is the 1-or-null flag and only its nullness is tested, leaving the blocks to
         // be attached later.
         if (loadLobs)
         {
            metaBlock = rs.GetBytes("meta_block");
            block = skipLoadingPairs ?
               null : rs.GetBytes("compressed_block");

            oldTableFormatRow = metaBlock == null;
         }
         else
         {
            oldTableFormatRow = rs.IsDBNull("meta_block");
         }

         var rri = new MultiMapRelationResult()
         {
            Key = queryKey,
            Analysis = rs.GetString("analysis") ?? "MultiMap",
            Count = rs.GetInt32("ortholog_count"),
            HasRelationInfoOnly = skipLoadingPairs
         };
         if (oldTableFormatRow)
         {
            rri.SingleSet = new CompressedTrackRelationSet
            {
               FromTrackId = queryKey.FromTrackIdMin,
               ToTrackId = queryKey.ToTrackIdMin,
               Count = rri.Count,
               CompressedBlock = block,
               HashFrom = rs.GetInt64Nullable("hash_from") ?? -1,
               HashTo = rs.GetInt64Nullable("hash_to") ?? -1,
            };
         }
         else
         {
            rri.MultiSetContainer = new OrthMultiRelationSetCompressedContainer
            {
               HeaderBytes = metaBlock,
               SetsBytes = block
            };
         }

         if (loadTrackAndMapSetMetaData)
         {
            var fromDistanceUnit = rs.GetString("from_ms_distance_unit");
            var fromUnitType = Maps.DistanceUnitFromDbString(fromDistanceUnit);
            // Base-pair maps move the start down and the length up by one. Example: start 1 and
            // end 1000 give start 0 and length 1000.
            int fromMapOffset = fromUnitType == DistanceUnitTypes.BP_DU ? 1 : 0;
            var toDistanceUnit = rs.GetString("to_ms_distance_unit");
            var toUnitType = Maps.DistanceUnitFromDbString(toDistanceUnit);
            int toMapOffset = toUnitType == DistanceUnitTypes.BP_DU ? 1 : 0;
            
            var fromMs = new MapSetItem()
            {
               MapSetId = queryKey.FromMapSetTrack.MapSetId,
               DisplayName = rs.GetString("from_ms_name"),
               DistanceUnit = fromDistanceUnit,
               Accession = rs.GetString("from_ms_accession"),
               OrganismId = rs.GetNumId("from_organism_id"),
               OrganismName = rs.GetString("from_organism_name")
            };
            var toMs = new MapSetItem()
            {
               MapSetId = queryKey.ToMapSetTrack.MapSetId,
               DisplayName = rs.GetString("to_ms_name"),
               DistanceUnit = toDistanceUnit,
               Accession = rs.GetString("to_ms_accession"),
               OrganismId = rs.GetNumId("to_organism_id"),
               OrganismName = rs.GetString("to_organism_name")
            };
            var fromLine = new VarietyLine(queryKey.FromTrackIdMin,
               fromMs.MapSetId,fromMs.DisplayName, fromMs.OrganismName,
               rs.GetString("from_map_name"),
               queryKey.FromMapSetTrack.TrackName,
               rs.GetDouble("from_map_start") - fromMapOffset,
               rs.GetDouble("from_map_len") + fromMapOffset)
            {
               MapId = rs.GetNumId("from_map_id"),
               DistanceUnit = fromUnitType,
               TrackType = Maps.TrackTypeFromString(rs.GetString("from_track_type")),
               OrderNo = rs.GetInt32Nullable("from_map_order_no"),
               FeatureCount = rs.GetInt32("from_track_feature_count")
            };
            var toLine = new VarietyLine(queryKey.ToTrackIdMin,
               toMs.MapSetId, toMs.DisplayName, toMs.OrganismName,
               rs.GetString("to_map_name"),
               queryKey.ToMapSetTrack.TrackName,
               rs.GetDouble("to_map_start") - toMapOffset,
               rs.GetDouble("to_map_len") + toMapOffset)
            {
               MapId = rs.GetNumId("to_map_id"),
               DistanceUnit = toUnitType,
               TrackType = Maps.TrackTypeFromString(rs.GetString("to_track_type")),
               OrderNo = rs.GetInt32Nullable("to_map_order_no"),
               FeatureCount = rs.GetInt32("to_track_feature_count")
            };
            rri.FromMapSet = fromMs;
            rri.ToMapSet = toMs;
            rri.TrackDetails = new Dictionary<NumId, IVarietyLine>
            {
               {fromLine.LineId, fromLine},
               {toLine.LineId, toLine}
            };
         }
         return rri;
      }

      /// <summary>
      /// Returns the union of two id collections as a new set when both are present; when only one
      /// is present that instance itself is returned, not a copy, and null when neither is.
      /// </summary>
      private static ICollection<NumId> ConcatCollections(
         ICollection<NumId> collection1,
         ICollection<NumId> collection2)
      {
         if (collection1 != null && collection2 != null)
         {
            var joined = new HashSet<NumId>(collection1);
            joined.AddRange(collection2);
            return joined;
         }

         return collection1 ?? collection2;
      }

      /// <summary>
      /// One bound used as the bind budget for relation queries, the chunk size, the LOB slice
      /// size, the threshold for parallel LOB loading, and the upper limit for explicit marker id
      /// lists.
      /// </summary>
      private const int LOB_BATCH_COUNT = 500;

      /// <summary>
      /// Probes once per instance for all seven meta columns and caches the answer; a table missing
      /// any of them counts as having none.
      /// </summary>
      private bool MultiMapOrthologTableHasNewColumns(QualaraDb db)
      {
         if (newColumnsExist == null)
         {
            newColumnsExist = QualaraDbHelper.ColumnsExist(db, "multi_map_ortholog",
               "FROM_MAP_SET_ID", "FROM_TRACK_NAME", "FROM_TRACK_ID_MAX",
               "TO_MAP_SET_ID", "TO_TRACK_NAME", "TO_TRACK_ID_MAX",
               "META_BLOCK");
         }

         return newColumnsExist.GetValueOrDefault();
      }

      /// <summary>
      /// Null until the first probe; then it holds the answer for this instance's lifetime.
      /// </summary>
      bool? newColumnsExist = null;

      private struct FeatureNameQueryArgs
      {
         public readonly string Query;
         public readonly IDictionary<NumId, IItemHighlight> Items;
         public readonly bool Format;

         public FeatureNameQueryArgs(string query, IDictionary<NumId, IItemHighlight> items, bool format)
         {
            Query = query;
            Items = items;
            Format = format;
         }
      }
      
      /// <summary>
      /// SQL pieces for LoadMultiMapRelationsWithArguments. Parameters alternates bind names and
      /// values. ExtraJoin follows "FROM multi_map_ortholog mmo" in both SELECTs.
      /// NewRecordConditions filters the new-format SELECT and OldRecordConditions the old-format
      /// one. NeedOrganismFiltering keeps the map-set and organism joins when metadata is not
      /// loaded.
      /// </summary>
      private class LoadMultiMapOrthologRecordSqlArguments
      {
         public IList<object> Parameters;
         public string ExtraJoin;

         public string NewRecordConditions;
         public string OldRecordConditions;

         public bool NeedMapSetIdFiltering;
         public bool NeedTrackFiltering;
         public bool NeedOrganismFiltering;
      }
      #endregion
   }
}
