/*
 * Shows a modal dialog with four tabs of details for one marker: basic properties, map locations,
 * related annotations and sequences. Each tab is filled by a background task registered with
 * TaskMapEx in Initialize and started from the Shown handler. The tasks share this.markerDetails:
 * the properties task replaces it with the merged store result, and the other tasks read its ids
 * when they run. Two static fields outlive each instance: a cached list of OGNL expressions built
 * from the location control's fields, and the name of the last selected tab. Highlighting of the
 * marker on the map is switched on during initialization and off again in FormClosing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Garvanor.Controls;
using Garvanor.Forms.Annot;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Highlight;
using NorveRel.Tree;
using Qualara.OGNL;
using NorveRel.Marker;
using NorveRel.MultiMap;
using NorveRel.Session;
using NorveRel.Qualifier;
using NorveRel.DataStore;
using TorleNex.Common;
using TorleNex.ErrorMessageController;
using DevExpress.XtraEditors;
using Qualara.Common;
using Garvanor.Tracks.Colors;
using Garvanor.Tracks;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Forms
{
    public class MarkerDetailsForm : XtraForm
    {
        /// <summary>
        /// Shared by every instance and filled once by PopulateOgnlExpressions, with one expression
        /// per locationControl.Fields entry in the same order, so position i here matches Fields[i]
        /// in the location task's work handler.
        /// </summary>
        private static readonly IList<OgnlExpression> OGNL_EXPRESSIONS = new List<OgnlExpression>();

        /// <summary>
        /// Static so that the tab chosen in one dialog is selected again when the next one is
        /// shown.
        /// </summary>
        private static string selectedTabPageName;

        /// <summary>
        /// Keyed by tab page, with one load task per tab. It is built only outside design mode.
        /// </summary>
        private TaskMapEx taskMapEx;
        /// <summary>
        /// Starts as the Clone of the caller's argument and is replaced by the properties task's
        /// result; the location, annotation and sequence tasks read MarkerId and MappingId from it
        /// at run time.
        /// </summary>
        private MarkerDetails markerDetails;
        /// <summary>
        /// May be null when the form is opened without a map item; every use checks for null first.
        /// </summary>
        private IMapItem mapItem;
        /// <summary>
        /// Null until the properties task's work handler loads it; passed to propertyControl with
        /// both qualifier models.
        /// </summary>
        private QualifierTabConfig qualifiersTabsInfo;
        private TransparentSpinnerOverlay spinnerRelatedAnnots;
        private IAnyTabControl tabControl;
        private ErrorMessageController errorMessageController;
        /// <summary>
        /// Set only in the properties completion handler; ShowMarkerDetails shrinks the form only
        /// once this is true, so the first call from Initialize never resizes.
        /// </summary>
        private bool markerQualifiersLoaded;

        private IContainer components;
        private HelpProvider helpProvider1;
        private TableLayoutPanel layoutMain;
        private PanelControl dockFill;
        private Button buttonHelp;
        private DevExpress.XtraTab.XtraTabControl tabControlGeneral;
        private DevExpress.XtraTab.XtraTabPage tabPageProperties;
        private PictureBox spinnerProperties;
        private MarkerDetailsPropertyControl propertyControl;
        private DevExpress.XtraTab.XtraTabPage tabPageLocation;
        private MarkerDetailsLocationControl locationControl;
        private DevExpress.XtraTab.XtraTabPage tabPageRelatedAnnots;
        private GroupControl relatedAnnotationsBox;
        private DataGridView dataGridViewRelAnnots;
        private SimpleButton RelatedAnnotDisplayMapButton;
        private DevExpress.XtraTab.XtraTabPage sequencesTab;
        private QualaraRichTextBox tabSequencesControl;
        private SimpleButton buttonOK;
        private TransparentSpinnerControl spinnerSequences;
        private HyperlinkLabelControl labelError;
        private TableLayoutPanel tableLayoutPanel2;

        #region Designer

        /// <summary>
        /// The store properties are hidden from the designer. They are read after the AutoWire call
        /// in Initialize, DataStore already when taskMapEx is built.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IDataStore DataStore { get; set; }

        /// <summary>
        /// Used only when a map item with a valid mapset id is present but the mapset name or
        /// organism is still empty.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public TreeStore TreeStore { get; set; }

        /// <summary>
        /// Every tab's work handler queries this store.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public MarkerStore MarkerStore { get; set; }

        /// <summary>
        /// Read only by SetMultiMapFlags, which runs only when the multimap feature is enabled.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public MultiMapStore MultiMapStore { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public PropertyStore PropertyStore { get; set; }

        /// <summary>
        /// When null, SetItemHighlight returns without doing anything.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IItemHighlightManager ItemHighlightManager { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        /// <summary>
        /// When null, colour changes from the property control are ignored.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ElementColorManager ColorManager { get; set; }

        /// <summary>
        /// Null means no map display: the Location tab is hidden and both related-annotation
        /// actions return early.
        /// </summary>
        private IMapStage MapStage { get; set; }
        
        #endregion Designer

        /// <summary>
        /// Asks the IoC container for a MarkerDetailsFormLauncher and hands every argument to it.
        /// Without one it builds the form itself, runs customInitForm with true, positions it
        /// through the singleton controller, shows it modally over parent and disposes it when the
        /// dialog returns.
        /// </summary>
        public static void ShowForm(MarkerDetails markerDetails, IMapItem mapItem, IMapStage ms, Control parent = null,
                                    SingletonFormController<MarkerDetailsForm>.FormInitHandler customInitForm = null, Point? customLocation = null)
        {
            // This approach provides late-binding mechanism for the division of Garvanor
            // into Core and Smartview sections
            var launcher = Garvanor.IoC.Hades.Get<MarkerDetailsFormLauncher>();
            if (launcher != null)
            {
                launcher.Show(markerDetails, mapItem, ms, parent, customInitForm, customLocation);
            }
            else
            {
                // Fall back to direct instantiation by us.
                using (var form = new MarkerDetailsForm(markerDetails, mapItem, ms))
                {
                    if (customInitForm != null)
                    {
                        customInitForm(form, true);
                    }

                    SingletonFormController<MarkerDetailsForm>.MoveForm(form, customLocation);

                    form.ShowDialog(parent);
                }
            }
        }

        /// <summary>
        /// A null markerDetails throws before any control is created. InitializeComponent must come
        /// first because Initialize registers tasks against the designer's tab pages and controls.
        /// </summary>
        public MarkerDetailsForm(MarkerDetails markerDetails, IMapItem mapItem, IMapStage ms)
        {
            if (markerDetails == null)
            {
                throw new ArgumentNullException("markerDetails");
            }

            this.InitializeComponent();

            this.Initialize(markerDetails, mapItem, ms);
        }

        private void Initialize(MarkerDetails markerDetailsArg, IMapItem mapItem, IMapStage ms)
        {
            // Must run before DataStore and Logger are read for taskMapEx below.
            IoC.Hades.AutoWire(this);

            // The form keeps the result of Clone, not the caller's object. The tasks below merge
            // into and replace this.markerDetails.
            this.markerDetails = (MarkerDetails) markerDetailsArg.Clone();
            this.mapItem = mapItem;

            // All later tab showing, hiding and selection go through this wrapper rather than the
            // DevExpress control directly.
            this.tabControl = new DevExTabControl(this.tabControlGeneral);

            // HandleTaskError sends every load failure here; it is shown in labelError and logged.
            this.errorMessageController = new ErrorMessageController(
                new DevExpressHyperLinkLabel(this.labelError), this,
                logError: true);

            if (!GuiUtils.IsDesignMode(this))
            {
                taskMapEx = new TaskMapEx(this)
                            {
                                DataStore = this.DataStore, // needed to cache results
                                PerformanceTrackerFactory = Logger,
                                ErrorLogger = Logger,
                                TaskErrorHandler = HandleTaskError 
                            };
            }

            // Overlay over the grid, shown while the related annotations load.
            spinnerRelatedAnnots = GuiUtils.CreateSpinnerOverlay(dataGridViewRelAnnots, this);


            locationControl.Initialize(ms,
                                       markerDetails.MarkerId,
                                       markerDetails.PrimaryName);

            this.MapStage = ms;

            if (this.MapStage == null)
            {
                // No map display/GbMapViewer. Hide Location tab.
                tabPageLocation.Visible = false;
            }

            // Highlights with the ids known now. The completion handler highlights again with the
            // merged result, and FormClosing clears it.
            SetItemHighlight(markerDetails, true);

            // Fills the form from the caller's data before any task runs, so the title and known
            // fields appear at once.
            ShowMarkerDetails(markerDetails);

            // Properties task, keyed by MappingId and cached only when that id is valid. Its work
            // handler reads the markerDetails field, since the parameter here is named
            // markerDetailsArg.
            taskMapEx.RegisterTask(this.tabPageProperties, new StoredTaskEx<NumId, MarkerDetails>
            {
                Argument = markerDetails.MappingId,
                CanCacheReuslt = markerDetails.MappingId.IsValid,
                AlwaysRunCompletionHandler = false,
                PerformanceOperation = "MarkerDetailsForm.tabPageProperties",
                PreRunHandler = _ =>
                {
                    // Turns on both spinners and returns true, so this task never skips itself,
                    // unlike the other tabs.
                    propertyControl.MarkerQualifiersSpinnerVisible = true;
                    spinnerProperties.Visible = true;

                    return true;
                },
                WorkHandler = _ =>
                {
                    // Loaded on the worker thread; ShowMarkerDetails and ShowMarkerLocations pass
                    // it to propertyControl afterwards.
                    this.qualifiersTabsInfo = PropertyStore.LoadQualifierTabsInfo();

                    // With neither id valid nothing is queried and the details go back unchanged.
                    if (markerDetails.MarkerId.IsValid || markerDetails.MappingId.IsValid)
                    {
                        // Asks the store for basic details, marker qualifiers and names, and
                        // merges the answer into the working copy.
                        markerDetails.MergeMarkerDetails(
                            this.MarkerStore.PopulateMarkerDetails(markerDetails,
                                MarkerLoadInfo.BasicDetails | MarkerLoadInfo.MarkerQualifiers | MarkerLoadInfo.MarkerNames));

                        // populate mapset name and organism when this is called
                        // from search or elsewhere
                        if (mapItem != null && mapItem.MapSetId.IsValid &&
                            (string.IsNullOrEmpty(markerDetails.MapSetName) ||
                             string.IsNullOrEmpty(markerDetails.MapOrganism)))
                        {
                            // Reached only from callers that left the mapset name or organism
                            // empty while a map item with a valid mapset id is present.
                            MapSetItem mapSetDetails = this.TreeStore.LoadMapSet(mapItem.MapSetId);

                            markerDetails.MapSetName = mapSetDetails.DisplayName;
                            markerDetails.MapOrganism = mapSetDetails.OrganismName;

                            // The qualifier model may be absent after the merge; creating it lets
                            // the mapset id, organism id and genome version be recorded anyway.
                            if (markerDetails.MarkerQualifierModel == null)
                            {
                                markerDetails.MarkerQualifierModel = new QualifierFormattingModel();
                            }
                            markerDetails.MarkerQualifierModel.MapSetId = mapSetDetails.MapSetId;
                            markerDetails.MarkerQualifierModel.OrganismId = mapSetDetails.OrganismId;
                            markerDetails.MarkerQualifierModel.GenomeVersion = mapSetDetails.ChromVersion;
                        }
                    }

                    return markerDetails;
                },
                CompletionHandler = (_, r) =>
                {
                    // Set before ShowMarkerDetails so that its shrink logic applies on this second
                    // call.
                    this.markerQualifiersLoaded = true;
                    this.markerDetails = r;
                    
                    // Falls back to the primary name when the store returned no name list.
                    if (this.markerDetails != null && this.markerDetails.Names == null)
                    {
                        this.markerDetails.Names = this.markerDetails.PrimaryName;
                    }

                    ShowMarkerDetails(r);

                    if (this.markerDetails != null)
                    {
                        // Without a marker id there is nothing to look up, so a single location
                        // built from the details and the map item is shown instead.
                        if (!this.markerDetails.MarkerId.IsValid)
                        {
                            //No marker Id in database, so no marker name. Need to present a name only.
                            ShowMarkerLocations(
                                new MarkerLocationDetails { Info = CreateDummyLocations(this.markerDetails, this.mapItem) },
                                this.markerDetails.MappingId);
                        }
                    }

                    // Highlights again because the merged result may carry ids that the initial
                    // details lacked.
                    SetItemHighlight(r, true);

                    propertyControl.MarkerQualifiersSpinnerVisible = false;
                    spinnerProperties.Visible = false;

                }
            });

            

            // Location task, keyed by MarkerId and cached only when that id is valid.
            taskMapEx.RegisterTask(this.tabPageLocation, new StoredTaskEx<NumId, MarkerLocationDetails>
            {
                Argument = markerDetails.MarkerId,
                CanCacheReuslt = markerDetails.MarkerId.IsValid,
                PerformanceOperation = "MarkerDetailsForm.tabPageLocation",
                AlwaysRunCompletionHandler = false,
                PreRunHandler = _ =>
                {
                    // Either id is enough here. The spinners follow the same flag that is
                    // returned, so they stay hidden when the task is skipped.
                    bool hasMarkerId = this.markerDetails.MarkerId.IsValid || this.markerDetails.MappingId.IsValid;

                    locationControl.ShowSpinners(hasMarkerId);
                    return hasMarkerId;
                },
                WorkHandler = _ =>
                {
                    // Builds the shared expression list on first use; it must exist before the
                    // loop below indexes into it.
                    this.PopulateOgnlExpressions();

                    MarkerLocationDetails rawInfo = MarkerStore.GetMarkerLocationInfo(this.markerDetails.MarkerId,
                                                                                      this.markerDetails.MappingId);

                    // Without locations there is nothing to turn into qualifiers, so the store
                    // result goes back as is.
                    if (rawInfo.Info.MarkerLocations == null)
                    {
                        return rawInfo;
                    }

                    // Process the fields for each location and add them as mapping qualifiers.
                    var info = (MarkerLocationDetails) rawInfo.Clone();

                    foreach (MarkerLocation markerLocation in info.Info.MarkerLocations)
                    {
                        int index;

                        // Only locations with a valid mapping id get qualifiers, because each
                        // qualifier is tagged with that id.
                        if (markerLocation.MappingId.IsValid)
                        {
                            index = 0;
                            foreach (OgnlExpression ognlExp in OGNL_EXPRESSIONS)
                            {
                                // index counts every expression so it stays aligned with
                                // locationControl.Fields. With eight fields, only positions 5, 6
                                // and 7 can produce qualifiers.
                                if (index >= 5) // skip the first ones: map, mapset, etc
                                {
                                    // A null value from the expression adds no qualifier for that
                                    // field.
                                    var prefix = ognlExp.Get(markerLocation);

                                    if (prefix != null)
                                    {
                                        QuickSearchGrid.FieldInfo fieldInfo = this.locationControl.Fields[index];

                                        // Fields whose ToString is empty are skipped even when the
                                        // location has a value.
                                        if (!string.IsNullOrEmpty(fieldInfo.ToString()))
                                        {
                                            // ValueFormat is spliced into a composite format item.
                                            // For example, a ValueFormat of "N0" gives "{0:N0}".
                                            string value = string.IsNullOrEmpty(fieldInfo.ValueFormat) ?
                                                                            prefix.ToString() :
                                                                            string.Format("{0:" + fieldInfo.ValueFormat + "}", prefix);

                                            // The qualifier takes its name from the field's
                                            // PropertyName, its label from Caption, and is tied to
                                            // this location's MappingId.
                                            info.Info.MappingQualifiers.Add(new MappingQualifier(fieldInfo.PropertyName, value,
                                                                                                 fieldInfo.Caption,
                                                                                                 markerLocation.MappingId));
                                        }
                                    }
                                }

                                // Advances for skipped and null entries too; moving it inside a
                                // branch would pair expressions with the wrong fields.
                                index++;
                            }
                        }
                    }

                    // Flags are set on the cloned locations before they are returned to the
                    // completion handler.
                    if (IoC.Hades.IsMultiMapEnabled())
                    {
                        this.SetMultiMapFlags(info.Info.MarkerLocations);
                    }

                    return info;
                },
                CompletionHandler = (_, r) =>
                {
                    ShowMarkerLocations(r, this.markerDetails.MappingId);
                    locationControl.ShowSpinners(false);
                }
            });

            // Related annotations are never cached and, unlike sequences, need a valid MarkerId; a
            // mapping id alone hides the tab.
            taskMapEx.RegisterTask(this.tabPageRelatedAnnots, new StoredTaskEx<NumId, IList<RelatedAnnotation>>
            {
                Argument = markerDetails.MarkerId,
                CanCacheReuslt = false,
                AlwaysRunCompletionHandler = false,
                PerformanceOperation = "MarkerDetailsForm.tabPageRelatedAnnots",
                PreRunHandler = _ =>
                {
                    var hasData = this.markerDetails.MarkerId.IsValid;

                    // If no marker ID, disable this tab.
                    tabControl.SetTabVisible(tabPageRelatedAnnots.Name, hasData, false);

                    spinnerRelatedAnnots.Visible = hasData;

                    return hasData;
                },
                WorkHandler = _ => MarkerStore.GetRelatedAnnotations(this.markerDetails.MarkerId, this.markerDetails.MappingId),
                CompletionHandler = (_, r) =>
                {
                    // A null result counts as empty, which hides the tab.
                    this.SetupRelatedAnnotationsTabPage(r ?? new List<RelatedAnnotation>());

                    spinnerRelatedAnnots.Visible = false;
                }
            });

            // Sequences are never cached and load when either id is valid.
            taskMapEx.RegisterTask(this.sequencesTab, new StoredTaskEx<NumId, IList<MarkerSequence>>
            {
                Argument = markerDetails.MarkerId,
                CanCacheReuslt = false,
                AlwaysRunCompletionHandler = false,
                PerformanceOperation = "MarkerDetailsForm.sequencesTab",
                PreRunHandler = _ =>
                {
                    var hasData = this.markerDetails.MarkerId.IsValid ||
                                  this.markerDetails.MappingId.IsValid;

                    spinnerSequences.Visible = hasData;

                    // If no marker Id, disable this tab.
                    tabControl.SetTabVisible(sequencesTab.Name, hasData, false);

                    return hasData;
                },
                WorkHandler = _ => MarkerStore.GetMarkerSequences(this.markerDetails.MarkerId, this.markerDetails.MappingId),
                CompletionHandler = (_, r) =>
                {
                    // Show sequences (even if results are empty.)

                    ShowMarkerSequences(r ?? new List<MarkerSequence>());

                    spinnerSequences.Visible = false;
                    // Repaints the text box once the RTF has been set and the spinner hidden.
                    tabSequencesControl.Refresh();
                }
            });
        }

        /// <summary>
        /// Wired as TaskErrorHandler. It logs asynchronously with the tab key and argument, and
        /// shows the exception in the error label.
        /// </summary>
        private void HandleTaskError(object key, object argument, Exception ex)
        {
            SessionLogger.LogExceptionAsync(Logger, ex, $@"MarkerDetailsForm: error loading tab {key} argument {argument}: {ex.FullMessage()}");
            this.errorMessageController.AddError(ex);
        }

        /// <summary>
        /// Sets CanShowMultiMap only when at least two locations, each on its own valid track, pass
        /// the config's CanDisplay check. Deduplication drops every location whose track repeats.
        /// For example, tracks A, A and B leave only B, so the count is 1 and nothing is flagged.
        /// Flags are only ever set to true, never cleared.
        /// </summary>
        private void SetMultiMapFlags(IList<MarkerLocation> markerLocations, bool removeDuplicates = true)
        {
            if (markerLocations == null)
            {
                return;
            }

            IMultiMapControllerConfig multiMapConfig = this.MultiMapStore.LoadMultiMapConfig();

            // A missing config or missing name lists means no location is flagged.
            if (multiMapConfig == null ||
                multiMapConfig.LineTrackNames == null ||
                multiMapConfig.LineOrganismNames == null)
            {
                return;
            }

            // Locations with no track id or an invalid one can never be flagged.
            IEnumerable<MarkerLocation> filteredLocations = markerLocations.Where(loc => loc.TrackId.HasValue &&
                                                                                         loc.TrackId.Value.IsValid);

            if (removeDuplicates)
            {
                // First clean up any entries, if needed.
                var locationMap = new Dictionary<NumId, MarkerLocation>(markerLocations.Count);

                foreach (MarkerLocation markerLocation in filteredLocations)
                {
                    NumId trackId = markerLocation.TrackId.Value;

                    // A second hit on a track stores null, and later hits leave it null, so that
                    // track drops out entirely.
                    if (locationMap.ContainsKey(trackId))
                    {
                        locationMap[trackId] = null;
                    }
                    else
                    {
                        locationMap[trackId] = markerLocation;
                    }
                }

                // Keeps only the tracks seen exactly once.
                filteredLocations = locationMap.Values.Where(loc => loc != null);
            }

            var configuredMapLocations = filteredLocations
                   .Where(loc => multiMapConfig.CanDisplay(loc.Organism, loc.TrackName))
                   .ToList();

            // A single displayable location gets no flag.
            if (configuredMapLocations.Count > 1)
            {
                foreach (MarkerLocation loc in configuredMapLocations)
                {
                    loc.CanShowMultiMap = true;
                }
            }
        }

        /// <summary>
        /// Builds up to two highlight items, a MarkerInfo that also carries the mapping id when
        /// present and a MappingInfo, and sends them all with the same flag. The marker check
        /// compares against INVALID_ID, while the mapping check uses IsValid. When neither item
        /// applies, an empty array is still sent.
        /// </summary>
        private void SetItemHighlight(MarkerDetails details, bool highlighted)
        {
            if (details == null || ItemHighlightManager == null)
            {
                return;
            }

            var items = new List<IItemHighlight>();
            MarkerInfo markerInfo = null;

            if (details.MarkerId != NumId.INVALID_ID)
            {
                markerInfo = new MarkerInfo(details.MarkerId);
                items.Add(markerInfo);
            }

            if (details.MappingId.IsValid)
            {
                if (markerInfo != null)
                {
                    markerInfo.MappingId = details.MappingId;
                }
                items.Add(new MappingInfo(details.MappingId));
            }

            this.ItemHighlightManager.SetHighlighted(
                items.Select(h => new KeyValuePair<IItemHighlight, bool>(h, highlighted)).ToArray());
        }

        /// <summary>
        /// Called from the location work handler on a worker thread. It uses double-checked locking
        /// on the list itself, so the list is filled by one caller only.
        /// </summary>
        private void PopulateOgnlExpressions()
        {
            // To avoid locking when not necessary.
            if (OGNL_EXPRESSIONS.Count != 0)
            {
                return;
            }

            lock (OGNL_EXPRESSIONS)
            {
                // Was it populated while waiting for the lock?
                if (OGNL_EXPRESSIONS.Count != 0)
                {
                    return;
                }

                // Adds one expression per location field in field order, which the index alignment
                // in the location task depends on.
                foreach (var field in this.locationControl.Fields)
                {
                    OGNL_EXPRESSIONS.Add(new OgnlExpression(typeof(MarkerLocation), field.PropertyName, true));
                }
            }
        }

        /// <summary>
        /// Create a Dummy location to be put into the 'Map Locations' tab for markers that do not have a marker ID.
        /// </summary>
        /// <param name="markerDetails">Marker Details info.</param>
        /// <param name="mapItem">MapItem (if the marker is displayed on a map).</param>
        /// <returns>A MarkerLocationInfo with a single marker location</returns>
        private static MarkerLocationInfo CreateDummyLocations(MarkerDetails markerDetails, IMapItem mapItem)
        {
            // Takes the map id from the details unless the map item carries a valid one.
            var aMapId = (markerDetails.MapId ?? NumId.INVALID_ID);

            if (mapItem != null && mapItem.MapId != NumId.INVALID_ID)
            {
                aMapId = mapItem.MapId;
            }

            // For example, a start of 1200 and an end of 1500 give a length of 300. The map item's
            // bounds take priority over the details' positions.
            var aMapLength = 0; // Map Length. If we have an end, subtract the end from start. Else: 0

            if (mapItem != null && mapItem.Start.HasValue && mapItem.End.HasValue)
            {
                aMapLength = Math.Abs((int)mapItem.Start.Value - (int)mapItem.End.Value);
            }
            else if (markerDetails.StartPos.HasValue && markerDetails.EndPos.HasValue)
            {
                aMapLength = Math.Abs((int)markerDetails.StartPos.Value - (int)markerDetails.EndPos.Value);
            }

            var marloci = new MarkerLocation
                {
                    MapId = aMapId,
                    DistanceUnit = mapItem?.DistanceUnit, 
                    StartPos = markerDetails.StartPos.GetValueOrDefault(),
                    EndPos = markerDetails.EndPos,
                    MapLength = aMapLength,
                    MapName = markerDetails.MapName ?? mapItem?.MapName,
                    MapSetName = markerDetails.MapSetName ?? mapItem?.MapSetName,                    
                    Score = markerDetails.Score,
                    Organism = markerDetails.MapOrganism ?? markerDetails.SourceOrganism
                };

            // Computed after construction because it reads the object's own start, end and
            // distance unit.
            marloci.Position = ModelUtils.GetLocationText(marloci.StartPos, marloci.EndPos, marloci.DistanceUnit);

            var aMarkInfo = new MarkerLocationInfo
            {
                MarkerLocations = new List<MarkerLocation> {marloci}
            };

            return aMarkInfo;
        }

        /// <summary>
        /// Starts all four tasks only once the form is visible, then restores the remembered tab.
        /// The colour handler is subscribed here and unsubscribed in FormClosing.
        /// </summary>
        private void MarkerDetailsForm_Shown(object sender, EventArgs e)
        {
            taskMapEx.ExecuteAsync(this.tabPageProperties);
            taskMapEx.ExecuteAsync(this.sequencesTab);
            taskMapEx.ExecuteAsync(this.tabPageLocation);
            taskMapEx.ExecuteAsync(this.tabPageRelatedAnnots);

            // Restore last tab selection.
            this.tabControl.SelectedTabName = selectedTabPageName;

            this.propertyControl.MarkerColorChanged += OnMarkerColorChanged;
        }

        /// <summary>
        /// Clears the highlight using the current details, which may be the merged result rather
        /// than the initial ones, then lets both child controls tidy up.
        /// </summary>
        private void MarkerDetailsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.propertyControl.MarkerColorChanged -= OnMarkerColorChanged;

            SetItemHighlight(markerDetails, false);

            this.propertyControl.Closing();
            this.locationControl.Closing();
        }

        /// <summary>
        /// Called from Initialize and again from the properties completion handler. Each shrink is
        /// applied to the outer Size: a height of 700 becomes 700 - 140 = 560 when the qualifier
        /// list is empty, or 700 - 175 = 525 when there is no qualifier model at all.
        /// </summary>
        private void ShowMarkerDetails(MarkerDetails d)
        {
            Text = string.IsNullOrEmpty(d.PrimaryName) ? "Marker Details" : d.PrimaryName + " - Marker Details";

            propertyControl.ShowMarkerDetails(d, this.mapItem);
            locationControl.MarkerDisplayName = d.PrimaryName;
            
            if (d.MarkerQualifierModel != null)
            {
                propertyControl.ShowMarkerQualifiers(d.MarkerQualifierModel, qualifiersTabsInfo, mapItem?.MapSetId);

                // The first call happens before loading, when the flag is still false, so an empty
                // list then does not shrink the form.
                if (d.MarkerQualifierModel.Qualifiers.Count == 0 && this.markerQualifiersLoaded)
                {
                    // Only adjust height if loading qualifiers has been committed and
                    // finished and they are empty
                    this.propertyControl.HideMarkerQualifiers();

                    var currentSize = Size;
                    Size = new Size(currentSize.Width, currentSize.Height - currentSize.Height/5);
                    propertyControl.AdjustMainSplitter();
                }
            }
            else if (this.markerQualifiersLoaded)
            {
                // Need to do this because both can be called independently!
                // Only adjust height if loading qualifiers has been committed and
                // finished and they are empty
                this.propertyControl.HideMappingQualifiers();
                this.propertyControl.HideMarkerQualifiers();

                var currentSize = Size;
                Size = new Size(currentSize.Width, currentSize.Height - currentSize.Height/4);
                propertyControl.AdjustMainSplitter();
            }
        }

        /// <summary>
        /// An empty list hides the tab. Otherwise the count is appended to the tab title and an RTF
        /// document is built with Courier New as font 0 and Tahoma as font 1. Each sequence gets a
        /// bold header in 8 pt Tahoma, then the sequence in 9 pt Courier New, then a blank line.
        /// </summary>
        private void ShowMarkerSequences(IList<MarkerSequence> sequences)
        {
            if (sequences.Count == 0)
            {
                tabControl.SetTabVisible(sequencesTab.Name, false);
                return;
            }

            sequencesTab.Text += $@" - ({sequences.Count})";

            string rtfSequences =
                @"{\rtf1\ansi " + "\r\n" +
                @"{\fonttbl{\f0\fcharset0 Courier New;}{\f1\fcharset0 Tahoma}}" + "\r\n" +
                @"{\colortbl;\red0\blue120\green0;\red72\blue0\green0;\red0\blue0\green88;}";

            int colorIndex = 0;

            foreach (MarkerSequence seq in sequences)
            {
                // colorIndex is 0 or 1, so the colour alternates between table entries 1 and 2.
                rtfSequences += @"\cf" + (colorIndex + 1).ToString(CultureInfo.InvariantCulture);

                rtfSequences += @"\f1\fs16" + " >" + @"\b " + seq.DisplayText + @"\b0\line";
                rtfSequences += @"\f0\fs18 " + seq.Sequence + @"\line\line";

                // For example, three sequences use \cf1, \cf2 and \cf1.
                colorIndex = (colorIndex + 1) % 2;
            }

            rtfSequences += @"}";

            tabSequencesControl.Rtf = rtfSequences;
        }

        /// <summary>
        /// Applies only when the details allow colour editing and a manager exists; the change is
        /// keyed by the marker's primary name.
        /// </summary>
        private void OnMarkerColorChanged(MarkerDetailsPropertyControl sender, Color newColor)
        {
            if (markerDetails.ColorIsEditable && ColorManager != null)
            {
                ColorManager.ChangeElementColors(new Dictionary<string, Color>
                                                 {
                                                     { markerDetails.PrimaryName, newColor }
                                                 });
            }
        }

        /// <summary>
        /// Opens the topic for this form's help keyword under the namespace set from the HelpUrl
        /// setting in InitializeComponent.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider1.HelpNamespace, HelpNavigator.Topic, helpProvider1.GetHelpKeyword(this));
        }

        /// <summary>
        /// An empty list hides the tab. Otherwise four visible columns are filled, plus a Data
        /// column holding the RelatedAnnotation itself, which both click handlers read back.
        /// </summary>
        private void SetupRelatedAnnotationsTabPage(IList<RelatedAnnotation> relatedAnnots)
        {
            if (relatedAnnots.Count == 0)
            {
                tabControl.SetTabVisible(tabPageRelatedAnnots.Name, false);
                return;
            }

            tabPageRelatedAnnots.Text += $@" - ({relatedAnnots.Count})";

            DataTable dataSource = new DataTable();

            dataSource.Columns.Add("Organism", typeof(string));
            dataSource.Columns.Add("Chromosome", typeof(string));
            dataSource.Columns.Add("Annotation ID", typeof(NumId));
            dataSource.Columns.Add("P-Value", typeof(double));
            dataSource.Columns.Add("Data", typeof (RelatedAnnotation)); // store extra info here, display it differently

            foreach (RelatedAnnotation relatedAnnot in relatedAnnots)
            {
                dataSource.Rows.Add(relatedAnnot.Organism, relatedAnnot.ChromosomeName, relatedAnnot.AnnotId, relatedAnnot.PValue, relatedAnnot);
            }

            if (dataSource.Rows.Count == 0)
            {
                return;
            }

            dataGridViewRelAnnots.DataSource = dataSource;

            // Makes the Annotation ID cells clickable, which is what
            // dataGridViewRelAnnots_CellContentClick reacts to.
            dataGridViewRelAnnots.LinkColumn("Annotation ID");
            dataGridViewRelAnnots.HideColumn("Data");
            // the grid binds again when its tab first shows, and the columns it makes then show Data
            dataGridViewRelAnnots.DataBindingComplete += (s, e) => dataGridViewRelAnnots.HideColumn("Data");

            dataGridViewRelAnnots.RightAlignColumn("Chromosome");
            dataGridViewRelAnnots.RightAlignColumn("P-Value");
        }

        /// <summary>
        /// Mapping qualifiers are pushed to the property tab before the empty check, so they update
        /// even when the Location tab is hidden. Called from the location task and, for markers
        /// without an id, from the properties task.
        /// </summary>
        private void ShowMarkerLocations(MarkerLocationDetails details, NumId mappingId)
        {
            propertyControl.ShowMappingQualifiers(details.GetQualifierModel(mappingId), qualifiersTabsInfo, mapItem?.MapSetId);

            if (details.Info == null || details.Info.MarkerLocations == null || details.Info.MarkerLocations.Count == 0)
            {
                tabControl.SetTabVisible(tabPageLocation.Name, false);
                return;
            }

            tabPageLocation.Text += $@" - ({details.Info.MarkerLocations.Count})";

            locationControl.DisplayMarkerLocations(details, this.markerDetails.MappingId);
        }

        /// <summary>
        /// Reacts only to the Annotation ID column and ignores the header row (index -1). It opens
        /// the annotation's details with this form as owner and the same map stage.
        /// </summary>
        private void dataGridViewRelAnnots_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (MapStage == null)
            {
                return;
            }

            if (dataGridViewRelAnnots.Columns[e.ColumnIndex].DataPropertyName.Equals("Annotation ID") && e.RowIndex != -1)
            {
                DataRowView row = dataGridViewRelAnnots.Rows[e.RowIndex].DataBoundItem as DataRowView;

                if (row == null)
                {
                    throw new NullReferenceException("drv");
                }

                var relAnnot = row["Data"] as RelatedAnnotation;

                if (relAnnot == null)
                {
                    return;
                }

                AnnotDetailsForm.ShowForm(relAnnot.AnnotId,
                                          relAnnot.MapId,
                                          relAnnot.MapSetId,
                                          relAnnot.Method,
                                          this.MapStage,
                                          this);
            }
        }

        /// <summary>
        /// The grid allows only one selected row. The first selected row's annotation is shown on
        /// the existing map stage, with a map item for its map and mapset and the annotation
        /// preselected.
        /// </summary>
        private void buttonDisplayMap_Click(object sender, EventArgs e)
        {
            if (MapStage == null)
            {
                return;
            }

            if (dataGridViewRelAnnots.SelectedRows.Count == 0)
            {
                return;
            }

            DataGridViewRow dataGridViewRow = dataGridViewRelAnnots.SelectedRows[0];

            if (dataGridViewRow == null)
            {
                return;
            }

            DataRowView row = dataGridViewRow.DataBoundItem as DataRowView;

            if (row == null)
            {
                return;
            }

            var relAnnot = row["Data"] as RelatedAnnotation;

            if (relAnnot == null)
            {
                return;
            }

            // We want this same object (if not multimap) so we don't create extra trees/panels, etc.
            var ms = this.MapStage;

            var info = new ShowMapInfo(new MapItem(relAnnot.MapId, null) { MapSet = new MapSetItem { MapSetId = relAnnot.MapSetId } });

            info.SelectedItems = new List<IItemHighlight>
                                                {
                                                    new AnnotInfo(
                                                        relAnnot.AnnotId,
                                                        relAnnot.MapId,
                                                        relAnnot.Method)
                                                };

            ms.ShowMap(info);
        }

        private void dataGridViewRelAnnots_SelectionChanged(object sender, EventArgs e)
        {
            if (MapStage == null)
            {
                return;
            }

            if (dataGridViewRelAnnots.SelectedRows.Count == 0)
            {
                return;
            }

            DataGridViewRow row = dataGridViewRelAnnots.SelectedRows[0];

            if (row == null)
            {
                return;
            }

            var dataRowView = row.DataBoundItem as DataRowView;

            if (dataRowView == null)
            {
                return;
            }

            var relatedAnnotation = dataRowView["Data"] as RelatedAnnotation;

            if (relatedAnnotation == null)
            {
                return;
            }
        }

        /// <summary>
        /// Saved into the static field so the next dialog opens on the same tab.
        /// </summary>
        private void tabControlGeneral_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            // Store current tab selected so it is shown again for next marker details sessions
            selectedTabPageName = tabControl.SelectedTabName;
        }

        /// <summary>
        /// The same button is also the form's CancelButton, so Esc closes the form as well.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// components holds only designer-created components; the rest are disposed through the
        /// control tree by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout has two rows: the tab area fills the space, and a 30 pixel strip below holds the
        /// error label and the Close button. This method also wires the Shown, FormClosing, help,
        /// grid and button handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MarkerDetailsForm));
            this.helpProvider1 = new HelpProvider();
            this.layoutMain = new TableLayoutPanel();
            this.dockFill = new PanelControl();
            this.buttonHelp = new Button();
            this.tabControlGeneral = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageProperties = new DevExpress.XtraTab.XtraTabPage();
            this.spinnerProperties = new PictureBox();
            this.propertyControl = new MarkerDetailsPropertyControl();
            this.tabPageLocation = new DevExpress.XtraTab.XtraTabPage();
            this.locationControl = new MarkerDetailsLocationControl();
            this.tabPageRelatedAnnots = new DevExpress.XtraTab.XtraTabPage();
            this.relatedAnnotationsBox = new GroupControl();
            this.dataGridViewRelAnnots = new DataGridView();
            this.RelatedAnnotDisplayMapButton = new SimpleButton();
            this.sequencesTab = new DevExpress.XtraTab.XtraTabPage();
            this.spinnerSequences = new TransparentSpinnerControl();
            this.tabSequencesControl = new QualaraRichTextBox();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.buttonOK = new SimpleButton();
            this.labelError = new HyperlinkLabelControl();
            this.layoutMain.SuspendLayout();
            ((ISupportInitialize)this.dockFill).BeginInit();
            this.dockFill.SuspendLayout();
            ((ISupportInitialize)this.tabControlGeneral).BeginInit();
            this.tabControlGeneral.SuspendLayout();
            this.tabPageProperties.SuspendLayout();
            ((ISupportInitialize)this.spinnerProperties).BeginInit();
            this.tabPageLocation.SuspendLayout();
            this.tabPageRelatedAnnots.SuspendLayout();
            ((ISupportInitialize)this.relatedAnnotationsBox).BeginInit();
            this.relatedAnnotationsBox.SuspendLayout();
            ((ISupportInitialize)this.dataGridViewRelAnnots).BeginInit();
            this.sequencesTab.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = Properties.Settings.Default.HelpUrl + "/MarkerDetails.html";
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.layoutMain.Controls.Add(this.dockFill, 0, 0);
            this.layoutMain.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.layoutMain.Dock = DockStyle.Fill;
            this.layoutMain.Location = new Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.layoutMain.Size = new Size(624, 662);
            this.layoutMain.TabIndex = 0;
            // 
            // dockFill
            // 
            this.dockFill.Controls.Add(this.buttonHelp);
            this.dockFill.Controls.Add(this.tabControlGeneral);
            this.dockFill.Dock = DockStyle.Fill;
            this.dockFill.Location = new Point(3, 3);
            this.dockFill.Name = "dockFill";
            this.dockFill.Size = new Size(618, 626);
            this.dockFill.TabIndex = 5;
            // 
            // buttonHelp
            // 
            this.buttonHelp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonHelp.Image = (Image)resources.GetObject("buttonHelp.Image");
            this.buttonHelp.Location = new Point(589, 1);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new Size(22, 22);
            this.buttonHelp.TabIndex = 5;
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new EventHandler(this.buttonHelp_Click);
            // 
            // tabControlGeneral
            // 
            this.tabControlGeneral.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControlGeneral.Location = new Point(0, 3);
            this.tabControlGeneral.Name = "tabControlGeneral";
            this.tabControlGeneral.SelectedTabPage = this.tabPageProperties;
            this.tabControlGeneral.Size = new Size(612, 623);
            this.tabControlGeneral.TabIndex = 7;
            this.tabControlGeneral.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[]
            {
                this.tabPageProperties,
                this.tabPageLocation,
                this.tabPageRelatedAnnots,
                this.sequencesTab
            });
            this.tabControlGeneral.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.tabControlGeneral_SelectedPageChanged);
            // 
            // tabPageProperties
            // 
            this.tabPageProperties.Controls.Add(this.spinnerProperties);
            this.tabPageProperties.Controls.Add(this.propertyControl);
            this.tabPageProperties.Name = "tabPageProperties";
            this.tabPageProperties.Size = new Size(606, 595);
            this.tabPageProperties.Text = "Basic Properties";
            // 
            // spinnerProperties
            // 
            this.spinnerProperties.Image = (Image)resources.GetObject("spinnerProperties.Image");
            this.spinnerProperties.InitialImage = null;
            this.spinnerProperties.Location = new Point(8, 3);
            this.spinnerProperties.Name = "spinnerProperties";
            this.spinnerProperties.Size = new Size(16, 16);
            this.spinnerProperties.TabIndex = 2;
            this.spinnerProperties.TabStop = false;
            this.spinnerProperties.Visible = false;
            // 
            // propertyControl
            // 
            this.propertyControl.Dock = DockStyle.Fill;
            this.propertyControl.Location = new Point(0, 0);
            this.propertyControl.MappingQualifiersSpinnerVisible = true;
            this.propertyControl.MarkerQualifiersSpinnerVisible = true;
            this.propertyControl.Name = "propertyControl";
            this.propertyControl.Size = new Size(606, 595);
            this.propertyControl.TabIndex = 1;
            // 
            // tabPageLocation
            // 
            this.tabPageLocation.Controls.Add(this.locationControl);
            this.tabPageLocation.Name = "tabPageLocation";
            this.tabPageLocation.Size = new Size(606, 595);
            this.tabPageLocation.Text = "All Locations";
            // 
            // locationControl
            // 
            this.locationControl.Dock = DockStyle.Fill;
            this.locationControl.Location = new Point(0, 0);
            this.locationControl.Name = "locationControl";
            this.locationControl.Size = new Size(606, 595);
            this.locationControl.TabIndex = 1;
            // 
            // tabPageRelatedAnnots
            // 
            this.tabPageRelatedAnnots.Controls.Add(this.relatedAnnotationsBox);
            this.tabPageRelatedAnnots.Name = "tabPageRelatedAnnots";
            this.tabPageRelatedAnnots.Size = new Size(606, 595);
            this.tabPageRelatedAnnots.Text = "Related Annotations";
            // 
            // relatedAnnotationsBox
            // 
            this.relatedAnnotationsBox.Controls.Add(this.dataGridViewRelAnnots);
            this.relatedAnnotationsBox.Controls.Add(this.RelatedAnnotDisplayMapButton);
            this.relatedAnnotationsBox.Dock = DockStyle.Fill;
            this.relatedAnnotationsBox.Location = new Point(0, 0);
            this.relatedAnnotationsBox.Name = "relatedAnnotationsBox";
            this.relatedAnnotationsBox.Size = new Size(606, 595);
            this.relatedAnnotationsBox.TabIndex = 4;
            // 
            // dataGridViewRelAnnots
            // 
            this.dataGridViewRelAnnots.AllowUserToAddRows = false;
            this.dataGridViewRelAnnots.AllowUserToDeleteRows = false;
            this.dataGridViewRelAnnots.AllowUserToResizeRows = false;
            this.dataGridViewRelAnnots.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewRelAnnots.ColumnHeadersHeight = 24;
            this.dataGridViewRelAnnots.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridViewRelAnnots.Location = new Point(11, 24);
            this.dataGridViewRelAnnots.MultiSelect = false;
            this.dataGridViewRelAnnots.Name = "dataGridViewRelAnnots";
            this.dataGridViewRelAnnots.ReadOnly = true;
            this.dataGridViewRelAnnots.RowHeadersVisible = false;
            this.dataGridViewRelAnnots.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewRelAnnots.Size = new Size(644, 513);
            this.dataGridViewRelAnnots.TabIndex = 0;
            this.dataGridViewRelAnnots.CellContentClick += new DataGridViewCellEventHandler(this.dataGridViewRelAnnots_CellContentClick);
            this.dataGridViewRelAnnots.SelectionChanged += new EventHandler(this.dataGridViewRelAnnots_SelectionChanged);
            // 
            // RelatedAnnotDisplayMapButton
            // 
            this.RelatedAnnotDisplayMapButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.RelatedAnnotDisplayMapButton.Location = new Point(516, 557);
            this.RelatedAnnotDisplayMapButton.Name = "RelatedAnnotDisplayMapButton";
            this.RelatedAnnotDisplayMapButton.Size = new Size(75, 23);
            this.RelatedAnnotDisplayMapButton.TabIndex = 3;
            this.RelatedAnnotDisplayMapButton.Text = "Display Map";
            this.RelatedAnnotDisplayMapButton.Click += new EventHandler(this.buttonDisplayMap_Click);
            // 
            // sequencesTab
            // 
            this.sequencesTab.Controls.Add(this.spinnerSequences);
            this.sequencesTab.Controls.Add(this.tabSequencesControl);
            this.sequencesTab.Name = "sequencesTab";
            this.sequencesTab.Size = new Size(606, 595);
            this.sequencesTab.Text = "Sequences";
            // 
            // spinnerSequences
            // 
            this.spinnerSequences.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.spinnerSequences.AutoCenter = true;
            this.spinnerSequences.BackColor = Color.Transparent;
            this.spinnerSequences.FirstBladeColor = Color.Black;
            this.spinnerSequences.InnerRadius = 9;
            this.spinnerSequences.LastBladeColor = Color.WhiteSmoke;
            this.spinnerSequences.Location = new Point(276, 271);
            this.spinnerSequences.Name = "spinnerSequences";
            this.spinnerSequences.OuterRadius = 21;
            this.spinnerSequences.Size = new Size(53, 52);
            this.spinnerSequences.TabIndex = 2;
            this.spinnerSequences.Text = "Loading...";
            // 
            // tabSequencesControl
            // 
            this.tabSequencesControl.BackColor = SystemColors.Control;
            this.tabSequencesControl.Dock = DockStyle.Fill;
            this.tabSequencesControl.Font = new Font("Courier New", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.tabSequencesControl.Location = new Point(0, 0);
            this.tabSequencesControl.Name = "tabSequencesControl";
            this.tabSequencesControl.Size = new Size(606, 595);
            this.tabSequencesControl.TabIndex = 1;
            this.tabSequencesControl.Text = "";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.buttonOK, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelError, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(0, 632);
            this.tableLayoutPanel2.Margin = new Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new Size(624, 30);
            this.tableLayoutPanel2.TabIndex = 6;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom;
            this.buttonOK.DialogResult = DialogResult.Cancel;
            this.buttonOK.Location = new Point(289, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "Close";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // labelError
            // 
            this.labelError.Anchor = AnchorStyles.Left;
            this.labelError.Appearance.ForeColor = Color.Red;
            this.labelError.Appearance.LinkColor = Color.Red;
            this.labelError.Appearance.Options.UseForeColor = true;
            this.labelError.Appearance.Options.UseLinkColor = true;
            this.labelError.Appearance.Options.UsePressedColor = true;
            this.labelError.Appearance.Options.UseVisitedColor = true;
            this.labelError.Appearance.PressedColor = Color.Red;
            this.labelError.Appearance.VisitedColor = Color.Red;
            this.labelError.Cursor = Cursors.Hand;
            this.labelError.Location = new Point(3, 8);
            this.labelError.Name = "labelError";
            this.labelError.Size = new Size(24, 13);
            this.labelError.TabIndex = 6;
            this.labelError.Text = "Error";
            this.labelError.Visible = false;
            // 
            // MarkerDetailsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new Size(624, 662);
            this.Controls.Add(this.layoutMain);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(500, 500);
            this.Name = "MarkerDetailsForm";
            this.helpProvider1.SetShowHelp(this, true);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Marker Details";
            this.FormClosing += new FormClosingEventHandler(this.MarkerDetailsForm_FormClosing);
            this.Shown += new EventHandler(this.MarkerDetailsForm_Shown);
            this.layoutMain.ResumeLayout(false);
            ((ISupportInitialize)this.dockFill).EndInit();
            this.dockFill.ResumeLayout(false);
            ((ISupportInitialize)this.tabControlGeneral).EndInit();
            this.tabControlGeneral.ResumeLayout(false);
            this.tabPageProperties.ResumeLayout(false);
            ((ISupportInitialize)this.spinnerProperties).EndInit();
            this.tabPageLocation.ResumeLayout(false);
            this.tabPageRelatedAnnots.ResumeLayout(false);
            ((ISupportInitialize)this.relatedAnnotationsBox).EndInit();
            this.relatedAnnotationsBox.ResumeLayout(false);
            ((ISupportInitialize)this.dataGridViewRelAnnots).EndInit();
            this.sequencesTab.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
