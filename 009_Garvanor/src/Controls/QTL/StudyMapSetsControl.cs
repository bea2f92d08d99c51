using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Qtl;
using NorveRel.QtlModels;
using TorleNex.Grid;

namespace Garvanor.Controls.QTL
{
    /// <summary>
    /// Contains the grid of available studies, as well as the grid of map sets corresponding to these studies.
    /// </summary>
    [Description("Contains the grid of available studies, as well as the grid of map sets corresponding to these studies.")]
    public class StudyMapSetsControl : DevExpress.XtraEditors.XtraUserControl
    {
        #region Controls

        
        /// <summary>
        /// Row colour source for the study grid: a study row turns yellow when its study holds the
        /// map set picked first in the map set grid. The list holds that single colour so the grid
        /// can offer it as the legend.
        /// </summary>
        private class StudyMapSetHighlight : ObservableList<Color>, IRowColorSourceEx, IRowColorSpecEx
        {
            StudyMapSetsControl parent;

            public StudyMapSetHighlight(StudyMapSetsControl parent)
                : base(new List<Color> { Color.Yellow })
            {
                this.parent = parent;
            }

            /// <summary>
            /// The highlight only depends on the current map set pick, not on the values in the
            /// column, so the same instance serves as its own colour spec.
            /// </summary>
            public IRowColorSpecEx GetColorSpec(IEnumerable items, Func<object, object> valueExtractor, Type valueType)
            {
                return this;
            }

            public Color? GetRowColor(int rowIndex, object rowItem)
            {
                StudyQtlInfo studyInfo = rowItem as StudyQtlInfo;

                if (studyInfo == null)
                {
                    return null;
                }

                // Read live from the map set grid on every call, so the study grid must be told to
                // recolour (RebuildColors) whenever the map set pick changes.
                var mapSets = parent.gridMaps.GetSelectedItems<MapSetTreeItem>();

                if ((mapSets == null) || (mapSets.Count == 0))
                {
                    return null;
                }

                var mapSet = mapSets[0];

                // A study whose map sets are still null (not yet loaded) is never highlighted,
                // even if it will turn out to hold the picked map set.
                if ((studyInfo.Study.MapSets != null) && studyInfo.Study.MapSets.Any(ms => ms.MapSetId == mapSet.MapSetId))
                {
                    return Color.Yellow;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        #region Properties



        /// <summary>
        /// Gets and sets the model backing this view
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public QtlStudiesModel Model
        {
            get { return studyDetailsControl.Model; }
            set
            {
                if (studyDetailsControl.Model != value)
                {
                    if (studyDetailsControl.Model != null)
                    {
                        // Unregister from old model
                        studyDetailsControl.Model.PropertyChanged -= new PropertyChangedEventHandler(model_PropertyChanged);
                    }

                    // Switching models rebuilds the map set grid, which fires selection changes;
                    // with handling on they would write an invalid id back into the new model and
                    // lose its stored pick.
                    handleEvents = false;    // We are going to make a few changes, we don't want the selection change event handler to mess things up for us

                    // Set the new model in the sub-controls
                    studyDetailsControl.Model = value;

                    // Read before CheckStudyMapSets, because rebuilding the grid runs
                    // SetSelectedMapSetId and overwrites the model's SelectedMapSetId.
                    NumId selectedMapSetId = NumId.INVALID_ID;
                    if (studyDetailsControl.Model != null)
                    {
                        // Register to the new model
                        studyDetailsControl.Model.PropertyChanged += new PropertyChangedEventHandler(model_PropertyChanged);
                        selectedMapSetId = studyDetailsControl.Model.SelectedMapSetId;
                    }

                    // Load or display the map sets of the selected studies
                    if (studyDetailsControl.Model != null)
                    {
                        CheckStudyMapSets();
                    }

                    // Restore the map set selection of the new model
                    if (selectedMapSetId.IsValid && studyDetailsControl.Model != null)
                    {
                        // Written back into the model and then pushed into the grid, because the
                        // grid rebuild may have cleared both.
                        studyDetailsControl.Model.SelectedMapSetId = selectedMapSetId;
                        SyncMapSetSelection();
                    }

                    // Only re-enabled here, after the restore; nothing resets it if an earlier
                    // step throws.
                    handleEvents = true;
                }
            }
        }

        /// <summary>
        /// Fires when the study selection is changed
        /// </summary>
        [Description("Fires when the study selection is changed")]
        public event EventHandler StudySelectionChanged
        {
            add { studyDetailsControl.SelectionChanged += value; }
            remove { studyDetailsControl.SelectionChanged -= value; }
        }


        /// <summary>
        /// Gets and sets whether this control is busy or not
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Busy
        {
            get { return studyDetailsControl.SpinnerVisible; }
            set { studyDetailsControl.SpinnerVisible = value; }
        }



        #endregion

        #region Data members
        
        /// <summary>
        /// Indicates whether to handle events.  This is turned off when we are making a lot of changes and it may cause problems to handle it.
        /// </summary>
        private bool handleEvents;
        IContainer components;
        /// <summary>
        /// The QTL DAO for retrieving query info
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IQtlDao QtlDao { get; set; }
        /// <summary>
        /// A queue to run the study map set loading on the background thread.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ITaskQueue Queue { get; set; }
     #endregion

        #region Constructors

        public StudyMapSetsControl()
        {
            InitializeComponent();

            // Set before the design-mode return so the designer also gets a colour source.
            this.studyDetailsControl.RowColorSource = new StudyMapSetHighlight(this);

            this.handleEvents = true;

            if (GuiUtils.IsDesignMode(this))
            {
                return;
            }

            // Fills QtlDao and Queue; in design mode both stay null, so nothing below that uses
            // them may run there.
            IoC.Hades.AutoWire(this);

            this.gridMaps.Fields = new FieldList
            {
                new FieldInfo("MapSetName", "Map Set", typeof(string), true, null),
                new FieldInfo("Organism", "Organism", typeof(string), true, null),
                new FieldInfo("MapType", "Map Type", typeof(string), true, null),
            };

            this.gridMaps.SortBy("MapSetName", ListSortDirection.Ascending);

            // Pending loads would otherwise finish after disposal and call back into a disposed
            // control on the UI sync context.
            this.Disposed += (s, e2) =>
                {
                    // Cancel any pending tasks on the queue if we are disposed.
                    if (Queue != null)
                    {
                        Queue.CancelByArgs<LoadStudyMapSetsArgs>(a => true);
                    }
                };

            // Registers with the model the child control already holds; the Model setter
            // unregisters from it when a new model comes in.
            this.studyDetailsControl.Model.PropertyChanged += new PropertyChangedEventHandler(model_PropertyChanged);
        } 
        #endregion

        #region Handlers

        /// <summary>
        /// Selected map set changes are only forwarded; any other property change (studies,
        /// selected study details) may need map sets loaded and the grid rebuilt.
        /// </summary>
        private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!handleEvents)
            {
                return;
            }

            // If the selected map set changes, raise the map set changed event
            if (e.PropertyName == "SelectedMapSetId")
            {
                OnSelectedMapSetChanged();
            }
            else
            {
                // Something changed, make sure the map sets of the selected studies are shown
                CheckStudyMapSets();
            }
        }


        #region Map Sets


        private void gridMaps_SelectionChanged(object sender, EventArgs e)
        {
            if ((Model == null) || !handleEvents)
            {
                return;
            }
            SetSelectedMapSetId();
        }

        /// <summary>
        /// Only a single picked row counts; no pick (or more than one) stores INVALID_ID in the
        /// model. Returns the stored id so callers can compare it with the id from before.
        /// </summary>
        private NumId SetSelectedMapSetId()
        {
            var selectedMapSets = gridMaps.GetSelectedItems<MapSetTreeItem>();
            Model.SelectedMapSetId = (selectedMapSets != null) && (selectedMapSets.Count == 1) ? selectedMapSets[0].MapSetId : NumId.INVALID_ID;
            return Model.SelectedMapSetId;
        }
        private void SyncMapSetSelection()
        {
            var mapSets = gridMaps.Items as IList<MapSetTreeItem>;
            if (mapSets != null)
            {
                // If the stored id is not among the listed map sets, FirstOrDefault yields null
                // and a one-element array holding null is set as the selection.
                gridMaps.SelectedItems = new object[] { mapSets.FirstOrDefault(item => item.MapSetId == Model.SelectedMapSetId) };
            }
        }

        #endregion
        #endregion


        /// <summary>
        /// Loads the map sets of the given studies using the Qtl DAO
        /// </summary>
        /// <param name="studyIdsToLoad"></param>
        private void QueueLoadMapSets(ICollection<NumId> studyIdsToLoad)
        {
            // Remove existing (now) invalid requests to load map sets of studies we no longer want to see.
            Queue.CancelByArgs<LoadStudyMapSetsArgs>(
                a => !studyIdsToLoad.Contains(a.StudyId));
       
            if (studyIdsToLoad.Count > 0)
            {
                // Shown while any load is pending; turned off only by
                // DisplayMapSetsForStudyDetails once every selected study has its map sets.
                gridMaps.SpinnerVisible = true;                    
                foreach (NumId studyId in studyIdsToLoad)
                {
                    // One task per study rather than one batch, so a study dropped from the choice
                    // can be cancelled alone by its id. The completion runs on
                    // QualaraTaskQueue.SyncContext, so loadMapSets_complete may touch the grids.
                    var loadMapSets = new WorkTaskInfo<LoadStudyMapSetsArgs, IDictionary<NumId, IList<MapSetTreeItem>>>(
                        (a, s) => QtlDao.GetStudyMapSets(new NumId[] { a.StudyId }),
                        null,
                        this.loadMapSets_complete,
                        null,
                        QualaraTaskQueue.SyncContext, false);

                    // LoadStudyMapSetsArgs compares by StudyId, which is what CancelByArgs and the
                    // queue match on.
                    Queue.EnqueueTask(loadMapSets, new LoadStudyMapSetsArgs(studyId), true);
                }
            }
        }

        private void loadMapSets_complete(LoadStudyMapSetsArgs args, IDictionary<NumId, IList<MapSetTreeItem>> result)
        {

            // Only show the work if the model is still there (i.e. the control may have been cleared in the meantime)
            if ((Model == null) || (Model.StudiesById == null))
            {
                return;
            }
            // An empty result still has to set an empty list; leaving MapSets null would make
            // CheckStudyMapSets queue the same study again and again.
            if (result.Count == 0)
            {
                // Do not have any map sets for this study, so this study will dessappear. 
                StudyModel studyModel;
                if (Model.StudiesById.TryGetValue(args.StudyId, out studyModel))
                {
                    studyModel.MapSets = new List<MapSetTreeItem>();
                }
            }
            else
            {
                foreach (KeyValuePair<NumId, IList<MapSetTreeItem>> studyMapSetsPair in result)
                {
                    StudyModel studyModel;
                    if (Model.StudiesById.TryGetValue(studyMapSetsPair.Key, out studyModel))
                    {
                        // Results for studies no longer in StudiesById are dropped.
                        studyModel.MapSets = studyMapSetsPair.Value;
                    }
                }
            }

            // Re-checks all selected studies, since other loads may still be pending, and redraws
            // the grid with what has arrived so far.
            CheckStudyMapSets();
        
        }
        
        /// <summary>
        /// For missing info in study or mapsets in studies, request load. If all studies are loaded, turn off spinner.
        /// </summary>
        private void CheckStudyMapSets()
        {
            // Model is read without a null check, so this must only run while a model is set.
            ICollection<StudyModel> studyModels = Model.SelectedStudyDetails;
            if (studyModels != null)
            {
                // This map is filled but not read afterwards; the grid content is built again in
                // DisplayMapSetsForStudyDetails.
                var singleMapSets = new LinkedDictionary<NumId, MapSetTreeItem>();

                var studyIdsToLoad = new List<NumId>();

                foreach (var studyModel in studyModels)
                {
                    if (studyModel.MapSets == null)
                    {
                        studyIdsToLoad.Add(studyModel.StudyId);
                    }
                    else
                    {
                        foreach (var mapSet in studyModel.MapSets)
                        {
                            singleMapSets[mapSet.MapSetId] = mapSet;
                        }
                    }

                }

                // Now go see if we have to load any of the studies
                QueueLoadMapSets(studyIdsToLoad);
            }

            DisplayMapSetsForStudyDetails();

        }
        /// <summary>
        /// Display the mapsets for the checked studies.
        /// </summary>
        private void DisplayMapSetsForStudyDetails()
        {
            // Rebuilding gridMaps.Items fires selection changes; these are muted and one change
            // event is raised at the end if the id differs.
            handleEvents = false;
            var initialMapSetId = studyDetailsControl.Model.SelectedMapSetId;
            var mapSetId = NumId.INVALID_ID;
            try
            {
                var selectedStudiesInfo = studyDetailsControl.SelectedStudies;
                if (selectedStudiesInfo != null)
                {
                    var singleMapSets = new Dictionary<NumId, MapSetTreeItem>();
                    bool allLoaded = true;
                    foreach (StudyModel model in selectedStudiesInfo)
                    {
                        if (model.MapSets == null)
                        {
                            // If not all are loaded, delay display of the grid. 
                            allLoaded = false;
                        }
                        else
                        {
                            foreach (var mapSet in model.MapSets)
                            {
                                // A map set shared by several studies is listed once, keyed by
                                // MapSetId; the last study seen supplies the item.
                                singleMapSets[mapSet.MapSetId] = mapSet;
                            }
                        }
                    }
                    List<MapSetTreeItem> mapsSets = singleMapSets.Values.ToList();
                    // Natural order so that, for example, "Map 2" comes before "Map 10".
                    mapsSets.Sort((ms1, ms2) => QualaraUtil.NaturalCompare(ms1.MapSetName, ms2.MapSetName, false));
                    // Partial results are shown at once; only the spinner waits for every study to
                    // be loaded.
                    gridMaps.Items = mapsSets;
                    if (allLoaded)
                    {
                        gridMaps.SpinnerVisible = false;
                    }

                    // Stores the grid's pick after the rebuild into the model; if the old pick
                    // vanished, the model gets INVALID_ID.
                    mapSetId = SetSelectedMapSetId();
                }
                else
                {
                    // Clear the grid
                    gridMaps.Items = null;
                }

                // Study highlights depend on the map set pick, which may just have changed.
                studyDetailsControl.RebuildColors();
            }
            finally
            {
                // Done updating everything, Re-enable Events
                handleEvents = true;

                // Do not trust that the backing grid raised the appropriate selection change to propagate the event. 
                if (initialMapSetId != mapSetId)
                {
                    // Raised after handleEvents is back on, and only when the id really changed,
                    // e.g. from a valid id to INVALID_ID when its study was unchecked.
                    OnSelectedMapSetChanged();
                }
            }
        }

        #region New Selected Map Set Changed Events

        /// <summary>
        /// The constructor can reach this through model_PropertyChanged, hence the suppression.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected virtual void OnSelectedMapSetChanged()
        {
            var method = SelectedMapSetChanged;
            if (method != null)
            {
                method(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Fires when a new map set is selected
        /// </summary>
        [Description("Fires when a new map set is selected")]
        public event EventHandler SelectedMapSetChanged;

        #endregion

        public void Clear()
        {
            if (Model != null)
            {
                // Muted so the three model writes below do not each trigger a reload or event; a
                // single map set change is raised afterwards.
                this.handleEvents = false;
                Model.Studies = null;
                Model.SelectedStudyDetails = null;
                Model.SelectedMapSetId = NumId.INVALID_ID;
                this.gridMaps.Items = null;
                this.handleEvents = true;
                this.OnSelectedMapSetChanged();
            }
        }

        /// <summary>
        /// Queue key for one study's map set load. Equality and hash rest only on StudyId, so two
        /// args for the same study match each other.
        /// </summary>
        internal class LoadStudyMapSetsArgs : IEquatable<LoadStudyMapSetsArgs>
        {
            public NumId StudyId { get; set; }

            public LoadStudyMapSetsArgs(NumId studyId)
            {
                this.StudyId = studyId;
            }


            public bool Equals(LoadStudyMapSetsArgs other)
            {
                if (other == null)
                {
                    return false;
                }

                // Operator == is not overloaded here, so this is a reference check.
                if (this == other)
                {
                    return true;
                }
                return this.StudyId.Equals(other.StudyId);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                // Exact type check, so a subclass instance is never equal to this one.
                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return this.Equals((LoadStudyMapSetsArgs)obj);
            }

            public override int GetHashCode()
            {
                return StudyId.GetHashCode();
            }
        }

        #region Component Designer generated code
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitterMain = new DevExpress.XtraEditors.SplitContainerControl();
            this.studyDetailsControl = new StudyDetailsControl();
            this.gridMaps = new TorleNex.Grid.QuickSearchGridEx();
            ((System.ComponentModel.ISupportInitialize)(this.splitterMain)).BeginInit();
            this.splitterMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitterMain
            // 
            this.splitterMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterMain.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel2;
            this.splitterMain.Location = new System.Drawing.Point(0, 0);
            this.splitterMain.Name = "splitterMain";
            // 
            // splitterMain.Panel1
            // 
            this.splitterMain.Panel1.Controls.Add(this.studyDetailsControl);
            this.splitterMain.Panel1.Text = "Panel1";
            // 
            // splitterMain.Panel2
            // 
            this.splitterMain.Panel2.Controls.Add(this.gridMaps);
            this.splitterMain.Panel2.Text = "Panel2";
            this.splitterMain.Size = new System.Drawing.Size(791, 417);
            this.splitterMain.SplitterPosition = 253;
            this.splitterMain.TabIndex = 0;
            this.splitterMain.Text = "splitContainerControl1";
            // 
            // studyDetailsControl
            // 
            this.studyDetailsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.studyDetailsControl.Location = new System.Drawing.Point(0, 0);
            this.studyDetailsControl.Name = "studyDetailsControl";
            this.studyDetailsControl.RowColorSource = null;
            this.studyDetailsControl.Size = new System.Drawing.Size(533, 417);
            this.studyDetailsControl.TabIndex = 0;
            // 
            // gridMaps
            // 
            this.gridMaps.CellStyleHandler = null;
            this.gridMaps.CellWidgetHandler = null;
            this.gridMaps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridMaps.EvenRowColor = System.Drawing.Color.Empty;
            this.gridMaps.GridBackColor = System.Drawing.SystemColors.Control;
            this.gridMaps.Location = new System.Drawing.Point(0, 0);
            this.gridMaps.LookAndFeel.UseDefaultLookAndFeel = false;
            this.gridMaps.LookAndFeel.UseWindowsXPTheme = true;
            this.gridMaps.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridMaps.MaskedFieldNames = null;
            this.gridMaps.MultiSelect = false;
            this.gridMaps.Name = "gridMaps";
            this.gridMaps.OddRowColor = System.Drawing.Color.Empty;
            this.gridMaps.SearchEnabled = false;
            this.gridMaps.SearchText = "";
            this.gridMaps.Size = new System.Drawing.Size(253, 417);
            this.gridMaps.TabIndex = 31;
            this.gridMaps.SelectionChanged += new System.EventHandler(this.gridMaps_SelectionChanged);
            // 
            // StudyMapSetsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitterMain);
            this.Name = "StudyMapSetsControl";
            this.Size = new System.Drawing.Size(791, 417);
            ((System.ComponentModel.ISupportInitialize)(this.splitterMain)).EndInit();
            this.splitterMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private StudyDetailsControl studyDetailsControl;
        private DevExpress.XtraEditors.SplitContainerControl splitterMain;
        private QuickSearchGridEx gridMaps;


        #endregion

    }
}
