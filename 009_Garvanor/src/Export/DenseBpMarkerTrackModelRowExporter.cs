using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using NorveRel.Tracks;
using Garvanor.Properties;
using Garvanor.Tracks;

namespace Garvanor.Export
{
    /// <summary>
    /// IMPORTANT NOTE:
    /// As of this writing there is no way to get IRowExporter to export a DenseBP track.
    /// This class is here for completeness.
    /// The reason is that IRowExporter.GetDynamicColumns returns a fixed set of columns
    /// once a map region is passed in.  If no map region is passed in we can return nothing
    /// but this method is called by the implementation (MarkerTrackModelRowExporter)
    /// so we have no way to make that determination.  Since that determination can't be made
    /// we can't return correct values for ICollection&lt;IExportDataColumn&gt; GetDynamicColumns.
    /// 
    /// TrackExportUi.GetRowExporter tries to get the IRowExporter implementation from
    /// TrackFactory, then tries to make sure the track analyzers are cloned correctly, then
    /// checks to see if the interval region happens to be the whole map (and then null's it out).
    /// This could be modified to check for DenseBp track type and then just pass null all the time.
    /// </summary>
    [TrackType(TrackType.DENSE_BP_MARKER_TRACK)]
    public class DenseBpMarkerTrackModelRowExporter : TrackModelRowExporter<DenseBpMarkerTrackModel>
    {
        /// <summary>
        /// Rows carry no id here, which fits with CanExportRows returning false.
        /// </summary>
        protected override IComparable GetRowId(IIndexedRow row)
        {
            return null;
        }

        protected override int CountRows(IExportRequest request, IntervalD mapRegion, ICancellableTask status = null)
        {
            // With no region given, the count is the total of the high-resolution histogram's
            // bins, or 0 when there is no histogram. With a region, counting is left to the inner
            // exporter.
            if (mapRegion == null)
            {
                var histogram = trackModel.HighResHistogram;
                return histogram == null ? 0 : histogram.Values.Sum();
            }

            return exporter.CountRows(request, status);
        }

        protected override bool CanExportRows()
        {
            return false;
        }

        protected override ICollection<RowExporter.ResolvedNameData> ResolveIds(ICollection<string> names, ICancellableTask task, out ICollection<string> missingNames)
        {
            // Name resolution is not supported for this track: every requested name is reported
            // back as missing.
            missingNames = new List<string>(names);
            return null;
        }

        protected override ICollection<IExportDataColumn> GetLocalColumns()
        {
            return null;
        }

        protected override IEnumerable<ExportRow> GetLocalRows(IExportRequest request, ICancellableTask status = null)
        {
            return null;
        }
    }
}
