/*
 * Defines the ribbon list between two tracks and the detail record for one connector ribbon. The
 * record combines both map ends, the ribbon itself and the string qualifiers it inherits.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Db.Query;

namespace NorveRel.Plate {
	public struct TrackRibbonList {
		public readonly NumId FromTrackId;
		public readonly NumId ToTrackId;
		public readonly NumId ToMapId;
		public readonly NumId FromMapId;

		public readonly ICollection<TrackConnectorRibbon> Ribbons;
		/// <summary>
		/// Parameters take fromMapId before toMapId, unlike the field order above.
		/// </summary>
		public TrackRibbonList(NumId fromTrackId, NumId toTrackId, NumId fromMapId, NumId toMapId, ICollection<TrackConnectorRibbon> ribbons) {
			FromTrackId = fromTrackId;
			ToTrackId = toTrackId;
			FromMapId = fromMapId;
			ToMapId = toMapId;
			Ribbons = ribbons;
		}

		public override string ToString() {
			return $"[{FromTrackId} (map {FromMapId}) x {ToTrackId} (map {ToMapId})]";
		}
	}
	public class TrackConnectorRibbonDetails : StringQualifierEnabled, ICloneable {
		public NumId TrackConnectorId { get; set; }
		public TrackConnectorMapDetails FromMap { get; set; }
		public TrackConnectorMapDetails ToMap { get; set; }

		public TrackConnectorRibbon Connector { get; set; }

		/// <summary>Qualifiers start unloaded (null); an empty map means the connector has none.</summary>
		public TrackConnectorRibbonDetails() : base(null) {
		}

		/// <summary>
		/// Needs both ends present with their own metadata and a non-empty Connector.
		/// </summary>
		public bool HasMetadata() {
			if (FromMap == null || !FromMap.HasMetadata() || ToMap == null || !ToMap.HasMetadata() || Connector.IsEmpty)
				return false;
			return true;
		}

		public bool HasQualifiers() {
			return Qualifiers != null;
		}

		/// <summary>
		/// MemberwiseClone shares the FromMap and ToMap objects with the original. The qualifier
		/// dictionary is copied, so edits to the copy's qualifiers do not reach the original, and a
		/// null map stays null.
		/// </summary>
		public object Clone() {
			var copy = (TrackConnectorRibbonDetails)MemberwiseClone();
			copy.Qualifiers = Qualifiers == null ? null : new Dictionary<string, string>(Qualifiers);
			return copy;
		}
	}
}
