/*
 * Implements IExportDao by handing every call, wrapped in a lambda, to the base ChainedDao's
 * Execute together with the chained DAOs passed to the constructor. All eight methods pass the
 * same TRY_COUNT, and each forwards its arguments unchanged to whichever inner IExportDao Execute
 * hands the lambda.
 */
using System.Collections.Generic;
using NorveRel;
using static NorveRel.CommonModels.Maps;
using Qualara.Threading;

namespace NorveRel.Export {
	public class ChainedExportDao : ChainedDao<IExportDao>, IExportDao {
		/// <summary>
		/// One constant is shared by all eight forwarding methods, so changing it changes every
		/// call at once.
		/// </summary>
		private const int TRY_COUNT = 5;
		
		/// <summary>
		/// params lets callers list the inner DAOs inline; the array goes to the base class
		/// unchanged.
		/// </summary>
		public ChainedExportDao (params IExportDao[] daos) : base (daos) {}
		
		/// <summary>
		/// Execute returns whatever enumerable the inner DAO produced. If that sequence is lazy,
		/// its work runs when the caller enumerates it, after Execute has already returned.
		/// </summary>
		public IEnumerable<ExportRow> GetRows (TrackType trackType, IExportRequest request, ICancellableTask status = null) {
			return Execute (ed => ed.GetRows (trackType, request, status), TRY_COUNT);
		}
		
		/// <summary>
		/// The lambda captures trackType, names and status, so every invocation by Execute sees the
		/// same arguments.
		/// </summary>
		public ICollection<KeyValuePair<string, object>> ResolveIds (TrackType trackType, ICollection<string> names, ICancellableTask status = null) {
			return Execute (ed => ed.ResolveIds (trackType, names, status), TRY_COUNT);
		}
		
		public ICollection<IExportDataColumn> GetFixedColumns (TrackType trackType, IExportSourceInfo sourceInfo) {
			return Execute (ed => ed.GetFixedColumns (trackType, sourceInfo), TRY_COUNT);
		}
		
		public ICollection<IExportDataColumn> GetDynamicColumns (TrackType trackType, IExportRequest request, ICancellableTask status = null) {
			return Execute (ed => ed.GetDynamicColumns (trackType, request, status), TRY_COUNT);
		}
		
		public int CountRows (TrackType trackType, IExportRequest request, ICancellableTask status = null) {
			return Execute (ed => ed.CountRows (trackType, request, status), TRY_COUNT);
		}		

		public IExportDataColumn GetPrimaryKeyColumn (TrackType trackType) {
			return Execute (ed => ed.GetPrimaryKeyColumn (trackType), TRY_COUNT);
		}
		
		public IExportDataColumn GetMappingColumn (TrackType trackType) {
			return Execute (ed => ed.GetMappingColumn (trackType), TRY_COUNT);
		}		

		public IList<IExportDataColumn> GetAllInternalColumns (TrackType trackType) {
			return Execute (ed => ed.GetAllInternalColumns(trackType), TRY_COUNT);
		}

	}
}
