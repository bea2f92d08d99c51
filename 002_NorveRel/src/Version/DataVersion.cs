/*
 * Describes one record of a data change, made of a category, an optional map set, a key and the
 * time of modification, plus a fixed description for each category. The descriptions are used when
 * a missing category row is inserted.
 */
using System.Collections.Generic;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Version
{
	public class DataVersion
	{
		/// <summary>
		/// Needs an entry for every category InsertCategoriesIfNeeded may insert, because the
		/// lookup there throws on a missing key.
		/// </summary>
		public static IDictionary<DataVersionCategory, string> DataVersionDescriptions = new Dictionary<DataVersionCategory, string>()
		{
			{DataVersionCategory.TRACK_NAME, "A track was updated for every map on this map set. The DATA_KEY is the track name."},
			{DataVersionCategory.ORTHOLOG_BLOCK, "This item represents a compressed ortholog block; the DATA_KEY must be left empty"},
			{DataVersionCategory.SYNTENY, "This item represents records in TRACK_CONNECTOR with ribbons; the DATA_KEY must be left empty"},
			{DataVersionCategory.MAP_SET, "Map set is inserted. Map set tree need to be refreshed"},
			{DataVersionCategory.ORTHOLOGS, "New batch of ortholog loaded into MARKER_RELATION"}
		};

		public NumId MapSetId { get; set; }
		public DataVersionCategory Category { get; set; }
		public string Key { get; set; }

		public System.DateTime DateModified { get; set; }
		
		public string ToCacheCategoryString()
		{
			// Builds the key as mapSetId.Category.Key; an invalid map set leaves the first part
			// empty, so a global SYNTENY entry with an empty key yields ".SYNTENY.".
			if (!MapSetId.IsValid)
			{
				return $".{Category}.{Key}";
			}

			// ReSharper disable once PossibleNullReferenceException
			return $"{MapSetId}.{Category}.{Key}";
		}

		/// <summary>
		/// Same key shape fixed to TRACK_NAME, so a track's key can be formed without building a
		/// DataVersion.
		/// </summary>
		public static string ToCacheCategoryString(NumId mapSetId, string trackName)
		{
			if (!mapSetId.IsValid)
			{
				return $".{DataVersionCategory.TRACK_NAME}.{trackName}";
			}

			// ReSharper disable once PossibleNullReferenceException
			return $"{mapSetId}.{DataVersionCategory.TRACK_NAME}.{trackName}";
		}
	}

	public class DataVersionInfo
	{
		public bool Supported { get; set; }
		[CanBeNull]
		public IList<DataVersion> DataVersions { get; set; }
	}
}
