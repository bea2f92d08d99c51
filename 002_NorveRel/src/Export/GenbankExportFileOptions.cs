/*
 * GenBank export options, which users can neither edit nor preview. Update copies the map, map
 * set, track id, region, method and track name from the export source. AvailableColumns and
 * TrackType are left unchanged by Update. Validate always returns an empty list, whereas the CSV
 * options return null.
 */
using System.Collections.Generic;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Export {
	public class GenbankExportFileOptions : ExportFileOptions {
		public NumId MapId;
		public NumId MapSetId;
		public NumId TrackId;
		public string TrackName;
		public string TrackMethod;
		public IntervalD MapRegion;
		public IList<IExportDataColumn> AvailableColumns;
		public TrackType TrackType;
		
		public override bool IsPreviewable { get { return false; } }
		
		public override bool UserCanEdit { get { return false; } }
		
		public GenbankExportFileOptions() : base("gb") {}
		
		public override void Update(IExportSourceInfo info) {
			this.MapId = info.MapId;
			this.MapSetId = info.MapSetId;
			this.TrackId = info.TrackId;
			this.MapRegion = info.MapRegion;
			this.TrackMethod = info.Method;
			this.TrackName = info.TrackName;
		}
		
		public override IList<string> Validate() {
			return new List<string>();
		}
	}
}
