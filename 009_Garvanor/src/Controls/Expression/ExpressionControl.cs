/*
 * Lets the user pick a map set, load its samples and chromosomes off the UI thread, and build
 * per-sample expression lanes shown in a chromosome graph, plus MDS and scatter plots. On Load or
 * Prefetch the task map fills the map-set dropdown. Choosing a set clears the shared
 * ExpressionControlModel and runs loadSamplesExecutor, whose completion fills the available
 * samples and the chromosome list. "Get Expression" then runs a BackgroundWorker behind a modal
 * cancel dialog, and its completion handler hands the built ExprChromsModel to the graph. The
 * grid, add/remove control, sample search form and cluster selection control all work on the same
 * Model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Threading;
using DevExpress.XtraEditors;
using log4net;
using EvvoLia;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Tree;
using NorveRel.CommonModels;
using NorveRel.Expression;
using NorveRel.Ngs;
using NorveRel.Session;
using NorveRel.Tree;
using Garvanor.Forms.Expression;
using Garvanor.Forms.NGS;
using Garvanor.IoC;
using Garvanor.Tracks.Quant;
using LandaNor;

namespace Garvanor.Controls.Expression
{
    public partial class ExpressionControl : UserControl, IPrefetchCapable
    {
        #region Fields

        /// <summary>
        /// The one MDS/scatter form; ShowMdsForm reuses it while open, and it is set back to null
        /// on FormClosed so the next plot creates a new one.
        /// </summary>
        private MdsForm diffExpressionForm;
        /// <summary>
        /// Worker for the current expression fetch; a new one is made on each click and it is set
        /// to null again in every completion path.
        /// </summary>
        private BackgroundWorker workerExpression;
        /// <summary>
        /// At most one sample search form exists; it is nulled on FormClosed so
        /// ShowSampleSearchForm knows to create a new one.
        /// </summary>
        private SampleSearchForm sampleSearchForm;
        private ThreadCancelForm threadCancelForm;
        /// <summary>
        /// Last map-set id acted on, starting at UNKNOWN_ID to match the "Select Map Set..."
        /// placeholder, so selecting the same id again does nothing.
        /// </summary>
        private NumId selectedMapSetId;
        private readonly TransparentSpinnerOverlay spinnerMapSets;
        private readonly TaskMap taskMap;
        /// <summary>
        /// Runs loadSamples_execute, then loadSamples_complete with the same args, and reports busy
        /// state through loadSamples_busy.
        /// </summary>
        private readonly SingleTaskExecutor<LoadSamplesArgs, FetchResults> loadSamplesExecutor;


        /// <summary>
        /// Carries the loaded samples and the chromosomes that have expression for them from
        /// loadSamples_execute to loadSamples_complete.
        /// </summary>
        private class FetchResults
        {
            public ExperimentsListModel Samples;
            public IList<NgsBaseChromModel> Chromosomes;

        }

        /// <summary>
        /// Snapshot of the grid samples and selected chromosomes, taken on the UI thread and passed
        /// to the expression worker.
        /// </summary>
        private class FetchExpressionArgs
        {
            public IList<SampleItem> Samples;
            public List<ChromosomeItem> Chromosomes;
            public PerformanceTracker PerformanceTracker;
        }

        private class FetchExpressionResults
        {
            public ExprChromsModel ExprChromsModel;
            public PerformanceTracker PerformanceTracker;
        }

        /// <summary>
        /// Equality and hash code use only MapSetId and ignore the tracker, so two requests for the
        /// same map set compare equal.
        /// </summary>
        private struct LoadSamplesArgs : IEquatable<LoadSamplesArgs>
        {
            public readonly NumId MapSetId;
            public readonly PerformanceTracker PerformanceTracker;

            public LoadSamplesArgs(NumId mapSetId, PerformanceTracker performanceTracker)
            {
                MapSetId = mapSetId;
                PerformanceTracker = performanceTracker;
            }

            public bool Equals(LoadSamplesArgs other)
            {
                return Equals(MapSetId, other.MapSetId);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                // Boxed values of another type are unequal even if they hold a matching id.
                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((LoadSamplesArgs) obj);
            }

            public override int GetHashCode()
            {
                return MapSetId.GetHashCode();
            }
        }

        #endregion

        #region Open Properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IExpressionDao ExpressionDao { get; set; }

        public MapBrowserControl MapBrowserControl { get; set; }

        public MapStage MapStage { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExpressionControlModel Model { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public INgsDao NgsDao { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IExpressionDao ExprDao { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IMapDao MapDao { get; set; }

        #endregion

        public static ExpressionControl MainInstance { get; set; }


        #region Construction

        public ExpressionControl()
        {
            // Model and the placeholder id are set before InitializeComponent, which wires the
            // dropdown's SelectedIndexChanged handler that uses them.
            Model = new ExpressionControlModel();
            sampleSearchForm = null;
            selectedMapSetId = new NumId(BioConstants.UNKNOWN_ID);

            InitializeComponent();

            // The DAOs are resolved only at run time, so the designer can host the control without
            // a configured container.
            if (!GuiUtils.IsDesignMode(this))
            {
                NgsDao = Hades.Get<INgsDao>();
                ExprDao = Hades.Get<IExpressionDao>();
                MapDao = Hades.Get<IMapDao>();
            }

            // Passing this lets the executor tie its callbacks to this control.
            loadSamplesExecutor = new SingleTaskExecutor<LoadSamplesArgs, FetchResults>(loadSamples_execute, loadSamples_complete, loadSamples_busy, this);

            Logger = Hades.Get<ISessionLogger>(this);
            ExpressionDao = Hades.Get<IExpressionDao>(this);
            // A small spinner drawn over the left end of the dropdown; it stays hidden until the
            // map-set task starts.
            spinnerMapSets = new TransparentSpinnerOverlay(dropdownMapSets)
            {
                AutoCenter = false,
                CenterPoint = new Point(16, dropdownMapSets.Height/2),
                BladeCount = 9,
                BladeThickness = 1,
                InnerRadius = 5,
                OuterRadius = 9,
                DoubleBuffered = true,
                Visible = false
            };

            // The grid works directly on Model.PickedSamples; marking samples redraws an open MDS
            // plot so its markers follow.
            experimentsControl.Model = Model.PickedSamples;
            experimentsControl.Model.ItemsMarked += (s, e) =>
            {
                if (diffExpressionForm != null && diffExpressionForm.Visible)
                {
                    diffExpressionForm.MdsPlot.Refresh();
                }
            };

            // Any change to the picked list re-evaluates whether "Get Expression" can be pressed.
            experimentsControl.Model.ListChanged += (s, e) => { EnableExpressionButtons(true); };

            experimentsControl.HideExpressionColumn();

           
            //cluster_selection control needs to be set before the samples table has loaded
            experimentsControl.ClusterPalette.ClusterColors = this.Model.ClusterSelectionModel.ClusterColors; 
            // Default cluster pair 0 and 1 until the user or a scatter plot chooses others.
            Model.ClusterSelectionModel.SetClusters(0, 1); 
            clusterSelectionControl.ClusterSelectionModel = Model.ClusterSelectionModel;

            // Grid selection changes re-evaluate the MDS and scatter buttons.
            experimentsControl.QuickSearchGridSamples.SelectionChanged += (s, e) => toggleButtons();
            experimentsControl.AttachClusterPalette(toolStripMark, toolStripLabelMark);
            // The Delete key in the grid removes selected samples, the same as the Remove button.
            experimentsControl.QuickSearchGridSamples.DelKeyPressed += addRemoveItemsControl_RemoveButtonClicked;

            // A changed sample list disables the graph, since its lanes no longer match the picked
            // samples.
            Model.PickedSamples.ListChanged += (s, e) => exprChromsGraphControl.Enabled = false;

            addRemoveItemsControl.PickedItems = Model.PickedSamples;
            addRemoveItemsControl.AvailableItems = Model.AvailableSamples;
            addRemoveItemsControl.Grid = experimentsControl.QuickSearchGridSamples;

            taskMap = new TaskMap();
            // Three callbacks keyed on the dropdown: show a disabled "Loading..." entry with the
            // spinner, fetch the map sets from ExpressionDao, then display them.
            taskMap.RegisterTask<IList<NgsMapSet>>(
                dropdownMapSets,
                p =>
                {
                    // spin the dropdown
                    dropdownMapSets.DataSource = new List<NgsMapSet>
                    {
                        new NgsMapSet(NumId.INVALID_ID, "Loading...")
                    };
                    dropdownMapSets.Enabled = false;
                    spinnerMapSets.Visible = true;
                },
                p =>
                {
                    // load the map sets
                    return ExpressionDao.GetExpressionMapSets();
                },
                r =>
                {
                    // show the map sets
                    DisplayMapSets((List<NgsMapSet>) r);
                });
            // The map-set load is timed under this name.
            taskMap.TrackPerformance(dropdownMapSets, "ExpressionControl.LoadMapSets");
        }

        #endregion

        #region Events

        /// <summary>
        /// Lets a host start the map-set load before the control is shown; Load runs the same task.
        /// </summary>
        public void Prefetch()
        {
            taskMap.Execute(dropdownMapSets);
        }

        private void ExpressionControl_Load(object sender, EventArgs e)
        {
            // Cancels the pending map-set task when the owning form closes.
            if (ParentForm != null)
                ParentForm.FormClosing += (s, e2) => { taskMap.Cancel(); };

            taskMap.Execute(dropdownMapSets);
        }

        #endregion

        #region Methods

        private void DisplayMapSets(List<NgsMapSet> ngsMapSets)
        {
            // A null result is treated as empty, so the dropdown still shows the placeholder; the
            // list passed in is changed in place.
            ngsMapSets = ngsMapSets ?? new List<NgsMapSet>();
            ngsMapSets.Insert(0, new NgsMapSet(BioConstants.UNKNOWN_ID, "Select Map Set..."));
            dropdownMapSets.DataSource = ngsMapSets;
            spinnerMapSets.Visible = false;
            dropdownMapSets.Enabled = true;
        }

        private void dropdownMapSets_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedValue is the NumId of the chosen NgsMapSet, because ValueMember is "Id".
            var item = (NumId) dropdownMapSets.SelectedValue;

            if (item == selectedMapSetId) return;
            selectedMapSetId = item;
            // Old picked and available samples are dropped before the new set loads.
            Model.Clear();

            if (item != new NumId(BioConstants.UNKNOWN_ID))
            {
                var mapSets = dropdownMapSets.DataSource as IList<NgsMapSet>;
                var selectedItemIndex = dropdownMapSets.SelectedIndex;
                // After the first real choice the placeholder is removed, so the chosen index
                // moves down by one: picking index 3 with the placeholder at 0 leaves the same set
                // at index 2.
                if (mapSets != null && mapSets[0].Id == BioConstants.UNKNOWN_ID)
                {
                    dropdownMapSets.BeginUpdate();
                    mapSets = mapSets.Where(x => x.Id != BioConstants.UNKNOWN_ID).ToList();
                    dropdownMapSets.DataSource = mapSets;
                    dropdownMapSets.SelectedIndex = selectedItemIndex - 1;
                    dropdownMapSets.EndUpdate();
                }

                addRemoveItemsControl.Enabled = true;
                // The tracker started here is ended in loadSamples_complete once results arrive.
                loadSamplesExecutor.Execute(new LoadSamplesArgs(item, Logger.TrackPerformance("ExpressionControl.LoadSamples", item)));

                // Opens or raises the search form so samples of the new set can be picked.
                ShowSampleSearchForm();
            }
            else
            {
                // hide sample search form
                if (sampleSearchForm != null && sampleSearchForm.Visible)
                {
                    // Choosing the placeholder closes the search form, since there are no samples
                    // to search.
                    sampleSearchForm.Close();
                }
            }
        }
        #endregion

        #region Expression

        /// <summary>
        /// A busy earlier worker is asked to cancel, and a fresh worker is made, so only the newest
        /// request fills the graph.
        /// </summary>
        private void buttonExpression_Click(object sender, EventArgs e)
        {
          var performanceTracker = Logger.TrackPerformance("ExpressionControl.LoadExpression");
            if (workerExpression != null && workerExpression.IsBusy)
                workerExpression.CancelAsync();
            // The button stays disabled until a completion path calls EnableExpressionButtons.
            buttonExpression.Enabled = false;

            workerExpression = new BackgroundWorker {WorkerSupportsCancellation = true, WorkerReportsProgress = true};
            var arg = new FetchExpressionArgs
            {
                Samples = experimentsControl.Items.Cast<SampleItem>().ToList(),
                Chromosomes = listBoxChroms.SelectedItems.Cast<ChromosomeItem>().ToList(),
                PerformanceTracker = performanceTracker,
            };

            workerExpression.DoWork += backgroundWorkerExpression_DoWork;
            workerExpression.RunWorkerCompleted += backgroundWorkerExpression_RunWorkerCompleted;
            UseWaitCursor = true;
            // The worker and its argument go to ThreadCancelForm, shown modally over this control.
            threadCancelForm = new ThreadCancelForm("Loading Expression Data", workerExpression, arg);
            threadCancelForm.ShowDialog(this);
        }

        private void EnableExpressionButtons(bool enable)
        {
            // The button is enabled only when asked to and at least one sample is picked.
            var btn = enable && Model.HavePickedSamples;
            buttonExpression.Enabled = btn;
        }
        #endregion

        #region Background Workers
        /// <summary>
        /// Runs through loadSamplesExecutor; a null sample list becomes an empty model, and the
        /// loaded sample ids limit which chromosomes are returned.
        /// </summary>
        private FetchResults loadSamples_execute(LoadSamplesArgs arg)
        {
            var mapSetId = arg.MapSetId;

            // Fetch samples
            var samples = new ExperimentsListModel(ExprDao.LoadSamples(mapSetId) ?? new List<SampleItem>());

            // Fetch chromosomes
            var sampleIds = samples.Select(s => s.SampleId).ToList();
            var chroms = ExpressionDao.GetChromosomesWithExpression(mapSetId, sampleIds);

            return new FetchResults
            {
                Chromosomes = chroms,
                Samples = samples
            };
        }

        /// <summary>
        /// Shows or hides the loading spinner on the search form, if one is open.
        /// </summary>
        private void loadSamples_busy(bool visible)
        {
            if (sampleSearchForm != null)
                sampleSearchForm.ShowHideSpinner(visible);
        }

        /// <summary>
        /// A null result ends nothing, so the performance tracker is left open in that case.
        /// </summary>
        private void loadSamples_complete(LoadSamplesArgs arg, FetchResults result)
        {
            if (result != null)
            {
                foreach (var sample in result.Samples)
                {
                    // Need to recalculate the toggleButton status if cluster values of samples selected 
                    // are changed by user
                    sample.PropertyChanged += (s, e2) => toggleButtons();
                }

                // Replaces the available samples the search form picks from.
                Model.ReplaceAvailableSamples(result.Samples);

                // The list box shows each chromosome's Name and its value is GenomeDnaId.
                listBoxChroms.DataSource = result.Chromosomes;

                SessionLogger.EndTrackPerformance(Logger, arg.PerformanceTracker);
            }
        }
        
        /// <summary>
        /// Builds one ExprChromModel per selected chromosome, each holding one loaded lane per
        /// sample, and reports progress after each lane.
        /// </summary>
        private void backgroundWorkerExpression_DoWork(object sender, DoWorkEventArgs e)
        {
            var bgw = (BackgroundWorker) sender;
            var eventArg = e.Argument as FetchExpressionArgs;
            // With a missing argument Result stays null, which the completion handler treats as
            // nothing to show.
            if (eventArg == null) return;


            var exprChroms = new ExprChromsModel();

            // Progress denominator: 3 chromosomes and 4 samples give 12, so after the sixth lane
            // (6*100)/12 reports 50. If either list is empty, no lane runs and there is no
            // division.
            var totalRecords = eventArg.Chromosomes.Count*eventArg.Samples.Count;
            var countDown = 0;
            foreach (var chrom in eventArg.Chromosomes)
            {
                var genomeDnaId = chrom.GenomeDnaId;

                // Load chromosome for chosen MapSet
                var exprChrom = new ExprChromModel(genomeDnaId, Model.ClusterSelectionModel)
                {
                    MapId = chrom.MapId,
                    Name = chrom.Name
                };

                foreach (var sample in eventArg.Samples)
                {
                    // Cancellation is checked before each lane; returning leaves Result unset.
                    if (bgw.CancellationPending)
                        return;

                    //Store ExpressionData lanes in ExprChromModel
                    var exprChromLane = new ExprChromLaneModel(exprChrom, sample);
                    if (sample.Cluster != null)
                    {
                        // Lanes of samples with a cluster take that cluster's palette colour;
                        // others keep their default colour.
                        exprChromLane.Color = experimentsControl.ClusterPalette.GetClusterColor((int) sample.Cluster);
                    }
                    exprChromLane.Load();

                    exprChrom.LaneModels.Add(exprChromLane);
                    exprChroms.Chroms[genomeDnaId] = exprChrom;

                    exprChrom.Length = MapDao.GetGenomeDnaLength(genomeDnaId);

                    //Update Progress bar
                    countDown += 1;
                    // Integer percentage, truncated toward zero.
                    bgw.ReportProgress((countDown*100)/totalRecords);
                }
            }

            // A cancel that arrives after the last lane still discards the results.
            if (bgw.CancellationPending)
                return;

            e.Result = new FetchExpressionResults
            {
                ExprChromsModel = exprChroms,
                PerformanceTracker = eventArg.PerformanceTracker
            };
        }

        /// <summary>
        /// Runs after the worker finishes; each path resets the wait cursor and clears
        /// workerExpression, and all but success re-enable the button at once.
        /// </summary>
        private void backgroundWorkerExpression_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            //cleanup code
            var bgw = (BackgroundWorker) sender;
            // Cancelled runs show nothing and leave the graph as it was.
            if (e.Cancelled || bgw.CancellationPending)
            {
                UseWaitCursor = false;
                workerExpression = null;
                EnableExpressionButtons(true);
                return;
            }

            // No error and no result means DoWork returned early, so there is nothing to display.
            if (e.Error == null && e.Result == null)
            {
                UseWaitCursor = false;
                workerExpression = null;
                EnableExpressionButtons(true);
                return;
            }

            var results = e.Error == null ? (FetchExpressionResults) e.Result : null;
            if (e.Error == null)
            {
                // The new model is assigned before CreateChromElements builds graph elements from
                // it.
                exprChromsGraphControl.Model = results.ExprChromsModel;
                exprChromsGraphControl.CreateChromElements();
                exprChromsGraphControl.Enabled = true;
                exprChromsGraphControl.Invalidate(); //draws chromControl explicitly
                UseWaitCursor = false;
            }
            else
            {
                // State is restored first so the control stays usable after the worker's exception
                // is rethrown here.
                UseWaitCursor = false;
                workerExpression = null;
                EnableExpressionButtons(true);
                throw e.Error;
            }

            workerExpression = null;
            
            EnableExpressionButtons(true);
            // Ends the tracker started in buttonExpression_Click.
            SessionLogger.EndTrackPerformance(Logger, results.PerformanceTracker);
        }
        #endregion

        #region MDS

        /// <summary>
        /// Looks at every sample in the grid, not only the selected ones.
        /// </summary>
        private void toggleButtons()
        {
            var samples = experimentsControl.Items == null
                ? null
                : experimentsControl.Items.Cast<SampleItem>().ToList();

            // Buttons need at least two samples loaded in grid
            if (samples == null || samples.Count < 2)
            {
                buttonShowMds.Enabled = false;
                buttonShowScatter.Enabled = false;
                return;
            }

            buttonShowMds.Enabled = true;

            // Scatterplot requires at least two distinct cluster IDs
            var selectedClusterCount = getSelectedClusters(samples).Count();
            // Clusters 1, 1 and 2 give two distinct values and enable scatter; clusters 1, 1 and
            // none give one and disable it.
            buttonShowScatter.Enabled = selectedClusterCount > 1;
        }

        /// <summary>
        /// With no list given it reads the grid selection; samples without a cluster are skipped
        /// and repeated cluster ids count once.
        /// </summary>
        private IEnumerable<int> getSelectedClusters(IList selectedItems = null)
        {
            if (selectedItems == null)
            {
                selectedItems = experimentsControl.SelectedItems;
            }
            return selectedItems.Cast<SampleItem>()
                .Where(s => s.Cluster != null)
                .Select<SampleItem, int>(s => (int) s.Cluster)
                .Distinct();
        }

        /// <summary>
        /// Logs the plot type, creates or reuses the plot form, and passes all grid samples to
        /// LoadPlots.
        /// </summary>
        private void ShowMdsForm(bool mds, bool scatter)
        {
            SessionLogger.LogUserEventAsync(Logger, UserEventType.EXPRESSION_PLOT, mds ? "MDS" : "Scatter");

            var selectedSamples = experimentsControl.Items.Cast<SampleItem>().ToList();

            // open form if not yet available
            if (diffExpressionForm == null)
            {
                diffExpressionForm = new MdsForm
                {
                    MapBrowserControl = MapBrowserControl,
                    MapStage = this.MapStage,
                    ClusterSelectionModel = Model.ClusterSelectionModel
                };
                diffExpressionForm.FormClosed += (s, e2) => { diffExpressionForm = null; };
            }

            if (scatter)
            {
                // The first two distinct clusters in grid order become the scatter pair.
                var selectedClusters = getSelectedClusters(selectedSamples).ToList();
                if (selectedClusters.Count < 2)
                {
                    // With fewer than two clusters the scatter plot is not requested.
                    scatter = false;
                }
                else
                {
                    diffExpressionForm.ClusterSelectionModel.SetClusters(selectedClusters[0], selectedClusters[1]);
                }
            }

            diffExpressionForm.LoadPlots(mds, scatter, selectedSamples);

            if (!diffExpressionForm.Visible)
            {
                // Shown modeless with this control as owner, and only when not already visible.
                diffExpressionForm.Show(this);
            }
        }


        private void buttonShowMds_Click(object sender, EventArgs e)
        {
            ShowMdsForm(true, false);
        }

        private void buttonShowScatter_Click(object sender, EventArgs e)
        {
            ShowMdsForm(false, true);
        }
        #endregion

        #region Add/Remove buttons

        private void addRemoveItemsControl_AddButtonClicked(object sender, EventArgs e)
        {
            ShowSampleSearchForm();
        }


        /// <summary>
        /// Creates the search form once, sharing this Model and the grid's search fields, and
        /// brings it forward on later calls.
        /// </summary>
        private void ShowSampleSearchForm()
        {
            // open form if not yet available
            if (sampleSearchForm == null)
            {
                sampleSearchForm = new SampleSearchForm
                {
                    Fields = experimentsControl.QuickSearchGridSamples.Fields,
                    Model = Model
                };
                sampleSearchForm.FormClosed += (a, b) => sampleSearchForm = null;
                sampleSearchForm.Show(this);
            }

            sampleSearchForm.BringToFront();
            sampleSearchForm.ShowHideSpinner(false);
        }

        private void addRemoveItemsControl_RemoveButtonClicked(object sender, EventArgs e)
        {
            RemoveSelectedSamples();
        }

        private void RemoveSelectedSamples()
        {
            // Only grid-selected samples are unpicked; they leave Model.PickedSamples, which also
            // disables the graph.
            Model.UnPickSamples(experimentsControl.SelectedItems);
        }
        #endregion
    }
}
