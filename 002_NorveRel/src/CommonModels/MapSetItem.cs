/*
 * Describes a map set with display and organism fields, and gives it identity based on MapSetId
 * alone: the typed Equals, the object Equals override and GetHashCode all ignore every other
 * property.
 */
using System;
using JetBrains.Annotations;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.CommonModels
{
	public class MapSetItem : IEquatable<MapSetItem>, IMapSetItem
	{
		public NumId MapSetId { get; set; }

		public string DisplayName { get; set; }

		public string DistanceUnit { get; set; }

		public string Accession { get; set; }

		public NumId OrganismId { get; set; }

		public string AlternativeOrganismId { get; set; }

		public string Cultivar { get; set; }

		public string OrganismName { get; set; }

		public int? ChromVersion { get; set; }
		
		public string Description { get; set; }

		public MapType MapType { get; set; }
		
		/// <summary>
		/// Read-only alias that returns the same value as MapType.
		/// </summary>
		public MapType MapTypeValue => MapType;

		public bool Equals(MapSetItem other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return MapSetId.Equals(other.MapSetId);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The runtime types must match exactly, so an instance of a derived type never equals
			// a base instance, even when both have the same MapSetId.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((MapSetItem) obj);
		}

		public override int GetHashCode()
		{
			return MapSetId.GetHashCode();
		}

		public override string ToString()
		{
			return $"Map Set {MapSetId} ('{DisplayName}')";
		}
	}
}
