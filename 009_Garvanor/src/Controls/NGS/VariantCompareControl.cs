/*
 * Lets the user pick a map set and a set of genotypes from it, then shows their variants in a
 * graph with rotated lane labels, coloured by a mode chosen with radio buttons and two parent drop
 * targets. Map sets and field definitions load through the task map into the combo box and grids.
 * Choosing a map set clears the picked genotypes and starts a batched genotype fetch that fills
 * the available set and restores earlier picks from the controller's config. Changes to the picked
 * set are sent to the SnpController and the contig store. Every display option goes through
 * UpdateSnpRenderOptions, which builds a SnpRenderOptions for the selected map set. The flags
 * autoFetchMapSets, updateControllerGenotypes and reactToRadio stop handlers from reacting while
 * the code sets controls itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EvvoLia;
using Garvanor.Files;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Snps;
using NorveRel.Ngs;
using NorveRel.Session;
using NorveRel.SnpModels;
using Garvanor.Forms.NGS;
using Garvanor.IoC;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;
using JetBrains.Annotations;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;

namespace Garvanor.Controls.NGS
{
    public partial class VariantCompareControl : UserControl, IPrefetchCapable
    {
        /// <summary>
        /// File extensions returned by SupportedExtensions. The array is public and static, so
        /// every caller gets this same instance.
        /// </summary>
        public static readonly string[] VCF_EXTENSIONS = {"vcf"};

        /// <summary>
        /// Property names used to look up columns in gridViewGenotypes.Fields and in the FieldList
        /// that LoadFields builds. The file field is a dotted path through the item's OriginId.
        /// </summary>
        private const string GENOTYPE_FIELD_NAME = "Name";
        private const string COUNT_FIELD_NAME = "Count";
        private const string DISTANCE_FIELD_NAME = "Distance";
        private const string DESCRIPTION_FIELD_NAME = "Description";
        private const string FILE_FIELD_NAME = "OriginId.OriginFileName";

        /// <summary>
        /// Column header captions. LoadFields also uses their lengths as each column's
        /// MinimumDisplayCharacters, so "SNPs" reserves four characters.
        /// </summary>
        private const string GENOTYPE_FIELD_CAPTION = "Name";
        private const string COUNT_FIELD_CAPTION = "SNPs";
        private const string DISTANCE_FIELD_CAPTION = "Distance";
        private const string DESCRIPTION_FIELD_CAPTION = "Description";
        private const string FILE_FIELD_CAPTION = "File";

        /// <summary>
        /// Small IPropertyInfo that ToggleAssociationCheckbox returns and UpdateSnpRenderOptions
        /// passes to the controller as the association qualifier. It holds the field name, with any
        /// qualifier prefix removed, and the field's data type, which may be null.
        /// </summary>
        private class QualifierInfo : IPropertyInfo
        {
            public string PropertyName { get; private set; }
            public Type DataType { get; private set; }

            public QualifierInfo([NotNull] string propertyName, Type dataType)
            {
                // A null name is rejected here. ToggleAssociationCheckbox passes an empty string
                // instead when no field is selected.
                if (propertyName == null) throw new ArgumentNullException("propertyName");
                PropertyName = propertyName;
                DataType = dataType;
            }

            public override string ToString()
            {
                // Example: name "Height" with type System.Double formats as "Height
                // (System.Double)". A null type prints "unknown".
                return string.Format("{0} ({1})", PropertyName, DataType == null ? "unknown" : DataType.FullName);
            }
        }

        #region Textbox search filtering

        /// <summary>
        /// Horizontal scroll position of panelGraph, set by panelGraph_Scroll. The label panel's
        /// paint handler subtracts it so the rotated labels move with the lanes.
        /// </summary>
        private int scrollOffsetX = 0;
        /// <summary>
        /// Gate for comboMapSets_SelectedIndexChanged. While it is false, selection changes made by
        /// code (rebinding the DataSource, restoring a session) do not start a genotype reload.
        /// Each block shown that clears it sets it back to true afterwards.
        /// </summary>
        private bool autoFetchMapSets = false;

        /// <summary>
        /// Full field list, replaced by DisplayFields. FilterQualifiers reads it to build the
        /// filtered lists that the grids and the association dropdown show.
        /// </summary>
        private FieldList fields;
        /// <summary>
        /// Field tree written by VariantCompareUtils.FilterQualifiers through an out parameter and
        /// passed to the genotype selection form when it is created or repopulated.
        /// </summary>
        private FieldTree fieldTree = null;

        #endregion

        /// <summary>
        /// Collections of list items
        /// </summary>
        private LinkedSet<GenotypeItem> availableGenotypes;
        /// <summary>
        /// Genotypes shown in the grid and sent to the controller. availableGenotypes holds the
        /// rest of the map set's genotypes, and items move between the two sets through the
        /// add/remove control, the selection form and RemoveSelectedGenotypes.
        /// </summary>
        private readonly LinkedSet<GenotypeItem> pickedGenotypes;
        /// <summary>
        /// One data source shared by gridViewGenotypes and gridRowColor, so both show the same rows
        /// and row colours.
        /// </summary>
        private readonly QuickSearchDataSource pickedGenotypesDataSource;

        /// <summary>
        /// Map sets
        /// </summary>
        private List<NgsMapSet> mapSets;

        /// <summary>
        /// Genotype selection form
        /// </summary>
        private GenotypeSearchFormEx genotypeSelectionForm;

        /// <summary>
        /// The currently selected map set ID, or
        /// <see cref="BioConstants"/>.UNKNOWN if none are selected
        /// </summary>
        [Description("The currently selected map set ID, or "
                     + "BioConstants.UNKNOWN if none are selected")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public NumId SelectedMapSetId
        {
            get
            {
                // Reads through the bound list instead of SelectedValue. A data source that is not
                // a map set list, or an index outside the list (-1 when nothing is selected),
                // yields UNKNOWN_ID instead of throwing.
                var maps = comboMapSets.DataSource as IList<NgsMapSet>;
                if (maps == null) return BioConstants.UNKNOWN_ID;
                int index = comboMapSets.SelectedIndex;
                if (index < 0 || index >= maps.Count) return BioConstants.UNKNOWN_ID;
                return maps[index].Id;
            }
        }

        /// <summary>
        /// The color mode this control is currently operating in, as
        /// inferred from the radio buttons
        /// </summary>
        [Description("The color mode this control is currently operating in, "
                     + "as inferred from the radio buttons")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ColorMode ColorMode
        {
            get
            {
                // The buttons are tested in this order. When neither of the first two is checked
                // the result is RefGenome, which also covers the moment when no button is checked.
                if (radioGenotype.Checked)
                    return ColorMode.SelGenotype;
                if (radio2parents.Checked)
                    return ColorMode.TwoParents;
                return ColorMode.RefGenome;
            }
        }

        /// <summary>
        /// Ordered by string length. It is seeded with "Name", grows with each batch's longest
        /// names, and serves as the Name column's representative sample.
        /// </summary>
        private readonly SortedSet<string> longestGenotypeNames =
            new SortedSet<string>(StringExtension.StringLengthComparer);

        /// <summary>
        /// Keeps the first colour seen under each key, so every contrast adjustment starts from the
        /// designer colour and not from an already adjusted one.
        /// </summary>
        private Dictionary<string,Color> startColorCollection = new Dictionary<string, Color>();

        /// <summary>
        /// The services below are resolved in the constructor only outside design mode. A host can
        /// replace them later through these setters.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExternalFileManager ExternalFileManager { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SnpContigsStore SnpContigsStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GenotypeSnpStore GenotypeSnpStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SnpController Controller { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VcfNgsDao VcfNgsDao { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public INgsDao NgsDao { get; set; }

        /// <summary>
        /// Spinner overlays: one over the map set combo while map sets load, one over the genotype
        /// grid while fields load.
        /// </summary>
        private readonly TransparentSpinnerOverlay spinnerMapSets;
        private readonly TransparentSpinnerOverlay spinnerFields;

        //Tasks for loading data on-demand
        private readonly TaskMap taskMap;

        /// <summary>
        /// When false, radioColorMode_CheckedChanged skips UpdateSnpRenderOptions.
        /// AdjustColorRadioButtons clears it while it checks buttons itself, so its changes do not
        /// call back into UpdateSnpRenderOptions, which is what called it.
        /// </summary>
        private bool reactToRadio;
        /// <summary>
        /// When false, the pickedGenotypes ListChanged handler returns at once. It is cleared while
        /// the list is emptied on a map set change, so an empty genotype list is not sent to the
        /// controller.
        /// </summary>
        private bool updateControllerGenotypes;

        /// <summary>
        /// Qualifier names and contigs gathered across the batches of one genotype fetch. Both are
        /// cleared when a new map set is chosen and applied once the last batch arrives.
        /// </summary>
        private readonly HashSet<string> cumulativeQualifierNames = new HashSet<string>();
        private readonly LinkedSet<NgsBaseChromModel> cumulativeContigs = new LinkedSet<NgsBaseChromModel>();

        /// <summary>
        /// Last value passed to SetProgress. UpdateProgressBar reads it, either at once or later
        /// from the delay timer's tick.
        /// </summary>
        private ProgressInfo latestProgress;

        /// <summary>
        /// Cached image of the rotated lane labels. InvalidateLabels sets it to null, and the label
        /// panel's paint handler rebuilds it on the next paint.
        /// </summary>
        private Bitmap labelsBmp;
        private VcfManagerForm vcfForm;

        private const string QUALIFIERS_PREFIX = "Qualifiers.";

        //Performance tracking
        private PerformanceTracker loadSnpsTracker;

        #region Ctor

        public VariantCompareControl()
        {
            InitializeComponent();
            // Service lookups, store subscriptions and importer registration happen only at run
            // time, so the designer can create the control without them. In design mode the
            // service properties stay null.
            if (!GuiUtils.IsDesignMode(this))
            {
                Logger = Hades.Get<ISessionLogger>();
                GenotypeSnpStore = Hades.Get<GenotypeSnpStore>();
                SnpContigsStore = Hades.Get<SnpContigsStore>();
                Controller = Hades.Get<SnpController>();
                VcfNgsDao = Hades.Get<VcfNgsDao>();
                NgsDao = Hades.Get<INgsDao>();
                ExternalFileManager = Hades.Get<ExternalFileManager>();
                // control_Disposed removes these two store subscriptions.
                GenotypeSnpStore.MapSetInvalidated += genotypeSnpStore_MapSetInvalidated;
                GenotypeSnpStore.GenotypesRemoved += genotypeSnpStore_GenotypesRemoved;
                // Registers an importer that holds a reference back to this control, so external
                // VCF files can be opened through it.
                ExternalFileManager.RegisterImporter(new VcfFileImporter{VariantCompareControl = this, VcfNgsDao = VcfNgsDao});
            }

            fieldTree = null;
            graphControl.ParentControl = this;
            updateControllerGenotypes = true;
            reactToRadio = true;
            autoFetchMapSets = false;

            gridViewGenotypes.PreserveSelection = true;

            // Spinner drawn over the left part of the combo box, centred 16 pixels in from the
            // left and halfway down, instead of being auto-centred.
            spinnerMapSets = new TransparentSpinnerOverlay(comboMapSets)
                             {
                                 AutoCenter = false,
                                 CenterPoint = new Point(16, comboMapSets.Height/2),
                                 BladeCount = 9,
                                 BladeThickness = 1,
                                 InnerRadius = 5,
                                 OuterRadius = 9,
                                 DoubleBuffered = true,
                                 Visible = false
                             };

            spinnerFields = GuiUtils.CreateSpinnerOverlay(gridViewGenotypes.DataGridMain, null);

            taskMap = new TaskMap();

            // Load map sets
            taskMap.RegisterTask(comboMapSets,

                // Init
                a =>
                {
                    // The Init step shows the spinner. autoFetchMapSets is cleared around the
                    // placeholder binding so the selection change that binding causes does not
                    // start a genotype fetch.
                    spinnerMapSets.Visible = true;
                    autoFetchMapSets = false;
                    if (null == comboMapSets.DataSource)
                    {
                        // If this is the first time loading, load placeholder text while the real data loads (otherwise we get an empty combobox)
                        comboMapSets.DataSource = (new List<NgsMapSet>()
                                                   {
                                                       new NgsMapSet(NumId.INVALID_ID,
                                                                     "Loading...")
                                                   });
                    }

                    autoFetchMapSets = true;
                },

                // Load data
                a => LoadMapSets(),

                // Display data
                r => DisplayMapSets((List<NgsMapSet>) r));
            // Records how long the map set task takes under this name.
            taskMap.TrackPerformance(comboMapSets, "VariantCompareControl.LoadMapSets");

            // Load fields
            taskMap.RegisterTask(fieldSessionSaver,

                // Init
                a => spinnerFields.Visible = true,

                // Load
                a => LoadFields(),

                // Display
                r => DisplayFields(r));

            //Allocate data collections only once
            availableGenotypes = new LinkedSet<GenotypeItem>();
            // pickedGenotypes is readonly and assigned only here, so the handlers attached to it
            // in Load stay attached for the life of the control.
            pickedGenotypes = new LinkedSet<GenotypeItem>();

            fields = new FieldList();
            dropdownAssociation.Fields = fields;

            mapSets = new List<NgsMapSet>();
            genotypeSelectionForm = null;

            // Row colours come from a RowColorList built on the global highlight palette.
            // DisplayFields later hands this colour source to rowColorListSessionSaver when it
            // implements ISavedStateProvider.
            pickedGenotypesDataSource = new QuickSearchDataSource
                                        {
                                            RowColorSource = new RowColorList(Globals.RowHighlightColors)
                                        };

            // The add/remove control works on the same two sets as the rest of this class, so its
            // moves raise pickedGenotypes.ListChanged like any other change.
            addRemoveItemsControl.AvailableItems = availableGenotypes;
            addRemoveItemsControl.PickedItems = pickedGenotypes;
            addRemoveItemsControl.Grid = gridViewGenotypes;

            // Both drop targets accept only dragged GenotypeItem data.
            dropParent1.ItemDataType = dropParent2.ItemDataType = typeof(GenotypeItem);

            //Forward context menu click to internal grid
            gridViewGenotypes.DataGridMain.MouseUp += (s, e) =>
            {
                // Only a right-button release on the inner grid can open the parent context menu.
                if (e.Button == MouseButtons.Right)
                {
                    ShowContextMenu(e);
                }
            };

            // When the controller reorders lanes, the genotype distances are refreshed and the
            // grid may be sorted again by distance.
            if (Controller != null)
                Controller.LanesOrdered += (s, e) => UpdateGenotypeDistance();

            AdaptColorsContrast();

            UserLookAndFeel.Default.StyleChanged += Default_StyleChanged;
            Disposed += control_Disposed;
        }

        /// <summary>
        /// Removes the global style handler and the store subscriptions so that events raised after
        /// disposal no longer reach this control.
        /// </summary>
        public void control_Disposed(object sender, EventArgs e)
        {
            Disposed -= control_Disposed;
            UserLookAndFeel.Default.StyleChanged -= Default_StyleChanged;
            if (GenotypeSnpStore != null)
            {
                GenotypeSnpStore.MapSetInvalidated -= genotypeSnpStore_MapSetInvalidated;
                GenotypeSnpStore.GenotypesRemoved -= genotypeSnpStore_GenotypesRemoved;
            }
        }

        private void Default_StyleChanged(object sender, EventArgs e)
        {
            AdaptColorsContrast();
        }

        private Color AdjustContrast(Color bgColor, Color destination, string destinationName)
        {
            Color startColor;
            // On the first call for a key, the incoming colour is stored as the start colour.
            // Later calls ignore the colour passed in and adjust the stored one.
            if (!startColorCollection.TryGetValue(destinationName, out startColor))
            {
                startColorCollection[destinationName] = destination;
                startColor = destination;
            }

            return GraphicsExtension.AdjustContrast(startColor, bgColor);
        }

        private void AdaptColorsContrast()
        {
            // The background is the current skin's "Control" colour. Each prompt label and drop
            // target colour is then adjusted against it, so a dark skin keeps them readable.
            UserLookAndFeel skin = UserLookAndFeel.Default;
            Skin currentSkin = CommonSkins.GetSkin(skin);
            Color bgColor = currentSkin.Colors.GetColor("Control");

            labelPromptRight.ForeColor = AdjustContrast(bgColor, labelPromptRight.ForeColor, "labelPromptRight.ForeColor");
            labelPromptLeft.ForeColor = AdjustContrast(bgColor, labelPromptLeft.ForeColor, "labelPromptLeft.ForeColor");
            dropParent1.ItemColor = AdjustContrast(bgColor, dropParent1.ItemColor, "dropParent1.ItemColor");
            dropParent1.PromptColor = AdjustContrast(bgColor, dropParent1.PromptColor, "dropParent1.PromptColor");
            dropParent2.ItemColor = AdjustContrast(bgColor, dropParent2.ItemColor, "dropParent2.ItemColor");
            dropParent2.PromptColor = AdjustContrast(bgColor, dropParent2.PromptColor, "dropParent2.PromptColor");
        }

        #endregion

        private void VariantCompareControl_Enter(object sender, EventArgs e)
        {
            // Entering the control turns map set fetching on selection back on.
            autoFetchMapSets = true;
        }

        /// <summary>
        /// Lets a host start the map set and field loads before the control is loaded. Load
        /// executes the same two tasks again.
        /// </summary>
        public void Prefetch()
        {
            // These tasks will load asynchronously
            taskMap.Execute(comboMapSets);
            taskMap.Execute(fieldSessionSaver);
        }

        private void VariantCompareControl_Load(object sender, EventArgs e)
        {
            if (GuiUtils.IsDesignMode(this))
                return;

            using (SessionLogger.TrackPerformance(Logger, "VariantCompareControl.Load"))
            {
                // The VCF subscriptions are removed in the parent form's closing handler below,
                // not in control_Disposed.
                VcfNgsDao.VcfsChanged += vcfNgsDao_VcfsChanged;
                VcfNgsDao.VcfsDeleted += vcfNgsDao_VcfsDeleted;
                VcfNgsDao.AllVcfsCleared += vcfNgsDao_AllVcfsCleared;
                UpdateVcfButton();
                if (SnpContigsStore != null)
                    SnpContigsStore.ContigsLoaded += snpContigsStore_ContigsLoaded;

                if (ParentForm != null)
                {
                    // Note, this may get called multiple times. Must detach all
                    // events attached in this method in case this is called multiple times.
                    ParentForm.FormClosing += (s, e2) =>
                    {
                        if (e2.Cancel) return; // a close called off (Exit answered No) leaves the tab working
                        VcfNgsDao.VcfsChanged -= vcfNgsDao_VcfsChanged;
                        VcfNgsDao.VcfsDeleted -= vcfNgsDao_VcfsDeleted;
                        VcfNgsDao.AllVcfsCleared -= vcfNgsDao_AllVcfsCleared;

                        taskMap.Cancel();
                        if (SnpContigsStore != null)
                            SnpContigsStore.ContigsLoaded -= snpContigsStore_ContigsLoaded;
                    };
                }

                // Both grids share pickedGenotypesDataSource. The two handlers below keep their
                // column widths in step in both directions.
                gridViewGenotypes.DataSource = pickedGenotypesDataSource;
                gridRowColor.QuickSearchDataSource = pickedGenotypesDataSource;

                gridViewGenotypes.ColumnWidthChanged += (s, e2) => QuickSearchGridView.SyncColumnWidth(gridRowColor.Columns, e2);

                gridRowColor.Columns.CollectionChanged += (s, e2) => gridViewGenotypes.SyncColumnWidth(gridRowColor.Columns);

                // These tasks will load asynchronously
                taskMap.Execute(comboMapSets);
                taskMap.Execute(fieldSessionSaver);

                // Main reaction to a change in the picked genotypes: update the totals text, clear
                // parents that are no longer picked, send the list to the controller, reload
                // contig data, refresh the association option and log the search. It does nothing
                // while updates are suppressed or while no valid map set is selected.
                pickedGenotypes.ListChanged += (s, ec) =>
                {
                    if (!updateControllerGenotypes)
                        return;

                    NumId mapSetId = SelectedMapSetId;
                    if (!mapSetId.IsValid) return;

                    int count = pickedGenotypes.Count;
                    // Example: three picked genotypes show "3 genotypes". With none the label is
                    // empty.
                    labelTotals.Text = count > 0 ? (count.ToString(CultureInfo.CurrentCulture) + " genotypes") : "";

                    // Runs before the controller update, so removed genotypes are cleared from the
                    // parent drop targets first.
                    AdjustParents();

                    Controller.SetGenotypes(mapSetId, pickedGenotypes);
                    // Null means there is no new chromosome list. Only the picked genotype ids go
                    // to the contig store.
                    LoadChromosomes(null);
                    ToggleAssociationCheckbox();
                    
                    SessionLogger.LogUserEventAsync(Logger, UserEventType.SNP_SEARCH, mapSetId);
                };

                // When the data source reports a change, the lane order is taken again from the
                // grid's sorted items and the row colours are applied to the lanes again.
                pickedGenotypesDataSource.DataChanged += (s, ec) =>
                {
                    UpdateGenotypeOrder();
                    ApplyGenotypeRowColors();
                };

                // Finally, restore the session (this will update controls with loaded values)
                autoFetchMapSets = false;
                // Restoring the session may set control values. autoFetchMapSets is false
                // meanwhile so those changes start no fetch. The first combo entry is then
                // selected before fetching is allowed again.
                restoreSessionControl.RestoreState();
                comboMapSets.SelectedIndex = 0;
                autoFetchMapSets = true;
            }
        }

        /// <summary>
        /// The three VCF handlers may be raised off the UI thread, so the button update is sent to
        /// it through UIThread.
        /// </summary>
        private void vcfNgsDao_VcfsChanged(object sender, VcfsChangedEventArgs e)
        {
            this.UIThread(UpdateVcfButton);
        }

        private void vcfNgsDao_AllVcfsCleared(object sender, EventArgs e)
        {
            this.UIThread(UpdateVcfButton);
        }

        private void vcfNgsDao_VcfsDeleted(object sender, VcfsDeletedEventArgs e)
        {
            this.UIThread(UpdateVcfButton);
        }

        private void UpdateVcfButton()
        {
            // The button shows the total progress of all VCF loading.
            buttonVcf.Progress = VcfNgsDao.GetTotalProgress();
        }

        private void snpContigsStore_ContigsLoaded(object sender, ContigsLoadedEventArgs e)
        {
            // The spinner is hidden only when the loaded contigs belong to the map set the contig
            // control shows. Loads for other map sets leave it unchanged.
            if (e.MapSetId == mapSetContigsControl.SelectedMapSetId)
            {
                spinnerContigs.Visible = false;
            }
        }

        /// <summary>
        /// The bar is updated at once when it is already visible, when the maximum is 0 or when the
        /// work is done. Otherwise the 200 ms timer delays it, so short work that finishes first
        /// never shows the bar. Example: 0 of 500 starts the timer; if 500 of 500 arrives before
        /// the tick, the timer stops and the bar stays hidden.
        /// </summary>
        public void SetProgress(ProgressInfo progress)
        {
            latestProgress = progress;
            if (progressBar.Visible || progress.Maximum == 0 || progress.Progress >= progress.Maximum)
            {
                timerProgressDelay.Stop();
                UpdateProgressBar();
            }
            else
            {
                timerProgressDelay.Start();
            }
        }

        private void UpdateProgressBar()
        {
            int progress = latestProgress.Progress;
            int max = latestProgress.Maximum;

            // Finished or empty progress hides the bar and ends the performance measurement if one
            // was started.
            if (progress >= max || max == 0)
            {
                progressBar.Visible = false;

                if (loadSnpsTracker != null)
                {
                    SessionLogger.EndTrackPerformance(Logger, loadSnpsTracker);
                    loadSnpsTracker = null;
                }
            }
            else
            {
                // The maximum is kept at 1 or more.
                progressBar.Maximum = Math.Max(1, max);
                progressBar.Value = Math.Min(progress + 1, latestProgress.Maximum);
                progressBar.Value = progress;
                if (!progressBar.Visible)
                {
                    progressBar.Visible = true;
                    // Measurement starts only when the bar first appears, so it covers only loads
                    // long enough to get past the delay timer.
                    if (loadSnpsTracker == null)
                    {
                        // Start tracking performance now that the user is actually waiting for it
                        loadSnpsTracker = SessionLogger.TrackPerformance(Logger, "VariantCompareControl",
                                                                         "Load or re-color SNPs");
                    }
                }
            }
        }

        /// <summary>
        /// Load step of the map set task. A null result from the store becomes an empty list, so
        /// the selector entry is still added.
        /// </summary>
        private IList<NgsMapSet> LoadMapSets()
        {
            var result = GenotypeSnpStore.GetNgsMapSets();
            var resultList = result != null ? result.ToList() : new List<NgsMapSet>();
            // Selector entry with UNKNOWN_ID at the head of the list.
            // comboMapSets_SelectedIndexChanged removes it once a valid map set is chosen.
            resultList.Insert(0, new NgsMapSet(BioConstants.UNKNOWN_ID, "Select Map Set..."));
            return resultList;
        }

        /// <summary>
        /// The store may raise this event on another thread. BeginInvoke posts the work to the UI
        /// thread, with the event args passed as the single object that ParameterizedThreadStart
        /// takes.
        /// </summary>
        private void genotypeSnpStore_MapSetInvalidated(object sender, MapSetInvalidatedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ParameterizedThreadStart(HandleMapSetInvalidated), new object[] { e });
                return;
            }
            HandleMapSetInvalidated(e);
        }

        private void HandleMapSetInvalidated(object o)
        {
            MapSetInvalidatedEventArgs e = o as MapSetInvalidatedEventArgs;
            if (null == e) return;

            // The task's stored state is cleared before it runs again, so the map set list is
            // reloaded and shown anew.
            taskMap.Clear(comboMapSets);
            taskMap.Execute(comboMapSets);

            // If the current map set was invalidated, refresh the genotype list
            if (SelectedMapSetId == e.MapSetId)
                FetchGenotypes(e.MapSetId);
        }

        /// <summary>
        /// Starts a batched fetch. For each batch the second delegate collects the qualifier names
        /// that have values, and fetchGenotypes_complete receives the batch together with those
        /// names on the queue's sync context. The Name column stays busy until the last batch
        /// arrives.
        /// </summary>
        private void FetchGenotypes(NumId mapSetId)
        {
            gridViewGenotypes.Fields[GENOTYPE_FIELD_NAME].Busy = true;
            if (genotypeSelectionForm != null)
                genotypeSelectionForm.SpinnerVisible = true;
            longestGenotypeNames.Clear();
            // Seeded with "Name" so the representative sample is not empty before the first batch
            // arrives.
            longestGenotypeNames.Add(GENOTYPE_FIELD_NAME);
            GenotypeSnpStore.BeginFetchGenotypes(mapSetId,
                // Assigning the list of qualifier names will cause the app to
                // filter out the qualifiers that have no data
                (r, cnt) =>
                    {
                        return VariantCompareUtils.GetQualNamesWithValues<GenotypeItem, string>(r.Genotypes);
                    },

                fetchGenotypes_complete, QualaraTaskQueue.SyncContext);
        }

        private void genotypeSnpStore_GenotypesRemoved(object sender, GenotypesChangedEventArgs e)
        {
            if (InvokeRequired) {
                BeginInvoke(new ParameterizedThreadStart(HandleGenotypesRemoved), new object[] { e });
                return;
            }
            HandleGenotypesRemoved(e);
        }

        /// <summary>
        /// Removed genotypes are dropped from the controller and from both sets. If any were
        /// picked, the ListChanged handler then sends the shorter list to the controller.
        /// </summary>
        private void HandleGenotypesRemoved(object o)
        {
            var e = o as GenotypesChangedEventArgs;
            if (null == e) return;

            Controller.RemoveGenotypes(e.Genotypes);

            pickedGenotypes.RemoveRange(e.Genotypes);
            availableGenotypes.RemoveRange(e.Genotypes);
        }


        /// <summary>
        /// Repaints the existing label bitmap in place. When the bitmap is null, PaintLabelBmp
        /// returns and the panel's paint handler creates a new one.
        /// </summary>
        protected internal void UpdateLabels()
        {
            PaintLabelBmp(labelsBmp);
            splitContainerBottom.Panel1.Refresh();
        }

        /// <summary>
        /// Display step of the map set task. It rebinds the combo and selects the previous map set
        /// again by id, or the first entry. autoFetchMapSets stays false the whole time so the
        /// rebinding starts no fetch, and the finally block sets it back even if binding throws.
        /// </summary>
        private void DisplayMapSets(List<NgsMapSet> loadedMapSets)
        {
            if (null == loadedMapSets) return;
            mapSets = loadedMapSets;
            autoFetchMapSets = false;
            try
            {
                // Read before rebinding, because setting DataSource changes SelectedIndex and so
                // SelectedMapSetId.
                NumId mapSetId = SelectedMapSetId;
                comboMapSets.DataSource = mapSets;

                // Select the selected map set (if it is present in the new list)
                int index = -1;
                if (mapSetId.IsValid)
                    index = mapSets.IndexOf(m => m.Id == mapSetId);
                // Example: if the previous id is not in the new list, IndexOf gives -1 and the
                // first entry is selected.
                if (index < 0 || index >= mapSets.Count) index = 0;
                comboMapSets.SelectedIndex = index;

                // Hide spinner
                spinnerMapSets.Visible = false;
            }
            finally
            {
                autoFetchMapSets = true;
            }
        }


        /// <summary>
        /// Load step of the field task. It builds the fixed name, description and SNP count fields,
        /// then one field for each genotype qualifier from NgsDao, then the distance and file
        /// fields.
        /// </summary>
        private FieldList LoadFields()
        {
            FieldList cached = new FieldList
                               {
                                   new FieldInfo(GENOTYPE_FIELD_NAME, GENOTYPE_FIELD_CAPTION, true,
                                                 new FieldWeight
                                                 {
                                                     MinimumDisplayCharacters =
                                                         GENOTYPE_FIELD_CAPTION.Length
                                                 }),
                                   new FieldInfo(DESCRIPTION_FIELD_NAME, DESCRIPTION_FIELD_CAPTION, true,
                                                 new FieldWeight
                                                 {
                                                     MinimumDisplayCharacters =
                                                         DESCRIPTION_FIELD_CAPTION.Length
                                                 }),

                                   new FieldInfo(COUNT_FIELD_NAME, COUNT_FIELD_CAPTION , typeof(int),
                                                 true, new FieldWeight{MinimumDisplayCharacters = COUNT_FIELD_CAPTION.Length})
                                                 {
                                                     // "N0" shows counts with group separators and no
                                                     // decimals, for example 12345 as "12,345" under
                                                     // en-US.
                                                     ValueFormat = "N0"
                                                 },
                               };
            FieldList genotypeFields = cached;

            //string separator.
            string sqlSeparator = new CultureInfo("en-US").NumberFormat.NumberDecimalSeparator;
            // Qualifier fields are typed as string when the current culture's decimal separator
            // differs from en-US, for example under a culture using a comma, and keep the
            // qualifier's own data type otherwise. Each is named with QUALIFIERS_PREFIX, and its
            // minimum width is the label's length, or the prefixed name's length when the label is
            // empty.
            string cultSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Add qualifier fields
            foreach (NorveRel.CommonModels.QualifierInfo qual in NgsDao.GetGenotypeQualifiers())
                genotypeFields.Add(new FieldInfo(QUALIFIERS_PREFIX + qual.Name, qual.Label,
                    sqlSeparator != cultSeparator ? typeof (string) : qual.DataType, qual.IsVisible,
                    new FieldWeight { MinimumDisplayCharacters = (!string.IsNullOrEmpty(qual.Label) ? qual.Label : (QUALIFIERS_PREFIX + qual.Name)).Length })
                    {
                        ValueFormat = qual.ValueFormat
                    });

            genotypeFields.Add(new FieldInfo(DISTANCE_FIELD_NAME, DISTANCE_FIELD_CAPTION,
                                             typeof(float), true,
                                             new FieldWeight
                                             { MinimumDisplayCharacters = DISTANCE_FIELD_CAPTION.Length })
            {
                // Distance shows three decimals, for example 0.12345 as "0.123".
                ValueFormat = "0.000"
            });

            genotypeFields.Add(new FieldInfo(FILE_FIELD_NAME, FILE_FIELD_CAPTION, typeof (string),
                                             true,
                                             new FieldWeight
                                             {MinimumDisplayCharacters = FILE_FIELD_CAPTION.Length}));
            return genotypeFields;
        }

        /// <summary>
        /// Display step of the field task. It stores the new list, registers it and a saveable row
        /// colour source with the session savers, and binds it to both grids and the association
        /// dropdown. It then filters qualifiers down to those that have values among the genotypes
        /// already loaded.
        /// </summary>
        private void DisplayFields(FieldList loadedFields)
        {
            if (null == loadedFields) return;

            fields = loadedFields;
            fieldSessionSaver.Item = fields;

            // Only applicable for rowColors and NOT for normal Ngs coloring.
            if (pickedGenotypesDataSource.RowColorSource is ISavedStateProvider)
            {
                rowColorListSessionSaver.Item = (ISavedStateProvider) pickedGenotypesDataSource.RowColorSource;
            }

            pickedGenotypesDataSource.Fields = fields;
            gridViewGenotypes.Fields = fields;
            dropdownAssociation.Fields = fields;
            // Masks every field without the qualifier prefix, so only qualifiers can be chosen for
            // association. FilterQualifiers, called next, sets the mask again from its own result.
            dropdownAssociation.MaskedFields = fields.Select(f => f.PropertyName).Where(p => !p.StartsWith(QUALIFIERS_PREFIX)).ToList();

            FilterQualifiers(VariantCompareUtils.GetQualNamesWithValues<GenotypeItem, string>(availableGenotypes.Concat(pickedGenotypes)), fieldTree);
            spinnerFields.Visible = false;
        }

        /// <summary>
        /// Copies the controller's per-lane distances into the picked items. A genotype missing
        /// from the map gets 0.
        /// </summary>
        private void UpdateGenotypeDistance()
        {
            IDictionary<NumId, float> distanceMap =
                Controller.GetLaneDistanceMap(SelectedMapSetId);
            foreach (var item in pickedGenotypes)
            {
                float dist;
                if (!distanceMap.TryGetValue(item.Id, out dist)) dist = 0f;
                item.Distance = dist;
            }

            gridRowColor.RebuildColumns();

            // If the column is sorted by distance, show/sort by it
            string sortedColumn = gridViewGenotypes.SortedColumnName;
            // When no column is sorted, or distance is already the sort column, the distance
            // column is made visible and the grid is sorted by it in the current direction, or the
            // default one when there is none.
            if (string.IsNullOrEmpty(sortedColumn) || sortedColumn == DISTANCE_FIELD_NAME)
            {
                FieldInfo distField = gridViewGenotypes.Fields[DISTANCE_FIELD_NAME];
                if (null != distField)
                {
                    if (!distField.Visible)
                        distField.Visible = true;
                }
                gridViewGenotypes.SortBy(DISTANCE_FIELD_NAME,
                                         QuickSearchGridView.ToListSortDirection(gridViewGenotypes.SortOrder)
                                         .GetValueOrDefault());
            }
        }

        private void checkVariantsOnly_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSnpRenderOptions();
        }

        private void checkHideReference_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSnpRenderOptions();
        }


        private void radioColorMode_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged is raised both for the button that loses its check and for the one
            // that gains it. reactToRadio skips the options update while AdjustColorRadioButtons
            // sets buttons, but the repaint of the connecting lines and the prompt update still
            // run.
            if (reactToRadio)
                UpdateSnpRenderOptions();

            groupBoxColorMode.Refresh();

            TogglePromptLabels();
        }

        private void ShowContextMenu(MouseEventArgs e)
        {
            // Do nothing if no genotypes
            if (pickedGenotypes.Count == 0) return;
            
            // The hit test gives a row index of -1 outside any row. Such clicks, and rows beyond
            // the picked count, open no menu.
            DoubleBufferedDataGridView grid = gridViewGenotypes.DataGridMain;
            int row = grid.HitTest(e.X, e.Y).RowIndex;
            if (row >= 0 && row < pickedGenotypes.Count)
            {
                // If cursor right-clicked on a row, make sure the row is highlit
                var gridRow = grid.Rows[row];
                // The clicked row is selected so the menu is seen to apply to it.
                if (!gridRow.Selected) gridRow.Selected = true;

                // Pop up context menu
                contextMenuParents.Show(grid, e.X, e.Y);
            }
        }

        private void groupBoxColorMode_Paint(object sender, PaintEventArgs e)
        {
            // Draws lines linking the active radio button to the parent target or targets it uses.
            // Reference genome mode draws none.
            switch (ColorMode)
            {
                case ColorMode.SelGenotype:
                    DrawConnectingLine(e.Graphics, radioGenotype, dropParent1);
                    break;

                case ColorMode.TwoParents:
                    DrawConnectingLine(e.Graphics, radio2parents, dropParent1);
                    DrawConnectingLine(e.Graphics, radio2parents, dropParent2);
                    break;
            }
        }

        /// <summary>
        /// Draws a bracket to the left of both controls: a horizontal line out of 'from', a
        /// vertical line at mid, and a horizontal line into 'to'. Example: radio2parents at Left 12
        /// (rows 65 to 82) and dropParent1 at Left 12 (rows 102 to 124) give x = 11, mid = 7, and
        /// lines at y = 73 and y = 113.
        /// </summary>
        private void DrawConnectingLine(Graphics g, Control from, Control to)
        {
            int xFrom = from.Left - 1;
            int yFrom = (from.Top + from.Bottom)/2;
            int xTo = to.Left - 1;
            int yTo = (to.Top + to.Bottom)/2;
            int mid = Math.Min(xFrom, xTo) - 4;
            g.DrawLine(Pens.Black, mid, yFrom, xFrom, yFrom);
            g.DrawLine(Pens.Black, mid, yFrom, mid, yTo);
            g.DrawLine(Pens.Black, mid, yTo, xTo, yTo);
        }

        /// <summary>
        /// Prompts show only while the grid is sorted by distance. The text depends on the colour
        /// mode, and the sides swap with the sort direction so the reference side is always blue.
        /// Example: TwoParents sorted descending shows "Parent 2" in red on the left and "Parent 1"
        /// in blue on the right.
        /// </summary>
        private void TogglePromptLabels()
        {
            string sortedColumn = gridViewGenotypes.SortedColumnName;
            SortOrder sortOrder = gridViewGenotypes.SortOrder;
            if (sortedColumn != DISTANCE_FIELD_NAME || sortOrder == SortOrder.None)
            {
                labelPromptLeft.Visible = false;
                labelPromptRight.Visible = false;
                return;
            }

            string left, right;
            switch (ColorMode)
            {
                case ColorMode.RefGenome:
                    left = "Genome is the reference";
                    right = "SNPs different from genome are red";
                    break;

                case ColorMode.SelGenotype:
                    left = "Selected genotype is the reference";
                    right = "SNPs different from the reference are red";
                    break;

                case ColorMode.TwoParents:
                    left = "Parent 1";
                    right = "Parent 2";
                    break;

                default:
                    Trace.TraceError("Unknown coloring mode: " + ColorMode);
                    left = "";
                    right = "";
                    break;
            }

            if (sortOrder == SortOrder.Ascending)
            {
                labelPromptLeft.Text = left;
                labelPromptRight.Text = right;
                labelPromptLeft.ForeColor = Color.Blue;
                labelPromptRight.ForeColor = Color.Red;
            }
            else
            {
                labelPromptLeft.Text = right;
                labelPromptRight.Text = left;
                labelPromptLeft.ForeColor = Color.Red;
                labelPromptRight.ForeColor = Color.Blue;
            }
            labelPromptLeft.Visible = true;
            labelPromptRight.Visible = true;
        }

        /// <summary>
        /// Handles any selection change in the map set combo. It returns early in design mode,
        /// while autoFetchMapSets is false, when the bound list is not a map set list, or when the
        /// selected id is not in that list.
        /// </summary>
        private void comboMapSets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (GuiUtils.IsDesignMode(this))
                return;

            if (!autoFetchMapSets)
                return;

            var currentMaps = comboMapSets.DataSource as IList<NgsMapSet>;
            if (null == currentMaps) return;

            NumId mapSetId = SelectedMapSetId;

            // Skip if the selected map set is not in the list.
            if (currentMaps.All(item => item.Id != mapSetId)) return;

            if (mapSetId.IsValid)
            {
                // Remove the "Select Map Set..." entry
                if (mapSets[0].Id == BioConstants.UNKNOWN_ID)
                {
                    // Removing the selector entry rebinds the combo, which changes the selection
                    // again. Clearing the flag keeps that from re-entering this handler, and
                    // SelectedValue selects the same map set again by id.
                    autoFetchMapSets = false;
                    mapSets = mapSets.Where(x => x.Id != BioConstants.UNKNOWN_ID).ToList();
                    comboMapSets.DataSource = mapSets;
                    comboMapSets.SelectedValue = mapSetId;
                    autoFetchMapSets = true;
                }

                // Show the genotype dialog
                ShowGenotypeSelectionForm(true);

                // Clear the selected genotypes
                updateControllerGenotypes = false;
                // The ListChanged handler is suppressed during Clear so no empty list reaches the
                // controller. The fetch below picks again the genotypes stored in the controller's
                // config for this map set.
                pickedGenotypes.Clear();
                updateControllerGenotypes = true;

                UpdateChromosomes();

                // Reload the genotypes
                availableGenotypes.Clear();
                // Clears the SNP count busy mark. PopulateSnpCounts sets it again when counts
                // start loading for the new genotypes.
                SetCountBusyStatus(false);
                // Stops outstanding fetches for other map sets. fetchGenotypes_complete also drops
                // any batch whose map set is not the one selected.
                GenotypeSnpStore.CancelFetchGenotypesExcept(mapSetId);
                cumulativeQualifierNames.Clear();
                cumulativeContigs.Clear();
                FetchGenotypes(mapSetId);
            }
        }

        /// <summary>
        /// Called once for each batch, with remaining giving the number of batches still to come.
        /// Batches for a map set other than the selected one are dropped. Qualifier names and
        /// contigs build up across batches and are applied when remaining reaches 0.
        /// </summary>
        private void fetchGenotypes_complete(FetchGenotypesResult result,
                                             HashSet<string> qualifierNames, int remaining)
        {
            NumId mapSetId = SelectedMapSetId;
            if (null == result || mapSetId != result.MapSetId) return;

            cumulativeContigs.AddRange(result.Chromosomes);
            cumulativeQualifierNames.AddRange(qualifierNames);
            bool done = remaining == 0;
            if (remaining == 0)
            {
                FilterQualifiers(cumulativeQualifierNames, result.FieldTree);

                LoadChromosomes(cumulativeContigs);
            }

            // Determine which genotypes should be pre-loaded
            IList<GenotypeItem> preItems = Controller.GetVariantConfig(mapSetId).Genotypes;
            var preSelectedIds = new HashSet<NumId>(preItems.Select(g => g.Id));

            // Now add the genotypes into the UI
            availableGenotypes.AddRange(result.Genotypes.Where(g => !preSelectedIds.Contains(g.Id)));
            pickedGenotypes.AddRange(preItems);
            gridViewGenotypes.Items = pickedGenotypes;
            
            // SNP counts are requested only for items in this batch that have no count yet.
            PopulateSnpCounts(result.Genotypes);

            // If the genotype selection form is visible,
            // set the new data source to its datagrid.
            if ((genotypeSelectionForm != null) && genotypeSelectionForm.Visible)
                genotypeSelectionForm.Genotypes = availableGenotypes;

            longestGenotypeNames.AddRange(result.LongestGenotypeNames);

            gridViewGenotypes.Fields[GENOTYPE_FIELD_NAME].RepresentativeSample = longestGenotypeNames;

            if (done)
            {
                gridViewGenotypes.Fields[GENOTYPE_FIELD_NAME].Busy = false;
                if (genotypeSelectionForm != null)
                    genotypeSelectionForm.SpinnerVisible = false;
            }

            // Adding and removing become possible once the first batch for the selected map set
            // has arrived.
            addRemoveItemsControl.Enabled = true;
        }

        /// <summary>
        /// Points the contig control at the selected map set, stores a new chromosome list when one
        /// is given, then passes the picked genotype ids to the contig store. The spinner is hidden
        /// at once when SetGenotypes returns true; otherwise the ContigsLoaded handler hides it.
        /// </summary>
        private void LoadChromosomes([CanBeNull] IList<NgsBaseChromModel> chromosomes)
        {
            NumId mapSetId = SelectedMapSetId;
            if (!mapSetId.IsValid) return;

            mapSetContigsControl.SelectedMapSetId = mapSetId;
            
            if (chromosomes != null)
                SnpContigsStore.SetChromosomes(mapSetId, chromosomes);
            spinnerContigs.Visible = true;
            if (SnpContigsStore.SetGenotypes(mapSetId, pickedGenotypes.Select(g => g.Id).ToList()))
            {
                spinnerContigs.Visible = false;
            }
        }

        /// <summary>
        /// The utility returns a filtered field list, the field names to mask, and a new field
        /// tree, which it writes into the fieldTree field. The filtered list goes to both grids,
        /// the selection form if it exists, and the association dropdown.
        /// </summary>
        private void FilterQualifiers([NotNull] HashSet<string> qualNames, FieldTree loadedFieldTree)
        {
            FieldList newFields;
            IList<string> maskedFields;
            VariantCompareUtils.FilterQualifiers(fields, qualNames, loadedFieldTree, out newFields,
                                    out maskedFields, out fieldTree, true);

            pickedGenotypesDataSource.Fields = newFields;
            gridViewGenotypes.Fields = newFields;
            if (genotypeSelectionForm != null) genotypeSelectionForm.Populate(newFields, fieldTree);
            dropdownAssociation.Fields = newFields;
            dropdownAssociation.MaskedFields = maskedFields;
        }

        /// <summary>
        /// Callback for each batch of counts. Items found in the dictionary get their count and the
        /// others are left as they are. The colour grid's columns are rebuilt, and the busy mark is
        /// cleared after the last batch.
        /// </summary>
        private void snpCounts_complete(NumId mapSetId, IList<GenotypeItem> genotypes,
            [NotNull]IDictionary<NumId, int> counts, int remaining)
        {
            foreach (GenotypeItem item in genotypes)
            {
                int cnt;
                if (counts.TryGetValue(item.Id, out cnt))
                    item.Count = cnt;
            }

            gridRowColor.RebuildColumns();

            if (remaining == 0)
            {
                SetCountBusyStatus(false);
            }
        }

        private void PopulateSnpCounts(IEnumerable<GenotypeItem> itemsToPopulate)
        {
            NumId mapSetId = SelectedMapSetId;
            if (!mapSetId.IsValid) return;

            // Example: of five items two already have counts, so three are requested. If all have
            // counts, the method returns and leaves the busy mark unchanged.
            var toLoad = itemsToPopulate.Where(g => !g.Count.HasValue).ToList();
            if (toLoad.Count == 0) return; // Nothing to load
            SetCountBusyStatus(true);

            GenotypeSnpStore.BeginGetSnpCounts(mapSetId, toLoad, snpCounts_complete, QualaraTaskQueue.SyncContext);
        }

        private void SetCountBusyStatus(bool isBusy)
        {
            // Reads the full field list. When it holds no count field, nothing changes.
            FieldInfo countField = fields[COUNT_FIELD_NAME];
            if (countField != null)
                countField.Busy = isBusy;
        }

        /// <summary>
        /// Draws the cached label bitmap offset by the ruler panel's width and moved left by the
        /// scroll offset, so each label stays above its lane. An empty graph draws nothing.
        /// </summary>
        private void splitContainerBottom_Panel1_Paint(object sender, PaintEventArgs e)
        {
            if (graphControl.IsEmpty) return;
            if (labelsBmp == null)
                CreateLabelBmp();

            e.Graphics.DrawImage(labelsBmp,
                                 -scrollOffsetX + splitContainerRuler.Panel1.Width, 0);
        }

        private void CreateLabelBmp()
        {
            // 50 pixels wider than the graph and as tall as the label panel. The panel's resize
            // handler discards it so it is rebuilt at the new height.
            labelsBmp = new Bitmap(graphControl.Width + 50, splitContainerBottom.Panel1.Height);
            PaintLabelBmp(labelsBmp);
        }

        protected internal void InvalidateLabels()
        {
            labelsBmp = null;
        }

        /// <summary>
        /// Draws each lane's name at -45 degrees: bold for genotypes selected in the grid, blue for
        /// parent 1, red for parent 2, black otherwise. A null bitmap or no valid map set draws
        /// nothing.
        /// </summary>
        private void PaintLabelBmp([CanBeNull] Bitmap bmp)
        {
            if (bmp == null) return;

            NumId mapSetId = SelectedMapSetId;
            if (!mapSetId.IsValid) return;

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

                g.Clear(splitContainerBottom.Panel1.BackColor);
                g.RotateTransform(-45);
                int x = 27;

                HashSet<NumId> selectedIds = GetSelectedGenotypeIds();

                Font fontLabel = Globals.FontLabel;
                Font fontLabelBold = Globals.FontLabelBold;
                NumId? p1Id = null;
                NumId? p2Id = null;

                // Parent ids are read from the options the controller holds for this map set, not
                // from the drop targets. Without options no lane is coloured as a parent.
                var renderOPtions = Controller.GetSnpRenderOptions(mapSetId);

                if (renderOPtions != null)
                {
                    p1Id = renderOPtions.Parent1Id;
                    p2Id = renderOPtions.Parent2Id;
                }

                int pixelMax = splitContainerBottom.Panel1.Height - 10;
                foreach (var lane in graphControl.GetAllLanes())
                {
                    // A lane's position is its x inside its chromosome plus the chromosome's x
                    // plus a 17 pixel offset, mapped through the GraphUtil helpers using the panel
                    // height minus 10.
                    var pos = lane.X + lane.Parent.X + 17;
                    Brush brush;
                    if (p1Id.HasValue && lane.DnaLibId == p1Id.Value)
                    {
                        brush = Brushes.Blue;
                    }
                    else if (p2Id.HasValue && lane.DnaLibId == p2Id.Value)
                    {
                        brush = Brushes.Red;
                    }
                    else
                    {
                        brush = Brushes.Black;
                    }
                    g.DrawString(lane.Name, selectedIds.Contains(lane.DnaLibId)
                                                ? fontLabelBold
                                                : fontLabel, brush,
                                 (int) GraphUtil.XrotatedMinus45(pos, pixelMax),
                                 (int) GraphUtil.YrotatedMinus45(pos, pixelMax));
                    x += graphControl.ChromPitch;
                }
            }
        }

        private HashSet<NumId> GetSelectedGenotypeIds()
        {
            HashSet<NumId> selectedIds = new HashSet<NumId>();
            foreach (GenotypeItem item in gridViewGenotypes.SelectedItems)
            {
                selectedIds.Add(item.Id);
            }
            return selectedIds;
        }

        #region Event Handling

        /// <summary>
        /// Stores the new scroll position and repaints the labels at the new offset.
        /// </summary>
        private void panelGraph_Scroll(object sender, ScrollEventArgs e)
        {
            scrollOffsetX = e.NewValue;
            splitContainerBottom.Panel1.Invalidate();
        }

        /// <summary>
        /// The bitmap's height follows the panel, so a resize discards it and asks for a repaint.
        /// </summary>
        private void splitContainer2_Panel1_SizeChanged(object sender, EventArgs e)
        {
            InvalidateLabels();
            splitContainerBottom.Panel1.Invalidate();
        }

        private void checkSlidingWindow_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSnpRenderOptions();
        }

        private void addRemoveItemsControl_AddButtonClicked(object sender, EventArgs e)
        {
            ShowGenotypeSelectionForm(false);
        }

        private void addRemoveItemsControl_RemoveButtonClicked(object sender, EventArgs e)
        {
            RemoveSelectedGenotypes();
        }

        private void gridViewGenotypes_DelKeyPressed(object sender, EventArgs e)
        {
            RemoveSelectedGenotypes();
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Creates the selection form once and reuses it. Its FormClosed handler clears the field
        /// so the next call creates a new one. showSpinner is true on a map set change, so the
        /// spinner keeps showing until fetchGenotypes_complete hides it after the last batch.
        /// </summary>
        private void ShowGenotypeSelectionForm(bool showSpinner)
        {
            if (genotypeSelectionForm == null)
            {
                genotypeSelectionForm = new GenotypeSearchFormEx
                                        {
                                            MaskedFields = new List<string> { DISTANCE_FIELD_NAME }
                                        };
                genotypeSelectionForm.DockFields(new[] { GENOTYPE_FIELD_NAME, DESCRIPTION_FIELD_NAME, COUNT_FIELD_NAME });
                genotypeSelectionForm.Populate(gridViewGenotypes.Fields, fieldTree);
                // Each chosen genotype not already picked is added to the picked set and removed
                // from the available set. Changes to both sets are wrapped in BeginUpdate and
                // EndUpdate calls.
                genotypeSelectionForm.GenotypesSelected += (s, e) =>
                {
                    pickedGenotypes.BeginUpdate();
                    availableGenotypes.BeginUpdate();
                    foreach (var g in e.SelectedGenotypes)
                    {
                        if (!pickedGenotypes.Contains(g))
                        {
                            pickedGenotypes.Add(g);
                            availableGenotypes.Remove(g);
                        }
                    }
                    availableGenotypes.EndUpdate();
                    pickedGenotypes.EndUpdate();
                };
                genotypeSelectionForm.FormClosed += (a, b) =>
                {
                    genotypeSelectionForm = null;
                };
            }

            // Hide the spinner and show the grid now, since it should have the genotypes as a base layer
            genotypeSelectionForm.SpinnerVisible = true;
            genotypeSelectionForm.Genotypes = availableGenotypes;
            genotypeSelectionForm.SpinnerVisible = false;

            // The form is shown only while a valid map set is selected.
            if (SelectedMapSetId.IsValid && (availableGenotypes != null))
            {
                if (!genotypeSelectionForm.Visible)
                    genotypeSelectionForm.Show(this);
                if (showSpinner)
                    genotypeSelectionForm.SpinnerVisible = true;
                genotypeSelectionForm.Activate();
                genotypeSelectionForm.BringToFront();
            }
        }

        /// <summary>
        /// Moves the selected rows from the picked set back to the available set, and does nothing
        /// when no row is selected. It then lets the controller rename lanes and calls the
        /// selection handler directly so the labels are redrawn.
        /// </summary>
        private void RemoveSelectedGenotypes()
        {
            var selectedItems = gridViewGenotypes.SelectedItems;
            if (selectedItems.Count < 1) return;
            gridViewGenotypes.UseWaitCursor = true;
            availableGenotypes.MoveRange(pickedGenotypes, selectedItems);

            Controller.RenameLanesIfNeeded(SelectedMapSetId);
            gridViewGenotypes_SelectionChanged(null, EventArgs.Empty);
            gridViewGenotypes.UseWaitCursor = false;
        }

        private void chkMultiColor_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSnpRenderOptions();
        }

        private void gridViewGenotypes_SelectionChanged(object sender, EventArgs e)
        {
            InvalidateLabels();
            splitContainerBottom.Panel1.Refresh();
        }

        private void gridViewGenotypes_GridSorted(object sender, EventArgs e)
        {
            UpdateGenotypeOrder();
            TogglePromptLabels();
        }

        /// <summary>
        /// The lane order is the grid's sorted item order. It is sent to the controller for the
        /// selected map set, then the labels are repainted.
        /// </summary>
        private void UpdateGenotypeOrder()
        {
            // Figure out new sorting order
            var theLanes = (from object item in gridViewGenotypes.SortedItems select ((GenotypeItem)item).Id)
                            .ToList();
            Controller.ArrangeLanes(SelectedMapSetId, theLanes);
            UpdateLabels();
        }

        private void dropdownAssociation_SelectedFieldChanged(object sender, EventArgs e)
        {
            UpdateSnpRenderOptions();
        }

        #endregion

        #region Control Value Event Handling

        private void checkCoverage_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSnpRenderOptions();
        }

        private void checkBoxAssociation_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSnpRenderOptions();
        }

        /// <summary>
        /// Contig selections for a map set other than the combo's selection are ignored.
        /// </summary>
        private void mapSetContigsControl_ContigsSelected(object sender, ContigsSelectedEventArgs e)
        {
            if (mapSetContigsControl.SelectedMapSetId == SelectedMapSetId)
                UpdateSnpRenderOptions();
        }

        private void dropParent_ItemChanged(object sender, DroppableItemEventArgs e)
        {
            UpdateSnpRenderOptions();
            // The lane labels take the parents' colours.
            UpdateLabels();
        }

        /// <summary>
        /// Both drop targets animate while a genotype row is being dragged and stop when the drag
        /// ends.
        /// </summary>
        private void gridViewGenotypes_RowDragged(object sender, RowDraggedEventArgs e)
        {
            //Show dog ears for genotype mode
            dropParent1.Animate = true;
            dropParent2.Animate = true;
        }

        private void gridViewGenotypes_RowDragEnded(object sender, RowDragEndedEventArgs e)
        {
            dropParent1.Animate = false;
            dropParent2.Animate = false;
        }

        /// <summary>
        /// Reference genotype mode needs parent 1. Two parents mode needs two different parents. A
        /// mode that is checked but no longer allowed falls back to reference genome, and reference
        /// genome is also checked when no button is. reactToRadio is cleared during these changes
        /// so they start no options update.
        /// </summary>
        private void AdjustColorRadioButtons()
        {
            bool hasGenotype = (dropParent1.Item != null);
            bool hasParent2 = hasGenotype &&
                              (dropParent2.Item != null) &&
                              !Equals(dropParent1.Item, dropParent2.Item);
            radioGenotype.Enabled = hasGenotype;
            radio2parents.Enabled = hasParent2;

            if ((!hasParent2 && radio2parents.Checked) ||
                (!hasGenotype && radioGenotype.Checked))
            {
                reactToRadio = false;
                radioRefGenome.Checked = true;
                radio2parents.Checked = false;
                radioGenotype.Checked = false;
                reactToRadio = true;
            }

            if (!radioRefGenome.Checked && !radioGenotype.Checked && !radio2parents.Checked)
            {
                reactToRadio = false;
                radioRefGenome.Checked = true;
                reactToRadio = true;
            }
        }

        private void AdjustParents()
        {
            HashSet<NumId> selectedIds = new HashSet<NumId>(pickedGenotypes.Select(g => g.Id));

            // Each drop target's Tag is read as a genotype id. A parent whose id is no longer
            // among the picked genotypes is cleared.
            if (dropParent1.Item != null && !selectedIds.Contains((NumId)dropParent1.Item.Tag))
                dropParent1.Item = null;

            if (dropParent2.Item != null && !selectedIds.Contains((NumId)dropParent2.Item.Tag))
                dropParent2.Item = null;
        }

        private void menuItemParent1_Click(object sender, EventArgs e)
        {
            SetParent(dropParent1);
        }

        private void menuItemParent2_Click(object sender, EventArgs e)
        {
            SetParent(dropParent2);
        }

        /// <summary>
        /// Takes the grid's current row. With no current row nothing changes.
        /// </summary>
        private void SetParent(LabelDropTarget target)
        {
            DataGridViewRow row = gridViewGenotypes.DataGridMain.CurrentRow;
            if (row == null) return;
            target.Item = (GenotypeItem)gridViewGenotypes.GetItem(row);
        }

        #endregion

        /// <summary>
        /// Central refresh. It reads every display checkbox and parent id into new render options,
        /// corrects the radio buttons, updates the graph's chromosomes, works out the association
        /// qualifier, sends the options to the controller when the map set is valid, shows or hides
        /// the error label, and redraws the graph.
        /// </summary>
        private void UpdateSnpRenderOptions()
        {
            if (GuiUtils.IsDesignMode(this))
                return;
            var controller = Controller;

            var renderOptions = new SnpRenderOptions()
            {
                VariantsOnly = checkVariantsOnly.Checked,
                HideReference = checkHideReference.Checked,
                ShowCoverage = checkBoxCoverage.Checked,
                ShowAssociation = checkBoxAssociation.Checked,
                UseGradient = checkMultiColor.Checked,
                SlidingWindow = checkSlidingWindow.Checked,
                Parent1Id = dropParent1.Item == null ? null : (NumId?) dropParent1.Item.Tag,
                Parent2Id = dropParent2.Item == null ? null : (NumId?) dropParent2.Item.Tag
            };
            // Must run before ColorMode is read, because it may switch the mode back to reference
            // genome.
            AdjustColorRadioButtons();
            renderOptions.ColorMode = ColorMode;

            // Figure out the selected chromosomes
            UpdateChromosomes();

            // Figure out the selected phenotype (if the box is checked)
            IPropertyInfo quantFactor = ToggleAssociationCheckbox();
            renderOptions.AssociationQualifier = quantFactor;

            // Update the SnpController.
            NumId mapSetId = SelectedMapSetId;
            if (mapSetId.IsValid)
                controller.SetSnpRenderOptions(mapSetId, renderOptions);

            // Update error messages
            string errorMsg = null;
            // Error text appears only when genotypes are picked. Selected-genotype mode needs
            // parent 1; two-parents mode needs both parents.
            if (pickedGenotypes.Count > 0)
                switch (renderOptions.ColorMode)
                {
                    case ColorMode.SelGenotype:
                        if (!renderOptions.Parent1Id.HasValue)
                            errorMsg = "Select exactly one reference genotype.";
                        break;

                    case ColorMode.TwoParents:
                        if (!renderOptions.Parent1Id.HasValue || !renderOptions.Parent2Id.HasValue)
                            errorMsg = "Select exactly two parent genotypes.";
                        break;
                }
            if (errorMsg == null)
            {
                labelError.Visible = false;
            }
            else
            {
                labelError.Text = errorMsg;
                labelError.Visible = true;
            }

            graphControl.Refresh();
        }

        /// <summary>
        /// Association is allowed only with at least ten picked genotypes, a qualifier field
        /// selected in the dropdown, and a numeric field type whose non-empty grid values all parse
        /// as numbers. Otherwise the box is unchecked and disabled. Example: "Qualifiers.Height"
        /// with twelve numeric rows enables the box and returns "Height".
        /// </summary>
        private IPropertyInfo ToggleAssociationCheckbox()
        {
            bool multipleGenotypesSelected = false;

            if (pickedGenotypes.Count >= 10)
            {
                labelMoreGenotypes.Visible = false;
            }
            else
            {
                // The "at least 10" hint appears only while the association checkbox itself is
                // visible.
                labelMoreGenotypes.Visible = checkBoxAssociation.Visible;
                multipleGenotypesSelected = true;

            }

            // Only enable the option if there is a "unique genotypes >= 10" filter
            string fieldName = dropdownAssociation.SelectedFieldName;
            bool hasUniqueGenotypes = false;
            bool allNumeric = true;
            Type dataType = null;
            if (!string.IsNullOrEmpty(fieldName) && fieldName.StartsWith(QUALIFIERS_PREFIX))
            {
                hasUniqueGenotypes = !multipleGenotypesSelected;

                // Make sure the qualifier only has numeric data before enabling this option
                if (hasUniqueGenotypes && pickedGenotypesDataSource != null &&
                    pickedGenotypesDataSource.Fields != null)
                {
                    FieldInfo dataField = pickedGenotypesDataSource.Fields[fieldName];
                    if (dataField != null) dataType = dataField.DataType;
                    // Only numeric data should show this option
                    // If the TreeGenotypes_Qualifier table ever becomes type safe
                    // it might not be neseccary to double check the data on the client
                    if (dataType != null && QualaraUtil.IsNumeric(dataType))
                        foreach (DataGridViewRow row in gridViewGenotypes.Rows)
                        {
                            object v = row.Cells[fieldName].Value;
                            if (v != null)
                            {
                                string s = v.ToString();
                                // Null and empty cells are skipped. The first non-numeric value
                                // ends the scan, disables the option and shows the "not numeric"
                                // label.
                                if (!string.IsNullOrEmpty(s) && !QualaraUtil.IsNumeric(s, true))
                                {
                                    allNumeric = false;
                                    hasUniqueGenotypes = false;
                                    break;
                                }
                            }
                        }
                }

                // Strip off the qualifiers prefix
                fieldName = fieldName.Substring(QUALIFIERS_PREFIX.Length);
            }
            
            // Error message - Qualifier column is not a number
            labelNotNumeric.Visible = !allNumeric && checkBoxAssociation.Visible;

            if (!hasUniqueGenotypes)
            {
                if (checkBoxAssociation.Checked)
                    checkBoxAssociation.Checked = false;
                if (checkBoxAssociation.Enabled)
                    checkBoxAssociation.Enabled = false;
            }
            else
            {
                if (!checkBoxAssociation.Enabled)
                    checkBoxAssociation.Enabled = true;
            }

            // The ruler underlay follows the association box, and is on only when it is both
            // enabled and checked.
            graphControl.RulerUnderlayEnabled = checkBoxAssociation.Enabled &&
                                                checkBoxAssociation.Checked;
            // A non-qualifier field name is returned as it stands with a null type. A null name
            // becomes an empty string.
            return new QualifierInfo(fieldName ?? string.Empty, dataType);
        }

        /// <summary>
        /// When SetChromosomes returns true, lane order and row colours are applied again to the
        /// graph's lanes.
        /// </summary>
        private void UpdateChromosomes()
        {
            if (graphControl.SetChromosomes(mapSetContigsControl.SelectedContigs))
            {
                UpdateGenotypeOrder();
                ApplyGenotypeRowColors();
            }
        }

        /// <summary>
        /// Copies each grid row's colour to the background of every lane with that genotype id,
        /// across all chromosomes. It then redraws the graph and raises each chromosome's track
        /// colour change.
        /// </summary>
        private void ApplyGenotypeRowColors()
        {
            List<SnpChromLaneModel> allLanes =
                graphControl.GetChromosomes().SelectMany(c => c.Lanes.Values).ToList();
            foreach (DataGridViewRow row in gridViewGenotypes.Rows)
            {
                GenotypeItem item = (GenotypeItem)gridViewGenotypes.GetItem(row);
                // theoretically there could be multiple lanes with the same genotype
                IEnumerable<SnpChromLaneModel> matchingLanes = allLanes.Where(lm => lm.DnaLibId == item.Id);
                foreach (SnpChromLaneModel lane in matchingLanes)
                {
                    lane.BackgroundColor = gridViewGenotypes.GetColor(row);
                }
            }
            graphControl.Refresh();
            var e = new EventArgs();
            foreach (var chrom in graphControl.GetChromosomes())
                chrom.OnTrackColorsChanged(e);
        }

        private void gridViewGenotypes_RowColorChanged(object sender, RowColorChangedEventArgs e)
        {
            ApplyGenotypeRowColors();
        }

        #region Error message

        /// <summary>
        /// Centres the error label in panelGraph, only while it is visible. Example: a 785 by 251
        /// panel and a 135 by 30 label put it at (325, 110).
        /// </summary>
        private void CenterErrorLabel()
        {
            if (labelError.Visible)
                labelError.Location = new Point((panelGraph.Width - labelError.Width) / 2,
                    (panelGraph.Height - labelError.Height) / 2);
        }
        private void labelError_TextChanged(object sender, EventArgs e)
        {
            CenterErrorLabel();
        }

        private void panelGraph_SizeChanged(object sender, EventArgs e)
        {
            CenterErrorLabel();
        }

        private void labelError_VisibleChanged(object sender, EventArgs e)
        {
            CenterErrorLabel();
        }
        #endregion

        /// <summary>
        /// Acts once: the tick stops the timer, then shows the latest progress.
        /// </summary>
        private void timerProgressDelay_Tick(object sender, EventArgs e)
        {
            timerProgressDelay.Stop();
            UpdateProgressBar();
        }

        #region IExternalFileImporter
        public string ExternalFileLabel { get { return "VCF"; } }
        public IEnumerable<string> SupportedExtensions { get { return VCF_EXTENSIONS; } }
        /// <summary>
        /// Activates the SNP tab, opens or brings up the VCF manager, and adds the file to it. It
        /// returns true in every case.
        /// </summary>
        public bool OpenExternalFile(string path)
        {
            MainForm.ActivateSnpTab();
            ShowVcfForm();
            vcfForm.AddVcf(path);
            return true;
        }
        #endregion

        /// <summary>
        /// Keeps one VCF manager form for this control. A second call activates it and restores it
        /// if minimised.
        /// </summary>
        public VcfManagerForm ShowVcfForm()
        {
            if (vcfForm == null)
            {
                vcfForm = new VcfManagerForm();
                vcfForm.FormClosing += vcfForm_closing;
                vcfForm.Show(this);
            }
            else
            {
                vcfForm.Activate();
                if (vcfForm.WindowState == FormWindowState.Minimized)
                    vcfForm.WindowState = FormWindowState.Normal;
            }
            return vcfForm;
        }

        /// <summary>
        /// Acts only when the sender is the current form. It then unsubscribes and clears the
        /// reference so the next ShowVcfForm creates a new form.
        /// </summary>
        private void vcfForm_closing(object sender, FormClosingEventArgs e)
        {
            //Note, we need to check sender since FormClosing may be called and then the form may not actually close
            if (sender == vcfForm)
            {
                vcfForm.FormClosing -= vcfForm_closing;
                vcfForm = null;
            }
        }

        private void buttonVcf_Click(object sender, EventArgs e)
        {
            ShowVcfForm();
        }

        /*
         * The GenotypeSearchFormEx has a FormClosing event that ensures that the form is not closed by clicking on the 
         * close icon (X). When it's sourceControl's parent is closing (i.e. closing a page with this object), the app 
         * would lock closing as there would be circular wait, so close it manually first. 
         */
        public void CloseGenotypeSelectionForm()
        {
            // When no selection form is open, the null-conditional call does nothing.
            genotypeSelectionForm?.Close();
        }
    }
}
