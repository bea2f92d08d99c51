/*
 * Gives the two keys of TwoColumnExportRowKey the names marker id and mapping id; ordering,
 * equality and hashing are inherited unchanged.
 */
using Qualara.Db;

namespace NorveRel.Export {
	public class MarkerExportRowKey : TwoColumnExportRowKey {
		
		public NumId MarkerId { get { return Key1; } }
		public NumId MappingId { get { return Key2; } }
		
		
		public MarkerExportRowKey() {}
		
		/// <summary>
		/// The mapping id becomes NumId.INVALID_ID, so NumberOfKeys reports 1 when the marker id is
		/// valid.
		/// </summary>
		public MarkerExportRowKey(NumId markerId) : base(markerId) {}

		
		public MarkerExportRowKey(NumId markerId, NumId mappingId) : base(markerId, mappingId) {}
		
		public override object Clone() {
			return new MarkerExportRowKey(this.MarkerId, this.MappingId);
		}
	}
}
