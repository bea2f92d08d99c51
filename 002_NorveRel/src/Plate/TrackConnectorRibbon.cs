/*
 * Holds one track connector as an immutable value: its id, display name, the spans it joins on
 * each side and an optional ARGB colour. Equality and hashing use only the id, so two ribbons with
 * the same id but different names, spans or colours compare equal.
 */
using System;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Plate {
    public struct TrackConnectorRibbon : IEquatable<TrackConnectorRibbon>
	{
		public readonly NumId TrackConnectorId;
		public readonly string DisplayName;
		public readonly DoubleLightInterval FromSpan;
        public readonly DoubleLightInterval ToSpan;

		public readonly int ColorArgb;
		/// <summary>
		/// A colour value of zero is read as no colour.
		/// </summary>
		public bool HasColor => ColorArgb != 0;

        public TrackConnectorRibbon(NumId trackConnectorId, string displayName, DoubleLightInterval fromSpan, DoubleLightInterval toSpan, int colorArgb)
        {
            TrackConnectorId = trackConnectorId;
            DisplayName = displayName;
            FromSpan = fromSpan;
            ToSpan = toSpan;
            ColorArgb = colorArgb;
        }

        public bool Equals(TrackConnectorRibbon other)
        {
            return TrackConnectorId.Equals(other.TrackConnectorId);
        }

        public override bool Equals(object obj)
		{
			if (obj is TrackConnectorRibbon) {
				var b = (TrackConnectorRibbon)obj;
				return Equals(b);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return TrackConnectorId.GetHashCode();
		}

		public static readonly TrackConnectorRibbon EMPTY = new TrackConnectorRibbon(NumId.INVALID_ID, null, DoubleLightInterval.EMPTY, DoubleLightInterval.EMPTY, 0);

		//publics
		public bool IsEmpty => NumId.INVALID_ID.Equals(TrackConnectorId) && string.IsNullOrEmpty(DisplayName);
    }
}
