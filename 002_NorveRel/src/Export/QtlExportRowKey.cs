/*
 * Gives the two keys of TwoColumnExportRowKey the names QTL id and mapping id; ordering, equality
 * and hashing are inherited unchanged.
 */
using Qualara.Db;

namespace NorveRel.Export {
	public class QtlExportRowKey : TwoColumnExportRowKey {
		
		public NumId QtlId { get { return Key1; } }
		public NumId MappingId { get { return Key2; } }
		
		
		public QtlExportRowKey() {}
		
		/// <summary>
		/// The mapping id becomes NumId.INVALID_ID, so NumberOfKeys reports 1 when the QTL id is
		/// valid.
		/// </summary>
		public QtlExportRowKey(NumId qtlId) : base(qtlId) {}

		
		public QtlExportRowKey(NumId qtlId, NumId mappingId) : base(qtlId, mappingId) {}
		
		public override object Clone() {
			return new QtlExportRowKey(this.QtlId, this.MappingId);
		}
	}
}
