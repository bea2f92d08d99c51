namespace NorveRel.Tree
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Qualara.DataStore;
	using Qualara.Db;
	using static NorveRel.CommonModels.Maps;

	public partial class TreeStore
	{
		// Defines a key used for storing the result of GetTreeHierarchy() calls.  If GetTreeHierarchy
		// is called again with the same arguments - i.e. the same list of included MapTypes, 
		// the same list of excluded MapTypes, and the same quality qualifier - then we use this key
		// to check the cache for the results.
		private class TreeHierarchyKey : IEquatable<TreeHierarchyKey>, IItemKey
		{
			/// <summary>
			/// The lists are compared as sets of the same size, so order does not matter, but
			/// repeated entries can make two different lists compare equal.
			/// </summary>
			public readonly ICollection<MapType> IncludedMapTypes;
			public readonly ICollection<MapType> ExcludedMapTypes;
			public readonly string MapSetQualityQualifier;

			public TreeHierarchyKey(ICollection<MapType> includedMapTypes, ICollection<MapType> excludedMapTypes, string mapSetQualityQualifier)
			{
				IncludedMapTypes = includedMapTypes;
				ExcludedMapTypes = excludedMapTypes;
				MapSetQualityQualifier = mapSetQualityQualifier;
			}

			public bool Equals(TreeHierarchyKey other)
			{
				if (other == null)
				{
					return false;
				}
				if (ReferenceEquals(this, other))
				{
					return true;
				}
				// A null list only equals another null list. An empty list does not equal null,
				// even though the hash gives both the same value.
				return CompareLists(IncludedMapTypes, other.IncludedMapTypes)
					&& CompareLists(ExcludedMapTypes, other.ExcludedMapTypes)
					&& Equals(MapSetQualityQualifier, other.MapSetQualityQualifier);
			}

			private static bool CompareLists(ICollection<MapType> list, ICollection<MapType> otherList)
			{
				if (list == null)
				{
					return otherList == null;
				}
				if (otherList == null)
				{
					return false;
				}
				if (list.Count != otherList.Count)
				{
					return false;
				}
				// Each element is checked with Contains on the other collection, so this costs
				// Count squared for lists.
				return list.All(otherList.Contains);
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
				if (obj.GetType() != GetType())
				{
					return false;
				}

				return Equals((TreeHierarchyKey)obj);
			}

			public override int GetHashCode()
			{
				// Calculate Hash Code as MapSetQualityQualifier * IncludedMapTypes * ExcludedMapTypes
				unchecked
				{
					// 397 is used for both null and empty lists, so those keys share a hash.
					// Equals still tells them apart.
					return (((MapSetQualityQualifier != null ? MapSetQualityQualifier.GetHashCode() : 0) * -1521134295) + GetListHash(IncludedMapTypes)) * -1521134295 + GetListHash(ExcludedMapTypes);
				}
			}

			private int GetListHash(ICollection<MapType> list)
			{
				// We cannot use the .Net List.GetHashCode() because the hash code is not a function
				// of the list contents - it is generated when a list is created.  So creating a list
				// and then populating it would give different hash codes for two lists that contain
				// the same MapSets.
				int ret = 397;
				if (list == null || list.Count == 0)
					return ret;
				// Summing makes the hash independent of element order, which matches CompareLists.
				// For example, [A,B] and [B,A] both give 397 + 31*hA + 31*hB.
				foreach (MapType item in list)
					ret += 31 * item.GetHashCode();
				return ret;
			}

			public string ToKeyString()
			{
				// Entries are joined in their stored order, so two keys that are Equals can still
				// produce different key strings.
				return $"in:[{Qualara.Common.QualaraUtil.JoinString(IncludedMapTypes, ", ")}],ex:[{Qualara.Common.QualaraUtil.JoinString(ExcludedMapTypes, ", ")}],qual:[{MapSetQualityQualifier}]";
			}
		}

		// Defines a key used for storing the results of GetDistinctTrackNames().
		public struct TrackNamesKey : IEquatable<TrackNamesKey>, IItemKey
		{
			public readonly NumId MapSetId;
			public readonly TrackType[] TrackTypes;

			public TrackNamesKey(NumId mapSetId, TrackType[] trackTypes)
			{
				MapSetId = mapSetId;
				TrackTypes = trackTypes;
			}

			public bool Equals(TrackNamesKey other)
			{
				// TrackTypes is compared by array reference, not by contents. Two separately built
				// arrays with the same types never match, and the hash below is reference based
				// too.
				return MapSetId.Equals(other.MapSetId) && Equals(TrackTypes, other.TrackTypes);
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				if (obj.GetType() != GetType())
				{
					return false;
				}
				return Equals((TrackNamesKey)obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					return (MapSetId.GetHashCode() * 397) ^ (TrackTypes != null ? TrackTypes.GetHashCode() : 0);
				}
			}

			public string ToKeyString()
			{
				// A null TrackTypes gives just the id, while an empty array gives the id followed
				// by a colon, so the two get different strings.
				return MapSetId + (TrackTypes == null ? "" : ":" + Qualara.Common.QualaraUtil.JoinString(TrackTypes, ","));
			}
		}

		public struct DistinctTracksKey : IItemKey, IEquatable<DistinctTracksKey>
		{
			public readonly NumId MapSetId;
			public DistinctTracksKey(NumId mapSetId)
			{
				MapSetId = mapSetId;
			}

			public bool Equals(DistinctTracksKey other)
			{
				return MapSetId.Equals(other.MapSetId);
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
					return false;
				// Boxed null and other types fail the pattern test, so the explicit null check
				// adds nothing beyond clarity.
				return obj is DistinctTracksKey key && Equals(key);
			}

			public override int GetHashCode()
			{
				return MapSetId.GetHashCode();
			}

			public string ToKeyString()
			{
				return "dtk:" + MapSetId;
			}
		}

		// Defines a cache item containing a list of track names
		public class TrackNamesList
		{
			public IList<string> TrackNames { get; set; }
			public TrackNamesList() { }
			public TrackNamesList(IList<string> trackNames)
			{
				TrackNames = trackNames;
			}
		}

		public class MapSetForMapKey : IEquatable<MapSetForMapKey>, IItemKey
		{
			public readonly NumId MapId;

			public MapSetForMapKey(NumId mapId)
			{
				MapId = mapId;
			}

			public bool Equals(MapSetForMapKey other)
			{
				if (other == null)
				{
					return false;
				}
				if (ReferenceEquals(this, other))
				{
					return true;
				}
				return MapId.Equals(other.MapId);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
				{
					return false;
				}
				if (ReferenceEquals(this, obj))
				{
					return true;
				}
				if (obj.GetType() != GetType())
				{
					return false;
				}
				return Equals((MapSetForMapKey)obj);
			}

			public override int GetHashCode()
			{
				return MapId.GetHashCode();
			}

			public string ToKeyString()
			{
				// The "ms4m:" prefix keeps this string apart from the plain map-set-id keys used
				// elsewhere in the store.
				return "ms4m:" + MapId;
			}
		}
	}
}
