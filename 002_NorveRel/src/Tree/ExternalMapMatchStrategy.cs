using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using NorveRel.Match;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Tree
{
	/// <summary>
	/// One way to match an external map against stored maps, kept in three forms: in memory, for
	/// display and as a SQL condition.
	/// </summary>
	public class ExternalMapMatcher
	{
		/// <summary>
		/// The criterion to use for matching.
		/// </summary>
		[NotNull]
		public readonly MatchCriteria Criterion;

		/// <summary>
		/// Extracts values from an ExternalMapInfo for matching.
		/// </summary>
		[NotNull]
		public readonly Func<ExternalMapInfo, object> PropertyExtractor;

		/// <summary>
		/// Extracts an example value from an IMapItem for display in the GUI.
		/// </summary>
		[NotNull]
		public readonly Func<IMapItem, string> ExampleValueExtractor;

		/// <summary>
		/// Determines whether an IMapItem matches a given property value.
		/// </summary>
		[NotNull]
		public readonly Func<IMapItem, object, bool> MapComparator;

		/// <summary>
		/// The SQL WHERE clause to use to find a match. The PROPS bind variable holds the property values to match.
		/// </summary>
		[NotNull]
		public readonly string WhereClause;

		/// <summary>
		/// The bind variable name used in the WHERE clause.
		/// </summary>
		public const string BIND_VAR = "PROPS";

		public ExternalMapMatcher(MatchCriteria criterion, Func<ExternalMapInfo, object> propertyExtractor, Func<IMapItem, string> exampleValueExtractor, Func<IMapItem, object, bool> mapComparator, string whereClause)
		{
			this.Criterion = criterion;
			this.PropertyExtractor = propertyExtractor;
			this.ExampleValueExtractor = exampleValueExtractor;
			this.WhereClause = whereClause;
			this.MapComparator = mapComparator;
		}
	}

	public class ExternalMapMatchStrategy
	{
		private readonly IList<ExternalMapMatcher> matchers;

		/// <summary>
		/// Default constructor for the match strategy.
		/// </summary>
		public ExternalMapMatchStrategy()
		{
			// Order here is the order GetAllMatchers returns; ACCESSION and CHROM_NAME read the
			// external MapName just as MAP_NAME does, so one name can match under several
			// criteria.
			matchers = new List<ExternalMapMatcher>
			{
				new ExternalMapMatcher(
					MatchCriteria.MAP_NAME,
					ex => ex.MapName,
					mi => mi.MapName ?? "",
					(mi, prop) => Equals(mi.MapName, prop),
					"mp.map_name in (:" + ExternalMapMatcher.BIND_VAR + "<list(varchar)>)"
				),
				new ExternalMapMatcher(
					MatchCriteria.MAP_ID,
					GetMapId,
					mi => mi.MapId.ToString(),
					(mi, prop) => Equals(mi.MapId, prop),
					"mp.map_id in (:" + ExternalMapMatcher.BIND_VAR + "<list(varchar)>)"
				),
				new ExternalMapMatcher(
					MatchCriteria.ACCESSION,
					ex => ex.MapName,
					mi => mi.MapAccession ?? "",
					(mi, prop) => Equals(mi.MapAccession, prop),
					"mp.accession_no in (:" + ExternalMapMatcher.BIND_VAR + "<list(varchar)>)"
				),
				new ExternalMapMatcher(
					MatchCriteria.CHROM_NAME,
					ex => ex.MapName,
					mi => mi.Chromosome?.Name,
					(mi, prop) => mi.Chromosome != null && Equals(mi.Chromosome.Name, prop),
					"ch.chrom_name in (:" + ExternalMapMatcher.BIND_VAR + "<list(varchar)>)"
				),
				new ExternalMapMatcher(
					MatchCriteria.GENOME_DNA_ID,
					GetMapId,
					mi => mi.GenomeDnaId.ToString(),
					(mi, prop) => Equals(mi.GenomeDnaId, prop),
					"mp.genome_dna_id in (:" + ExternalMapMatcher.BIND_VAR + "<list(varchar)>)"
				),
				new ExternalMapMatcher(
					MatchCriteria.ORIGINAL_ID,
					GetMapId,
					mi => mi.OriginalId.HasValue ? mi.OriginalId.ToString() : null,
					(mi, prop) => mi.OriginalId.HasValue && Equals(mi.OriginalId, prop),
					"mp.original_id in (:" + ExternalMapMatcher.BIND_VAR + "<list(varchar)>)"
				)
			};
		}

		/// <summary>
		/// Prefers the stored id; otherwise tries the name as an id, so an external name "1234" can
		/// match map 1234. Null means no id could be had.
		/// </summary>
		private static object GetMapId(ExternalMapInfo ex)
		{
			if (ex.MapId.IsValid)
			{
				return ex.MapId;
			}

			NumId mapId;
			if (NumId.TryParse(ex.MapName, out mapId))
			{
				return mapId;
			}

			return null;
		}

		public IList<ExternalMapMatcher> GetMatchers(IList<MatchCriteria> criteria = null)
		{
			// A null or empty list means no restriction and returns every matcher.
			if (criteria != null && criteria.Count > 0)
			{
				return matchers.Where(matcher => criteria.Contains(matcher.Criterion)).ToList();
			}

			// Hands out the internal list itself, not a copy.
			return matchers;
		}

		public IList<ExternalMapMatcher> GetAllMatchers()
		{
			return matchers;
		}
	}
}
