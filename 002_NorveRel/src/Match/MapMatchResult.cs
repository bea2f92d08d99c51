/*
 * Holds match records that pair an optional grid cell with a required external map; each cell
 * carries a map item, a mismatch reason and a message. Two matches count as equal when their cells
 * are the same object, or both cells hold maps with equal MapId, and their external maps are
 * equal. The cloneable result keeps a map set, a match list and a success flag.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using JetBrains.Annotations;
using NorveRel.Tree;

namespace NorveRel.Match
{
	public class MapMatch
	{
		public MatchGridCell MapItem { get; set; }

		[NotNull]
		public ExternalMapInfo ExternalMap { get; set; }

		[UsedImplicitly]
		public string DisplayName { get; set; }

		public MapMatch(MatchGridCell mapItem, [NotNull] ExternalMapInfo externalMap)
		{
			if (externalMap == null) { throw new System.ArgumentNullException(nameof(externalMap)); }
			MapItem = mapItem;
			ExternalMap = externalMap;
		}

		/// <summary>
		/// Cells are compared by reference first, since MatchGridCell does not override Equals;
		/// distinct cells still match through equal MapId values.
		/// </summary>
		public virtual bool Equals(MapMatch other)
		{
			return (Equals(MapItem, other.MapItem) || MapItem != null && other.MapItem != null
				&& MapItem.Map != null && other.MapItem.Map != null
				&& Equals(MapItem.Map.MapId, other.MapItem.Map.MapId))
				&& ExternalMap.Equals(other.ExternalMap);
		}

		public override bool Equals(object obj)
		{   	 // if obj is null will return false;
			if (obj == null)
			{
				return false;
			}

			// if reference equal, then return true.
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((MapMatch)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Hashes the same MapId that equality compares, so matches that are equal through
				// MapId also get equal hashes.
				var mapId = MapItem != null && MapItem.Map != null ? (object)MapItem.Map.MapId : null;
				// With no cell or no map, the first term is 0, and 0 * 397 ^ h leaves just the
				// external map's hash h.
				return ((mapId != null ? mapId.GetHashCode() : 0) * 397) ^ ExternalMap.GetHashCode();
			}
		}
	}

	public class MatchGridCell
	{
		[CanBeNull]
		public MapGridViewItem Map { get; set; }

		public MisMatchReason Reason { get; set; }

		[CanBeNull]
		public string ErrorMessage { get; set; }

		public MatchGridCell() { }

		public MatchGridCell(MapGridViewItem mapItem)
			: this(mapItem, MisMatchReason.NONE, null)
		{ }

		public MatchGridCell(MapGridViewItem mapItem,
				MisMatchReason reason,
				string message)
		{
			Map = mapItem;
			this.Reason = reason;
			this.ErrorMessage = message;
		}
	}


	/// <summary>
	/// 	Interface for Map Match Results
	/// </summary>
	public partial interface IMapMatchResult
	{
		// ReSharper disable once UnusedMember.Global
		MapSetItem MapSet { get; set; }

		// ReSharper disable once UnusedMemberInSuper.Global
		IList<MapMatch> Matches { get; set; }

		bool Success { get; set; }
	}

	public class MapMatchResult : IMapMatchResult, System.ICloneable
	{
		public MapSetItem MapSet { get; set; }

		public IList<MapMatch> Matches { get; set; }

		public bool Success { get; set; }

		public MapMatchResult(IList<MapMatch> matches)
		{
			Matches = matches;
		}

		public MapMatchResult() { }

		protected virtual void CopyTo(MapMatchResult result)
		{
			result.MapSet = MapSet;
			// ToList gives the copy its own list, so adding to or removing from it leaves the
			// source list alone; the MapMatch objects inside are still shared.
			result.Matches = Matches.ToList();
			result.Success = Success;
		}

		public virtual object Clone()
		{
			var res = new MapMatchResult();
			CopyTo(res);
			return res;
		}
	}
}
