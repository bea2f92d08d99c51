/*
 * Shows one QTL in a modal dialog with three tabs: basic properties with its qualifiers, the study
 * with its qualifiers, and all locations. The constructor registers a loader on a TaskMap for each
 * piece of data, keyed by a tab page or control, and the tab pages' Enter events run them.
 * Entering the properties tab also starts the QTL and study qualifier loads, and the properties
 * result fills the study panel too. Closing cancels the TaskMap, clears the highlight set at
 * construction and closes the child controls. Stores come from properties and are read inside the
 * loaders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Highlight;
using NorveRel.Marker;
using NorveRel.Qtl;
using NorveRel.QtlModels;
using NorveRel.Qualifier;
using NorveRel.Tree;
using Garvanor.Controls;
using Garvanor.IoC;
using Garvanor.Tracks;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;

namespace Garvanor.Forms
{
    public partial class QtlDetailsForm : XtraForm
    {
        /// <summary>
        /// Read once in the constructor, when the TaskMap is built; setting it later does not reach
        /// that TaskMap.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IDataStore DataStore { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public TreeStore TreeStore { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public MarkerStore MarkerStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IItemHighlightManager ItemHighlightManager { get; set; }

        /// <summary>
        /// Both stores are dereferenced without a null check inside the loaders, so they must hold
        /// a value before a tab is entered.
        /// </summary>
        public PropertyStore PropertyStore { get; set; }
        public QtlStore QtlStore { get; set; }

        /// <summary>
        /// These forward to QtlDetails, which the constructor assigns after InitializeComponent and
        /// before anything reads them.
        /// </summary>
        private NumId QtlId => QtlDetails.QtlId;
        private NumId MappingId => QtlDetails.MappingId;
        private NumId? StudyId => QtlDetails.StudyId;
        private QtlMoreDetails QtlDetails;

        /// <summary>
        /// May be null; GetMapSetInfo and the mapItem?.MapSetId lookups allow for that.
        /// </summary>
        private readonly IMapStage mapStage;
        private readonly IMapItem mapItem;
        private readonly TaskMap taskMap;
        /// <summary>
        /// Passed to the basic properties control for description highlighting; ShowForm passes
        /// null when no keywords are given.
        /// </summary>
        private string[] descriptionKeywords;
        /// <summary>
        /// Keeps the qualifier loader from shrinking the form more than once when it runs again.
        /// </summary>
        private bool resized;

        public QtlDetailsForm(QtlMoreDetails qtlDetails, string[] descriptionKeywords, IMapStage mapStage, IMapItem mapItem)
        {
            if (qtlDetails == null)
            {
                throw new ArgumentNullException(nameof(qtlDetails));
            }

            // Runs before DataStore and ItemHighlightManager are read below, so those reads see
            // whatever it assigned.
            Hades.AutoWire(this);

            taskMap = new TaskMap { DataStore = DataStore };
            this.mapStage = mapStage;
            this.mapItem = mapItem;
            // Creates the controls, so it must precede the qtlLocationsControl assignment, which
            // replaces the QtlId the designer loads from resources.
            InitializeComponent();                    

            QtlDetails = qtlDetails;
            qtlLocationsControl.QtlId = qtlDetails.QtlId;
            this.descriptionKeywords = descriptionKeywords;               

            // Only registers loaders; nothing is loaded until a tab page is entered.
            InitTabHandlers();

            // The foreach variable is fresh on each pass, so each handler runs the task keyed by
            // its own page rather than the last one.
            foreach (var tabPage in tabControl.TabPages)
            {
                tabPage.Enter += delegate { taskMap.Execute(tabPage); };
            }
            // The study qualifier table sits on the Study tab but is loaded here along with the
            // QTL qualifiers, so its split panel is already settled when that tab opens.
            tabPageProperties.Enter += delegate
            {
                taskMap.Execute(qtlBasicPropertiesControl);
                taskMap.Execute(tableStudyQualifiers);                
            };
            // Cleared again in QtlDetailsForm_FormClosing with the same QtlId and MappingId pair.
            if (ItemHighlightManager != null)
            {
                ItemHighlightManager.SetHighlighted(new QtlInfo(QtlId, MappingId), true);
            }

            tabControl.SelectedTabPage = tabPageProperties;
            ActiveControl = qtlBasicPropertiesControl;
        }

        /// <summary>
        /// When a QtlDetailsFormLauncher is registered, all arguments go to it; otherwise a new
        /// modal dialog is built, passed to customInitForm, positioned and shown, and disposed when
        /// it closes.
        /// </summary>
        public static void ShowForm(QtlMoreDetails qtlDetails, IMapStage mapStage, IMapItem mapItem, string[] descriptionKeywords = null, Control parent = null, SingletonFormController<QtlDetailsForm>.FormInitHandler customInitForm = null, Point? customLocation = null)
        {
            var launcher = Hades.Get<QtlDetailsFormLauncher>();
            if (launcher != null)
            {
                launcher.Show(qtlDetails, descriptionKeywords, mapStage, mapItem, parent, customInitForm, customLocation);
            }
            else 
            {
                using (var form = new QtlDetailsForm(qtlDetails, descriptionKeywords, mapStage, mapItem))
                {
                    customInitForm?.Invoke(form, true);
                    SingletonFormController<QtlDetailsForm>.MoveForm(form, customLocation);
                    form.ShowDialog(parent);
                }
            }
        }

        private void InitTabHandlers() {
            // Results are cached only for a valid QtlId; a QTL with an invalid id is built from
            // the details passed in, and the study qualifier task is never cached.
            var hasValidQtlId = QtlId.IsValid;

            qtlBasicPropertiesControl.Initialize(mapItem, mapStage);
            // Each task takes a key, a lambda that marks the UI busy, a loader that builds the
            // result from the argument, and a lambda that applies that result. This loader ignores
            // its KeyList argument.
            taskMap.RegisterTask<KeyList, DisplayQtlAndMarkerDetails>(tabPageProperties,
                d => { spinnerProperties.Visible = true; },
                GetQtlMarkerDisplayDetails,
                r => {
                    qtlBasicPropertiesControl.DisplayQtlDetails(r, null);
                    qtlBasicPropertiesControl.HighlightQtlDescription(descriptionKeywords);
                    studyPropertiesControl.Initialize(r, mapStage);
                    spinnerProperties.Visible = false;
                },
                new KeyList(new List<object> { QtlId, MappingId }), reentrant: false, useCache: hasValidQtlId);

            taskMap.RegisterTask<NumId, LoadQtlQualifiersResult>(qtlBasicPropertiesControl,
                qtlId => qtlBasicPropertiesControl.SetBusy(true),
                qtlId =>
                {
                    // Qualifiers carried in QtlDetails win; the store is asked only when none were
                    // given and the QtlId is valid.
                    IList<QualifierContent> qualifiers = QtlDetails.Qualifiers;
                    if (qualifiers == null)
                    {
                        if (QtlId.IsValid)
                        {
                            qualifiers = QtlStore.GetQtlQualifiers(QtlId, mapItem?.MapSetId);
                        }
                    }
                    // A null result tells the completion lambda to hide the qualifier area.
                    if (qualifiers == null)
                        return null;

                    var qualifiersTabsInfo = PropertyStore.LoadQualifierTabsInfo();

                    // Stays null when no qualifier has 2D columns.
                    IDictionary<string, QualifierInfo> qualifier2DColumns = null;
                    var qualifiers2DNames =  Qualifier2dExtensions.Get2DColumnNamesForQualifiers(qualifiers);
                    if (qualifiers2DNames.Any())
                    {
                        // The lookup takes one table, so the QTL and study tables are asked in turn;
                        // a study-specific entry fills in where the QTL table has only a general one.
                        var names2D = qualifiers2DNames.ToList();
                        qualifier2DColumns = PropertyStore.GetQualifierInfos(names2D, QualifierTables.QTL_QUALIFIER);
                        foreach (var kvp in PropertyStore.GetQualifierInfos(names2D, QualifierTables.STUDY_QUALIFIER))
                        {
                            // A key found only in the study table is added as well, and a QTL
                            // entry that has a type is kept.
                            if (!qualifier2DColumns.TryGetValue(kvp.Key, out var qtlInfo) || (qtlInfo.QualifierType == null && kvp.Value.QualifierType != null))
                                qualifier2DColumns[kvp.Key] = kvp.Value;
                        }
                    }

                    // Called before GetQualifiersLinks reads mapItem, so its MapSet has a loaded
                    // organism when one was missing.
                    GetMapSetInfo(mapItem);
                    // The empty-list fallback gives AddRangeSafe a list to add the QtlDetails
                    // links to.
                    var qualifierModel = new QualifierFormattingModel
                    {
                        Qualifiers = qualifiers,
                        QualifierLinks = PropertyStore.GetQualifiersLinks(mapItem) ?? new List<OrganismConfigRow>()
                    };
                    qualifierModel.QualifierLinks.AddRangeSafe(QtlDetails.QualifiersLinks);
                    return new LoadQtlQualifiersResult
                    {
                        QualifierModel = qualifierModel,
                        QualifiersTabsInfo = qualifiersTabsInfo,
                        Qualifier2DColumns = qualifier2DColumns
                    };
                },
                r => {
                    // Empty or missing qualifiers shrink the form once by a quarter of its height
                    // with integer division; a height of 700 becomes 700 - 175 = 525.
                    if (r == null || r.QualifierModel.Qualifiers.Count == 0)
                    {
                        qtlBasicPropertiesControl.HideQualifiers();
                        if (!resized)
                        {
                            var h = Height;
                            Height = h - h / 4;
                            resized = true;
                        }
                    }

                    if (r != null)
                    {
                        qtlBasicPropertiesControl.ShowQtlQualifiers(
                            r.QualifierModel, 
                            r.QualifiersTabsInfo,
                            r.Qualifier2DColumns);
                    }
                    // Runs on every path, matching the SetBusy(true) in the start lambda.
                    qtlBasicPropertiesControl.SetBusy(false);
                },
                QtlId, reentrant: false, useCache: hasValidQtlId);

            taskMap.RegisterTask<NumId, QualifierFormattingModel>(tableStudyQualifiers,
                qtlId => { },
                qtlId =>
                {
                    IList<QualifierContent> qualifiers = QtlDetails.StudyQualifiers;

                    if (qualifiers == null)
                    {
                        // StudyId from the details comes first; otherwise it is looked up by a
                        // valid QtlId, and with neither it is invalid and no qualifiers are
                        // loaded.
                        var studyId = StudyId ?? (QtlId.IsValid ? QtlStore.GetStudyId(QtlId, mapItem?.MapSetId) : NumId.INVALID_ID);
                        if (studyId.IsValid)
                        {
                            qualifiers = QtlStore.GetStudyQualifiers(studyId, mapItem?.MapSetId);
                        }
                    }
                    
                    if (qualifiers == null)
                        return null;

                    GetMapSetInfo(mapItem);
                    return new QualifierFormattingModel
                    {
                        QualifierLinks = PropertyStore.GetQualifiersLinks(mapItem),
                        Qualifiers = qualifiers,
                    };
                },
                r => {                    
                    // Null or empty study qualifiers collapse the lower split panel instead of
                    // showing an empty table.
                    if (r != null && r.Qualifiers.Count > 0)
                    {
                        tableStudyQualifiers.UpdateData(r.Qualifiers, r.QualifierLinks);
                    }
                    else
                    {
                        HideStudyQualifiers();
                    }
                },
                QtlId, reentrant: false, useCache: false);

            taskMap.RegisterTask<NumId, QtlLocationDetails>(tabPageLocations,
                a => qtlLocationsControl.SetBusy(true),
                a =>
                {                    
                    var r = new QtlLocationDetails();
                    // With a valid QtlId, locations and their qualifier links come from the
                    // stores; otherwise only the locations carried in QtlDetails are used, with no
                    // links.
                    if (QtlId.IsValid)
                    {
                        GetMapSetInfo(mapItem);
                        r.Info = QtlStore.GetQtlLocationDetails(QtlId, mapItem?.MapSetId);
                        // A null location list becomes an empty list before the qualifier-link
                        // lookup.
                        var locations = r.Info.Locations != null ? new List<MarkerLocationBase>(r.Info.Locations) : new List<MarkerLocationBase>();
                        r.QualifierLinksList = MarkerStore.GetQualifierLinksList(locations);
                    }
                    else
                    {
                        r.Info = new QtlLocationInfo { Locations = QtlDetails.Locations };
                    }
                    

                    return r;
                },
                r => qtlLocationsControl.Initialize(r),
                QtlId,
                reentrant: false,
                useCache: hasValidQtlId);
        }

        /// <summary>
        /// Changes the passed item in place, reloading its MapSet only when the map set id is valid
        /// and the current MapSet has no valid organism id; a null item does nothing.
        /// </summary>
        private void GetMapSetInfo(IMapItem item) {
            if (item == null)
            {
                return;
            }

            if (item.MapSetId.IsValid)
            {
                if (!item.MapSet.OrganismId.IsValid)
                {
                    item.MapSet = TreeStore.LoadMapSet(item.MapSetId);
                }
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void QtlDetailsForm_Shown(object sender, EventArgs e)
        {
            var localizer = Hades.Get<Garvanor.Common.LocalizationResourceManager>();
            if (localizer != null)
            {
                localizer.LocalizeControlRecursively(this);
                var naText = localizer.GetString("Controls.NA");
                if (naText != null)
                {
                    qtlBasicPropertiesControl.PropertyNotAvailableText = naText;        
                }
            }
        }

        private void QtlDetailsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelled first so no pending completion lambda updates controls that are closing.
            taskMap.Cancel();

            if (ItemHighlightManager != null)
            {
                ItemHighlightManager.SetHighlighted(new QtlInfo(QtlDetails.QtlId, QtlDetails.MappingId), false);
            }
            qtlBasicPropertiesControl.Closing();
            qtlLocationsControl.Closing();
        }

        /// <summary>
        /// With a valid MappingId, the QTL is reloaded from PropertyStore; otherwise the details
        /// passed to the form are used. Marker ids and the map come from that choice, the fallback
        /// marker details and the MappingId and Trait from the passed details.
        /// </summary>
        private DisplayQtlAndMarkerDetails GetQtlMarkerDisplayDetails(KeyList dummy)
        {
            var qtmDetails = MappingId.IsValid ? PropertyStore.GetQtlDetails(MappingId) : QtlDetails;

            var leftMarkerDetails = GetMarkerDetails(qtmDetails.LeftMarkerId, qtmDetails.MapId, QtlDetails.LeftMarkerDetails);
            var rightMarkerDetails = GetMarkerDetails(qtmDetails.RightMarkerId, qtmDetails.MapId, QtlDetails.RightMarkerDetails);
            var peakMarkerDetails = GetMarkerDetails(qtmDetails.PeakMarkerId, qtmDetails.MapId, QtlDetails.PeakMarkerDetails);

            var displayDetails = new DisplayQtlAndMarkerDetails(qtmDetails)
            {
                MappingId = QtlDetails.MappingId,
                Trait = QtlDetails.Trait,
                MapItem = mapItem,
                LeftMarkerDetails = leftMarkerDetails,
                RightMarkerDetails = rightMarkerDetails,
                PeakMarkerDetails = peakMarkerDetails
            };

            return displayDetails;
        }

        /// <summary>
        /// A missing or invalid marker id returns the given details unchanged, which may be null.
        /// Otherwise it works on a clone, so the caller's MarkerDetails is not altered.
        /// </summary>
        private MarkerDetails GetMarkerDetails(NumId? markerId, NumId mapId, MarkerDetails markerDetails = null)
        {
            if (!markerId.HasValue || !markerId.Value.IsValid)
            {
                return markerDetails;
            }

            var result = (MarkerDetails)markerDetails?.Clone();
            if (result == null)
            {
                result = new MarkerDetails {MarkerId = markerId.Value};
            }
            // The marker's mapping on the QTL's map, so its details show its place and score there.
            if (!result.MappingId.IsValid)
            {
                // Takes the first of the marker's locations on the given map; with none, the
                // MappingId stays invalid.
                result.MappingId = MarkerStore.GetMarkerLocationInfo(markerId.Value, NumId.INVALID_ID).Info.MarkerLocations
                    .FirstOrDefault(l => l.MapId == mapId)?.MappingId ?? NumId.INVALID_ID;
            }
            var loadedMarkerDetails = MarkerStore.PopulateMarkerDetails(result, MarkerLoadInfo.BasicDetails | MarkerLoadInfo.MarkerNames | MarkerLoadInfo.MappingDetails);
            // The clone is filled with the loaded basic details, names and mapping details before
            // it is returned.
            result.MergeMarkerDetails(loadedMarkerDetails);

            return result;
        }

        private void tabControl_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            // Focus follows the page so its control gets keyboard input; the Study tab leaves
            // ActiveControl as it is.
            if (tabControl.SelectedTabPage == tabPageProperties)
            {
                ActiveControl = qtlBasicPropertiesControl;
            }
            else if (tabControl.SelectedTabPage == tabPageLocations)
            {
                ActiveControl = qtlLocationsControl;
            }
        }

        private void HideStudyQualifiers()
        {
            // Collapses Panel2 and fixes the splitter, so the study properties fill the whole tab.
            splitContainerControlStudy.CollapsePanel = SplitCollapsePanel.Panel2;
            splitContainerControlStudy.Collapsed = true;
            splitContainerControlStudy.FixedPanel = SplitFixedPanel.Panel1;
            splitContainerControlStudy.IsSplitterFixed = true;
            splitContainerControlStudy.PanelVisibility = SplitPanelVisibility.Panel1;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The data structure used to load tabs data.
        /// </summary>
        private class LoadQtlQualifiersResult
        {
            /// <summary>
            /// Holds the qualifier loader's output, which is applied by the completion lambda.
            /// </summary>
            public QualifierFormattingModel QualifierModel { get; set; }
            public QualifierTabConfig QualifiersTabsInfo { get; set; }
            /// <summary>
            /// Null when no qualifier has 2D columns; otherwise it holds the merged QTL and study
            /// lookups.
            /// </summary>
            public IDictionary<string, QualifierInfo> Qualifier2DColumns { get; set; }
        }
    }
}
