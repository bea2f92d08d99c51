/*
 * Immutable value that identifies a chosen track within a map set, with EMPTY representing no
 * selection. Equality and hashing use the map set id, the track name and the track type but not
 * MapSetName, so two selections that differ only in display name compare equal and hash the same.
 */
using System;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Controls.SyntenyMatrix
{
	public struct SyntenyTrackSelection : IEquatable<SyntenyTrackSelection>
	{
		public static readonly SyntenyTrackSelection EMPTY = new SyntenyTrackSelection(NumId.INVALID_ID, null, null, TrackType.Unknown);

		public readonly NumId MapSetId;
		public readonly string MapSetName;
		public readonly string TrackName;
		public readonly TrackType TrackType;

		public SyntenyTrackSelection(NumId selectedMapSetId, string mapSetName, string selectedTrackName,
			TrackType trackType)
		{
			MapSetId = selectedMapSetId;
			MapSetName = mapSetName;
			TrackName = selectedTrackName;
			TrackType = trackType;
		}

		/// <summary>
		/// A null track gives no name and TrackType.Unknown, which makes IsEmpty true.
		/// </summary>
		internal SyntenyTrackSelection(NumId selectedMapSetId, string mapSetName, TrackDropdownItem track)
		{
			MapSetId = selectedMapSetId;
			MapSetName = mapSetName;

			if (track != null)
			{
				TrackName = track.TrackName;
				TrackType = track.TrackType;
			}
			else
			{
				TrackName = null;
				TrackType = TrackType.Unknown;
			}
		}

		public bool Equals(SyntenyTrackSelection other)
		{
			// MapSetName is left out of the comparison on purpose, consistent with GetHashCode.
			return MapSetId.Equals(other.MapSetId) && string.Equals(TrackName, other.TrackName) &&
			       TrackType == other.TrackType;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is SyntenyTrackSelection && Equals((SyntenyTrackSelection)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = MapSetId.GetHashCode();
				// Combines the fields by multiplying by 397 and XORing; a null name contributes 0,
				// and unchecked lets the multiplication wrap instead of throwing.
				hashCode = (hashCode * 397) ^ (TrackName != null ? TrackName.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)TrackType;
				return hashCode;
			}
		}

		public override string ToString()
		{
			return $"[{MapSetName} ({MapSetId}: {TrackName}: {TrackType}]";
		}

		/// <summary>
		/// The track type is not considered here; a valid map set id with a null or empty track
		/// name still counts as empty.
		/// </summary>
		public bool IsEmpty => MapSetId == NumId.INVALID_ID || string.IsNullOrEmpty(TrackName);
	}
}
