/*
 * Builds and runs the SQL behind annotation keyword search, and loads the organism, chromosome,
 * annotation-detail and protein-name data around it. SearchMapSet first limits the search to a
 * map-set list, one organism or nothing. It splits the keywords and asks
 * CreateSqlQueryBaseAndWhereClauses for one query per keyword, then unions those queries and maps
 * each row through CreateAnnotSearchHit. GetSelectedAnnots runs up to three looser queries in
 * turn, each only for the annotation ids the earlier ones missed. The class holds only constant
 * SQL text and keeps no state between calls, so each method opens or receives its own database
 * handle.
 */
using JetBrains.Annotations;
using static NorveRel.CommonModels.Maps;
using NorveRel.QtlModels;
using Qualara.Cache;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Search
{
	public static class AnnotationSearchDb
	{
		#region Query Base for Annotation Search

		/// <summary>
		/// Select list for exact-match queries. c_score is a constant 0 so these rows have the same
		/// columns as the scored variant and can be unioned with it. The FROM list has no WHERE;
		/// SimpleQueryBuilder adds the joins as predicates, and any derived tables appended later
		/// must start with a comma.
		/// </summary>
		private const string QUERY_BASE =
							"select distinct "
					+ "ms.organism_id, "
					+ "ga.method, "
					+ "ga.annot_id, "
					+ "gaq.qualifier, "
					+ "substr(gaq.value,1,100) value, "
					+ "ms.map_set_id, "
					+ "mm.map_id,  "
					+ "ga.annot_start as start_pos, "
					+ "ga.annot_end as end_pos,  "
					+ "t.track_id,  "
					+ "mm.map_name, "
					+ "abs(mm.end_pos - mm.start_pos + 1) as map_length, "
					+ "ms.display_name, "
					+ "0 as c_score  "
					+ "from map_set ms,  mk_map mm,  track t,  gdna_annot ga,  genbank_annot_qualifier gaq ";

		/// <summary>
		/// {0} is replaced with the keyword index, and that index must be the same one passed to
		/// BuildSingleWhereContainClause for that query. Otherwise score(n) refers to a CONTAINS
		/// label that does not exist.
		/// </summary>
		private const string QUERY_BASE_WITH_SCORE_FMT =
							"select distinct "
					+ "ms.organism_id, "
					+ "ga.method, "
					+ "ga.annot_id, "
					+ "gaq.qualifier, "
					+ "substr(gaq.value,1,100) value, "
					+ "ms.map_set_id, "
					+ "mm.map_id,  "
					+ "ga.annot_start as start_pos, "
					+ "ga.annot_end as end_pos,  "
					+ "t.track_id,  "
					+ "mm.map_name, "
					+ "abs(mm.end_pos - mm.start_pos + 1) as map_length, "
					+ "ms.display_name, "
					+ "score({0}) as c_score  "
					+ "from map_set ms,  mk_map mm,  track t,  gdna_annot ga,  genbank_annot_qualifier gaq ";

		/// <summary>
		/// Uses the "oc" alias, which exists only when BuildSearchGeneSubQuery has appended the
		/// organism_config derived table to the FROM list.
		/// </summary>
		private const string OC_WHERE_CLAUSE = "oc.config_value = gaq.qualifier";

		/// <summary>
		/// A config row matches if it names the map set directly, or if it has no map set and the
		/// same organism with a compatible genome version. For example, a map set with
		/// chrom_version 3 accepts config genome_version null or 3, but a map set with null
		/// chrom_version accepts only null. abbrMapSet is pasted into the SQL as the table alias.
		/// </summary>
		private static string BuildWhereClauseForOrganismMapSet(string abbrMapSet)
		{
			return "(" + abbrMapSet + ".map_set_id = oc.map_set_id "
					+ "or (oc.map_set_id is null and oc.organism_id = " + abbrMapSet + ".organism_id and "
					+ "((" + abbrMapSet + ".chrom_version is not null and "
					+ "(oc.genome_version is null or " + abbrMapSet + ".chrom_version = oc.genome_version))"
					+ " or "
					+ "(" + abbrMapSet + ".chrom_version is null and oc.genome_version is null))))";
		}

		/// <summary>
		/// Used for organism-scoped searches, which have no oc table in the FROM list. It accepts
		/// only organism-wide config rows, where both map_set_id and genome_version are null. The
		/// key is placed inside the SQL string literal.
		/// </summary>
		private static string BuildWhereClauseForOrganism(string key)
		{
			return "gaq.qualifier IN "
					+ "(SELECT config_value FROM organism_config WHERE organism_id = ms.organism_id "
					+ "and map_set_id is null and genome_version is null "
					+ "AND config_key = '" + key + "' "
					+ "  and app_feature = 'ANNOTATION_SEARCH')";
		}

		/// <summary>
		/// A null or empty key returns a single space so the FROM list stays valid without an oc
		/// alias. Otherwise it returns the organism_config rows for this key, which OC_WHERE_CLAUSE
		/// and BuildWhereClauseForOrganismMapSet then filter.
		/// </summary>
		private static string BuildSearchGeneSubQuery(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return " ";
			}
			else
			{
				return ", (select config_value, organism_id, map_set_id, genome_version from organism_config " +
						" where config_key ='" + key + "' " +
						"  and app_feature = 'ANNOTATION_SEARCH') oc ";
			}
		}

		/// <summary>
		/// Null options or an empty keyword array return an empty list before any scope lookup or
		/// query runs.
		/// </summary>
		public static IList<AnnotSearchHit> SearchMapSet(QualaraDb db, SearchQuery options, bool canUseContainsClause)
		{
			// Decides whether annotations are joined to tracks through track_id or through method
			// plus genome DNA id. The same choice is passed to every query built below.
			bool canJoinTrackId = AnnotDb.CanLoadByTrackId(db);
			var annotList = new List<AnnotSearchHit>();
			if (options?.KeywordsArray == null || !options.KeywordsArray.Any())
			{
				return annotList;
			}

			bool searchGeneNames = false;
			string specialQualifierName = null;

			// Only annotation-subject searches on FUNCTION or NAME restrict the searched
			// qualifiers to a configured one. Every other combination leaves specialQualifierName
			// null, so every qualifier value is searched.
			if (options.Subject == SearchSubject.ANNOT)
			{
				switch (options.Topic)
				{
					case SearchTopic.FUNCTION:
						specialQualifierName = "GeneFunction";
						break;
					case SearchTopic.NAME:
						specialQualifierName = "GeneName";
						searchGeneNames = true;
						break;
					default:
						break;
				}
			}

			IList<string> exactKeywords = null;
			IList<string> splittableKeywords;
			// Gene-name keywords are split into exact terms, which are matched without wildcards,
			// and splittable terms, which become CONTAINS expressions. Other topics send every
			// keyword through CONTAINS.
			if (searchGeneNames)
			{
				var keywords = options.KeywordsArray.ToList();
				SearchUtils.SplitKeywordList(keywords, out splittableKeywords, out exactKeywords);
				splittableKeywords = SimpleQueryBuilder.CreateContainList(splittableKeywords, db.GetContainsFilter());
			}
			else
			{
				splittableKeywords = SimpleQueryBuilder.CreateContainList(options.KeywordsArray, db.GetContainsFilter());
			}

			//Execute search only if map set exist
			IList<NumId> mapSetIds = null;
			NumId organismId = NumId.INVALID_ID;
			// Map-set scope takes precedence over organism scope. If no ids are supplied, a name
			// or accession is resolved to a single id, and an unresolved map set or organism ends
			// the search with no results. With neither scope, all active map sets are searched.
			if (options.HasMapSetIdOrNameOrAccession())
			{
				mapSetIds = options.MapSetIds;
				if (mapSetIds == null || mapSetIds.Count <= 0)
				{
					var mapSetId = CrsDbSearchDao.GetMapSetId(db, options);
					if (mapSetId.IsValid)
					{
						mapSetIds = new List<NumId>(new[] { mapSetId });
					}
					else
					{
						return annotList;
					}
				}
			}
			else if (options.HasOrganismIdOrName())
			{
				organismId = CrsDbSearchDao.GetOrganismId(db, options);
				if (!organismId.IsValid)
				{
					return annotList;
				}
			}

			bool named = false;
			var queries = new List<SimpleQueryBuilder>();
			// Each CONTAINS keyword gets its own query, labelled with its index i, so score(i) in
			// its select list ranks it. The missing-Oracle-Text exception is thrown only once at
			// least one keyword reaches this loop, so a gene-name search with only exact terms
			// never throws it.
			if (!searchGeneNames || (splittableKeywords != null && splittableKeywords.Count > 0))
			{
				for (int i = 0; i < splittableKeywords.Count; ++i)
				{
					named = true;
					var qb = CreateSqlQueryBaseAndWhereClauses(mapSetIds, organismId, specialQualifierName, canJoinTrackId, i);
					if (!canUseContainsClause)
					{
						throw new NoResultException("Database does not support Oracle Text for Annotation Search", null);
					}
					else
					{
						qb.BuildSingleWhereContainClause(splittableKeywords[i], "value", true, i);
						queries.Add(qb);
					}
				}
			}

			string sql = "";
			object[] args = new object[0];
			// Exact terms are run in chunks from SplitInClause. The first chunk is unioned with
			// all the CONTAINS queries, and later chunks run on their own. The set removes hits
			// repeated across chunks using AnnotSearchHit equality or ordering. Above 500,000
			// exact terms a SortedSet is used instead of a HashSet. This path never orders by
			// c_score.
			if (exactKeywords != null && exactKeywords.Count > 0)
			{
				bool first = true;
				ICollection<AnnotSearchHit> hitSet;
				if (exactKeywords.Count <= 500 * 1000)
				{
					hitSet = new HashSet<AnnotSearchHit>();
				}
				else
				{
					hitSet = new SortedSet<AnnotSearchHit>();
				}

				foreach (var exactKeywordsRange in QueryUtils.SplitInClause(exactKeywords))
				{
					var exactQuery = CreateSqlQueryBaseAndWhereClauses(mapSetIds, organismId, specialQualifierName, canJoinTrackId);
					SimpleQueryBuilder.BuildNoWildCardWhereClause(exactQuery, exactKeywordsRange.ToList(), "value", true);
					if (first)
					{
						//Union queries
						queries.Add(exactQuery);
						SimpleQueryBuilder.UnionQueries(queries, out sql, out args);
						first = false;
					}
					else
					{
						sql = exactQuery.BuildSql();
						args = exactQuery.BuildBindVars();
					}

					if (!string.IsNullOrEmpty(sql))
					{
						using (var results = db.SelectB(sql, args))
						{
							hitSet.AddRange(results.Select((rs) =>
							{
								return CreateAnnotSearchHit(rs, /*hasQualifier*/true);
							}));
						}
					}
				}

				//Return hits
				annotList = hitSet.ToList();
			}
			else
			{
				// With no CONTAINS query and no exact terms, sql stays empty and no query is run,
				// so the empty list is returned.
				if (queries.Count > 1)
				{
					SimpleQueryBuilder.UnionQueries(queries, out sql, out args);
				}
				else if (queries.Count == 1)
				{
					sql = queries[0].BuildSql();
					args = queries[0].BuildBindVars();
				}

				// named is set only when a CONTAINS query was built. Wrapping the union in an
				// outer select lets the rows be ordered by c_score, best match first, across all
				// the unioned branches.
				if (named)
				{
					// order by score
					sql = ("\r\n" + "select *" + "\r\n"
							+ "from (" + "\r\n"
								+ "   " + sql.ToString() + "\r\n"
							+ ")" + "\r\n"
							+ "order by c_score desc").Trim();
				}

				if (!string.IsNullOrEmpty(sql))
				{
					using (var results = db.SelectB(sql, args))
					{
						annotList.AddRange(results.Select((rs) =>
						{
							return CreateAnnotSearchHit(rs, /*hasQualifier*/true);
						}));
					}
				}
			}
			return annotList;
		}

		/// <summary>
		/// With a score index the select list adds score(n) so CONTAINS hits can be ranked;
		/// exact-match queries pass no index and carry a constant zero score column.
		/// </summary>
		private static SimpleQueryBuilder CreateSqlQueryBaseAndWhereClauses(
			IList<NumId> mapSetIds, NumId organismId, [CanBeNull] string specialQualifierName, bool canJoinTrackId, int? containsScoreIndex = null)
		{
			// Only map-set scope adds the mapsets derived table, bound to the id list. Map-set
			// scope and the no-scope case also add the oc table when a qualifier key is set.
			// Organism scope adds no table and filters with an IN subquery instead.
			string sql = !containsScoreIndex.HasValue ? QUERY_BASE : string.Format(QUERY_BASE_WITH_SCORE_FMT, containsScoreIndex.Value);

			string bindVar = null;
			if (mapSetIds != null && mapSetIds.Count > 0)
			{
				bindVar = "mapSetIds";
				sql += ", (select map_set_id, organism_id, chrom_version from map_set where map_set_id in (:" + bindVar + "<list(numid)>)) mapsets";
				sql += BuildSearchGeneSubQuery(specialQualifierName);
			}
			else if (!organismId.IsValid)
			{
				sql += BuildSearchGeneSubQuery(specialQualifierName);
			}

			var qb = new SimpleQueryBuilder(sql);

			//Standard where
			qb.AddWhere("ms.is_active = 1");
			qb.AddWhere("t.track_type = '" + TrackType.ANNOT_TRACK.ToString() + "'");
			// Without track_id support, an annotation is tied to a track by the same method and to
			// a map by the same genome DNA.
			if (canJoinTrackId)
			{
				qb.AddWhere("ga.track_id = t.track_id");
			}
			else
			{
				qb.AddWhere("ga.method = t.method");
				qb.AddWhere("ga.genome_dna_id = mm.genome_dna_id");
			}
			qb.AddWhere("mm.map_set_id = ms.map_set_id");
			qb.AddWhere("t.map_id = mm.map_id");
			qb.AddWhere("gaq.annot_id = ga.annot_id");

			//Optional where
			if (mapSetIds != null && mapSetIds.Count > 0)
			{
				// Restricts to the bound map sets. The configured-qualifier filters are resolved
				// per map set through the mapsets alias.
				qb.AddWhere("ms.map_set_id = mapsets.map_set_id");
				if (specialQualifierName != null)
				{
					qb.AddWhere(OC_WHERE_CLAUSE);
					qb.AddWhere(BuildWhereClauseForOrganismMapSet("mapsets"));
				}

				//Define bind var
				qb.SetBindVar(bindVar, mapSetIds);
			}
			else if (organismId.IsValid)
			{
				if (specialQualifierName != null)
				{
					qb.AddWhere(BuildWhereClauseForOrganism(specialQualifierName));
				}
				// The organism id is sent as a named bind variable.
				qb.AddWhere("organism_id = :organismId", "organismId", organismId);
			}
			else if (specialQualifierName != null)
			{
				// With no scope, each active map set is checked against the qualifier config rows
				// that apply to it.
				qb.AddWhere(OC_WHERE_CLAUSE);
				qb.AddWhere(BuildWhereClauseForOrganismMapSet("ms"));
			}
			return qb;
		}

		#endregion

		#region Get Organisms having physical maps

		/// <summary>
		/// Get the organisms to display in the annotation search page map select panel
		/// </summary>
		/// <returns>the organism info list</returns>
		public static IList<OrganismItem> GetOrganismsWithPhysicalMaps()
		{
			// Opens its own connection and returns each organism that has an active Physical or
			// Scaffold map set once, ordered by name without regard to case.
			var list = new List<OrganismItem>();

			using (var db = new QualaraDb(MapDb.ConnectionString))
			{
				using (var rs = db.SelectB("select distinct(ms.organism_id), o.name from map_set ms " +
										"inner join organism o on o.id =  ms.organism_id " +
										"where ms.map_type in ('Physical', 'Scaffold') and is_active = 1 order by lower(name)"))
				{
					foreach (QualaraResultSet item in rs)
					{
						list.Add(new OrganismItem
						{
							OrganismId = item.GetNumId("organism_id"),
							OrganismName = item.GetString("name")
						});
					}
				}
			}

			return list;
		}

		#endregion

		#region Create Annotation Search Result

		/// <summary>
		/// Start and end are shifted down by one, so a stored start_pos of 1 becomes 0. map_name
		/// fills both ChromosomeName and MapName. Passing false for hasQualifier lets rows without
		/// qualifier and value columns be read.
		/// </summary>
		public static AnnotSearchHit CreateAnnotSearchHit(QualaraResultSet rs, bool hasQualifier)
		{
			if (rs == null)
			{
				throw new ArgumentNullException("rs");
			}

			var annotHit = new AnnotSearchHit
			{
				ChromosomeName = rs.GetString("map_name"),
				Method = rs.GetString("method"),
				Id = rs.GetNumId("annot_id"),
				Start = rs.GetInt32("start_pos") - 1,
				End = rs.GetInt32("end_pos") - 1,
				MapId = rs.GetNumId("map_id"),
				MapSetId = rs.GetNumId("map_set_id"),
				MapName = rs.GetString("map_name"),
				MapLength = rs.GetInt32("map_length"),
				MapSetName = rs.GetString("display_name"),
				TrackId = rs.GetNumIdNullable("track_id"),
				OrganismId = rs.GetNumIdNullable("organism_id")
			};

			if (hasQualifier)
			{
				annotHit.QualifierName = rs.GetString("qualifier");
				annotHit.QualifierValue = rs.GetString("value");
			}

			return annotHit;
		}

		#endregion Create Annotation Search Result
		#region Get Annotation chromosome list

		/// <summary>
		/// Looks for the highest chrom_version among active Physical map sets that have at least
		/// one map linked to a chromosome. The bool result from SelectScalarIntB decides which
		/// query GetChromosomesInMapSet runs.
		/// </summary>
		private static bool GetMaxChromosomeVersionInMapSet([NotNull] QualaraDb crsDb, NumId mapSetId, out int version)
		{
			if (crsDb == null)
			{
				throw new ArgumentNullException("crsDb");
			}
			return crsDb.SelectScalarIntB(
					"select max(chrom_version)" +
					" from map_set ms " +
					"where map_set_id = :mapSetId and map_type='Physical' and is_active = 1 " +
					"and exists(select 1 from mk_map mp join genome_dna_vw gdv using(genome_dna_id)" +
					" where mp.map_set_id=ms.map_set_id and chromosome_id is not null)", out version,
					"mapSetId", mapSetId);
		}

		/// <summary>
		/// Same lookup over every map set of the organism rather than a single map set. Its result
		/// picks the query used by GetChromosomes.
		/// </summary>
		private static bool GetMaxChromosomeVersion([NotNull] QualaraDb crsDb, NumId organismId, out int version)
		{
			if (crsDb == null)
			{
				throw new ArgumentNullException("crsDb");
			}
			return crsDb.SelectScalarIntB(
					"select max(chrom_version)" +
					" from map_set ms " +
					"where organism_id = :organismId and map_type='Physical' and is_active = 1 " +
					"and exists(select 1 from mk_map mp join genome_dna_vw gdv using(genome_dna_id)" +
					" where mp.map_set_id=ms.map_set_id and chromosome_id is not null)", out version,
					"organismId", organismId);
		}

		/// <summary>
		/// When a version is found, only chromosome maps of that version are listed, in order_no
		/// order. Otherwise every chromosome map of the map set is listed. SetShortName is applied
		/// to the finished list in both cases.
		/// </summary>
		public static IList<ChromosomeInfo> GetChromosomesInMapSet(QualaraDb crsDb, NumId mapSetId)
		{
			var chromList = new List<ChromosomeInfo>();
			if (GetMaxChromosomeVersionInMapSet(crsDb, mapSetId, out var chromVer))
			{
				using (var rs = crsDb.SelectB("select "
						+ "   map_name, " +
						"seq_len as chrom_length " +
						"from genome_dna_vw" + "\r\n"
						+ "               join mk_map using(genome_dna_id)" + "\r\n"
						+ "               join map_set ms using(map_set_id)" + "\r\n"
						+ "              where chromosome_id is not null and map_set_id=:mapSetId and chrom_version=:chromVer " +
						"order by order_no ",
						"mapSetId", mapSetId, "chromVer", chromVer))
				{
					chromList.AddRange(from QualaraResultSet row in rs
									   select new ChromosomeInfo(row.GetString("map_name"), row.GetInt32("chrom_length")));
				}
			}
			else
			{
				using (var rs = crsDb.SelectB("select map_set_id, "
						  + "   map_name, " +
						  "seq_len as chrom_length " +
						  "from genome_dna_vw" + "\r\n"
						  + "               join mk_map using(genome_dna_id)" + "\r\n"
						  + "               join map_set ms using(map_set_id)" + "\r\n"
						  + "              where chromosome_id is not null and map_set_id=:mapSetId order by order_no ",
						  "mapSetId", mapSetId, "chromVer", chromVer))
				{
					while (rs.MoveNext())
					{
						chromList.Add(new ChromosomeInfo(rs.GetString("map_name"), rs.GetInt32("chrom_length")));
					}
				}
			}
			ChromosomeInfo.SetShortName(chromList);
			return chromList;
		}
		/// <summary>
		/// Opens a connection just for this lookup and disposes it before returning.
		/// </summary>
		public static IList<ChromosomeInfo> GetChromosomesInMapSet(NumId mapSetId)
		{
			using (var db = new QualaraDb(MapDb.ConnectionString))
			{
				return GetChromosomesInMapSet(db, mapSetId);
			}
		}

		/// <summary>
		/// When a version is found, chromosome maps from every organism map set at that version are
		/// listed. Otherwise the fallback query sorts by map_set_id descending and keeps only rows
		/// from the first map set it reads.
		/// </summary>
		public static IList<ChromosomeInfo> GetChromosomes(QualaraDb crsDb, NumId organismId)
		{
			var chromList = new List<ChromosomeInfo>();
			if (GetMaxChromosomeVersion(crsDb, organismId, out var chromVer))
			{
				using (var rs = crsDb.SelectB("select " +
						"   map_name, " +
						"seq_len as chrom_length " +
						"from genome_dna_vw" + "\r\n" +
						"               join mk_map using(genome_dna_id)" + "\r\n" +
						"               join map_set ms using(map_set_id)" + "\r\n" +
						"              where chromosome_id is not null and ms.organism_id=:organismId and chrom_version=:chromVer" +
						" order by order_no ",
						"organismId", organismId, "chromVer", chromVer))
				{
					chromList.AddRange(from QualaraResultSet row in rs
									   select new ChromosomeInfo(row.GetString("map_name"), row.GetInt32("chrom_length")));
				}
			}
			else
			{
				using (var rs = crsDb.SelectB("select map_set_id, "
						+ "   map_name, " +
						"seq_len as chrom_length " +
						"from genome_dna_vw" + "\r\n" +
						"               join mk_map using(genome_dna_id)" + "\r\n" +
						"               join map_set ms using(map_set_id)" + "\r\n" +
						"              where chromosome_id is not null and ms.organism_id=:organismId order by map_set_id desc, order_no ",
						"organismId", organismId, "chromVer", chromVer))
				{
					// The break stops at the first change of map set. For example, rows from map
					// sets 12, 12, 9 keep only the two rows from 12.
					NumId id = NumId.INVALID_ID;
					while (rs.MoveNext())
					{
						var currId = rs.GetNumId("map_set_id");
						if (!id.IsValid)
						{
							id = currId;
						}
						else if (currId != id)
						{
							break;
						}
						chromList.Add(new ChromosomeInfo(rs.GetString("map_name"), rs.GetInt32("chrom_length")));
					}
				}
			}
			ChromosomeInfo.SetShortName(chromList);
			return chromList;
		}
		/// <summary>
		/// Opens a connection just for this lookup and disposes it before returning.
		/// </summary>
		public static IList<ChromosomeInfo> GetChromosomes(NumId organismId)
		{
			using (var db = new QualaraDb(MapDb.ConnectionString))
			{
				return GetChromosomes(db, organismId);
			}
		}

		#endregion Get Annotation chromosome list
		#region Select Annotation

		/// <summary>
		/// Fills name, function, span and map details for each requested annotation. Rows come back
		/// ordered by annot_id, so all rows of one annotation are consecutive and a new object
		/// starts when the id changes. annotIds is enumerated several times, so it should be a
		/// stable collection.
		/// </summary>
		public static IEnumerable<SelectedAnnotInfo> GetSelectedAnnots(QualaraDb db, IEnumerable<NumId> annotIds)
		{
			string sql = string.Format("\r\n" +
				"select\r\n" +
				"   ga.annot_id\r\n" +
				"   , ga.method\r\n" +
				"   , oc.config_key\r\n" +
				"   , gaq.qualifier\r\n" +
				"   , gaq.value\r\n" +
				"   , mm.map_set_id\r\n" +
				"   , mm.map_id\r\n" +
				"   , ga.annot_start as start_pos\r\n" +
				"   , ga.annot_end as end_pos\r\n" +
				"   , mm.map_name\r\n" +
				"   , c.chrom_name\r\n" +
				"from map_set ms\r\n" +
				"   inner join mk_map mm on ms.map_set_id = mm.map_set_id\r\n" +
				"   inner join track t on t.map_id = mm.map_id\r\n" +
				"   inner join genome_dna_vw gdv on gdv.genome_dna_id = mm.genome_dna_id\r\n" +
				"   left outer join chromosome c on c.chromosome_id = gdv.chromosome_id\r\n" +
				"   inner join gdna_annot ga on ga.genome_dna_id = gdv.genome_dna_id\r\n" +
				"   left outer join genbank_annot_qualifier gaq on gaq.annot_id = ga.annot_id\r\n" +
				"   left outer join organism_config oc on oc.organism_id = gdv.organism_id\r\n" +
				"where ms.is_active = 1\r\n" +
				"   and t.track_type = '{0}'\r\n" +
				"   and oc.config_key in ('{1}', '{2}')\r\n" +
				"   and ga.annot_id in (:annotIds<list(numid)>)",
			TrackType.ANNOT_TRACK,
			"GeneName",
			"GeneFunction");

			// With config_key DESC, the GeneName row of a qualifier comes before its GeneFunction
			// row. The second pass relies on this when it compares Function with Name.
			string orderBy = "\r\norder by\r\n   ga.annot_id ASC\r\n   , gaq.qualifier ASC\r\n   , oc.config_key DESC";
			string trackIdJoin = "ga.track_id = t.track_id";
			string methodJoin = "ga.method = t.method";
			bool canJoinTrackId = AnnotDb.CanLoadByTrackId(db);
			// The first pass requires the qualifier to equal the configured value, so each value
			// is tied to the right key.
			string fullSql = sql + "\r\n" + "and " + (canJoinTrackId ? trackIdJoin : methodJoin) + "\r\n" + "and oc.config_value = gaq.qualifier" + "\r\n" + orderBy;

			// first query, using the qualifier + organism config
			var list = new List<SelectedAnnotInfo>();
			using (var rs = db.SelectB(fullSql, "annotIds", annotIds.ToList()))
			{
				SelectedAnnotInfo annot = null;
				while (rs.NextRow())
				{
					NumId annotId = rs.GetNumId("annot_id");
					if (annot == null || annot.AnnotId != annotId)
					{
						annot = new SelectedAnnotInfo
						{
							AnnotId = annotId,
							MapId = rs.GetNumIdNullable("map_id"),
							MapSetId = rs.GetNumIdNullable("map_set_id"),
							ChromName = rs.GetString("chrom_name"),
							Method = rs.GetString("method")
						};
						// Nullable arithmetic leaves a null position null, and a missing end gives
						// a one-point span. For example, start 100 with a null end becomes
						// Interval(99, 99).
						int? start = rs.GetInt32Nullable("start_pos") - 1;
						int? end = rs.GetInt32Nullable("end_pos") - 1;
						if (start != null)
						{
							if (end == null)
							{
								end = start;
							}
							annot.Span = new Interval(start.Value, end.Value);
						}
						list.Add(annot);
					}
					string configKey = rs.GetString("config_key");
					// First pass: Name keeps the longest GeneName value, while Function keeps the
					// first GeneFunction value it sees.
					if ("GeneName".Equals(configKey))
					{
						var val = rs.GetString("value");
						if (val != null && (annot.Name == null || annot.Name.Length < val.Length))
						{
							annot.Name = val;
						}
					}
					else if ("GeneFunction".Equals(configKey))
					{
						var val = rs.GetString("value");
						if (annot.Function == null && val != null)
						{
							annot.Function = val;
						}
					}
				}
				// Returns early only when every requested id was found. Duplicate ids in annotIds
				// make the counts differ, so the later passes still run.
				if (list.Count == annotIds.Count())
				{
					return list;
				}
			}

			// second search, without matching the configured qualifier
			fullSql = sql + "\r\n" + "and " + (canJoinTrackId ? trackIdJoin : methodJoin) + "\r\n" + orderBy;
			// Except drops ids already filled in, so each later pass only queries the annotations
			// still missing.
			using (var rs = db.SelectB(fullSql, "annotIds", annotIds.Except(
					from a in list
					select a.AnnotId).ToList()))
			{
				SelectedAnnotInfo annot = null;
				while (rs.NextRow())
				{
					NumId annotId = rs.GetNumId("annot_id");
					if (annot == null || annot.AnnotId != annotId)
					{
						annot = new SelectedAnnotInfo
						{
							AnnotId = annotId,
							MapId = rs.GetNumIdNullable("map_id"),
							MapSetId = rs.GetNumIdNullable("map_set_id"),
							ChromName = rs.GetString("chrom_name"),
							Method = rs.GetString("method")
						};
						int? start = rs.GetInt32Nullable("start_pos") - 1;
						int? end = rs.GetInt32Nullable("end_pos") - 1;
						if (start != null)
						{
							if (end == null)
							{
								end = start;
							}
							annot.Span = new Interval(start.Value, end.Value);
						}
						list.Add(annot);
					}
					var configKey = rs.GetString("config_key");
					// Without the qualifier match, every qualifier row appears once under each
					// config key. Name takes the first value seen under GeneName. Function is
					// replaced while it is null or equal to Name, so a differing value from a
					// later qualifier wins.
					if ("GeneName".Equals(configKey))
					{
						var val = rs.GetString("value");
						if (val != null && (annot.Name == null))
						{
							annot.Name = val;
						}
					}
					else if ("GeneFunction".Equals(configKey))
					{
						var val = rs.GetString("value");
						if (val != null)
						{
							if (annot.Function == null || annot.Function == annot.Name)
							{
								annot.Function = val;
							}
						}
					}
				}
				if (list.Count == annotIds.Count())
				{
					return list;
				}
			}

			// The third query drops the config_key filter, yet the outer join to organism_config
			// can still repeat each qualifier row once per config entry.
			sql = string.Format("\r\n" +
				"select\r\n" +
				"   ga.annot_id\r\n" +
				"   , ga.method\r\n" +
				"   , oc.config_key\r\n" +
				"   , gaq.qualifier\r\n" +
				"   , gaq.value\r\n" +
				"   , mm.map_set_id\r\n" +
				"   , mm.map_id\r\n" +
				"   , ga.annot_start as start_pos\r\n" +
				"   , ga.annot_end as end_pos\r\n" +
				"   , mm.map_name\r\n" +
				"   , c.chrom_name\r\n" +
				"from map_set ms\r\n" +
				"   inner join mk_map mm on ms.map_set_id = mm.map_set_id\r\n" +
				"   inner join track t on t.map_id = mm.map_id\r\n" +
				"   inner join genome_dna_vw gdv on gdv.genome_dna_id = mm.genome_dna_id\r\n" +
				"   left outer join chromosome c on c.chromosome_id = gdv.chromosome_id\r\n" +
				"   inner join gdna_annot ga on ga.genome_dna_id = gdv.genome_dna_id\r\n" +
				"   left outer join genbank_annot_qualifier gaq on gaq.annot_id = ga.annot_id\r\n" +
				"   left outer join organism_config oc on oc.organism_id = gdv.organism_id\r\n" +
				"where ms.is_active = 1\r\n" +
				"   and t.track_type = '{0}'\r\n" +
				"   and ga.annot_id in (:annotIds<list(numid)>)\r\n" +
				"   and {1}", TrackType.ANNOT_TRACK, (canJoinTrackId ? trackIdJoin : methodJoin)) + orderBy;

			// 3rd search, without organism config keys: search all qualifiers
			using (var rs = db.SelectB(sql, "annotIds", annotIds.Except(
					from a in list
					select a.AnnotId).ToList()))
			{
				SelectedAnnotInfo annot = null;
				while (rs.NextRow())
				{
					NumId annotId = rs.GetNumId("annot_id");
					if (annot == null || annot.AnnotId != annotId)
					{
						annot = new SelectedAnnotInfo
						{
							AnnotId = annotId,
							MapId = rs.GetNumIdNullable("map_id"),
							MapSetId = rs.GetNumIdNullable("map_set_id"),
							ChromName = rs.GetString("chrom_name"),
							Method = rs.GetString("method")
						};
						int? start = rs.GetInt32Nullable("start_pos") - 1;
						int? end = rs.GetInt32Nullable("end_pos") - 1;
						if (start != null)
						{
							if (end == null)
							{
								end = start;
							}
							annot.Span = new Interval(start.Value, end.Value);
						}
						list.Add(annot);
					}

					// Without organism config the name is guessed from any qualifier whose label
					// contains "name", keeping the longest value; a row with a null qualifier from
					// the outer join is skipped here.
					if (rs.GetString("qualifier")?.ToLower().Contains("name") == true)
					{
						var val = rs.GetString("value");
						if (val != null)
						{
							if (annot.Name == null || annot.Name.Length < val.Length)
							{
								annot.Name = val;
							}
						}
					}
					// Function keeps the longest value of any qualifier, including the name
					// qualifier, so Function may end up equal to Name.
					var tmp = rs.GetString("value");
					if (tmp != null)
					{
						if ((annot.Function == null ? 0 : annot.Function.Length) < tmp.Length)
						{
							annot.Function = tmp;
						}
					}
				}
				// Returns after this pass even if some ids were never found. Those ids are simply
				// absent from the list.
				return list;
			}
		}

		#endregion

		#region Get Annot Ids by protein names

		/// <summary>
		/// Reads the qualifier name that identifies proteins. The query has no organism or map-set
		/// filter and is read as a single scalar.
		/// </summary>
		private static readonly string GET_PROTEIN_IDENTIFIER_QUALIFIER = ("\r\n" +
"select config_value\r\n" +
"from   organism_config\r\n" +
"where  app_feature = 'PROTEIN_LOOKUP'\r\n" +
"and    config_key = 'PROTEIN_LOOKUP'").Trim();

		/// <summary>
		/// Matching compares lower(value) against lowered input names, so the match ignores case.
		/// Results are limited to one map set.
		/// </summary>
		private static readonly string GET_ANNOT_ID_BY_GENE_NAME = ("\r\n" +
"select annot_id,value\r\n" +
"from   genbank_annot_qualifier\r\n" +
"join   gdna_annot using(annot_id)\r\n" +
"join   mk_map using(genome_dna_id)\r\n" +
"where  qualifier = :Qualifier\r\n" +
"and    map_set_id = :MapSetId\r\n" +
"and    lower(value) in (:GeneNames<list(varchar)>)").Trim();

		/// <summary>
		/// An empty or missing qualifier name throws before any lookup. The input names are queried
		/// in chunks from SplitInClause, and the map is built with a fallback factory that yields
		/// NumId.INVALID_ID.
		/// </summary>
		public static IDictionary<string, NumId> GetAnnotIdsByProteinNames(QualaraDb db, NumId mapSetId, IList<string> proteinNames)
		{
			string attribute = db.SelectScalarB<string>(GET_PROTEIN_IDENTIFIER_QUALIFIER);
			if (string.IsNullOrEmpty(attribute))
			{
				throw new QualaraException("The identifier for proteins does not exist in the ORGANISM_CONFIG table.");
			}

			var map = new SafeDictionary<string, NumId>(() => NumId.INVALID_ID);
			foreach (var proteinNamesRange in QueryUtils.SplitInClause(proteinNames))
			{
				using (var rs = db.SelectB(GET_ANNOT_ID_BY_GENE_NAME,
						"Qualifier", attribute,
						"MapSetId", mapSetId,
						"GeneNames", proteinNamesRange.Select(sl => { return sl.ToLower(); }).ToList()))
				{
					while (rs.MoveNext())
					{
						// The key is the value as stored in the database, so it can differ in case
						// from the protein name the caller supplied.
						map.Add(rs.GetString("VALUE"), rs.GetNumId("ANNOT_ID"));
					}
				}
			}
			return map;
		}

		#endregion
	}
}
