/*
 * Reads and deletes rows of the organism_config table, which map an application feature and a
 * config key to configured values such as annotation qualifier names and qualifier links. Some
 * members only build SQL text for use in other queries. Others run queries on a QualaraDb passed
 * in by the caller, while GetRecords opens its own connection from MapDb.ConnectionString.
 * Qualifier-link lookups go through LoadQualifierLinks. It tries a query that selects the label
 * columns, then one that selects nulls in their place, and turns the rows into OrganismConfigRow
 * objects through CreateOrganismConfigList before handing them to
 * OrganismConfigUtils.BuildQualifierLinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Db;
using Qualara.Exceptions;
using NorveRel.Qualifier;
using JetBrains.Annotations;

namespace NorveRel
{
	public static class OrganismConfigDb
	{
		/// <summary>
		/// Value of app_feature for qualifier-link rows; LoadQualifierLinks also writes it as the
		/// Feature of every row it builds, whatever the query returned.
		/// </summary>
		public const string QUALIFIER_LINK = "QUALIFIER_LINK";
		public const string ANNOTATION_SEARCH = "ANNOTATION_SEARCH";
		public const string TRANSCRIPT_NAME = "TRANSCRIPT_NAME";
		/// <summary>
		/// Matched exactly against organism_config.config_key; the same literal 'GeneName' is
		/// repeated in the SQL of GetGeneNameQualifiersForMapSet and GetAnnotNameQualifiersList.
		/// </summary>
		public const string GENE_NAME = "GeneName";

		/// <summary>
		/// Built once during type initialization; the SQL text returned lists the annotation
		/// qualifiers configured as gene names.
		/// </summary>
		public static readonly string GENE_NAME_VIEW = BuildAnnotOrganismConfigClause(ANNOTATION_SEARCH, GENE_NAME);

		public static readonly string GENE_NAME_VIEW_USING_MAPSETID =
			BuildAnnotOrganismConfigUsingMapSetId(ANNOTATION_SEARCH, GENE_NAME);

		/// <summary>
		/// Builds a query returning distinct annotation id, qualifier name and value wherever the
		/// qualifier appears as config_value for the given feature and key. A config row applies to
		/// a map set in one of two ways. It can name the map set's map_set_id directly. If its
		/// map_set_id is null, it must match the organism and a version rule: an unversioned map
		/// set takes only unversioned rows, and a versioned one takes unversioned rows or rows with
		/// an equal genome_version. For example, chrom_version 3 matches config rows with
		/// genome_version null or 3, but not 2.
		/// </summary>
		public static string BuildAnnotOrganismConfigClause(string appFeature, string configKey)
		{
			// Single quotes in the arguments are doubled so that each value stays inside its SQL
			// string literal.
			return $@"select distinct ga.annot_id, gaq.qualifier as qual_name, gaq.value as qual_value
from gdna_annot ga,
     mk_map mp,
     map_set ms, 
     genbank_annot_qualifier gaq, 
     organism_config oc
where gaq.annot_id = ga.annot_id
 and mp.genome_dna_id = ga.genome_dna_id
 and ms.map_set_id = mp.map_set_id
 and oc.app_feature = '{appFeature?.Replace("'", "''")}' 
 and oc.config_key = '{configKey?.Replace("'", "''")}'
 and oc.config_value = gaq.qualifier
 and (
   (oc.map_set_id is not null and oc.map_set_id = ms.map_set_id) or
   (oc.map_set_id is null and oc.organism_id = ms.organism_id and (
      (ms.chrom_version is null and oc.genome_version is null) or
      (ms.chrom_version is not null and (oc.genome_version is null or oc.genome_version = ms.chrom_version)))))";
		}

		/// <summary>
		/// Narrower variant of BuildAnnotOrganismConfigClause that accepts only config rows whose
		/// map_set_id equals the annotation's map set, so organism-level rows with a null
		/// map_set_id never match here.
		/// </summary>
		public static string BuildAnnotOrganismConfigUsingMapSetId(string appFeature, string configKey)
		{
			return $@"select distinct ga.annot_id, gaq.qualifier as qual_name, gaq.value as qual_value
from gdna_annot ga,
     mk_map mp,
     genbank_annot_qualifier gaq, 
     organism_config oc
where gaq.annot_id = ga.annot_id
 and mp.genome_dna_id = ga.genome_dna_id
 and oc.app_feature = '{appFeature?.Replace("'", "''")}' 
 and oc.config_key = '{configKey?.Replace("'", "''")}'
 and oc.config_value = gaq.qualifier
 and oc.map_set_id = mp.map_set_id";
		}

		/// <summary>
		/// Gets qualifier links for a given organism/version
		/// </summary>
		static ICollection<QualifierLinkInfo> GetQualifierLinks(QualaraDb db, NumId organismId, int? genomeVersion)
		{
			// With no version, only unversioned rows qualify; with a version, both unversioned
			// rows and rows of that version qualify. Unlike GetQualifierLinksNoMapSet, this query
			// does not exclude rows that carry a map_set_id.
			var versionClause = genomeVersion == null
				? "genome_version is null"
				: "(genome_version is null or genome_version = :genomeVersion)";
			// The second query differs only in selecting nulls for the labels; LoadQualifierLinks
			// runs it only when the first one throws.
			var qualifierLinks =
				LoadQualifierLinks(db,
					new string[]
					{

						string.Format(
							"select config_key, config_value, qualifier_label, link_label from organism_config where organism_id = :organismId and app_feature = 'QUALIFIER_LINK' and {0} order by genome_version, qualifier_label" //with labels
							,
							versionClause),
						string.Format(
							"select config_key, config_value, null as qualifier_label, null as link_label from organism_config where organism_id = :organismId and app_feature = 'QUALIFIER_LINK' and {0} order by genome_version, qualifier_label" // without labels
							,
							versionClause)
					}, new object[]
					{
						"organismId", organismId,
						"genomeVersion", genomeVersion
					});
			return qualifierLinks;
		}

		/// <summary>
		/// Map-set links are tried first, only for a present and valid mapSetId. If they yield
		/// nothing, organism-level rows without a map set are read for the given version. Any
		/// exception in either lookup is caught, and the organism query that ignores map_set_id is
		/// run instead; an exception there propagates. With a null organismId the result is
		/// whatever records held, which can be null.
		/// </summary>
		public static ICollection<QualifierLinkInfo> GetQualifierLinks(QualaraDb db, NumId? mapSetId, NumId? organismId,
			int? genomeVersion)
		{
			ICollection<QualifierLinkInfo> records = null;
			try
			{
				if (mapSetId != null)
				{
					if (mapSetId.Value.IsValid)
					{
						records = GetQualifierLinksByMapSet(db, mapSetId.Value);
					}
				}

				if (records == null || records.Count == 0)
				{
					if (organismId != null)
					{
						records = GetQualifierLinksNoMapSet(db, organismId.Value, genomeVersion);
					}
				}
			}
			catch
			{
				if (organismId != null)
				{
					records = GetQualifierLinks(db, organismId.Value, genomeVersion);
				}
			}

			return records;
		}

		/// <summary>
		/// Reads QUALIFIER_LINK rows bound to one map set, joined to map_set and filtered by
		/// is_active = 1.
		/// </summary>
		static ICollection<QualifierLinkInfo> GetQualifierLinksByMapSet(QualaraDb db, NumId mapSetId)
		{
			// Throws before any query runs; the public GetQualifierLinks only calls this for valid
			// ids.
			if (!mapSetId.IsValid)
			{
				throw new ArgumentException(@"mapSetId must be valid", nameof(mapSetId));
			}
			var qualifierLinks =
				LoadQualifierLinks(db,
					new string[]
					{
						"SELECT config_key, config_value, qualifier_label, link_label "+
						"from organism_config " +
						"join map_set using (map_set_id) " +
						"where map_set_id = :mapSetId " +
						"  and is_active = 1 " +
						"  and app_feature = 'QUALIFIER_LINK' " +
						"order by genome_version, qualifier_label", //with labels
						"SELECT config_key, config_value, null as qualifier_label, null as link_label " +
						"from organism_config " +
						"join map_set using (map_set_id) " +
						"where map_set_id = :mapSetId " +
						"  and is_active = 1 " +
						"  and app_feature = 'QUALIFIER_LINK' " +
						"order by genome_version, qualifier_label" // without labels
					}, new object[]
					{
						"mapSetId", mapSetId
					});
			return qualifierLinks;
		}


		/// <summary>
		/// Gets qualifier links for a given organism/version
		/// </summary>
		static ICollection<QualifierLinkInfo> GetQualifierLinksNoMapSet(QualaraDb db, NumId organismId, int? genomeVersion)
		{
			// Same version rule as the other organism lookup, but restricted to rows with a null
			// map_set_id, so settings bound to one map set of the same organism are not mixed in.
			var versionClause = genomeVersion == null
				? "genome_version is null"
				: "(genome_version is null or genome_version = :genomeVersion)";
			var qualifierLinks =
				LoadQualifierLinks(db,
					new string[]
					{

						string.Format(
							"select config_key, config_value, qualifier_label, link_label from organism_config where organism_id = :organismId and app_feature = 'QUALIFIER_LINK' and {0} and map_set_id is null order by genome_version, qualifier_label" //with labels
							,
							versionClause),
						string.Format(
							"select config_key, config_value, null as qualifier_label, null as link_label from organism_config where organism_id = :organismId and map_set_id is null and app_feature = 'QUALIFIER_LINK' and {0} order by genome_version, qualifier_label" // without labels
							,
							versionClause)
					}, new object[]
					{
						"organismId", organismId,
						"genomeVersion", genomeVersion
					});
			return qualifierLinks;
		}

		/// <summary>
		/// Loads all organism config rows
		/// </summary>
		public static IList<OrganismConfigRow> LoadAllQualifierLinks(QualaraDb db)
		{
			var result = new List<OrganismConfigRow>();
			// Reads every organism_config row of any app_feature, and unlike
			// CreateOrganismConfigList keeps the organism, feature, map set and genome version
			// read from each row.
			using (var cursor =
				QualaraDbHelper.SelectB(db, "select organism_id, app_feature, config_key, config_value, genome_version, qualifier_label, link_label, map_set_id from organism_config"))
			{
				foreach (var record in cursor)
				{
					var key = record.GetString("config_key");
					// Rows with a null or empty key or value are skipped, the same rule
					// CreateOrganismConfigList applies.
					if (string.IsNullOrEmpty(key))
					{
						continue;
					}
					var value = record.GetString("config_value");
					if (string.IsNullOrEmpty(value))
					{
						continue;
					}
					OrganismConfigRow orc = new OrganismConfigRow()
					{
						OrganismId = record.GetNumIdNullable("organism_id"),
						Feature = record.GetString("app_feature"),
						ConfigKey = key,
						ConfigValue = value,
						QualifierLabel = record.GetString("qualifier_label"),
						LinkLabel = record.GetString("link_label"),
						MapSetId = record.GetNumIdNullable("map_set_id"),
						GenomeVersion = record.GetInt32Nullable("genome_version")
					};

					result.Add(orc);
				}
			}

			return result;
		}


		/// <summary>
		/// Tries each query in order until one runs without throwing, then passes its rows to
		/// OrganismConfigUtils.BuildQualifierLinks.
		/// </summary>
		static ICollection<QualifierLinkInfo> LoadQualifierLinks(QualaraDb db, [NotNull] string[] queries, object[] args)
		{
			Exception caughtException = null;
			ICollection<OrganismConfigRow> rows = null;
			foreach (var query in queries)
			{
				try
				{
					// Reset on each attempt so an earlier failure is forgotten once a later query
					// succeeds.
					caughtException = null;
					using (var cursor = db.Select(query, args))
					{
						// Rows get NumId.INVALID_ID as organism id and QUALIFIER_LINK as feature
						// instead of values read from the row.
						rows = CreateOrganismConfigList(cursor, NumId.INVALID_ID, QUALIFIER_LINK);
					}

					// CreateOrganismConfigList always returns a list, so the first query that runs
					// without throwing ends the loop, even with zero rows.
					if (rows != null)
					{
						break;
					}
				}
				catch (Exception e)
				{
					caughtException = e;
				}
			}

			// Set only when every query threw; the last failure is wrapped, keeping its message.
			if (caughtException != null)
			{
				throw new QualaraException(caughtException.Message, caughtException);
			}

			return OrganismConfigUtils.BuildQualifierLinks(rows);
		}

		/// <summary>
		/// Returns distinct gene-name qualifier names for a map set, using the same
		/// map-set-or-organism-and-version matching as BuildAnnotOrganismConfigClause, so rows of
		/// both levels are combined in one result.
		/// </summary>
		public static IList<string> GetGeneNameQualifiersForMapSet(QualaraDb db, NumId mapSetId)
		{
			var retVal = new List<string>();

			var sql =
				@"SELECT DISTINCT config_value FROM map_set ms
join organism_config oc ON (oc.map_set_id is not null and oc.map_set_id = ms.map_set_id) or
                  (oc.map_set_id is null and oc.organism_id = ms.organism_id and (
                     (ms.chrom_version is null and oc.genome_version is null) or
                     (ms.chrom_version is not null and (oc.genome_version is null or oc.genome_version = ms.chrom_version)))
                  )
WHERE ms.map_set_id=:mapSetId
AND config_key='GeneName'
AND app_feature='ANNOTATION_SEARCH'";

			using (var cursor = db.Select(sql, "mapSetId", mapSetId))
			{
				while (cursor.NextResult())
				{
					retVal.Add(cursor.GetString("config_value"));
				}
			}

			return retVal;
		}

		/// <summary>
		/// Looks up by organism only, through GetRecords, which opens its own connection; map set
		/// and genome version play no part.
		/// </summary>
		public static List<string> GetGeneNameQualifiers(NumId organismId)
		{
			return GetAnnotationSearchQualifiers(organismId, OrganismConfigDb.GENE_NAME);
		}

		public static List<string> GetGeneFunctionQualifiers(NumId organismId)
		{
			return GetAnnotationSearchQualifiers(organismId, "GeneFunction");
		}

		/// <summary>
		/// Filters ANNOTATION_SEARCH rows in memory by exact key. A value can appear more than once
		/// when rows differ only in their labels, because GetRecords applies distinct over key,
		/// value and both labels.
		/// </summary>
		static List<string> GetAnnotationSearchQualifiers(NumId organismId, string configKey)
		{
			return GetRecords(organismId, ANNOTATION_SEARCH).Where(oc => oc.ConfigKey == configKey).Select(oc => oc.ConfigValue).ToList();
		}

		static IList<OrganismConfigRow> GetRecords(NumId organismId, [NotNull] string feature)
		{
			// Throws for a null or empty feature before any connection is opened.
			if (string.IsNullOrEmpty(feature))
			{
				throw new ArgumentException(@"String is null or empty", nameof(feature));
			}

			object[] args =
			{
				"organismId", organismId,
				"feature", feature
			};

			// Connection and cursor are disposed on return; CreateOrganismConfigList reads all
			// rows into a list before that.
			using (var db = new QualaraDb(MapDb.ConnectionString))
			using (var cursor =
				db.Select(
					"select distinct config_key, config_value, link_label, qualifier_label from organism_config where organism_id = :organismId and app_feature = :feature",
					args))
			{
				return CreateOrganismConfigList(cursor, organismId, feature);
			}
		}

		/// <summary>
		/// Skips rows with a null or empty key or value and writes the given organism id and
		/// feature on each row instead of reading them; MapSetId and GenomeVersion are left unset.
		/// </summary>
		static IList<OrganismConfigRow> CreateOrganismConfigList(QualaraResultSet cursor, NumId organismId, string feature)
		{
			var result = new List<OrganismConfigRow>();
			foreach (var record in cursor)
			{
				var key = record.GetString("config_key");
				if (string.IsNullOrEmpty(key))
				{
					continue;
				}
				var value = record.GetString("config_value");
				if (string.IsNullOrEmpty(value))
				{
					continue;
				}

				result.Add(new OrganismConfigRow()
				{
					OrganismId = organismId,
					Feature = feature,
					ConfigKey = key,
					ConfigValue = value,
					QualifierLabel = record.GetString("qualifier_label"),
					LinkLabel = record.GetString("link_label")
				});
			}

			return result;
		}

		/// <summary>
		/// Create a subquery for qualifiers 
		/// </summary>
		/// <param name="key">Qualifier key</param>
		/// <param name="newStyle">
		/// For "new style" organism config settings map_set_id must not be null.
		/// For "old style" organism config settings map_set_id must be null.
		/// </param>
		/// <returns></returns>
		public static string MakeQualifierSubquery(string key, bool newStyle)
		{
			// The enclosing query must bind :organismId, and in the new style it must also expose
			// a map_set alias ms; the new style matches a row by organism or by that map set.
			if (newStyle)
			{
				return "select config_value from organism_config oc where (oc.organism_id = :organismId or oc.map_set_id = ms.map_set_id)" +
				       "   and oc.config_key ='" + key?.Replace("'", "''") + "'";
			}
			else
			{
				return "select config_value from organism_config oc where oc.organism_id = :organismId" +
				       "   and oc.config_key ='" + key?.Replace("'", "''") + "'";
			}
		}

		/// <summary>
		/// A setting that belongs to no organism is stored with a null organism_id under
		/// ORGANISM_LINK.
		/// </summary>
		static readonly string SELECT_ORGANISMS_LINK =
			"SELECT CONFIG_VALUE FROM ORGANISM_CONFIG WHERE ORGANISM_ID IS NULL AND APP_FEATURE = 'ORGANISM_LINK'";

		public static string GetOrganismsLink(QualaraDb db)
		{
			string organismsLink = db.SelectScalar<string>(SELECT_ORGANISMS_LINK);
			return organismsLink;
		}

		/// <summary>
		/// Deletes only rows bound to this map set; organism-level rows with a null map_set_id are
		/// kept.
		/// </summary>
		public static void RemoveMapSetReferences(QualaraDb db, NumId mapSetId)
		{
			db.Dml("delete from ORGANISM_CONFIG where map_set_id=:mapSetId", "mapSetId", mapSetId);
		}

		/// <summary>
		/// Levels are not combined here. Gene-name qualifiers bound to the map set win outright.
		/// Only when there are none are the organism's rows with no map set read, and no genome
		/// version filter is applied to them.
		/// </summary>
		public static IList<string> GetAnnotNameQualifiersList(QualaraDb db, NumId mapSetId)
		{
			List<string> qualifiers = new List<string>();
			using (var cursor = db.Select(
				"select config_value from organism_config where map_set_id=:mapSetId and app_feature='ANNOTATION_SEARCH' and config_key='GeneName'",
				"mapSetId", mapSetId))
			{
				while (cursor.NextResult())
				{
					qualifiers.Add(cursor.GetString("config_value"));
				}
			}

			if (qualifiers.Any())
			{
				return qualifiers;
			}

			// No qualifier was set for the map set id, so look for a qualifier set for the organism id
			using (var cursor = db.Select(
				"select config_value from organism_config oc join map_set ms using(organism_id) " +
				"where ms.map_set_id=:mapSetId and app_feature='ANNOTATION_SEARCH' and config_key='GeneName' " +
				"and oc.map_set_id is null",
				"mapSetId", mapSetId))
			{
				while (cursor.NextResult())
				{
					qualifiers.Add(cursor.GetString("config_value"));
				}
			}

			return qualifiers;
		}
	}
}
