/*
 * Builds an ExportInitRequest from each kind of export source. It passes that request, together
 * with a factory that creates an ExportForm for it, to the Show method inherited from
 * SingletonFormController. Every overload ends in Show(ExportInitRequest, Control), where the
 * parent defaults to MainForm.MainFormInstance.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.Common;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using NorveRel.Plate;
using Garvanor.Export;
using Garvanor.Tracks;

namespace Garvanor.Forms.Export
{
    public class ExportFormLauncher : SingletonFormController<ExportForm>
    {
        public ExportFormLauncher() : base() { }

        public void Show(ExportInitRequest request, Control customParent = null)
        {
            var parent = customParent ?? MainForm.MainFormInstance;
            base.Show(request, () => new ExportForm(request), null, parent);
        }

        /// <summary>
        /// The selected region becomes the request's export interval. The map's minimum and maximum
        /// coordinates become its bounds, which ExportForm passes to every tab.
        /// </summary>
        public void Show(MapModel mapModel, string trackName, IntervalD selectedMapRegion, Control customParent = null)
        {
            // The map's own coordinates, as the region's (the export's interval shows both plus one).
            var mapBounds = new IntervalD(mapModel.MinCoord, mapModel.MaxCoord);

            var request = new ExportInitRequest(mapModel.MapId,
                                                mapModel.MapItem.MapName, 
                                                mapModel.MapItem.MapSetName, 
                                                 trackName,
                                                mapBounds, selectedMapRegion);

            this.Show(request, customParent);
        }

        public void Show(NumId mapId, string mapName, string mapSetName, string selectedTrackName, 
                         IntervalD mapBounds = null, IntervalD exportInterval = null, Control customParent = null)
        {
            var request = new ExportInitRequest(mapId, mapName, mapSetName, selectedTrackName, mapBounds, exportInterval);
            this.Show(request, customParent);
        }

        public void Show(NumId mapSetId, string mapSetName, string selectedTrackName = null, Control customParent = null)
        {
            var request = new ExportInitRequest(mapSetId, mapSetName, selectedTrackName);
            this.Show(request, customParent);
        }

        /// <summary>
        /// A null list becomes an empty one, so the form opens in identifier-list mode without
        /// starting a search.
        /// </summary>
        public void Show(SubjectTypes subjectTypes, IList<string> identifierList, Control customParent = null)
        {
            var request = new ExportInitRequest(identifierList ?? new List<string>(), subjectTypes);
            this.Show(request, customParent);
        }
        public void Show(IDictionary<SubjectTypes, ICollection<ResolvedExportElement>> resolvedElementsBySubjectType, 
                            Control customParent = null)
        {
            var request = new ExportInitRequest(resolvedElementsBySubjectType);
            this.Show(request, customParent);
        }

        /// <summary>
        /// BLAST exports take no custom parent, so the form is always parented to the main form.
        /// </summary>
        public void Show(NorveRel.Plate.BlastRun blastRun, IList<NorveRel.Blast.BlastHspResult> hsps)
        {
            var request = new ExportInitRequest(ExportSourceType.BLAST_HSPS, new BlastHspExportArgs(blastRun.BlastType, hsps));
            this.Show(request, null);
        }
    }
}
