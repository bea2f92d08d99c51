/*
 * Shows the map sets from an IMapSetTreeModel as a searchable tree. It also adds local nodes that
 * the model does not supply: "New Map Set", copies of recently used map sets under "Recently
 * Used", and files under "External Data". Setting Model subscribes to its events and starts a
 * background load. When the load completes, the hierarchy is indexed by map set ID and by node ID,
 * the computed nodes are inserted, the items go to the tree view, and the model's current
 * selection is applied again. Tree selection and checkbox changes are written to the model, and
 * model events update the tree; the blockEvents flag stops either side from reacting to changes
 * the other made.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Linq;
using System.Drawing;
using System.Runtime.CompilerServices;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.DataStore;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Session;
using NorveRel.Tree;
using TorleNex.DevEx;
using TorleNex.Tree;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;

namespace LandaNor
{
    /// <summary>
    /// All lookups from a map set ID or node ID to a node go through dictionaries that
    /// PopulateTree(LoadTreeResult) rebuilds. They therefore reflect the last completed load plus
    /// the recently used copies added after it.
    /// </summary>
    [Description("Displays a list of map sets, organized into a tree structure. " +
                 "Relies on an IMapSetTreeModel instance to provide the data.")]
    public class MapSetTreeControl : UserControl
    {
        /// <summary>
        /// Set while this control is itself changing the tree or the model. The selection, check
        /// and model-selection handlers return early while it is set, so they do not react to
        /// changes this control caused.
        /// </summary>
        private bool blockEvents;

        /// <summary>Name of the key field of the tree nodes</summary>
        private const string NODE_ID_FIELD = "NodeId";
        /// <summary>Forced ID to use for the "New Map Set" node</summary>
        private static readonly NumId NEW_MAP_SET_ID = new NumId(long.MinValue + 1);

        public const string ANY_DATA = "Any";
        private const string RECENTLY_USED = "Recently Used";
        /// <summary>
        /// The reserved node IDs sit just above long.MinValue. Generated child IDs come from seq,
        /// which starts at long.MinValue + 10 and only counts up, so generated IDs stay clear of
        /// these three.
        /// </summary>
        private static readonly NumId RECENTLY_USED_ID = new NumId(long.MinValue + 2);
        private const string EXTERNAL_DATA = "External Data";
        private static readonly NumId EXTERNAL_DATA_ID = new NumId(long.MinValue + 3);

        /// <summary>Map set tree model used by this object.</summary>
        private IMapSetTreeModel model;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        /// <summary>
        /// Handed to the tree view as disabled checkbox keys only while checkboxes are shown. The
        /// propagation methods also stop at the "Recently Used" group node.
        /// </summary>
        private static readonly object[] DISABLED_NODE_KEYS = { RECENTLY_USED_ID };

        /// <summary>
        /// The three fonts are built in the constructor from the tree view font. treeView_NodeStyle
        /// applies them to each cell according to the node ID and MapSet.MapType.
        /// </summary>
        [Description("The font for displaying chromosome nodes")]
        private Font ChromosomeMapSetFont { get; set; }

        [Description("The font for displaying scaffold nodes")]
        private Font ScaffoldMapSetFont { get; set; }

        [Description("The font for displaying the \"New Map Set\" node")]
        private Font NewMapSetNodeFont { get; set; }

        /// <summary>
        /// Static, so every instance shares them. SetColors rewrites both colors when the
        /// application-wide skin changes, and treeView_NodeStyle reads them each time it styles a
        /// cell. Until the first style change they keep these initial values.
        /// </summary>
        public static Color RecentNodeColor = Color.Blue;
        public static Color ExternalNodeColor = Color.BlueViolet;

        /// <summary>
        /// Derived from RecentlyUsedNodeName. Clearing the name turns off both the group node and
        /// the collection of recently used copies in UpdateRecentlyUsedNode.
        /// </summary>
        private bool ShowRecentlyUsedNode
        {
            get { return !string.IsNullOrEmpty(RecentlyUsedNodeName); }
        }

        [Description("The name of a node where all recently used items are collected. If null or empty, " +
                     "recently used items will not be collected at all.")]
        [DefaultValue(RECENTLY_USED)]
        public string RecentlyUsedNodeName { get; set; } = RECENTLY_USED;

        /// <summary>
        /// Read only while the tree is being populated, in BeforePopulatingWithNewNodes. A change
        /// takes effect on the next PopulateTree.
        /// </summary>
        [Description("If true, show the \"External Data\" node; default is false.")]
        [DefaultValue(false)]
        public bool ShowExternalDataNode { get; set; }

        [Description("If true, clicking on selected node fires selection changed event.")]
        [DefaultValue(false)]
        public bool EnableSelectionNodeClickedEvents
        {
            get { return treeView.EnableSelectedNodeClickedEvents; }
            set { treeView.EnableSelectedNodeClickedEvents = value; }
        }

        /// <summary>
        /// When set, an empty selection appears as the "New Map Set" node being selected or checked
        /// rather than as nothing selected; see SelectMapSetsAndUpdateModel and
        /// CheckNodesAndUpdateModel.
        /// </summary>
        [Description("The name of a node at the very top of the tree, representing the \"New Map Set\" item "+
                     "for map import dialogs. If null, the node will not be visible.")]
        [DefaultValue(null)]
        public string NewMapSetNodeName { get; set; }

        private bool ShowNewMapSetNode
        {
            get { return !string.IsNullOrEmpty(NewMapSetNodeName); }
        }

        [Description("The model powering this map set.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IMapSetTreeModel Model
        {
            get { return model; }
            // When models are swapped, the handlers are detached from the old model before the new
            // one is stored, so the old model can no longer drive this tree. Assigning null only
            // detaches and leaves the current items in place; a non-null model also starts an
            // asynchronous load.
            set
            {
                if (model == value) { return; }

                if (model != null)
                {
                    DetachEvents(model);
                }

                model = value;

                if (model != null)
                {
                    AttachEvents(model);
                    PopulateTree();
                }
            }
        }

        /// <summary>
        /// The selection source depends on ShowCheckboxes: checked items in checkbox mode,
        /// highlighted items otherwise. The "New Map Set" node counts as a selection even though it
        /// has no MapSet. Nodes without a map set, such as the group nodes and external files, do
        /// not count.
        /// </summary>
        public bool AnyMapSetsSelected
        {
            get
            {
                if (Model == null)
                {
                    return false;
                }

                IList<MapSetTreeNode> selectedNodes = ShowCheckboxes
                    ? treeView.GetCheckedItems<MapSetTreeNode>()
                    : treeView.GetSelectedItems<MapSetTreeNode>();

                if (selectedNodes == null)
                {
                    return false;
                }

                return selectedNodes.Any(it => it.NodeId == NEW_MAP_SET_ID || it.MapSet != null);
            }
        }

        [Description("If true, shows checkboxes next to each node, and the map set selection will use the checkboxes " +
                     "to determine which map sets are selected.")]
        public bool ShowCheckboxes
        {
            get { return treeView.ShowCheckboxes; }
            // Switching modes also changes which handler drives selection.
            // treeView_SelectionChanged returns early when checkboxes are on, and
            // treeView_NodeCheckedChanged returns early when they are off.
            set
            {
                treeView.ShowCheckboxes = value;
                treeView.DisabledCheckboxNodeKeys = value ? DISABLED_NODE_KEYS : null;
            }
        }

        [Description("Turns recursive checking on or off; passthrough to the tree control.")]
        public bool AllowRecursiveNodeChecking
        {
            get { return treeView.AllowRecursiveNodeChecking; }
            set { treeView.AllowRecursiveNodeChecking = value; }
        }

        [Description("If true, the expanded/collapsed and selected/deselected states of tree nodes will be " +
                     "preserved if at all possible, even after the Items property is set. ")]
        [DefaultValue(false)]
        public bool PreserveNodeState
        {
            get { return treeView.PreserveNodeState; }
            set { treeView.PreserveNodeState = value; }
        }

        /// <summary>
        /// Private wrapper around validateExternalItems, which the constructor sets to true.
        /// treeView_SelectionChanged reads the field directly.
        /// </summary>
        [Description("If true, selecting an external file that does not exist causes a dialog box to pop up")]
        [DefaultValue(true)]
        private bool ValidateExternalItems
        {
            get { return validateExternalItems; }
            set { validateExternalItems = value; }
        }

        private bool validateExternalItems;

        [Description("If true, shows the \"Organism\" and \"Version\" columns.")]
        [DefaultValue(false)]
        public bool ShowOrganismVersion
        {
            // The setter shows or hides both columns together, but the getter reports only the
            // Organism column. If a field list from an overridden GetTreeFieldList lacks a field,
            // the getter reads false and the setter skips that field.
            get
            {
                FieldInfo fo = treeView.Fields[ORGANISM_PROPERTY];
                return fo != null && fo.Visible;
            }
            set
            {
                FieldInfo fo = treeView.Fields[ORGANISM_PROPERTY];
                if (fo != null) { fo.Visible = value; }
                FieldInfo vo = treeView.Fields[VERSION_PROPERTY];
                if (vo != null) { vo.Visible = value; }
            }
        }

        /// <summary>
        /// Runs once for the type, so a single static handler updates the shared node colors for
        /// all instances.
        /// </summary>
        static MapSetTreeControl()
        {
            // Subscribe to the app-wide color change event
            UserLookAndFeel.Default.StyleChanged += SetColors;
        }

        /// <summary>
        /// When the active skin's color table has a "Control" entry, each base color is blended
        /// with that color through GuiUtils.FromColors with weight 100; the exact blend is defined
        /// there.
        /// </summary>
        private static void SetColors(object sender, EventArgs e)
        {
            Skin skin = CommonSkins.GetSkin(UserLookAndFeel.Default.ActiveLookAndFeel);
            if (skin.Colors.Contains("Control"))
            {
                Color controlColor = skin.CommonSkin.Colors.GetColor("Control");
                RecentNodeColor = GuiUtils.FromColors(Color.Blue, controlColor, 100);
                ExternalNodeColor = GuiUtils.FromColors(Color.BlueViolet, controlColor, 100);
            }
            else
            {
                // Some skins may not have complete colors, e.g. DevExpress.Style.Misty in DevEx 20.2.6
                // may have Control background color but not *enough* colors to compute the mix with Control default color.
                // In such case our best hope is to use the default colors.
                RecentNodeColor = Color.Blue;
                ExternalNodeColor = Color.BlueViolet;
            }
        }

        /// <summary>
        /// Field names are property paths on MapSetTreeNode, and the dotted ones reach into the
        /// node's MapSet. The DisplayName field is also used to find the "External Data" node by
        /// its caption.
        /// </summary>
        public const string DISPLAY_NAME_PROPERTY = "DisplayName";
        public const string DESCRIPTION_PROPERTY = "Description";
        private const string ORGANISM_PROPERTY = "MapSet.Organism";
        private const string VERSION_PROPERTY = "MapSet.GenomeVersion";

        /// <summary>
        /// The constructor assigns the spinner PictureBox here as a plain object. The same
        /// PictureBox is passed to the loadTree executor.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object LoadingSpinner { get; set; }

        [Description("Toggles the built-in spinner.")]
        [DefaultValue(false)]
        public bool SpinnerVisible
        {
            get { return loadingSpinner.Visible; }
            set { loadingSpinner.Visible = value; }
        }

        [Description("Toggles multiple selection on or off.")]
        [DefaultValue(false)]
        public bool MultiSelect
        {
            get { return treeView.MultiSelect; }
            set { treeView.MultiSelect = value; }
        }

        /// <summary>
        /// Read only in treeView_SelectionChanged, where it sends a multi-selection through
        /// ResolveNewMapSetNodeSelection.
        /// </summary>
        [Description("If false, multiple selection will work as normal." +
                     "If true, only map set nodes may be selected, and selecting the \"Any\" or " +
                     "\"New map set\" node will cause all other nodes to be de-selected. " +
                     "Has no effect if MultiSelect is false.")]
        [DefaultValue(false)]
        public bool SelectMapSetsOnly { get; set; }

        /// <summary>
        /// The null-conditional access lets the setter run even when the tree view or its fields
        /// are missing. The constructor assigns _mainLabel before GetTreeFieldList reads MainLabel,
        /// so the first column starts with DEFAULT_MAIN_LABEL; later changes rename that column in
        /// place.
        /// </summary>
        [Description("The label for the first column in the tree; will always be visible on top of the view")]
        [DefaultValue(DEFAULT_MAIN_LABEL)]
        public string MainLabel
        {
            get { return _mainLabel; }
            set
            {
                if (!Equals(_mainLabel, value))
                {
                    _mainLabel = value;
                    var fi = treeView?.Fields?[DISPLAY_NAME_PROPERTY];
                    if (fi != null) { fi.Caption = _mainLabel; }
                }
            }
        }

        /// <summary>
        /// Returns null unless exactly one row is highlighted, so with several rows selected,
        /// MapSetSelected handlers receive null. It reads the highlighted rows even in checkbox
        /// mode.
        /// </summary>
        public MapSetTreeItemSelectedEventArgs SelectedNode
        {
            get 
            {
                IList<MapSetTreeNode> selected = treeView.GetSelectedItems<MapSetTreeNode>();
                if (selected == null || selected.Count != 1) { return null; }
                return CreateEventArgs(selected[0]);
            }
        }

        /// <summary>
        /// Passes the tree view's result through unchanged. Other members of this class treat a
        /// null result as no selection.
        /// </summary>
        public IEnumerable<MapSetTreeNode> SelectedNodes
        {
            get { return treeView.GetSelectedItems<MapSetTreeNode>(); }
        }

        public IEnumerable<MapSetTreeNode> CheckedNodes
        {
            get { return treeView.GetCheckedItems<MapSetTreeNode>(); }
        }

        [Description("Invoked when the map set is selected in the tree.")]
        public event EventHandler<MapSetTreeItemSelectedEventArgs> MapSetSelected;

        [Description("Invoked when selection changed in the tree.")]
        public event EventHandler<EventArgs> SelectionChanged;

        [Description("Invoked when nodes changed their checked state.")]
        public event EventHandler<EventArgs> NodeCheckChanged;

        [Description("Invoked when spacebar is pressed on a selected node.")]
        public event EventHandler<MapSetTreeItemSelectedEventArgs> NodeSpacePressed;

        [Description("Invoked when tree is repopulated.")]
        public event EventHandler<EventArgs> Populated;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<string, string> TooltipTextConverter
        {
            get { return treeView.TooltipTextConverter; }
            set { treeView.TooltipTextConverter = value; }
        }

        /// <summary>
        /// Keeps its own reference so the getter returns what was assigned, and forwards it to the
        /// tree view as the node image list.
        /// </summary>
        private ImageCollection _nodeStateImages;
        public ImageCollection NodeStateImages
        {
            get { return _nodeStateImages; }
            set
            {
                _nodeStateImages = value;
                treeView.NodeImageList = value;
            }
        }

        public string ImageIndexFieldName
        {
            get { return treeView.ImageIndexFieldName; }
            set { treeView.ImageIndexFieldName = value; }
        }

        /// <summary>
        /// When true, checkbox changes are resolved by CheckNodesPropagately and
        /// UnCheckNodesPropagately and written back to the model. When false,
        /// treeView_NodeCheckedChanged only raises MapSetSelected and NodeCheckChanged and leaves
        /// the model's selection untouched.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseCustomCheckStatePropagation = true;

        /// <summary>
        /// Each executor runs its load away from the calling code and then calls its completion
        /// callback. The two completions check each other's IsBusy, so nodesToExpand is applied
        /// only when neither load is still running.
        /// </summary>
        private readonly SingleTaskExecutor<object, LoadTreeResult> loadTree;
        private readonly SingleTaskExecutor<object, ObservableList<string>> loadExternalData;

        private IContainer components;
        private PictureBox loadingSpinner;
        private QuickSearchTreeEx treeView;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MapSetTreeControl()
        {
            // InitializeComponent must run first, because the fonts, executors and field list
            // below all read treeView or loadingSpinner.
            InitializeComponent();

            _mainLabel = DEFAULT_MAIN_LABEL;
            // seq is pre-incremented for each generated node, so the first generated ID is
            // long.MinValue + 11, above the three reserved IDs.
            seq = long.MinValue + 10;

            validateExternalItems = true;

            mapSetNodes = new Dictionary<NumId, MapSetTreeNode>();
            recentlyUsedMapSetNodes = new Dictionary<NumId, MapSetTreeNode>();
            nodeIdNodes = new Dictionary<NumId, MapSetTreeNode>();

            LoadingSpinner = loadingSpinner;

            ChromosomeMapSetFont = new Font(treeView.Font, FontStyle.Italic);
            // The scaffold font adds underline to the italic chromosome font, so scaffold nodes
            // are italic and underlined.
            ScaffoldMapSetFont = new Font(ChromosomeMapSetFont, ChromosomeMapSetFont.Style | FontStyle.Underline);
            NewMapSetNodeFont = new Font(treeView.Font, FontStyle.Bold);

            // set up single task executor instances
            loadTree = new SingleTaskExecutor<object, LoadTreeResult>(
                loadTree_execute, loadTree_complete, loadingSpinner, this, null);
            // A separate executor lets the "External Data" file list reload on its own when the
            // model raises ExternalDataChanged, without a full tree reload.
            loadExternalData = new SingleTaskExecutor<object, ObservableList<string>>(
                loadExternalData_execute, loadExternalData_complete, parentControl: this);

            lastSelectedNodes = new HashSet<MapSetTreeNode>();
            nodesToExpand = null;
            
            treeView.ShowCheckboxes = false;
            // ItemType and GetTreeFieldList are virtual, so a subclass's overrides run here from
            // the base constructor, before the subclass constructor body has run.
            treeView.DataSource.ItemType = ItemType;
            treeView.Fields = GetTreeFieldList();
            treeView.ToolTipFieldName = DESCRIPTION_PROPERTY;

            // Row pinning keeps the three computed nodes at the top, and the custom sort orders
            // them among themselves.
            treeView.RowPinHandler = treeView_RowPin;
            treeView.CustomSortHandler = treeView_Sort;
        }

        /// <summary>
        ///     Set bool flag that prevents binding objects more then once
        /// </summary>
        protected virtual bool Initialize()
        {
            // Returns true only on the first call and false on every later call. PopulateTree
            // calls it each time.
            var _isInitialized = false;
            if (_initialized)
            {
                return _isInitialized;
            }

            _initialized = true;
            _isInitialized = true;
            return _isInitialized;
        }

        /// <summary>Tree item type as used by our tree view</summary>
        protected virtual Type ItemType
        {
            get { return typeof(MapSetTreeNode); }
        }

        /// <summary>
        /// Override this method to set up the field list for the tree.
        /// It will determine the columns used to display items in the tree.
        /// The 1st column (required) is displayed at all all times,
        /// the other columns will be shown depending on the user selection.
        /// </summary>
        protected virtual FieldList GetTreeFieldList()
        {
            // ShowOrganismVersion looks up the Organism and Version fields by these same paths, so
            // renaming a path here cuts that property off from its column.
            var list = new FieldList();
            list.Add(new FieldInfo(DISPLAY_NAME_PROPERTY, MainLabel, typeof (string), true));
            list.Add(new FieldInfo(DESCRIPTION_PROPERTY, DESCRIPTION_PROPERTY, typeof(string), false));
            list.Add(new FieldInfo(ORGANISM_PROPERTY, "Organism", typeof (string), false));
            list.Add(new FieldInfo(VERSION_PROPERTY, "Version", typeof (int?), false));
            return list;
        }

        /// <summary>
        /// Utility for renaming the columns in child classes.
        /// </summary>
        protected void SetTreeFieldCaption(string fieldName, string caption)
        {
            // Unknown field names are ignored.
            var fi = treeView.Fields[fieldName];
            if (fi != null) { fi.Caption = caption; }
        }

        #region UI / control events

        /// <summary>
        /// The cell style handler is attached at Load. The Disposed handler detaches from whichever
        /// model is current at disposal, so that model stops holding this control's handlers.
        /// </summary>
        private void MapSetTreeControl_Load(object sender, EventArgs e)
        {
            treeView.CellStyleHandler = treeView_NodeStyle;
            Disposed += (s, e2) => {
                if (Model != null)
                {
                    DetachEvents(Model);
                }
            };
        }

        /// <summary>
        /// Every handler added here is removed in DetachEvents. The two lists must stay in step, or
        /// a replaced model keeps calling into this control.
        /// </summary>
        private void AttachEvents(IMapSetTreeModel treeModel)
        {
            treeModel.RecentlyUsedMapSetsChanged += model_recentlyUsedMapSetsChanged;
            treeModel.MapSetSelected += model_MapSetSelected;
            treeModel.ExternalDataChanged += treeModel_ExternalDataChanged;
            treeModel.ExternalItemSelected += treeModel_ExternalItemSelected;
        }

        private void DetachEvents(IMapSetTreeModel treeModel)
        {
            treeModel.RecentlyUsedMapSetsChanged -= model_recentlyUsedMapSetsChanged;
            treeModel.MapSetSelected -= model_MapSetSelected;
            treeModel.ExternalDataChanged -= treeModel_ExternalDataChanged;
            treeModel.ExternalItemSelected -= treeModel_ExternalItemSelected;
        }

        /// <summary>
        /// Starts a background reload of only the file list. The expansion below finds the node
        /// that is in the tree now by its DisplayName caption, and it runs before the reload
        /// completes.
        /// </summary>
        private void treeModel_ExternalDataChanged(object sender, StringEventArgs e)
        {
            loadExternalData.Execute(new object());

            // Expand the "External Data" node
            blockEvents = true;
            treeView.SetExpandedNodesByField(DISPLAY_NAME_PROPERTY, true, new object[] { EXTERNAL_DATA });
            blockEvents = false;
        }

        private void treeModel_ExternalItemSelected(object sender, StringEventArgs e)
        {
            SelectExternalItem(e.StringData);
        }

        /// <summary>
        /// Ignored while blockEvents is set, as during UpdateModel's write of SelectedMapSetIds, so
        /// a model that echoes the change back does not re-enter selection. Recently used copies
        /// are not selected, and checks propagate in both directions.
        /// </summary>
        private void model_MapSetSelected(object sender, MapSetEventArgs e)
        {
            if (blockEvents) { return; }
            SelectMapSetsAndUpdateModel(e.MapSetIds.CastList<NumId>(), false);
        }

        private void model_recentlyUsedMapSetsChanged(object sender, EventArgs e)
        {
            UpdateRecentlyUsedNode();
        }

        #endregion UI / control events

        #region Tree

        /// <summary>
        /// Reads from the model and builds new lists only. The dictionaries and the tree are left
        /// untouched until loadTree_complete. Exceptions are logged and then rethrown to the
        /// executor.
        /// </summary>
        private LoadTreeResult loadTree_execute(object arg)
        {
            try
            {
                // A null result is treated in PopulateTree(LoadTreeResult) as an empty hierarchy,
                // so only the computed nodes appear.
                if (Model == null) { return null; }
                var list = Model.GetTreeHierarchy(true);
                var external = Model.GetExternalDataItems();

                return new LoadTreeResult
                {
                    Hierarchy = new ObservableList<MapSetTreeNode>(list),
                    ExternalItems = new ObservableList<string>(external)
                };
            }
            catch (Exception ex)
            {
                SessionLogger.LogExceptionAsync(Logger, ex, "Error loading map set tree: " + ex.FullMessage());
                throw;
            }
        }

        /// <summary>
        /// Pending expansions wait for whichever of the two loads finishes last. Populated is
        /// raised after the items and the selection are in place.
        /// </summary>
        private void loadTree_complete(object arg, LoadTreeResult result)
        {
            PopulateTree(result);
            if (!loadExternalData.IsBusy) { FinishExpandingNodes(); }
            OnTreePopulated(EventArgs.Empty);
        }

        /// <summary>
        /// A null list from the model becomes a null result. UpdateExternalDataNode then asks the
        /// model again.
        /// </summary>
        private ObservableList<string> loadExternalData_execute(object arg)
        {
            IEnumerable<string> list = Model.GetExternalDataItems();
            return list == null ? null : new ObservableList<string>(list);
        }

        private void loadExternalData_complete(object arg, ObservableList<string> result)
        {
            UpdateExternalDataNode(externalItems: result);
            if (!loadTree.IsBusy) { FinishExpandingNodes(); }
        }

        /// <summary>
        /// Only schedules work; the tree changes later, in loadTree_complete. Callers cannot expect
        /// new items when this returns.
        /// </summary>
        public virtual void PopulateTree(bool force = false)
        {
            Initialize();

            // use a task executor to avoid blocking the UI thread while the tree is being populated.
            loadTree.AlwaysExecute = force;
            loadTree.Execute(Model, false);
        }

        public const string DEFAULT_MAIN_LABEL = "Map Set";
        private string _mainLabel;

        /// <summary>
        /// Pass in a hierarchy of MapSetTreeNode items to populate this tree. If "null", the tree will be
        /// populated with the computed nodes only.
        /// </summary>
        private void PopulateTree(LoadTreeResult result)
        {
            // Missing lists are replaced by empty ones, so the rest of this method and
            // BeforePopulatingWithNewNodes can always insert into them.
            ObservableList<MapSetTreeNode> hierarchy = null;
            ObservableList<string> externalItems = null;

            if (result != null)
            {
                hierarchy = result.Hierarchy;
                externalItems = result.ExternalItems;
            }

            if (hierarchy == null) { hierarchy = new ObservableList<MapSetTreeNode>(); }
            if (externalItems == null) { externalItems = new ObservableList<string>(); }

            // populate a dictionary of map set nodes by map set ID to allow quick lookups
            mapSetNodes.Clear();
            // Keyed by map set ID. If two hierarchy nodes carry the same map set, the later one
            // wins, and ID lookups reach only that node.
            foreach (var node in hierarchy.Where(n => n.MapSet != null))
            {
                mapSetNodes[node.MapSet.MapSetId] = node;
            }

            // Covers every node from the model, including group nodes. It is used for parent
            // lookups during check propagation and for GetNodeStates. Computed nodes and generated
            // children are added after this point and are not in it.
            nodeIdNodes.Clear();
            foreach (var node in hierarchy)
            {
                nodeIdNodes[node.NodeId] = node;
            }

            // build in computed nodes such as the recently used and the "new map set" nodes
            BeforePopulatingWithNewNodes(hierarchy, externalItems);

            // populate the tree
            blockEvents = true;
            // Suppresses the selection and check handlers while the tree's items are replaced.
            treeView.Items = hierarchy;
            blockEvents = false;

            // Select the nodes now present in the selected ids
            if (model != null)
            {
                // Applies the model's selection to the fresh nodes, including recently used
                // copies. propagateMapSet is false, so checks propagate upward only and restored
                // checks are not pushed into children.
                var selectedMapSetIds = model.SelectedMapSetIds.CastList<NumId>();
                SelectMapSetsAndUpdateModel(selectedMapSetIds, true, false);

                if (selectedMapSetIds != null && selectedMapSetIds.Count > 0)
                {
                    var nodeIdsToMakeVisibleByField = hierarchy
                        .Where(n => n.MapSet != null && selectedMapSetIds.Contains(n.MapSet.MapSetId) && n.NodeId.IsValid)
                        .Select(n => n.NodeId);
                    treeView.MakeNodeVisibleByField(NODE_ID_FIELD, nodeIdsToMakeVisibleByField);
                }
            }

            treeView.AutoFitColumns();
        }

        /// <summary>
        /// Each Insert(0, ...) pushes earlier inserts down, so the final order is New Map Set,
        /// Recently Used, External Data, then the model's nodes. The recently used copies are built
        /// from mapSetNodes, which must already be filled when this runs.
        /// </summary>
        protected virtual void BeforePopulatingWithNewNodes(ObservableList<MapSetTreeNode> nodes,
                                                            ObservableList<string> externalItems)
        {
            // Add any nodes that don't come from the data model but are needed for the local GUI,
            // such as the "new map set" node used when importing new files.
            if (ShowExternalDataNode)
            {
                // Kept in externalDataNode so UpdateExternalDataNode can find and replace its
                // children later.
                nodes.Insert(0, externalDataNode = new MapSetTreeNode
                {
                    DisplayName = EXTERNAL_DATA, Description = EXTERNAL_DATA, NodeId = EXTERNAL_DATA_ID
                });
            }

            if (ShowRecentlyUsedNode)
            {
                nodes.Insert(0, recentlyUsedNode = new MapSetTreeNode
                {
                    DisplayName = RecentlyUsedNodeName, Description = RecentlyUsedNodeName, NodeId = RECENTLY_USED_ID
                });
            }

            // Runs even when the Recently Used node is hidden, so that recentlyUsedMapSetNodes is
            // cleared. In that case it returns right after clearing.
            UpdateRecentlyUsedNode(nodes);

            if (ShowExternalDataNode)
            {
                // Passes the list under construction, because the tree view does not hold these
                // items yet.
                UpdateExternalDataNode(nodesOverride: nodes, externalItems: externalItems);
            }

            if (ShowNewMapSetNode)
            {
                nodes.Insert(0, new MapSetTreeNode {DisplayName = NewMapSetNodeName, Description = NewMapSetNodeName, NodeId = NEW_MAP_SET_ID});
            }
        }

        /// <summary>
        /// Both fields stay null until a population shows the corresponding node. While null,
        /// UpdateNodes does nothing for them.
        /// </summary>
        private MapSetTreeNode recentlyUsedNode;
        private MapSetTreeNode externalDataNode;

        /// <summary>
        /// mapSetNodes maps a map set ID to its node in the model's hierarchy, and
        /// recentlyUsedMapSetNodes maps it to its copy under Recently Used. FromMapSetIdsToNodes
        /// and the checkbox logic use the pair to keep both nodes of a map set in the same state.
        /// </summary>
        private readonly IDictionary<NumId, MapSetTreeNode> mapSetNodes;
        private readonly IDictionary<NumId, MapSetTreeNode> recentlyUsedMapSetNodes;
        private readonly IDictionary<NumId, MapSetTreeNode> nodeIdNodes;

        // Used for expanding nodes when they become available
        private NumId[] nodesToExpand = null;

        /// <summary>
        /// Colors and the bold New Map Set font apply only to unselected rows, leaving selected
        /// rows to the tree's own styling. Map type fonts apply in both states. For example, a
        /// "Physical" map set under Recently Used is blue when unselected and italic either way.
        /// </summary>
        private void treeView_NodeStyle(ICellStyleEventArgs e)
        {
            if (!(e.Item is MapSetTreeNode treeItem)) { return; }

            if (!e.Selected)
            {
                if (treeItem.NodeId == RECENTLY_USED_ID || treeItem.ParentId == RECENTLY_USED_ID)
                {
                    e.ForeColor = RecentNodeColor;
                }
                else if (treeItem.NodeId == EXTERNAL_DATA_ID || treeItem.ParentId == EXTERNAL_DATA_ID)
                {
                    e.ForeColor = ExternalNodeColor;
                }
                else if (treeItem.NodeId == NEW_MAP_SET_ID && ShowNewMapSetNode)
                {
                    e.Font = NewMapSetNodeFont;
                }
            }

            if (treeItem.MapSet != null)
            {
                // The literal is on the left, so a null MapType simply does not match.
                if ("Physical".Equals(treeItem.MapSet.MapType))
                {
                    e.Font = ChromosomeMapSetFont;
                }
                else if ("Scaffold".Equals(treeItem.MapSet.MapType))
                {
                    e.Font = ScaffoldMapSetFont;
                }
            }
        }

        // Make special nodes pinned to the top
        private bool treeView_RowPin(object obj)
        {
            if (!(obj is MapSetTreeNode node))
            {
                return false;
            }
            // Only the three reserved IDs are pinned. treeView_Sort then orders them through
            // GetPinnedSortValue.
            return Equals(node.NodeId, RECENTLY_USED_ID) ||
                   Equals(node.NodeId, EXTERNAL_DATA_ID) ||
                   Equals(node.NodeId, NEW_MAP_SET_ID);
        }

        // Preserve the custom sort order among pinned rows
        private int? treeView_Sort(object obj1, object obj2, string fieldName)
        {
            // Returns a comparison only when both values are non-zero; otherwise null leaves the
            // order to regular sorting. The pinned nodes give -3, -2 and -1, and ordinary nodes
            // give their OrderNo, so two ordinary nodes with non-zero OrderNo are also compared
            // here. Example: New Map Set (-3) against External Data (-1) gives (-3).CompareTo(-1)
            // < 0, so New Map Set comes first.
            var v1 = GetPinnedSortValue(obj1);
            var v2 = GetPinnedSortValue(obj2);
            if (v1 != 0 && v2 != 0)
            {
                return v1.CompareTo(v2);
            }

            // return null to do the regular sorting
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetPinnedSortValue(object obj)
        {
            if (!(obj is MapSetTreeNode node))
            {
                return 0;
            }
            if (Equals(node.NodeId, NEW_MAP_SET_ID))
            {
                return -3;
            }
            if (Equals(node.NodeId, RECENTLY_USED_ID))
            {
                return -2;
            }
            if (Equals(node.NodeId, EXTERNAL_DATA_ID))
            {
                return -1;
            }
            return node.OrderNo;
        }

        /// <summary>
        /// Rebuilds the External Data children, either in the list being populated (nodesOverride)
        /// or in the tree's live items. Each file becomes a node with a fresh seq ID, named by its
        /// file name, with the full path kept in Description. Example: "dir/a.txt" gives
        /// DisplayName "a.txt" and Description "dir/a.txt".
        /// </summary>
        private void UpdateExternalDataNode(
            ObservableList<MapSetTreeNode> nodesOverride = null, ObservableList<string> externalItems = null)
        {
            UpdateNodes(nodesOverride, externalDataNode, nodes =>
            {
                var items = externalItems;
                // When no list is passed in, the model is asked synchronously for the file list.
                if (items == null)
                {
                    var modelItems = Model.GetExternalDataItems();
                    items = modelItems == null ? null : new ObservableList<string>(modelItems);
                }
                if (items != null)
                {
                    QualaraUtil.AddRange(nodes, items.Select(f => new MapSetTreeNode {NodeId = new NumId(++seq), DisplayName = Path.GetFileName(f), Description = f, ParentId = EXTERNAL_DATA_ID}));
                }
            });

            // Selects the model's current external file again among the rebuilt nodes. blockEvents
            // keeps treeView_SelectionChanged from running, since it would clear and recheck
            // SelectedExternalItem.
            string selectedItem = model.SelectedExternalItem;
            if (selectedItem != null)
            {
                blockEvents = true;
                try
                {
                    SelectExternalItem(selectedItem);
                }
                finally
                {
                    blockEvents = false;
                }
            }
        }

        /// <summary>
        /// recentlyUsedMapSetNodes is cleared first, so it never refers to copies that are about to
        /// be removed. Each recently used ID found in mapSetNodes is cloned under a new seq ID and
        /// parented to Recently Used; IDs not in the current hierarchy are skipped.
        /// </summary>
        private void UpdateRecentlyUsedNode(ObservableList<MapSetTreeNode> nodesOverride = null)
        {
            recentlyUsedMapSetNodes.Clear();

            if (!ShowRecentlyUsedNode) { return; }

            UpdateNodes(nodesOverride, recentlyUsedNode, nodes =>
            {
                var mapSets = Model?.GetRecentlyUsedMapSets();
                if (mapSets != null)
                {
                    foreach (var ms in mapSets)
                    {
                        if (mapSetNodes.TryGetValue(ms, out var oldNode))
                        {
                            // The copy gets its own NodeId because the tree is keyed by NodeId,
                            // and the original and the copy must both fit in it.
                            var node = oldNode.CloneAs(new NumId(++seq));
                            node.ParentId = RECENTLY_USED_ID;
                            nodes.Add(node);

                            recentlyUsedMapSetNodes[ms] = node;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Removes the direct children of parentNode, matched by ParentId, and lets f add new ones,
        /// all between BeginUpdate and EndUpdate with blockEvents set. The loop runs backwards so
        /// removals do not shift the indices still to be visited.
        /// </summary>
        private void UpdateNodes(ObservableList<MapSetTreeNode> nodes, MapSetTreeNode parentNode, Action<IList<MapSetTreeNode>> f)
        {
            if (parentNode == null) { return; }
            if (treeView.IsDisposed)
            {
                Trace.TraceError("Tree view has been disposed, aborting UpdateRecentlyUsedNode");
                return;
            }
            if (nodes == null)
            {
                // Without an override, the edits go straight to the tree's current item list. If
                // that list is not an ObservableList of MapSetTreeNode, nothing is updated.
                nodes = treeView.DataSource.Items as ObservableList<MapSetTreeNode>;
                if (nodes == null) { return; }
            }

            blockEvents = true;
            nodes.BeginUpdate();
            try
            {
                for (int i = nodes.Count - 1; i >= 0; --i)
                {
                    if (nodes[i].ParentId == parentNode.NodeId)
                    {
                        nodes.RemoveAt(i);
                    }
                }
                f(nodes);
            }
            finally
            {
                nodes.EndUpdate();
                blockEvents = false;
            }
        }

        /// <summary>
        /// Builds a new menu on each right-click and shows it at the mouse position in the tree
        /// view only if the model's BuildContextMenu returns true. An item that is not a
        /// MapSetTreeNode produces null event args.
        /// </summary>
        private void treeView_NodeRightClick(object sender, NodeRightClickEventArgs e)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            if (Model.BuildContextMenu(menu, this, CreateEventArgs(e.Item)))
            {
                menu.Show(treeView, e.MouseEventArgs.X, e.MouseEventArgs.Y);
            }
        }

        #endregion Tree

        #region Selection

        /// <summary>
        ///  Selects the tree nodes matching the given map set IDs, and updates the "SelectedIds" property of the
        ///  model accordingly.
        /// </summary>
        /// <param name="mapSetIds">ID of the map set to select in the tree</param>
        /// <param name="selectRecentlyUsed">
        ///     If true, include nodes in the "Recently Used" node in the list of matching nodes as well as the
        ///     regular map set nodes
        /// </param>
        private void SelectMapSetsAndUpdateModel(ICollection<NumId> mapSetIds, bool selectRecentlyUsed, bool propagateMapSet = true)
        {
            // Rebuilt from scratch to hold the map-set nodes this call selects.
            // ResolveNewMapSetNodeSelection compares the next tree selection against it.
            lastSelectedNodes.Clear();

            var nodes = FromMapSetIdsToNodes(mapSetIds, selectRecentlyUsed);
            if (nodes.Any())
            {
                foreach (MapSetTreeNode node in nodes)
                {
                    // For list box
                    if (this.ShowCheckboxes)
                    {
                        // The Checked state is set on the node objects themselves, because
                        // SelectNodes reads it from them.
                        node.CheckState = CheckState.Checked;
                    }
                    if (node.MapSet != null)
                    {
                        lastSelectedNodes.Add(node);
                    }
                }

                // UpDown also checks children, while Up only updates ancestors. The propagated
                // nodes are added after the loop, so the set is not modified while it is being
                // enumerated.
                if (ShowCheckboxes && UseCustomCheckStatePropagation)
                {
                    CheckDir direction = propagateMapSet ? CheckDir.UpDown : CheckDir.Up;
                    var propagatedNodes = new HashSet<MapSetTreeNode>();
                    foreach (var node in nodes)
                    {
                        propagatedNodes.AddRange(CheckNodesPropagately(node, direction, checkMandatory: true, isCurrentNodeChangedByUser: true));
                    }
                    nodes.AddRange(propagatedNodes);
                }
            }
            else if (ShowNewMapSetNode)
            {
                // Nothing is selected, but the "New Map Set" node is available => select it
                nodes.Add(new MapSetTreeNode {NodeId = NEW_MAP_SET_ID, CheckState = CheckState.Checked});
            }

            // When New Map Set is chosen, a new node with only the reserved ID and Checked is
            // enough, because SelectNodes uses just the node ID and check state. The model
            // receives the requested IDs rather than the nodes found, so IDs missing from the tree
            // still reach SelectedMapSetIds.
            SelectNodes(nodes);
            UpdateModel(mapSetIds);
        }

        /// <summary>
        /// Turns a set of changed nodes into the model's selection. An empty set, which
        /// ResolveNewMapSetNodeSelectionWithCheckboxes returns when New Map Set is checked, clears
        /// everything and checks only that node. Otherwise all checked or indeterminate nodes are
        /// merged into the caller's set, and the IDs of fully checked map-set nodes with valid IDs
        /// become the selection.
        /// </summary>
        private void CheckNodesAndUpdateModel(ISet<MapSetTreeNode> changedNodes)
        {
            ICollection<NumId> mapSetIds = null;
            lastSelectedNodes.Clear();
            bool uncheckNewMapSetNode = false;
            if (this.ShowNewMapSetNode && !changedNodes.Any())
            {
                uncheckNewMapSetNode = true;
                mapSetIds = new List<NumId>();
            }
            else
            {
                // changed nodes could include recently used nodes and indeterminate states
                changedNodes.AddRange(treeView.GetCheckedAndIndeterminateItems<MapSetTreeNode>());
                mapSetIds = changedNodes
                        .Where(node => node.MapSet != null && node.MapSet.MapSetId.IsValid && node.NodeId.IsValid && node.CheckState == CheckState.Checked)
                        .Select(node => node.MapSet.MapSetId)
                        .ToList();
                // If no map set is left checked, the tree falls back to New Map Set. mapSetIds
                // stays empty, so UpdateModel writes null.
                if (!mapSetIds.Any() && this.ShowNewMapSetNode)
                {
                    uncheckNewMapSetNode = true;
                }
                foreach (var node in changedNodes)
                {
                    // For update, it only cares about current selected mapsets
                    if (node.NodeId != NEW_MAP_SET_ID && node.MapSet != null)
                    {
                        lastSelectedNodes.Add(node);
                    }
                }
            }

            if (uncheckNewMapSetNode)
            {
                // Nothing is check => check New Map Set nodes
                ClearAllNodesCheckStates();
                changedNodes = new HashSet<MapSetTreeNode>() { new MapSetTreeNode { NodeId = NEW_MAP_SET_ID, CheckState = CheckState.Checked } };
            }
            SelectNodes(changedNodes);
            UpdateModel(mapSetIds);
        }

        /// <summary>
        /// A null or empty collection is written as null, never as an empty list. blockEvents
        /// covers only the SelectedMapSetIds write. SelectedExternalItem is cleared afterwards with
        /// events enabled, so choosing map sets drops any external file selection.
        /// </summary>
        private void UpdateModel(ICollection<NumId> mapSetIds)
        {
            if (model == null) { return; }

            blockEvents = true;

            if (mapSetIds == null || mapSetIds.Count <= 0)
            {
                model.SelectedMapSetIds = null;
            }
            else
            {
                model.SelectedMapSetIds = mapSetIds;
            }
            blockEvents = false;
            model.SelectedExternalItem = null;
        }

        /// <summary>
        /// Unknown IDs are skipped. Example: IDs {5, 9}, where only 5 is in the tree and 5 is also
        /// recently used, give the hierarchy node for 5, plus its Recently Used copy when
        /// selectRecentlyUsed is true.
        /// </summary>
        private HashSet<MapSetTreeNode> FromMapSetIdsToNodes(ICollection<NumId> mapSetIds, bool selectRecentlyUsed)
        {
            var nodes = new HashSet<MapSetTreeNode>();

            if (mapSetIds != null && mapSetIds.Count > 0)
            {
                foreach (var mapSetId in mapSetIds)
                {
                    if (mapSetNodes.TryGetValue(mapSetId, out var node))
                    {
                        nodes.Add(node);
                    }

                    if (selectRecentlyUsed && recentlyUsedMapSetNodes.TryGetValue(mapSetId, out node))
                    {
                        nodes.Add(node);
                    }
                }
            }

            return nodes;
        }

        /// <summary>
        /// After the tree is cleared, SelectNodes(null) only resets the quick search text.
        /// UpdateModel(null) clears both the model's map set selection and its external file
        /// selection.
        /// </summary>
        public void ClearSelection()
        {
            treeView.ClearSelection();
            this.lastSelectedNodes.Clear();
            SelectNodes(null);
            UpdateModel(null);
        }

        public void CollapseAll()
        {
            treeView.CollapseAll();
        }

        /// <summary>
        /// Unchecks through the tree view and also on the node objects, because the propagation
        /// code reads CheckState from the nodes. MapSetSelected then receives the single
        /// highlighted node, or null.
        /// </summary>
        public void UncheckAll()
        {
            treeView.UncheckAll();
            ClearAllNodesCheckStates();
            if (MapSetSelected != null)
            {
                OnMapSetSelected(SelectedNode);
            }
            OnNodeCheckChanged(EventArgs.Empty);
        }

        private void ClearAllNodesCheckStates()
        {
            if (!(treeView.Items is ObservableList<MapSetTreeNode> items))
            {
                return;
            }
            items?.ForEach(item => item.ClearCheckStates());
        }

        /// <summary>
        /// Recently used copies are not selected, and checks propagate down as well as up.
        /// </summary>
        public void SelectMapSet(NumId mapSetId)
        {
            SelectMapSetsAndUpdateModel(new[] { mapSetId }, false);
        }

        /// <summary>
        /// Selects nothing. When New Map Set is shown, that node becomes the selection.
        /// </summary>
        public void SelectNone()
        {
            SelectMapSetsAndUpdateModel(null, false);
        }

        /// <summary>
        /// Selects the group node in the tree only. Neither the model nor lastSelectedNodes
        /// changes.
        /// </summary>
        public void SelectRecentlyUsedNode()
        {
            if (recentlyUsedNode != null)
            {
                SelectNodes(new[] { recentlyUsedNode });
            }
        }

        /// <summary>
        /// While either load is running, the request is stored and FinishExpandingNodes applies it
        /// once both are done. A later request made before then replaces it.
        /// </summary>
        public void ExpandRecentlyUsedNode()
        {
            if (!ShowRecentlyUsedNode) { return; }

            if (loadTree.IsBusy || loadExternalData.IsBusy)
            {
                nodesToExpand = new[] { RECENTLY_USED_ID };
            }
            else
            {
                treeView.SetExpandedNodesByField(NODE_ID_FIELD, true, new object[] { RECENTLY_USED_ID });
            }
        }

        private void FinishExpandingNodes()
        {
            if (nodesToExpand != null)
            {
                treeView.SetExpandedNodesByField(NODE_ID_FIELD, true, nodesToExpand);
                nodesToExpand = null;
            }
        }

        /// <summary>
        /// Clears the quick search first, even for null input. In checkbox mode, a selfish node
        /// that is Checked is set Checked, and any other node gets its combined self-plus-children
        /// state. Without checkboxes, the highlight changes only when it differs from the requested
        /// set.
        /// </summary>
        private void SelectNodes(ICollection<MapSetTreeNode> nodes)
        {
            // Prevent weird effects from the quick search box
            treeView.SearchText = "";

            if (nodes == null) { return; }
            if (ShowCheckboxes)
            {
                treeView.SetNodesCheckedByKey(nodes.Select(node =>
                {
                    var state = node.IsCheckStateSelfish && node.CheckState == CheckState.Checked ? CheckState.Checked : node.CheckStateSelfPlusChildren;
                    return new ItemState<NumId>(node.NodeId, state);
                }));
            }
            else
            {
                var selectedNodes = treeView.GetSelectedItems<MapSetTreeNode>();
                if (selectedNodes == null || !nodes.ContainsSameElements(selectedNodes))
                {
                    treeView.SelectKeys(nodes.Select(n => n.NodeId));
                }
            }
        }

        /// <summary>
        /// Matches by Description, which holds the full path, so files with the same name in
        /// different folders are told apart. Returns early if that file's node is already selected.
        /// </summary>
        private void SelectExternalItem(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) { return; }

            IList<MapSetTreeNode> selectedItems = treeView.GetSelectedItems<MapSetTreeNode>();

            if (selectedItems != null
                && selectedItems.Any(item => item.ParentId == EXTERNAL_DATA_ID && Equals(item.Description, fileName)))
                return;

            treeView.SelectNodesByField(DESCRIPTION_PROPERTY, fileName);
        }

        #endregion Selection

        #region Refresh Tree

        /// <summary>
        /// PopulateTree only schedules the load, so Refresh repaints the current items, not the
        /// reloaded ones.
        /// </summary>
        public void RefreshObject()
        {
            PopulateTree();
            this.Refresh();
        }

        #region Expanded Node States and Persistence on Item Reset

        /// <summary>
        /// Check states are read from nodeIdNodes, so only the model's own nodes are saved, not
        /// recently used copies or external files. They are stored only in checkbox mode. Expansion
        /// and selection states come from the tree view.
        /// </summary>
        public TreeState GetNodeStates()
        {
            var checkedNodeIds = nodeIdNodes.Values
                        .Where(item => item.CheckState == CheckState.Checked)
                        .Select(item => item.NodeId);

            TreeState treeState = new TreeState { TreeStatesCollection = treeView.GetNodeStates() };

            if (ShowCheckboxes)
            {
                treeState.CheckedNodes = new HashSet<NumId>(checkedNodeIds);
            }

            return treeState;
        }

        /// <summary>
        /// Collapses, clears and unchecks first; ClearSelection also clears the model's selection,
        /// and UncheckAll raises MapSetSelected and NodeCheckChanged. Expansion states are then
        /// restored. In checkbox mode each saved node that still exists is checked with full
        /// propagation, and the union goes to CheckNodesAndUpdateModel, which writes the resulting
        /// IDs to the model.
        /// </summary>
        public void ResetTreeAndRestoreNodeStates(TreeState treeState)
        {
            using (treeView.PerformUpdate())
            {
                CollapseAll();
                ClearSelection();
                UncheckAll();

                treeView.RestoreNodeStates(treeState.TreeStatesCollection);
                if (ShowCheckboxes)
                {
                    var propagatedNodes = new HashSet<MapSetTreeNode>();
                    if (treeState.CheckedNodes != null)
                    {
                        MapSetTreeNode node;
                        foreach (var checkedNode in treeState.CheckedNodes)
                        {
                            if (nodeIdNodes.TryGetValue(checkedNode, out node))
                            {
                                propagatedNodes.AddRange(CheckNodesPropagately(node, CheckDir.UpDown, true, true));
                            }
                        }
                    }
                    CheckNodesAndUpdateModel(propagatedNodes);
                }
            }
        }

        #endregion

        #endregion Refresh Tree

        #region Model Events

        private void treeView_NodeSpacePressed(object sender, NodeItemEventArgs e)
        {
            OnNodeSpacePressed(CreateEventArgs(e.Item));
        }

        /// <summary>
        /// Returns null for anything that is not a MapSetTreeNode. Nodes without a map set, such as
        /// groups, external files and New Map Set, get INVALID_ID and IsMapSet false. An external
        /// file's full path is passed in UserData, taken from Description.
        /// </summary>
        private MapSetTreeItemSelectedEventArgs CreateEventArgs(object item)
        {
            if (!(item is MapSetTreeNode node)) { return null; }
            NumId mapSetId;
            bool isMapSet;
            string mapType;
            if (node.MapSet == null)
            {
                mapSetId = NumId.INVALID_ID;
                isMapSet = false;
                mapType = null;
            }
            else
            {
                mapSetId = node.MapSet.MapSetId;
                isMapSet = true;
                mapType = node.MapSet.MapType;
            }
            return new MapSetTreeItemSelectedEventArgs(node.NodeId)
            {
                DisplayText = node.DisplayName,
                IsMapSet = isMapSet,
                MapSetId = mapSetId,
                MapType = mapType,
                UserData = node.Description,
                IsExternalFile = node.ParentId == EXTERNAL_DATA_ID,
                IsNewMapSetNode = node.NodeId == NEW_MAP_SET_ID,
                IsRecentlyUsedNode = node.ParentId == RECENTLY_USED_ID
            };
        }

        #endregion Model Events

        #region Event Invocation

        /// <summary>
        /// Each raiser copies the event to a local before the null check, so an unsubscribe between
        /// the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnNodeSpacePressed(MapSetTreeItemSelectedEventArgs e)
        {
            EventHandler<MapSetTreeItemSelectedEventArgs> f = NodeSpacePressed;
            if (f != null) { f(this, e); }
        }

        protected virtual void OnMapSetSelected(MapSetTreeItemSelectedEventArgs e)
        {
            EventHandler<MapSetTreeItemSelectedEventArgs> f = MapSetSelected;
            if (f != null) { f(this, e); }
        }

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            EventHandler<EventArgs> f = SelectionChanged;
            if (f != null) { f(this, e); }
        }

        protected virtual void OnNodeCheckChanged(EventArgs e)
        {
            EventHandler<EventArgs> f = NodeCheckChanged;
            if (f != null) { f(this, e); }
        }

        protected virtual void OnTreePopulated(EventArgs e)
        {
            EventHandler<EventArgs> f = Populated;
            if (f != null) { f(this, e); }
        }

        #endregion Event Invocation

        #region Tree UI Events

        /// <summary>
        /// Handles highlight changes only when checkboxes are off. With MultiSelect and
        /// SelectMapSetsOnly, the selection is normalised by ResolveNewMapSetNodeSelection and
        /// pushed back into the tree and the model. In single-select mode the first selected node
        /// sets the model: a map-set node sets SelectedMapSetId, and any other node clears
        /// SelectedMapSetIds.
        /// </summary>
        private void treeView_SelectionChanged(object sender, SelectedNodeEventArgs e)
        {
            if (blockEvents || Model == null || ShowCheckboxes) { return; }

            blockEvents = true;
            MapSetTreeItemSelectedEventArgs it = null;
            try
            {
                var selectedItems = treeView.GetSelectedItems<MapSetTreeNode>();

                if (MultiSelect && SelectMapSetsOnly)
                {
                    var newIds = ResolveNewMapSetNodeSelection(selectedItems);
                    SelectMapSetsAndUpdateModel(newIds, true);
                }

                if (!MultiSelect)
                {
                    if (selectedItems != null && selectedItems.Count > 0)
                    {
                        if (selectedItems[0].NodeId == NEW_MAP_SET_ID)
                        {
                            // Import new map set
                            Model.SelectedMapSetIds = null;
                        }
                        else if (selectedItems[0].MapSet != null)
                        {
                            Model.SelectedMapSetId = selectedItems[0].MapSet.MapSetId;
                        }
                        else
                        {
                            Model.SelectedMapSetIds = null;
                        }
                    }

                    // In multi-select mode `it` stays null, so MapSetSelected is raised with null.
                    // In single-select mode an empty selection returns here and raises nothing.
                    it = SelectedNode;
                    if (it == null) { return; }

                    Model.SelectedExternalItem = null;
                    // External files return without raising MapSetSelected or SelectionChanged;
                    // the model learns of them through SelectedExternalItem. If the file is
                    // missing and the user answers Yes, it is removed and not selected. If the
                    // user answers No, it is selected anyway.
                    if (it.IsExternalFile)
                    {
                        var fileName = it.UserData as string;
                        if (string.IsNullOrEmpty(fileName)) { return; }

                        if (validateExternalItems)
                        {
                            if (!Model.IsExternalDataItemValid(fileName))
                            {
                                if (MessageBox.Show(
                                        "File " + fileName + " no longer exists; remove it from the External Data list ?",
                                        "File not found",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.Yes)
                                {
                                    Model.RemoveExternalDataItem(fileName);
                                    return;
                                }
                            }
                        }
                        Model.SelectedExternalItem = fileName;
                        return;
                    }
                }
            }
            finally
            {
                blockEvents = false;
            }

            // Raised after blockEvents is reset, so handlers that change the selection are
            // processed normally.
            if (MapSetSelected != null) { OnMapSetSelected(it); }
            if (SelectionChanged != null) { OnSelectionChanged(EventArgs.Empty); }
        }

        // For LIST BOX
        private IList<NumId> ResolveNewMapSetNodeSelection(IList<MapSetTreeNode> selectedItems)
        {
            // Works out the new list of map set IDs from a multi-selection. A selected New Map Set
            // node yields an empty list. Hierarchy map-set nodes contribute their IDs directly.
            // Recently Used copies count only if they were not already selected last time, and
            // nodes without a map set are dropped.
            if (selectedItems == null) { return null; }
            var mapSetIds = new List<NumId>();

            var changedSelectedItems = new HashSet<MapSetTreeNode>();
            foreach (var node in selectedItems)
            {
                if (ShowNewMapSetNode && node.NodeId == NEW_MAP_SET_ID)
                {
                    mapSetIds.Clear();
                    break;
                }
                else if (node.MapSet != null)
                {
                    if (node.ParentId != RECENTLY_USED_ID) 
                    {
                        mapSetIds.Add(node.MapSet.MapSetId);
                    }
                    changedSelectedItems.Add(node);
                }
            }

            // Recover the selection for "Recently Used" node
            // Met the limitation set by DevEx UI
            foreach (var oldNode in lastSelectedNodes)
            {
                // For each previously selected node that is no longer selected, every selected
                // node with the same map set ID is dropped along with that ID. Deselecting either
                // the original or its copy therefore deselects the map set. Example: last = {A},
                // now = {A's copy}; A is missing, so the copy is dropped too and the result is
                // empty.
                bool oldNodeExist = false;
                foreach (var node in changedSelectedItems)
                {
                    if (node.NodeId == oldNode.NodeId
                        && node.MapSet.MapSetId == oldNode.MapSet.MapSetId)
                    {
                        oldNodeExist = true;
                        break;
                    }
                }

                if (!oldNodeExist)
                {
                    var newCurrentSelectedItems = new HashSet<MapSetTreeNode>();
                    foreach (var node in changedSelectedItems)
                    {
                        if (oldNode.MapSet != null && node.MapSet != null
                            && node.MapSet.MapSetId == oldNode.MapSet.MapSetId)
                        {
                            // Remove the duplicated item
                            if (mapSetIds.Contains(node.MapSet.MapSetId))
                            {
                                mapSetIds.Remove(node.MapSet.MapSetId);
                            }
                        }
                        else
                        {
                            newCurrentSelectedItems.Add(node);
                        }
                    }
                    changedSelectedItems = newCurrentSelectedItems;
                }
            }

            // Newly selected Recently Used copies add their map set ID once, so selecting a copy
            // selects the underlying map set. Example: last = {}, now = {B's copy} gives [B's ID].
            foreach (var newNode in changedSelectedItems)
            {
                if (!lastSelectedNodes.Any(oldItem => newNode.NodeId == oldItem.NodeId && newNode.MapSet.MapSetId == oldItem.MapSet.MapSetId))
                {
                    if (newNode.ParentId == RECENTLY_USED_ID && !mapSetIds.Contains(newNode.MapSet.MapSetId))
                    {
                        mapSetIds.Add(newNode.MapSet.MapSetId);
                    }
                }
            }
            return mapSetIds;
        }

        /// <summary>
        /// Computes which nodes change after one checkbox toggle. Checking New Map Set returns an
        /// empty set, which CheckNodesAndUpdateModel reads as choosing New Map Set; any other
        /// toggle unchecks New Map Set on its node object. The toggled node and its counterpart are
        /// then propagated. NodeId.IsValid decides whether the counterpart is looked up in
        /// mapSetNodes or in recentlyUsedMapSetNodes.
        /// </summary>
        private ISet<MapSetTreeNode> ResolveNewMapSetNodeSelectionWithCheckboxes(IList<MapSetTreeNode> currentCheckedNodes, MapSetTreeNode changedNode, bool newValue)
        {
            if (currentCheckedNodes == null) { return new HashSet<MapSetTreeNode>(); }

            if (ShowNewMapSetNode)
            {
                if (changedNode.NodeId == NEW_MAP_SET_ID && newValue)
                {
                    return new HashSet<MapSetTreeNode>();
                }
                else
                {
                    // Toggle off the new map set node
                    foreach (var currentCheckedNode in currentCheckedNodes)
                    {
                        if (currentCheckedNode.NodeId == NEW_MAP_SET_ID)
                        {
                            currentCheckedNode.CheckState = CheckState.Unchecked;
                            break;
                        }
                    }
                }
            }

            // Propagate update
            MapSetTreeNode counterpartNode = null;
            if (changedNode.MapSet != null)
            {
                if (!changedNode.NodeId.IsValid)
                {
                    mapSetNodes.TryGetValue(changedNode.MapSet.MapSetId, out counterpartNode);
                }
                else
                {
                    recentlyUsedMapSetNodes.TryGetValue(changedNode.MapSet.MapSetId, out counterpartNode);
                }
            }
            var changedNodes = new HashSet<MapSetTreeNode>();
            if (newValue)
            {
                changedNodes.AddRange(CheckNodesPropagately(changedNode, CheckDir.UpDown, true, true));
                if (counterpartNode != null)
                {
                    changedNodes.AddRange(CheckNodesPropagately(counterpartNode, CheckDir.UpDown, true));
                }
            }
            else
            {
                changedNodes.AddRange(UnCheckNodesPropagately(changedNode, CheckDir.UpDown, true, true));
                if (counterpartNode != null)
                {
                    changedNodes.AddRange(UnCheckNodesPropagately(counterpartNode, CheckDir.UpDown, true));
                }
            }

            // Propagate the update that comes in "Recently Used Node".
            // Recover the selection for "Recently Used" node
            // Met the limitation set by DevEx UI
            if (changedNodes != null && changedNodes.Count > 0)
            {
                // After propagation, every changed map-set node that ended in the new state pulls
                // its Recently Used copy along. A map set checked through a parent group therefore
                // also shows as checked under Recently Used.
                var checkNewVal = newValue;
                var recoveredNodes = new HashSet<MapSetTreeNode>();
                foreach (var node in changedNodes)
                {
                    if (node.MapSet != null)
                    {
                        if (((checkNewVal && node.CheckState == CheckState.Checked) || (!checkNewVal && node.CheckState != CheckState.Checked))
                                && recentlyUsedMapSetNodes.TryGetValue(node.MapSet.MapSetId, out var recentlyUsedNode))
                        {
                            if (checkNewVal)
                            {
                                recoveredNodes.AddRange(CheckNodesPropagately(recentlyUsedNode, CheckDir.UpDown, true));
                            }
                            else
                            {
                                recoveredNodes.AddRange(UnCheckNodesPropagately(recentlyUsedNode, CheckDir.UpDown, true));
                            }
                        }
                    }
                }
                changedNodes.AddRange(recoveredNodes);
            }
            return changedNodes;
        }

        /// <summary>
        /// Looks only in nodeIdNodes, so computed group nodes are never found as parents.
        /// Propagation from a Recently Used copy or an external file stops at the node itself.
        /// </summary>
        private MapSetTreeNode GetParentNode(MapSetTreeNode node)
        {
            MapSetTreeNode parentNode = null;

            if (node.ParentId.HasValue)
            {
                nodeIdNodes.TryGetValue(node.ParentId.Value, out parentNode);
            }
            return parentNode;
        }

        /// <summary>
        /// Checks a node and returns every node it touched. Downward, it recurses into
        /// ListChildrenNodes with checking made mandatory. Upward, it recurses into the parent with
        /// checkMandatory false, so an ancestor is set Checked only when it is not selfish;
        /// otherwise it gets null. At the Recently Used group it returns null.
        /// </summary>
        private ISet<MapSetTreeNode> CheckNodesPropagately(
            MapSetTreeNode currentNode, CheckDir dir, bool checkMandatory, bool isCurrentNodeChangedByUser = false)
        {
            if (currentNode == null || currentNode.NodeId == RECENTLY_USED_ID) { return null; }

            var changedNodes = new HashSet<MapSetTreeNode> { currentNode };

            // Don't overwrite the control node whose check state comes from user input.
            bool isMandatoryDown = isCurrentNodeChangedByUser ? !currentNode.IsCheckStateSelfish : checkMandatory;
            // The node itself is set Checked when checking is mandatory or the node is not
            // selfish. Otherwise null is passed instead of Checked.
            bool checkMandatoryIsolatedCheck = checkMandatory || !currentNode.IsCheckStateSelfish;
            // Semi-check
            if (isMandatoryDown)
            {
                if (dir == CheckDir.Down || dir == CheckDir.UpDown)
                {
                    foreach (var node in currentNode.ListChildrenNodes)
                    {
                        var changed = CheckNodesPropagately(node, CheckDir.Down, checkMandatory: true);
                        changedNodes.AddRange(changed);
                    }
                }
            }

            // Isolated check
            currentNode.ChangeCheckStateAndUpdateCollectiveChildrenCheckState(checkMandatoryIsolatedCheck ? CheckState.Checked : null);
            if (dir == CheckDir.Up || dir == CheckDir.UpDown)
            {
                var parentNode = GetParentNode(currentNode);
                if (parentNode != null)
                {
                    var changed = CheckNodesPropagately(parentNode, CheckDir.Up, checkMandatory: false);
                    changedNodes.AddRange(changed);
                }
            }

            return changedNodes;
        }

        /// <summary>
        /// Mirrors CheckNodesPropagately, with Unchecked in place of Checked. Keep the two in step
        /// when changing either one.
        /// </summary>
        private ISet<MapSetTreeNode> UnCheckNodesPropagately(
            MapSetTreeNode currentNode, CheckDir dir, bool unCheckMandatory, bool isCurrentNodeChangedByUser = false)
        {
            if (currentNode == null || currentNode.NodeId == RECENTLY_USED_ID) { return null; }

            var changedNodes = new HashSet<MapSetTreeNode> { currentNode };

            // Don't overwrite the control node whose check state comes from user input.
            bool isMandatoryDown = isCurrentNodeChangedByUser ? !currentNode.IsCheckStateSelfish : unCheckMandatory;
            bool checkMandatoryIsolatedUnCheck = unCheckMandatory || !currentNode.IsCheckStateSelfish;
            // Semi-uncheck
            if (isMandatoryDown)
            {
                if (dir == CheckDir.Down || dir == CheckDir.UpDown)
                {
                    foreach (var node in currentNode.ListChildrenNodes)
                    {
                        var changed = UnCheckNodesPropagately(node, CheckDir.Down, unCheckMandatory: true);
                        changedNodes.AddRange(changed);
                    }
                }
            }

            // Isolated uncheck
            currentNode.ChangeCheckStateAndUpdateCollectiveChildrenCheckState(checkMandatoryIsolatedUnCheck ? CheckState.Unchecked : null);
            if (dir == CheckDir.Up || dir == CheckDir.UpDown)
            {
                var parentNode = GetParentNode(currentNode);
                if (parentNode != null)
                {
                    var changed = UnCheckNodesPropagately(parentNode, CheckDir.Up, unCheckMandatory: false);
                    changedNodes.AddRange(changed);
                }
            }

            return changedNodes;
        }

        /// <summary>
        /// Handles toggles only in checkbox mode. With custom propagation, the toggle is resolved
        /// and written to the model under blockEvents, so check events the tree raises during
        /// SetNodesCheckedByKey are ignored. MapSetSelected receives SelectedNode, which reflects
        /// the highlighted row, not the checked set.
        /// </summary>
        private void treeView_NodeCheckedChanged(object sender, NodeCheckedChangedEventArgs e)
        {
            if (blockEvents || Model == null || !ShowCheckboxes) { return; }

            if (this.UseCustomCheckStatePropagation)
            {
                blockEvents = true;
                try
                {
                    var currentCheckedNodes = treeView.GetCheckedItems<MapSetTreeNode>();
                    var changedSelectedItems = ResolveNewMapSetNodeSelectionWithCheckboxes(currentCheckedNodes, (MapSetTreeNode)e.NodeItem, e.NewCheckedValue);
                    CheckNodesAndUpdateModel(changedSelectedItems);
                }
                finally
                {
                    blockEvents = false;
                }
            }

            if (MapSetSelected != null) { OnMapSetSelected(SelectedNode); }
            OnNodeCheckChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Holds the map-set nodes from the last selection this control applied. It is read only by
        /// ResolveNewMapSetNodeSelection, to tell newly selected Recently Used copies from those
        /// already selected.
        /// </summary>
        private HashSet<MapSetTreeNode> lastSelectedNodes;

        #endregion Tree UI Events

        #region Component Designer generated code

        /// <summary>
        /// The tree view and spinner are child controls, so base.Dispose disposes them through
        /// Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tree is keyed by NodeId, which SelectKeys, SetNodesCheckedByKey and the
        /// NODE_ID_FIELD lookups rely on. The handlers set to null here are replaced later: pin and
        /// sort in the constructor, cell style at Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.loadingSpinner = new PictureBox();
            this.treeView = new QuickSearchTreeEx();
            ((ISupportInitialize)(this.loadingSpinner)).BeginInit();
            this.SuspendLayout();
            // 
            // loadingSpinner
            // 
            this.loadingSpinner.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.loadingSpinner.Image = global::LandaNor.Properties.Resources.spinner_small;
            this.loadingSpinner.Location = new Point(194, 32);
            this.loadingSpinner.Margin = new Padding(0);
            this.loadingSpinner.Name = "loadingSpinner";
            this.loadingSpinner.Size = new Size(17, 17);
            this.loadingSpinner.TabIndex = 2;
            this.loadingSpinner.TabStop = false;
            this.loadingSpinner.Visible = false;
            // 
            // treeView
            // 
            this.treeView.AllowRecursiveNodeChecking = false;
            this.treeView.CellStyleHandler = null;
            this.treeView.CellWidgetHandler = null;
            this.treeView.CustomSortHandler = null;
            this.treeView.Dock = DockStyle.Fill;
            this.treeView.EnableSelectedNodeClickedEvents = false;
            this.treeView.KeyFieldName = NODE_ID_FIELD;
            this.treeView.Location = new Point(0, 0);
            this.treeView.LookAndFeel.UseDefaultLookAndFeel = false;
            this.treeView.MaskedFieldNames = null;
            this.treeView.MaskedNodeKeys = null;
            this.treeView.Name = "treeView";
            this.treeView.RowPinHandler = null;
            this.treeView.SearchPrompt = "Search map sets...";
            this.treeView.SearchText = "";
            this.treeView.ShowCheckboxes = false;
            this.treeView.ShowRowLines = false;
            this.treeView.Size = new Size(218, 305);
            this.treeView.TabIndex = 3;
            this.treeView.UseAdvancedColumnAutoFit = false;
            this.treeView.WindowsStyle = true;
            this.treeView.NodeCheckedChanged += new EventHandler<NodeCheckedChangedEventArgs>(this.treeView_NodeCheckedChanged);
            this.treeView.SelectionChanged += new EventHandler<SelectedNodeEventArgs>(this.treeView_SelectionChanged);
            this.treeView.NodeSpacePressed += new EventHandler<NodeItemEventArgs>(this.treeView_NodeSpacePressed);
            this.treeView.NodeRightClick += new EventHandler<NodeRightClickEventArgs>(this.treeView_NodeRightClick);
            // 
            // MapSetTreeControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.loadingSpinner);
            this.Controls.Add(this.treeView);
            this.Name = "MapSetTreeControl";
            this.Size = new Size(218, 305);
            this.Load += new EventHandler(this.MapSetTreeControl_Load);
            ((ISupportInitialize)(this.loadingSpinner)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Snapshot produced by GetNodeStates and consumed by ResetTreeAndRestoreNodeStates.
        /// CheckedNodes holds node IDs, not map set IDs, and GetNodeStates fills it only in
        /// checkbox mode.
        /// </summary>
        [XmlInclude(typeof(TreeState))]
        public class TreeState
        {
            public TreeNodeStatesCollection TreeStatesCollection { get; set; }
            public HashSet<NumId> CheckedNodes { get; set; }
            public bool IsNewMapSetNodeSelected { get; set; }
        }

        /// <summary>
        /// Carries both lists from the load to loadTree_complete, so they are applied together.
        /// </summary>
        private class LoadTreeResult
        {
            public ObservableList<MapSetTreeNode> Hierarchy;
            public ObservableList<string> ExternalItems;
        }

        /// <summary>
        /// Counter for generated node IDs. It is never reset, so every population hands out fresh
        /// IDs.
        /// </summary>
        private long seq;
        private bool _initialized;
    }
}
