/*
 * Reads map sets, the maps in them and the tracks that point at those maps, and turns the rows
 * into WwwMapSetItem, WwwMapItem, id and count results. Most queries fill the {0} slot of a shared
 * SQL template with an "and ..." filter. When a genome_dna table exists, several methods swap the
 * genome_dna_vw view name for that table before running. Id lists are queried one chunk at a time
 * through SplitInClause, and the results are appended in order. Two private row readers map result
 * columns onto the item types, and SortMapItems puts map lists in display order.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using NorveRel;
using System.Collections;
using Qualara.Common;
using System;
using WwwShared.Common;
using WwwShared.Map;

namespace WwwShared.Dao {
    /// <summary>
    /// The static overloads that take a QualaraDb run on a connection the caller already holds, so
    /// several lookups can share one connection. The instance methods open a connection through
    /// OpenConnection and dispose it when they finish.
    /// </summary>
    public class WwwCrsDbMapDao : CrsDbDao, IWwwQualaraDbMapDao {

		/// <summary>
		/// Basic map-set query; its {0} slot must be empty or begin with "and". The four aggregate
		/// columns are selected as null so that WebMapSetItemFromResultSet can read rows from this
		/// query and from the extended one alike.
		/// </summary>
		private const string GET_MAP_SET_ITEM_SELECT = @"
select
   ms.map_set_id
   , ms.distance_unit
   , ms.display_name as map_set_name
   , ms.organism_id
   , o.name as organism_name
   , ms.accession_no
   , ms.description
   , null as maps_length
   , null as maps_count
   , null as chr_maps_length
   , null as chr_maps_count
from
   map_set ms
   join organism o on o.id = ms.organism_id
where
   ms.is_active = 1
   {0}
order by
   ms.display_name
";

		/// <summary>
		/// Extended map-set query. The inner joins to mk_map and genome_dna_vw leave out any set
		/// that has no map with a matching genome row. Example: a set with maps 1..100 (a
		/// chromosome) and 1..50 (not a chromosome) gives maps_length 150, maps_count 2,
		/// chr_maps_length 100 and chr_maps_count 1.
		/// </summary>
		private const string GET_MAP_SET_ITEM_SELECT_EXT = @"
select
   ms.map_set_id
   , ms.distance_unit
   , ms.display_name as map_set_name
   , ms.organism_id
   , o.name as organism_name
   , ms.accession_no
   , ms.description
   , Sum(mm.end_pos - mm.start_pos + 1) as maps_length
   , Count(ms.map_set_id) as maps_count
   , Sum(case when gdna_vw.chromosome_id is not null then (mm.end_pos - mm.start_pos + 1) else 0 end) as chr_maps_length
   , Count(gdna_vw.chromosome_id) as chr_maps_count
from
   map_set ms
   join organism o on o.id = ms.organism_id
   join mk_map mm on mm.map_set_id = ms.map_set_id
   join genome_dna_vw gdna_vw on gdna_vw.genome_dna_id = mm.genome_dna_id
where
   ms.is_active = 1
   {0}
group by
     ms.map_set_id, ms.display_name, ms.organism_id, o.name, ms.accession_no, ms.description, ms.distance_unit
order by
   ms.display_name";

		/// <summary>
		/// Map query shared by several methods. The left join to genome_dna_vw keeps maps that have
		/// no genome row, and those rows get a null chromosome_id. The ms.is_active = 1 test drops
		/// maps with no matching map_set row, because is_active is null for them.
		/// </summary>
		private const string GET_MAP_ITEM_SELECT = @"
select 
   mm.genome_dna_id
   , mm.map_id
   , mm.map_set_id
   , mm.map_name
   , mm.accession_no
   , mm.start_pos
   , mm.end_pos
   , ms.distance_unit
   , mm.description
   , gdv.chromosome_id
   , mm.order_no
from
   mk_map mm
   LEFT JOIN map_set ms ON ms.map_set_id = mm.map_set_id
   LEFT JOIN genome_dna_vw gdv ON gdv.genome_dna_id = mm.genome_dna_id
where
   ms.is_active = 1
   {0}
order by
   mm.map_id
";


		/// <summary>
		/// Loads maps by id. The rows come back in map_id order within each chunk, and ids that are
		/// missing or belong to inactive sets are silently absent.
		/// </summary>
		public static IList<WwwMapItem> GetMapItem(QualaraDb db, IEnumerable<NumId> mapIds)
		{
			string sql = String.Format(GET_MAP_ITEM_SELECT, "and map_id in (:mapIds<list(numid)>)");
			List<WwwMapItem> ret = new List<WwwMapItem>();
			// One query runs per part yielded by SplitInClause, and each part becomes the bound
			// list for the in-clause.
			foreach (var part in mapIds.SplitInClause())
			{
				using (QualaraResultSet rs = db.SelectB(sql, "mapIds", part.ToList()))
				{
					while (rs.NextRow())
					{
						ret.Add(WebMapItemFromResultSet(rs));
					}
				}
			}
			return ret;
		}

		public IList<WwwMapItem> GetMapItem(IEnumerable<NumId> mapIds)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetMapItem(conn.Db, mapIds);
			}
		}

		/// <summary>
		/// Returns the first match for the id, or null when the map is missing or its set is
		/// inactive.
		/// </summary>
		public WwwMapItem GetMapItem(NumId mapId)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				var items = GetMapItem(conn.Db, new NumId[] { mapId });
				return items.Count == 0 ? null : items[0];
			}
		}


		/// <summary>
		/// Finds one map in a set whose accession or name matches with LIKE, so any wildcards in
		/// the arguments take effect. When several rows match, the row with the lowest map_id is
		/// returned.
		/// </summary>
		public static WwwMapItem GetMapItem(QualaraDb db, NumId mapSetId, string mapName, string mapAccession = null)
		{

			string whereCondition = "";
			// Blank or whitespace-only arguments add no condition at all.
			if (!string.IsNullOrWhiteSpace(mapAccession))
			{
				whereCondition += @"mm.accession_no like :mapAccession";
			}
			if (!string.IsNullOrWhiteSpace(mapName))
			{
				if (whereCondition != "")
				{
					whereCondition += " or ";
				}
				whereCondition += @"mm.map_name like :mapName";
			}
			// If both arguments are blank, the method returns null without querying.
			if (whereCondition == "")
			{
				return null;
			}
			// Example: mapName "chr1" with no accession gives "and mm.map_set_id=:mapSetId and
			// (mm.map_name like :mapName)". The parentheses keep the "or" between the two tests
			// from escaping the map-set filter.
			whereCondition = "mm.map_set_id=:mapSetId and (" + whereCondition + ")";
			string sql = String.Format(GET_MAP_ITEM_SELECT, "and " + whereCondition);
			using (QualaraResultSet rs = db.SelectB(sql, "mapSetId", mapSetId, "mapName", mapName, "mapAccession", mapAccession))
			{
				// The loop body returns on the first row, so at most one row is read.
				while (rs.NextRow())
				{
					return WebMapItemFromResultSet(rs);
				}
			}
			return null;
		}

		public WwwMapItem GetMapItem(NumId mapSetId, string mapName, string mapAccession = null)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetMapItem(conn.Db, mapSetId, mapName, mapAccession);
			}
		}


		/// <summary>
		/// Loads map sets by id; when getExtProperties is true, the aggregate columns are filled
		/// in.
		/// </summary>
		public static IList<WwwMapSetItem> GetMapSetItem(QualaraDb db,
			IEnumerable<NumId> mapSetIds,
			bool getExtProperties = false)
		{
			string sql = String.Format(getExtProperties ? GET_MAP_SET_ITEM_SELECT_EXT : GET_MAP_SET_ITEM_SELECT,
			"and ms.map_set_id in (:mapSetIds<list(numid)>)");
			// Only the extended template names genome_dna_vw, so this swap changes nothing for the
			// basic query.
			if (QualaraDbHelper.TablesExist(db, "genome_dna"))
			{
				sql = sql.Replace("genome_dna_vw", "genome_dna");
			}
			List<WwwMapSetItem> ret = new List<WwwMapSetItem>();
			foreach (var part in mapSetIds.SplitInClause())
			{
				using (QualaraResultSet rs = db.SelectB(sql, "mapSetIds", part.ToList()))
				{
					while (rs.NextRow())
					{
						ret.Add(WebMapSetItemFromResultSet(rs));
					}
				}
			}
			return ret;
		}

		public IList<WwwMapSetItem> GetMapSetItem(IEnumerable<NumId> mapSetIds, bool getExtProperties = false)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetMapSetItem(conn.Db, mapSetIds, getExtProperties);
			}
		}

		public WwwMapSetItem GetMapSetItem(NumId mapSetId)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				var items = GetMapSetItem(conn.Db, new NumId[] { mapSetId });
				return items.Count == 0 ? null : items[0];
			}
		}

		/// <summary>
		/// Looks up an active set by accession or display name with LIKE, and returns the first row
		/// in display-name order, or null.
		/// </summary>
		public static WwwMapSetItem GetMapSetItem(QualaraDb db, string mapSetName, string mapSetAccession = null)
		{

			string whereCondition = "";
			// Only null skips a condition here, so an empty or whitespace string is still used as
			// a pattern, unlike the map overload.
			if (mapSetAccession != null)
			{
				whereCondition += @"ms.accession_no like :mapSetAccession";
			}
			if (mapSetName != null)
			{
				if (whereCondition != "")
				{
					whereCondition += " or ";
				}
				whereCondition += @"ms.display_name like :mapSetName";
			}
			if (whereCondition == "")
			{
				return null;
			}
			// The basic template does not refer to genome_dna_vw, so no table swap is needed.
			string sql = String.Format(GET_MAP_SET_ITEM_SELECT, "and " + whereCondition);
			using (QualaraResultSet rs = db.SelectB(sql, "mapSetName", mapSetName, "mapSetAccession", mapSetAccession))
			{
				while (rs.NextRow())
				{
					return WebMapSetItemFromResultSet(rs);
				}
			}
			return null;
		}

		public WwwMapSetItem GetMapSetItem(string mapSetName, string mapSetAccession = null)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetMapSetItem(conn.Db, mapSetName, mapSetAccession);
			}
		}

		/// <summary>
		/// Returns INVALID_ID when no track row exists. If several rows came back, the last one
		/// read would win.
		/// </summary>
		public NumId GetMapIdFromTrackId(NumId trackId)
		{
			NumId ret = NumId.INVALID_ID;
			const string sql = @"
select 
   map_id
from
   track
where
   track_id=:trackId";
			using (IQualaraDbConnection conn = OpenConnection())
			{
				using (QualaraResultSet rs = conn.Db.SelectB(sql, "trackId", trackId))
				{
					while (rs.NextRow())
					{
						ret = rs.GetNumId("map_id");
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// The left join still yields a row for an annotation whose track_id has no track, and that
		/// row's map_id is null.
		/// </summary>
		public NumId GetMapIdFromAnnotId(NumId annotId)
		{
			NumId ret = NumId.INVALID_ID;
			const string sql = @"
select 
    t.map_id
from
    gdna_annot ga
    left join track t on t.track_id = ga.track_id
where
    ga.annot_id = :annotId";
			using (IQualaraDbConnection conn = OpenConnection())
			{
				using (QualaraResultSet rs = conn.Db.SelectB(sql, "annotId", annotId))
				{
					while (rs.NextRow())
					{
						ret = rs.GetNumId("map_id");
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// The inner join means a mapping whose track is missing gives no row, so the method
		/// returns INVALID_ID.
		/// </summary>
		public NumId GetMapIdFromMappingId(NumId mappingId)
		{
			NumId ret = NumId.INVALID_ID;
			const string sql = @"
select 
      t.map_id
from 
      mk_mapping mm 
      join track t on t.track_id = mm.track_id
where
      mm.mapping_id = :mappingId";
			using (IQualaraDbConnection conn = OpenConnection())
			{
				using (QualaraResultSet rs = conn.Db.SelectB(sql, "mappingId", mappingId))
				{
					while (rs.NextRow())
					{
						ret = rs.GetNumId("map_id");
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns (genome_dna_id, map_id) pairs; a genome id with several maps yields several
		/// pairs, and one with none yields nothing. This query does not filter on
		/// map_set.is_active.
		/// </summary>
		public IList<KeyValuePair<NumId, NumId>> GetMapIdFromGenomeId(IEnumerable<NumId> genomeIds)
		{
			List<KeyValuePair<NumId, NumId>> ret = new List<KeyValuePair<NumId, NumId>>();
			const string sql = @"
select 
   map_id
   , genome_dna_id
from
   mk_map
where
   genome_dna_id in (:genomeIds<list(numid)>)";
			using (IQualaraDbConnection conn = OpenConnection())
			{
				foreach (var part in genomeIds.SplitInClause())
				{
					using (QualaraResultSet rs = conn.Db.SelectB(sql, "genomeIds", part.ToList()))
					{
						while (rs.NextRow())
						{
							ret.Add(new KeyValuePair<NumId, NumId>(rs.GetNumId("genome_dna_id"), rs.GetNumId("map_id")));
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Takes the first pair's map id. With no ORDER BY in the query, the database decides which
		/// map comes first when there are several.
		/// </summary>
		public NumId GetMapIdFromGenomeId(NumId genomeId)
		{
			var mapIds = GetMapIdFromGenomeId(new NumId[] { genomeId });
			return !mapIds.Any() ? NumId.INVALID_ID : mapIds.First().Value;
		}

		/// <summary>
		/// Counts the maps of one set without checking map_set.is_active. The optional filter is
		/// added as a bound parameter, so the argument list grows in step with the SQL.
		/// </summary>
		public int GetMapsCountInMapSet(NumId mapSetId, string nameFilter = null)
		{
			int ret = 0;
			List<object> args = new List<object> {
				"mapSetId", mapSetId
			};
			string whereCond = "";
			if (!string.IsNullOrWhiteSpace(nameFilter))
			{
				// INSTR > 0 is a substring test, so "chr" matches both "chr1" and "scaffold_chr".
				whereCond += " and INSTR(mm.map_name, :nameFilter)>0";
				args.Add("nameFilter");
				args.Add(nameFilter);
			}
			string sql = String.Format(@"
select
      count(1)
from
      mk_map mm
where
      mm.map_set_id=:mapSetId
      {0}
", whereCond);
			using (IQualaraDbConnection conn = OpenConnection())
			{
				using (QualaraResultSet rs = conn.Db.SelectB(sql, args.ToArray()))
				{
					if (rs.NextRow())
					{
						ret = rs.GetInt32(0);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Loads the maps of one active set. It can restrict the result to chromosome maps (those
		/// with a chromosome_id) and to names that contain nameFilter, and it supports paging.
		/// </summary>
		public static IList<WwwMapItem> GetMapItemListForMapSetId(QualaraDb db, NumId mapSetId, int fromOrderNumber = 0,
			int maxCount = 0, bool chromosomeOnly = false, string nameFilter = null)
		{
			List<object> args = new List<object> {
				"mapSetId", mapSetId
			};
			// The fragment starts with "and" because the template already ends its where clause
			// with ms.is_active = 1.
			string whereCond = " and mm.map_set_id=:mapSetId ";
			if (chromosomeOnly)
			{
				whereCond += " and gdv.chromosome_id is not null ";
			}
			if (!string.IsNullOrWhiteSpace(nameFilter))
			{
				whereCond += " and INSTR(mm.map_name, :nameFilter)>0";
				args.Add("nameFilter");
				args.Add(nameFilter);
			}
			string sql = String.Format(GET_MAP_ITEM_SELECT, whereCond);
			// The template names genome_dna_vw through the gdv join, so this swap changes where
			// chromosome_id is read from.
			if (QualaraDbHelper.TablesExist(db, "genome_dna"))
			{
				sql = sql.Replace("genome_dna_vw", "genome_dna");
			}
			List<WwwMapItem> ret = new List<WwwMapItem>();
			// Paging is used only when a start or a limit is given. A maxCount of 0
			// with an offset means a limit of 100000 rows, and a negative fromOrderNumber is
			// clamped to 0. The offset is applied to the rows in map_id order before SortMapItems
			// reorders them.
			using (QualaraResultSet rs = (maxCount == 0 && fromOrderNumber == 0) ? db.SelectB(sql, args.ToArray()) :
				db.SelectB(maxCount == 0 ? 100000 : maxCount, Math.Max(fromOrderNumber, 0), sql, args.ToArray())
			)
			{
				while (rs.NextRow())
				{
					ret.Add(WebMapItemFromResultSet(rs));
				}
			}
			// Sorting happens in memory after paging, so each page is ordered on its own and not
			// against the whole set.
			return SortMapItems(ret);
		}

		public IList<WwwMapItem> GetMapItemListForMapSetId(NumId mapSetId, int fromOrderNumber = 0, int maxCount = 0,
			string nameFilter = null)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetMapItemListForMapSetId(conn.Db, mapSetId, fromOrderNumber, maxCount, false, nameFilter);
			}
		}

		/// <summary>
		/// Returns a new sorted list and leaves the input list untouched. Example: chromosomes
		/// chr10 and chr2 with equal OrderNo come first as chr2 then chr10, followed by bp
		/// scaffolds of 5000 and 800, longest first.
		/// </summary>
		public static IList<WwwMapItem> SortMapItems(IList<WwwMapItem> mapList)
		{
			var ret = mapList.ToList();
			ret.Sort((x, y) =>
			{
				// Chromosome maps always sort before non-chromosome maps.
				if (x.IsChromosome != y.IsChromosome)
				{
					return x.IsChromosome ? -1 : 1;
				}
				int cmp = 0;
				// The order is descending by length, because the comparison is negated. This
				// applies only when x is not a chromosome and its unit is "bp", so chromosomes
				// skip straight to OrderNo.
				if (!x.IsChromosome && x.DistanceUnit == "bp")
				{
					cmp = -x.Length.CompareTo(y.Length);
				}
				// Ties fall back to the stored order_no, ascending.
				if (cmp == 0)
				{
					cmp = x.OrderNo.CompareTo(y.OrderNo);

				}
				// The last tie-breaker is a natural name comparison, so "chr2" sorts before
				// "chr10".
				if (cmp == 0)
				{
					cmp = QualaraUtil.NaturalCompare(x.MapName, y.MapName);

				}
				return cmp;
			});
			return ret;
		}


		/// <summary>
		/// Calls the paging overload with no paging and chromosomeOnly set to true, so every
		/// chromosome map of the set is returned, sorted.
		/// </summary>
		public IList<WwwMapItem> GetChromosomeMapItemListForMapSetId(NumId mapSetId)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetMapItemListForMapSetId(conn.Db, mapSetId, 0, 0, true);
			}
		}

		/// <summary>
		/// Lists all active sets in display-name order. The empty {0} slot leaves only the
		/// is_active filter in place.
		/// </summary>
		public static IList<WwwMapSetItem> GetMapSetItemList(QualaraDb db, bool getExtProperties = false)
		{
			string sql = String.Format(getExtProperties ? GET_MAP_SET_ITEM_SELECT_EXT : GET_MAP_SET_ITEM_SELECT, "");
			if (QualaraDbHelper.TablesExist(db, "genome_dna"))
			{
				sql = sql.Replace("genome_dna_vw", "genome_dna");
			}
			List<WwwMapSetItem> ret = new List<WwwMapSetItem>();
			using (QualaraResultSet rs = db.SelectB(sql))
			{
				while (rs.NextRow())
				{
					ret.Add(WebMapSetItemFromResultSet(rs));
				}
			}
			return ret;
		}

		public IList<WwwMapSetItem> GetMapSetItemList(bool getExtProperties = false)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetMapSetItemList(conn.Db, getExtProperties);
			}
		}

		/// <summary>
		/// Uses the basic template, so the aggregate properties stay null.
		/// </summary>
		public IList<WwwMapSetItem> GetMapSetItemsForOrganismId(NumId organismId)
		{
			string sql = String.Format(GET_MAP_SET_ITEM_SELECT, "and ms.organism_id = :organismId");
			List<WwwMapSetItem> ret = new List<WwwMapSetItem>();
			using (IQualaraDbConnection conn = OpenConnection())
			{


				using (QualaraResultSet rs = conn.Db.SelectB(sql, "organismId", organismId))
				{
					while (rs.NextRow())
					{
						ret.Add(WebMapSetItemFromResultSet(rs));
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Builds a WwwMapItem from the current row. A null start or end becomes 0.0, and in that
		/// case Length becomes 0.
		/// </summary>
		private static WwwMapItem WebMapItemFromResultSet(QualaraResultSet rs)
		{
			double? start = rs.GetDoubleNullable("start_pos");
			double? end = rs.GetDoubleNullable("end_pos");
			// Length counts both end positions and is truncated to int: start 1 and end 1000 give
			// 1000.
			int length = start.HasValue && end.HasValue ? (int)(end - start + 1).Value : 0;
			NumId? genomeId = rs.GetNumIdNullable("genome_dna_id");
			if (!genomeId.HasValue)
			{
				genomeId = NumId.INVALID_ID;
			}
			// IsChromosome depends only on whether chromosome_id is non-null, and that value
			// decides the first key in SortMapItems.
			return new WwwMapItem()
			{
				MapId = rs.GetNumId("map_id"),
				MapSetId = rs.GetNumId("map_set_id"),
				GenomeDnaId = genomeId.Value,
				Start = start.HasValue ? start : 0.0,
				End = end.HasValue ? end : 0.0,
				MapName = rs.GetString("map_name"),
				DistanceUnit = rs.GetString("distance_unit"),
				MapAccession = rs.GetString("accession_no"),
				Description = rs.GetString("description"),
				OrderNo = rs.GetInt32("order_no"),
				Length = length,
				IsChromosome = rs.GetNumIdNullable("chromosome_id").HasValue
			};
		}

		/// <summary>
		/// The four aggregate properties stay null for rows from the basic template, which selects
		/// them as null, and are filled only by the extended one.
		/// </summary>
		public static WwwMapSetItem WebMapSetItemFromResultSet(QualaraResultSet rs)
		{
			return new WwwMapSetItem()
			{
				MapSetId = rs.GetNumId("map_set_id"),
				DistanceUnit = rs.GetString("distance_unit"),
				OrganismId = rs.GetNumId("organism_id"),
				MapSetName = rs.GetString("map_set_name"),
				OrganismName = rs.GetString("organism_name"),
				Description = rs.GetString("description"),
				MapSetAccession = rs.GetString("accession_no"),
				MapsCount = rs.GetInt32Nullable("maps_count"),
				MapsLength = rs.GetInt64Nullable("maps_length"),
				ChromosomeMapsCount = rs.GetInt32Nullable("chr_maps_count"),
				ChromosomeMapsLength = rs.GetInt64Nullable("chr_maps_length"),
			};
		}

		public IList<WwwMapItem> GetChromosomeMapItemList()
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetChromosomeMapItemList(conn.Db);
			}
		}

		/// <summary>
		/// Lists chromosome maps from all active sets. The SQL repeats the map template with the
		/// chromosome filter written inline, and the result is sorted by SortMapItems.
		/// </summary>
		public static IList<WwwMapItem> GetChromosomeMapItemList(QualaraDb db)
		{
			string sql = @"
select 
   mm.genome_dna_id
   , mm.map_id
   , mm.map_set_id
   , mm.map_name
   , mm.accession_no
   , mm.start_pos
   , mm.end_pos
   , ms.distance_unit
   , mm.description
   , gdv.chromosome_id
   , mm.order_no
from
   mk_map mm
   left join map_set ms on ms.map_set_id = mm.map_set_id
   left join genome_dna_vw gdv on gdv.genome_dna_id = mm.genome_dna_id
where
   ms.is_active = 1
   and gdv.chromosome_id is not null";
			if (QualaraDbHelper.TablesExist(db, "genome_dna"))
			{
				sql = sql.Replace("genome_dna_vw", "genome_dna");
			}
			List<WwwMapItem> ret = new List<WwwMapItem>();
			using (QualaraResultSet rs = db.SelectB(sql))
			{
				while (rs.NextRow())
				{
					ret.Add(WebMapItemFromResultSet(rs));
				}
			}
			return SortMapItems(ret);
		}

		/// <summary>
		/// Loads the maps of several sets, chunk by chunk, in map_id order within each chunk.
		/// Unlike the single-set overload, this one neither swaps genome_dna_vw nor sorts.
		/// </summary>
		public static IList<WwwMapItem> GetMapItemListForMapSetId(QualaraDb db, IEnumerable<NumId> mapSetIds)
		{
			string newSql = String.Format(GET_MAP_ITEM_SELECT, "and mm.map_set_id in (:mapSetIds<list(numid)>)");
			List<WwwMapItem> ret = new List<WwwMapItem>();
			foreach (var part in mapSetIds.SplitInClause())
			{
				using (QualaraResultSet rs = db.SelectB(newSql, "mapSetIds", part.ToList()))
				{
					while (rs.NextRow())
					{
						ret.Add(WebMapItemFromResultSet(rs));
					}
				}
			}
			return ret;
		}

		public IList<WwwMapItem> GetMapItemListForMapSetId(IEnumerable<NumId> mapSetIds)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return GetMapItemListForMapSetId(conn.Db, mapSetIds);
			}
		}

		/// <summary>
		/// This is an iterator, so the query runs only once enumeration starts, and the result set
		/// stays open until enumeration ends or is disposed.
		/// </summary>
		public static IEnumerable<NumId> GetMapIdList(QualaraDb db, ICollection<NumId> mapSetIds)
		{
			const string sqlBase = @"
select 
   mm.map_id
from
   mk_map mm
   LEFT JOIN map_set ms ON ms.map_set_id = mm.map_set_id
where
   ms.is_active = 1
   {0}
";			
			List<object> args = new List<object>();
			string sql;
			// A null collection lists maps from every active set. A non-null one is bound whole as
			// the in-clause list, without SplitInClause.
			if(mapSetIds!=null)
			{
				sql = String.Format(sqlBase, @"and ms.map_set_id in (:mapSetIds<list(numid)>)");
				args.Add ("mapSetIds");
				args.Add (mapSetIds);
			} else 
			{
				sql = String.Format(sqlBase, "");
			}

			using (QualaraResultSet rs = db.SelectB (sql, args.ToArray ())) 
			{
				while (rs.NextRow ()) 
				{
					yield return rs.GetNumId ("map_id");
				}
			}
		}

		/// <summary>
		/// The connection opened here lives as long as the enumeration, so callers should finish or
		/// dispose the enumerator to release it.
		/// </summary>
		public IEnumerable<NumId> GetMapIdList(ICollection<NumId> mapSetIds = null)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				foreach (var id in GetMapIdList (conn.Db, mapSetIds))
				{
					yield return id;
				}
			}
		}

		/// <summary>
		/// Counts maps in active sets, or in the given sets only; returns 0 if the query yields no
		/// row.
		/// </summary>
		public int GetMapsCount(ICollection<NumId> mapSetIds = null)
		{
			const string sqlBase = @"
select 
   count(1) as count
from
   mk_map mm
   LEFT JOIN map_set ms ON ms.map_set_id = mm.map_set_id
where
   ms.is_active = 1
   {0}
";			
			List<object> args = new List<object>();
			string sql;
			if(mapSetIds!=null)
			{
				sql = String.Format(sqlBase, @"and ms.map_set_id in (:mapSetIds<list(numid)>)");
				args.Add ("mapSetIds");
				args.Add (mapSetIds);
			} else 
			{
				sql = String.Format(sqlBase, "");
			}

			using (IQualaraDbConnection conn = OpenConnection())
			{
				using (QualaraResultSet rs = conn.Db.SelectB(sql, args.ToArray()))
				{
					if (rs.NextRow())
					{
						return rs.GetInt32("count");
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Lists track ids whose map belongs to an active set. Tracks with no map are dropped,
		/// because ms.is_active is null for them. The query runs lazily, as in GetMapIdList.
		/// </summary>
		public static IEnumerable<NumId> GetTrackIdList(QualaraDb db, ICollection<NumId> mapSetIds)
		{
			const string sqlBase = @"
select 
   t.track_id
from
   track t
   left join mk_map mm on t.map_id = mm.map_id
   left join map_set ms on ms.map_set_id = mm.map_set_id
where
   ms.is_active = 1
   {0}
";
			List<object> args = new List<object>();
			string sql;
			if(mapSetIds!=null)
			{
				sql = String.Format(sqlBase, @"and ms.map_set_id in (:mapSetIds<list(numid)>)");
				args.Add ("mapSetIds");
				args.Add (mapSetIds);
			} else 
			{
				sql = String.Format(sqlBase, "");
			}

			using (QualaraResultSet rs = db.SelectB (sql, args.ToArray ())) 
			{
				while (rs.NextRow ()) 
				{
					yield return rs.GetNumId ("track_id");
				}
			}
		}

		/// <summary>
		/// The connection stays open until the caller finishes enumerating.
		/// </summary>
		public IEnumerable<NumId> GetTrackIdList(ICollection<NumId> mapSetIds = null)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				foreach (var id in GetTrackIdList (conn.Db, mapSetIds))
				{
					yield return id;
				}
			}
		}

		/// <summary>
		/// Counts tracks with the same joins and filters as GetTrackIdList.
		/// </summary>
		public int GetTracksCount(ICollection<NumId> mapSetIds = null)
		{
			const string sqlBase = @"
select 
   count(1) as count
from
   track t
   left join mk_map mm on t.map_id = mm.map_id
   left join map_set ms on ms.map_set_id = mm.map_set_id
where
   ms.is_active = 1
   {0}
";
			List<object> args = new List<object>();
			string sql;
			if(mapSetIds!=null)
			{
				sql = String.Format(sqlBase, @"and ms.map_set_id in (:mapSetIds<list(numid)>)");
				args.Add ("mapSetIds");
				args.Add (mapSetIds);
			} else 
			{
				sql = String.Format(sqlBase, "");
			}

			using (IQualaraDbConnection conn = OpenConnection())
			{
				using (QualaraResultSet rs = conn.Db.SelectB(sql, args.ToArray()))
				{
					if (rs.NextRow())
					{
						return rs.GetInt32("count");
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Yields (map_set_id, track count) pairs. The inner join to mk_map leaves out sets with no
		/// maps. The left join to track gives 0 for a set whose maps have no tracks, because
		/// Count(t.track_id) skips nulls.
		/// </summary>
		public IEnumerable<KeyValuePair<NumId, int>> GetTracksCountInMapSets(ICollection<NumId> mapSetIds = null)
		{
			List<object> args = new List<object>();
			const string sqlBase = @"
select
   ms.map_set_id
   , Count(t.track_id) as tracks_count
from
   map_set ms
   join mk_map mm on mm.map_set_id = ms.map_set_id
   left join track t on t.map_id=mm.map_id
where
   ms.is_active = 1
      {0}
group by
     ms.map_set_id
";
			string sql = sqlBase;
			// Unlike the other list methods, an empty collection here means every active set and
			// not an empty in-clause.
			if (mapSetIds != null && mapSetIds.Any())
			{
				sql = String.Format(sqlBase, @"and ms.map_set_id in (:mapSetIds<list(numid)>)");
				args.Add("mapSetIds");
				args.Add(mapSetIds);
			}
			else
			{
				sql = String.Format(sqlBase, "");
			}

			using (IQualaraDbConnection conn = OpenConnection())
			{
				using (QualaraResultSet rs = conn.Db.SelectB(sql, args.ToArray()))
				{
					while (rs.NextRow())
					{
						yield return new KeyValuePair<NumId, int>(rs.GetNumId("map_set_id"),rs.GetInt32("tracks_count"));
					}
				}
			}
		}


		/// <summary>
		/// Yields a track id, track name and owning set for each track in an active set. The query
		/// is deferred until enumeration, as in GetTrackIdList.
		/// </summary>
		public static IEnumerable<TrackShortSearchInfo> GetTrackNamesList(QualaraDb db, ICollection<NumId> mapSetIds)
		{
			const string sqlBase = @"
select 
   t.track_id,
   t.track_name,
   ms.map_set_id
from
   track t
   left join mk_map mm on t.map_id = mm.map_id
   left join map_set ms on ms.map_set_id = mm.map_set_id
where
   ms.is_active = 1
   {0}
";
			List<object> args = new List<object>();
			string sql;
			if(mapSetIds!=null)
			{
				sql = String.Format(sqlBase, @"and ms.map_set_id in (:mapSetIds<list(numid)>)");
				args.Add ("mapSetIds");
				args.Add (mapSetIds);
			} else 
			{
				sql = String.Format(sqlBase, "");
			}

			using (QualaraResultSet rs = db.SelectB (sql, args.ToArray ())) 
			{
				while (rs.NextRow ()) 
				{
					yield return new TrackShortSearchInfo() {
						TrackId = rs.GetNumId ("track_id"),
						MapSetId = rs.GetNumId ("map_set_id"),
						TrackName = rs.GetString ("track_name")
					};
				}
			}
		}

		/// <summary>
		/// The connection is held open across the whole enumeration.
		/// </summary>
		public IEnumerable<TrackShortSearchInfo> GetTrackNamesList(ICollection<NumId> mapSetIds = null)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				foreach (var track in GetTrackNamesList (conn.Db, mapSetIds))
				{
					yield return track;
				}
			}
		}

		/// <summary>
		/// Opens a connection only for the duration of the MapDb.GetMapTranslationCode call and
		/// returns that call's result unchanged.
		/// </summary>
		public int GetMapTranslationCode(NumId mapId)
		{
			using (IQualaraDbConnection conn = OpenConnection())
			{
				return MapDb.GetMapTranslationCode (conn.Db, mapId);
			}
		}
	}
}
