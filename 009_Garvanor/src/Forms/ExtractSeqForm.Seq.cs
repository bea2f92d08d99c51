using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Sequence;
using NorveRel.Tree;
using Garvanor.Controls.Collapse;
using Garvanor.Controls.Collapse.Bed;
using Garvanor.Controls.Expression;
using Garvanor.Controls.NGS;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using Garvanor.Tracks.Bed;
using Garvanor.Tracks.Quant;
using Garvanor.Tracks.Snp;

namespace Garvanor.Forms
{
    public partial class ExtractSeqForm
    {
        private readonly NumId mapId;
        private readonly CollapseContainerControl container;

        public SequenceStore SequenceStore { get; set; }

        /// <summary>
        /// The region selected on the ruler of a map, shown in a collapse container with the GC
        /// content and a panel for each track shown on the ruler's plate (genes one a strand), in
        /// the plate's track groups; its sequence is loaded when the form opens.
        /// </summary>
        public ExtractSeqForm(NumId mapId, RulerTrack rulerTrack, IMapItem mapItem, IDictionary<NumId, GroupInfo> groups)
            : this()
        {
            this.mapId = mapId;
            SequenceStore = Hades.Get<SequenceStore>();
            if (mapItem != null)
                Text = "Sequence - " + mapItem.MapSetName + " / " + mapItem.MapName;

            // the container sizes itself to its panels in a scrolled parent (its balloons keep to its visible band)
            container = new CollapseContainerControl { Dock = DockStyle.Top, Groups = groups };
            container.MapModel = rulerTrack.Model.MapModel;
            container.SeqRange = rulerTrack.SelectedSeqRegion;
            var scroll = new DevExpress.XtraEditors.XtraScrollableControl { Dock = DockStyle.Fill, AutoScroll = true };
            scroll.Controls.Add(container);
            Controls.Add(scroll);
            // the container's status texts (the gene, marker or QTL under the mouse) on the form's status bar
            var bars = new DevExpress.XtraBars.BarManager { Form = this };
            var statusDock = new DevExpress.XtraBars.BarDockControl { Dock = DockStyle.Bottom };
            Controls.Add(statusDock);
            bars.DockControls.Add(statusDock);
            container.StatusLabel = new DevExpress.XtraBars.BarStaticItem { Caption = "Ready" };
            new DevExpress.XtraBars.Bar(bars, "Status") { DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom }.ItemLinks.Add(container.StatusLabel);
            scroll.BringToFront();

            container.InitializeTracksPanel();
            container.AddPanel(new CollapseGcPanel());
            if (rulerTrack.Parent is Plate plate)
            {
                foreach (var track in plate.TrackList.Where(t => t.IsVisible && t != rulerTrack && t.Model != null))
                    foreach (var panel in CreatePanels(track.Model))
                    {
                        container.AddPanel(panel);
                        panel.Init(panel.Model);
                    }
            }
            // the panels hidden in an earlier view of the map stay hidden, and the track list shows them so
            container.HideHiddenPanels();
            container.CreateNodesForTrackPanel();

            Load += (s, e) => ExtractSequence(false);
        }

        private IEnumerable<CollapsePanel> CreatePanels(TrackModel model)
        {
            switch (model)
            {
                case AnnotTrackModel annot:
                    yield return new CollapseAnnotPanel(annot, ORI.DIR, container);
                    yield return new CollapseAnnotPanel(annot, ORI.OPP, container);
                    break;
                case SnpTrackModel snp:
                    yield return new CollapseSnpPanel(snp, container);
                    break;
                case QtlTrackModel qtl:
                    yield return new CollapseQtlPanel(qtl, container);
                    break;
                case BlastRunTrackModel blast:
                    yield return new CollapseBlastRunPanel(blast, container);
                    break;
                case DenseBpMarkerTrackModel dense:
                    yield return new CollapseDenseBpMarkerPanel(dense, container);
                    break;
                case ScaffoldBpTrackModel scaffold:
                    yield return new CollapseScaffoldBpPanel(scaffold, container);
                    break;
                case BedGraphTrackModel bedGraph:
                    yield return new CollapseBedGraphPanel(bedGraph, container);
                    break;
                case CoverageTrackModel coverage:
                    yield return new CollapseCoveragePanel(coverage, container);
                    break;
                case ExprChromModelAdapter expression:
                    var controller = new CollapseExpressionController(ExpressionControl.MainInstance.Model, expression, container);
                    Disposed += (s, e) => controller.Dispose();
                    yield return controller.ControlsPanel;
                    yield return controller.TreatmentsPanel;
                    break;
                case GenericBpTrackModel generic when !Maps.IsMarkerTrack(generic.TrackType):
                    yield return new CollapseGenericPanel(generic, container);
                    break;
                default:
                    if (Maps.IsMarkerTrack(model.TrackType))
                        yield return new CollapseMarkerPanel(model, container);
                    break;
            }
        }

        /// <summary>
        /// Loads the sequence of the container's range into it. With wait, it is loaded before
        /// this returns, so the caller can use it at once; otherwise off the UI thread.
        /// </summary>
        public void ExtractSequence(bool wait)
        {
            Interval range = container.SeqRange;
            if (range == null)
                return;
            if (SequenceStore == null)
            {
                container.IsSequenceDaoNotAvailable = true;
                return;
            }

            if (wait)
            {
                ShowSequence(SequenceStore.GetDnaFragment(mapId, range));
            }
            else
            {
                this.SingleTaskAsync(r => SequenceStore.GetDnaFragment(mapId, r), (r, f) => ShowSequence(f), range);
            }
        }

        private void ShowSequence(SequenceFragment fragment)
        {
            container.IsSequenceLoadedInverted = !container.SeqRange.IsDir;
            container.Sequence = fragment.Sequence;
            container.SetStatusText(fragment.Exception != null ? fragment.Exception.Message : null);
        }
    }
}
