using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.Facet;
using Qualara.GUI.QuickSearchGrid;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.TO;
using TorleNex;
using TorleNex.Common;
using TorleNex.Tree;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using Garvanor.IoC;
using Garvanor.Properties;
using static Qualara.GUI.QuickSearchGrid.FieldWeight;
using DevEx = TorleNex.DevEx;

namespace Garvanor.Controls.QTL
{
    /// <summary>
    /// Displays the trait ontology in the QTL Search Control
    /// </summary>
    [Description("Displays the trait ontology in the QTL Search Control")]
    public class TraitBrowser : XtraUserControl, IFacetView
    {
        public IErrorLogger Logger { get; set; }

        private readonly Image
            traitBrowserImage =
                Resources
                    .TraitOntologyBrowserIcon; // I have a disposable image, but I don't want to have to re-produce it each time there's a selection, so I preload/cache it

        private bool showLinks;

        /// <summary>
        /// Fires when a link cell in the tree is clicked.
        /// </summary>
        public event EventHandler<CellLinkClickedEventArgs> TreeCellLinkClicked;

        /// <summary>
        /// Whether or not to show trait names as links to the trait ontology browser
        /// </summary>
        [Description("Whether or not to show trait names as links to the trait ontology browser")]
        [DefaultValue(false)]
        public bool ShowLinks
        {
            get { return showLinks; }
            set
            {
                showLinks = value;
                UpdateTreeFields();
                // Subtracting the event from itself removes all subscribers when links are turned
                // off.
                if (!value && TreeCellLinkClicked != null) TreeCellLinkClicked -= TreeCellLinkClicked;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="SelectedTraitTerms"/> version of this selection.
        /// </summary>
        [Description("The currently selected trait terms, if any.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<TraitTerm> SelectedTraitTerms
        {
            get { return SelectedTraitIds.Select(t => Model.GetTerm(t)).ToList(); }
            set
            {
                if (value == null) return;
                SelectedTraitIds = value.Select(t => t.TraitId).Distinct().ToList();
            }
        }

        /// <summary>
        /// Gets or sets the currently selected trait nodes, if any.
        /// </summary>
        [Description("The currently selected traits, if any.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<TraitNode> SelectedTraits
        {
            // With checkboxes, partly checked parents count as selected as well.
            get { return ShowCheckboxes ? tree.GetCheckedAndIndeterminateItems<TraitNode>() : tree.GetSelectedItems<TraitNode>(); }
            set { SetSelectedTraits(value, node => node); }
        }

        /// <summary>
        /// Gets or sets the currently selected nodes, if any.
        /// </summary>
        [Description("The currently selected trait IDs, if any.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICollection<NumId> SelectedTraitIds
        {
            get
            {
                var selItems = ShowCheckboxes ? tree.GetCheckedAndIndeterminateItems<TraitNode>() : tree.GetSelectedItems<TraitNode>();
                return selItems?.Select(t => t.TraitId).ToList();
            }
            set
            {
                SetSelectedTraits(value, tn => tn.TraitId);
            }
        }

        /// <summary>
        /// Applies a selection, by checks when checkboxes are shown and by row selection otherwise.
        /// Before the model and nodes are loaded, the request is stored, and loadNodes_Complete
        /// applies it later. Only the latest request is kept. A null list clears the selection.
        /// </summary>
        private void SetSelectedTraits(ICollection<object> selectedItems, [NotNull] Func<TraitNode, object> extractor)
        {
            // Trees or the data structures are not loaded yet:
            if (Model == null || treeNodes == null || treeNodes.Count == 0)
            {
                nextSelectedItems = selectedItems;
                nextSelectedItemsExtractor = extractor;
                return;
            }

            if (ShowCheckboxes)
            {
                if (selectedItems != null)
                {
                    // Every node is set explicitly, so any node not in selectedItems is unchecked,
                    // not left as it was. Contains is called once per node, which is why the
                    // caller builds a HashSet.
                    tree.SetNodesChecked(node => { return selectedItems.Contains(extractor((TraitNode)node)) ? CheckState.Checked : CheckState.Unchecked; });
                }
                else
                {
                    tree.UncheckAll();
                }
            }
            else
            {
                // If tree.Items is not an IEnumerable<TraitNode>, this cast gives null and the
                // selection is cleared.
                var traitNodes = tree.Items as IEnumerable<TraitNode>;
                if (selectedItems != null && traitNodes != null)
                {
                    tree.SelectKeys(traitNodes.Where(node => selectedItems.Contains(extractor(node))).Select(node => node.NodeId));
                }
                else
                {
                    tree.SelectKeys();
                }
            }
        }

        private void SetSelectedTraits<T>(IEnumerable<T> selectedItems, Func<TraitNode, T> extractor)
        {
            // Builds a HashSet so the per-node Contains check in the other overload is fast.
            // Values are boxed to object, so NumId and TraitNode are matched through their own
            // Equals and GetHashCode.
            var optimized = selectedItems == null
                ? null
                : new HashSet<object>(selectedItems.Cast<object>()); // We need an optimized list for performance reasons!
            SetSelectedTraits(optimized, node => extractor(node));
        }

        private ITraitOntologyModel model;

        /// <summary>
        /// Gets or sets the <see cref="ITraitOntologyModel"/> used to get trait nodes.
        /// </summary>
        [Description("The model used to get trait nodes.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ITraitOntologyModel Model
        {
            get { return model; }
            set
            {
                // Each new model clears the loaded flag and starts a rebuild. Because
                // AlwaysExecute is set, the executor is asked to run every request, even ones made
                // while a load is running.
                model = value;
                isLoaded = false;
                SpinnerVisible = true;
                loadNodesExecutor.Execute(true);
            }
        }

        private ICollection<NumId> filteredParents;

        /// <summary>
        /// If not null or empty, hides all nodes whose parents (or their own IDs) are not on the list.
        /// </summary>
        [Description("If not null or empty, hides all nodes whose parents (or their own IDs) are not on the list.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICollection<NumId> FilteredParents
        {
            get { return this.filteredParents; }
            set
            {
                // The check is by reference, so passing the same collection again after changing
                // its contents does not refilter the tree.
                if (!ReferenceEquals(this.filteredParents, value))
                {
                    this.filteredParents = value;
                    this.tree.Items = this.FilterNodes();
                }
            }
        }

        /// <summary>
        /// Set to true to allow multiple selections.
        /// </summary>
        [Description("Whether to allow multiple selections.")]
        [DefaultValue(true)]
        public bool MultiSelect
        {
            get { return tree.MultiSelect; }
            set { tree.MultiSelect = value; }
        }

        /// <summary>
        /// If set to false, the search box will not be shown.
        /// </summary>
        [Description("If false, the search box will not be shown.")]
        [DefaultValue(true)]
        public bool SearchEnabled
        {
            get { return tree.SearchEnabled; }
            set { tree.SearchEnabled = value; }
        }

        /// <summary>
        /// Passthrough for the text in the search box.
        /// </summary>
        [Description("Passthrough for the text in the search box.")]
        [DefaultValue(true)]
        public string SearchText
        {
            get { return tree.SearchText; }
            set { tree.SearchText = value; }
        }

        /// <summary>
        /// Shows or hides the main spinner.
        /// </summary>
        [Description("Shows or hides the main spinner.")]
        [DefaultValue(false)]
        public bool SpinnerVisible
        {
            get { return tree.SpinnerVisible; }
            set { tree.SpinnerVisible = value; }
        }

        #region IFacet View implementation

        // This is just used to pass the selection changes from the tree up to the facet.
        private EventHandler facetViewSelectionChanged;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        event EventHandler IFacetView.SelectionChanged
        {
            add { this.facetViewSelectionChanged += value; }
            remove { this.facetViewSelectionChanged -= value; }
        }

        #endregion

        private EventHandler<NodeCheckedChangedEventArgs> _nodeCheckedChanged;
        /// <summary>
        /// Passthrough event that 'NodeCheckedChanged' fires when the trait nodes change.
        /// </summary>
        [Description("Fires when nodes are checked or unchecked in the tree")]
        public event EventHandler<NodeCheckedChangedEventArgs> NodeCheckedChanged
        {
            add { this._nodeCheckedChanged += value; }
            remove { this._nodeCheckedChanged -= value; }
        }

        private event EventHandler _selectionChanged;

        /// <summary>
        /// Passthrough event that 'SelectionChanged' fires when the trait nodes change.
        /// </summary>
        [Description("Fires when nodes are selected or deselected in the tree")]
        public event EventHandler SelectionChanged
        {
            add { this._selectionChanged += value; }
            remove { this._selectionChanged -= value; }
        }

        /// <summary>
        /// Pass through property to tree control
        /// </summary>
        [Description("Toggles checkboxes on or off.")]
        [DefaultValue(false)]
        public bool ShowCheckboxes
        {
            get { return this.tree.ShowCheckboxes; }
            set { this.tree.ShowCheckboxes = value; }
        }

        /// <summary>
        /// Whether or not to allow recursive node checking.
        /// </summary>
        [Description("Whether or not to allow recursive node checking.")]
        [DefaultValue(false)]
        public bool AllowRecursiveNodeChecking
        {
            get { return tree.AllowRecursiveNodeChecking; }
            set { tree.AllowRecursiveNodeChecking = value; }
        }

        private IList<TraitNode> treeNodes;
        private bool isLoaded;

        /// <summary>
        /// Whether or no the trait browser has completely loaded its tree.
        /// </summary>
        [Description("Whether or no the trait browser has completely loaded its tree.")]
        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        public event EventHandler<EventArgs> TraitBrowserLoaded;

        const string TRAIT_ID_FIELD = "TraitId";
        const string SORT_KEY = "SortKey";

        /// <summary>
        /// Creates a new instance of <see cref="TraitBrowser"/>
        /// </summary>
        public TraitBrowser()
        {
            InitializeComponent();
            treeNodes = null;
            handleSelection = true;
            Logger = Hades.Get<IErrorLogger>(this);
            loadNodesExecutor =
                new SingleTaskExecutor<bool, IList<TraitNode>>(loadNodes_Execute, loadNodes_Complete, parentControl: this)
                {
                    AlwaysExecute = true
                };
        }

        /// <summary>
        /// Runs when the background load finishes. The order matters: the nodes are stored and
        /// filtered first, then sorted, then any queued navigation or selection is applied. Only if
        /// neither was queued is the view cleared and scrolled to the top.
        /// </summary>
        private void loadNodes_Complete(bool dummy, IList<TraitNode> nodes)
        {
            using (tree.PerformUpdate())
            {
                // A null from a failed load is stored as is. FilterNodes passes it through, and
                // SelectChildNode then returns false.
                treeNodes = nodes;
                tree.Items = FilterNodes();
                tree.SortBy(SORT_KEY, ListSortDirection.Ascending);
                tree.ShowColumnHeaders = false;

                var goToNode = true;
                if (nextTraitIdToNavigateTo != NumId.INVALID_ID)
                {
                    // The flags are reset after this call. If the trait is still not found, the
                    // call queues it again and the reset then drops that request.
                    MakeTraitVisible(nextTraitIdToNavigateTo, selectNextTraitIdToNavigateTo);
                    nextTraitIdToNavigateTo = NumId.INVALID_ID;
                    selectNextTraitIdToNavigateTo = false;
                    goToNode = false;
                }

                // Checking Count means a queued empty selection is dropped here, and the view
                // falls back to clearing and scrolling to the top.
                if (nextSelectedItems != null && nextSelectedItems.Count > 0)
                {
                    SetSelectedTraits(nextSelectedItems, nextSelectedItemsExtractor);
                    nextSelectedItems = null;
                    nextSelectedItemsExtractor = null;
                    goToNode = false;
                }

                if (goToNode)
                {
                    tree.ClearSelection();
                    tree.ScrollToTop();
                }
            }

            // The loaded flag and the event are set after the update block, so handlers see the
            // finished, sorted tree.
            isLoaded = true;
            SpinnerVisible = false;
            OnTraitBrowserLoaded();
        }

        private void OnTraitBrowserLoaded()
        {
            var handler = TraitBrowserLoaded;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on the executor's worker. It returns null on error and an empty list when there is
        /// no model.
        /// </summary>
        private IList<TraitNode> loadNodes_Execute(bool dummy)
        {
            if (Model == null) return new List<TraitNode>();
            try
            {
                return BuildTreeNodes();
            }
            catch (Exception ex)
            {
                Logger?.LogError("Error populating trait browser nodes: " + ex.FullMessage(), ex);
                return null;
            }
        }

        /// <summary>
        /// Expands the full tree. What did you think it did?
        /// </summary>
        public void ExpandAll()
        {
            tree.ExpandAll();
        }

        /// <summary>
        /// Collapses all the nodes into their parents
        /// </summary>
        public void CollapseAll()
        {
            tree.CollapseAll();
        }

        /// <summary>
        /// Selects a node with the given IDs. Prevents selecting nodes with the same ID but a different parent
        /// </summary>
        /// <param name="parentTraitId">The trait ID of the parent</param>
        /// <param name="childTraitId">The trait ID of the child.</param>
        public bool SelectChildNode(NumId parentTraitId, NumId childTraitId)
        {
            // The parent's TraitId can appear at several places in the tree. The child is accepted
            // only when it sits directly under one of them, so a child that has another parent is
            // not picked by mistake. It returns false while treeNodes is not loaded.
            if (treeNodes == null) return false;
            var parentTnWithMatchingTraitId = treeNodes.Where(tn => Equals(tn.TraitId, parentTraitId));
            var parentNodeIds = parentTnWithMatchingTraitId.Select(tn => tn.NodeId).ToList();

            if (parentNodeIds.Count == 0) return false;

            var childNode =
                treeNodes.FirstOrDefault(tn => Equals(tn.TraitId, childTraitId) &&
                                                       parentNodeIds.Contains(tn.ParentNodeId));

            if (childNode == null) return false;

            SelectedTraits = new [] { childNode };

            return true;
        }

        /// <summary>
        /// Returns whether a trait is acturally visible in the tree
        /// </summary>
        /// <param name="trait">The <see cref="TraitTerm"/> in question.</param>
        /// <returns>Whether it's visible (<see cref="true"/>) or not (<see cref="false"/>).</returns>
        public bool TraitExistsInTree(TraitTerm trait) => TraitExistsInTree(trait.TraitId);

        /// <summary>
        /// Returns whether a trait is acturally visible in the tree
        /// </summary>
        /// <param name="traitId">The <see cref="NumId"/> of the trait in question.</param>
        /// <returns>Whether it's visible (<see cref="true"/>) or not (<see cref="false"/>).</returns>
        public bool TraitExistsInTree(NumId traitId) => tree.NodesExists(TRAIT_ID_FIELD, traitId);

        // A navigation request that arrived before the tree was ready; applied once the nodes are loaded
        private NumId nextTraitIdToNavigateTo = NumId.INVALID_ID;
        private bool selectNextTraitIdToNavigateTo = false;

        /// <summary>
        /// Makes a trait visible an optionally selects it. If the tree is not already ready to do this, it will wait until they hit
        /// the spot
        /// </summary>
        /// <param name="traitId">The <see cref="NumId"/> of the trait</param>
        /// <param name="selectTrait">Whether or not to select it after it's visible</param>
        public void MakeTraitVisible(NumId traitId, bool selectTrait = false)
        {
            // If the node cannot be found yet, for example before loading has finished, the
            // request is saved and then replayed by loadNodes_Complete.
            if (!tree.MakeNodeVisibleByField(TRAIT_ID_FIELD, traitId))
            {
                this.nextTraitIdToNavigateTo = traitId;
                this.selectNextTraitIdToNavigateTo = selectTrait;
            }
            else
            {
                if (selectTrait)
                    tree.SelectNodesByField(TRAIT_ID_FIELD, traitId);

                tree.ScrollNodeToBottomOfViewByField(TRAIT_ID_FIELD, traitId);
            }
        }

        /// <summary>
        /// Resets the control back to its initial state.
        /// </summary>
        public void Reset()
        {
            // This goes through the FilteredParents setter, so an active filter is cleared and
            // the tree is refiltered to show every node.
            FilteredParents = null;
            tree.SelectKeys();
        }

        private void tree_Load(object sender, EventArgs e)
        {
            // Nodes are linked by NodeId and ParentNodeId, not TraitId, because a TraitId can
            // occur more than once in the tree.
            this.tree.KeyFieldName = "NodeId";
            this.tree.ParentFieldName = "ParentNodeId";
            this.tree.ShowColumnHeaders = false;

            this.tree.DataSource.ItemType = typeof(TraitNode);
            tree.CellLinkClicked += tree_CellLinkClicked;
            UpdateTreeFields();
        }

        private void tree_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            var raiseMyEvent = TreeCellLinkClicked;
            if (raiseMyEvent != null) raiseMyEvent(this, e);
        }

        private void UpdateTreeFields()
        {
            var fields = new FieldList
            {
                new FieldInfo("Name"),
                new FieldInfo("Description", "Description", false),
                new FieldInfo(SORT_KEY, "Sort Key", false)
            };
            if (showLinks)
                fields.Add(new FieldInfo("TraitBrowserImage", "Icon", typeof(Image), true, new FieldWeight
                {
                    AbsoluteWidthInPixels = traitBrowserImage.Width
                })
                {
                    Widget = FieldInfo.WidgetType.IconLink
                });
            tree.Fields = fields;
        }

        /// <summary>
        /// Walks the model breadth-first from the root, starting with a default pair as the edge
        /// into the top level. A trait reached through several parents gets a separate node under
        /// each one, each with its own NodeId, so NodeId is unique but TraitId can repeat across
        /// the tree.
        /// </summary>
        private IList<TraitNode> BuildTreeNodes()
        {
            if (Model == null) return null;
            var result = new List<TraitNode>();
            var edgesToVisit =
                new LinkedList<KeyValuePair<NumId, NumId>>(); // We don't need to run the 'contains' method ever, so I decided to use a LinkedList instead of a List.
            edgesToVisit.AddFirst(new KeyValuePair<NumId, NumId>());
            // NodeIds come from a counter that restarts at 1 on every rebuild, so the same trait
            // can get a different NodeId after each load. Keys held from an earlier load cannot be
            // reused.
            long fakeId = 1;
            while (edgesToVisit.Count > 0)
            {
                var edge = edgesToVisit.First.Value;
                var outVid = edge.Key;
                var outNodeId = edge.Value;
                edgesToVisit.RemoveFirst();
                foreach (TraitTerm childTerm in model.GetChildren(outVid))
                {
                    // The counter only goes up within one build, so each node's NodeId is greater
                    // than its parent's.
                    var newNodeId = new NumId(fakeId++);
                    result.Add(new TraitNode
                    {
                        NodeId = newNodeId,
                        ParentNodeId = outNodeId,
                        TraitId = childTerm.TraitId,
                        Name = childTerm.Name,
                        SortKey = childTerm.Name.ToLower(),
                        Color = childTerm.Color,
                        Description = childTerm.Description,
                        TraitBrowserImage = ShowLinks ? traitBrowserImage : null
                    });
                    // Queued by TraitId so the next pass asks the model for this term's children.
                    // Its newNodeId becomes their ParentNodeId.
                    edgesToVisit.AddLast(new KeyValuePair<NumId, NumId>(childTerm.TraitId, newNodeId));
                }
            }

            return result;
        }

        /// <summary>
        /// Scrolls to the top off the browser
        /// </summary>
        public void ScrollToTop()
        {
            tree.ScrollToTop();
        }

        private IList<TraitNode> FilterNodes()
        {
            // A null filter shows every node. An empty collection is passed on to the model as is.
            if (FilteredParents == null || Model == null || treeNodes == null)
                return treeNodes;

            return model.KeepSelectedChildren(treeNodes, n => new[] { n.TraitId }, FilteredParents).ToList();
        }

        private void tree_CustomCellImagePaint(object sender, CustomCellImagePaintEventArgs e)
        {
            // Draws a small square in the trait's colour:
            if (!(e.RowItem is TraitNode tn))
                return;

            Color rectColor, penColor;
            // A trait with no colour gets a transparent fill and a light gray outline, so its
            // square still shows.
            if (tn.Color.IsEmpty)
            {
                rectColor = Color.Transparent;
                penColor = Color.LightGray;
            }
            else
            {
                rectColor = tn.Color;
                penColor = rectColor.DarkerColor();
            }

            // The square is centered in the image bounds. With RECT_SIZE 7 the offset is 7>>1 = 3,
            // so a center of (10,10) gives a rectangle from (7,7) to (14,14).
            var midX = (e.ImageBounds.Left + e.ImageBounds.Right) / 2;
            var midY = (e.ImageBounds.Top + e.ImageBounds.Bottom) / 2;

            var rect = new Rectangle(midX - (RECT_SIZE >> 1), midY - (RECT_SIZE >> 1), RECT_SIZE, RECT_SIZE);

            var graphics = e.Graphics;

            using (var backBrush = new SolidBrush(rectColor))
            using (var pen = new Pen(penColor))
                graphics.DrawFilledRectangle(pen, backBrush, rect);
        }


        private const int RECT_SIZE = 7;

        /// <summary>
        /// Called when the selection changes in the tree.
        /// </summary>
        private void tree_SelectionChanged(object sender, SelectedNodeEventArgs e)
        {
            if (handleSelection)
                OnSelectionChanged();
        }

        /// <summary>
        /// Called when the tree is checked or unchecked.
        /// </summary>
        private void tree_NodeCheckedChanged(object sender, NodeCheckedChangedEventArgs e)
        {
            OnNodeCheckedChanged(e);
            // With checkboxes shown, the facet is told about changes from checks. Without them,
            // OnSelectionChanged does this instead, so the facet is told only once.
            if (handleSelection && ShowCheckboxes)
                OnFacetViewSelectionChanged();
        }

        private void OnNodeCheckedChanged(NodeCheckedChangedEventArgs args)
        {
            var raiseMyEvent = _nodeCheckedChanged;
            raiseMyEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Subscribe to this event to receive notification when the selection changes
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            var raiseMyEvent = _selectionChanged;
            raiseMyEvent?.Invoke(this, EventArgs.Empty);
            // The OnItemChecked is used with QuickSearchFacetView to set the selections. If we don't
            //      have checkboxes showing, then this event will never fire. In this case, we want to
            //      manually fire the selection changed even similar to how QuickSearchFacetView does.
            if (!this.ShowCheckboxes)
                OnFacetViewSelectionChanged();
        }

        /// <summary>
        /// More facet stuff.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFacet Facet { get; set; }

        /// <summary>
        /// Used by facets to update the visible values.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Collections.ICollection VisibleValues
        {
            // If the collection is not a non-generic ICollection, a new list is returned each
            // time, so changes to it do not reach the filter.
            get { return filteredParents == null ? null : (filteredParents as System.Collections.ICollection) ?? filteredParents.ToList(); }
            set
            {
                // Turned off so that refiltering and sorting do not send selection changes back to
                // the facet. The finally block turns it back on even if the filter throws.
                handleSelection = false;
                try
                {
                    // A null value reaches OfType here, which throws. Any non-NumId items are
                    // dropped.
                    FilteredParents = (value as ICollection<NumId>) ??
                                      value.OfType<NumId>().ToList();
                    tree.SortBy(SORT_KEY, ListSortDirection.Ascending);
                    ScrollToTop();
                }
                finally
                {
                    handleSelection = true;
                }
            }
        }

        private bool handleSelection;
        private readonly SingleTaskExecutor<bool, IList<TraitNode>> loadNodesExecutor;
        private ICollection<object> nextSelectedItems;
        private Func<TraitNode, object> nextSelectedItemsExtractor;

        /// <summary>
        /// Used by facets to retrieve and to store the currently selected values
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Collections.ICollection SelectedValues
        {
            get => SelectedTraitIds as System.Collections.ICollection;
            // Anything that is not an ICollection<NumId> becomes null, which clears the selection.
            set => SelectedTraitIds = value as ICollection<NumId>;
        }

        /// <summary>
        /// Used by facets to retrieve or set all possible values.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Collections.IList AllFacetValues
        {
            get
            {
                return Model?.GetTerms().Values.ToList();
            }
            set
            {
            }
        }
        // This is just used to pass the selection changes from the tree up to the facet.
        protected virtual void OnFacetViewSelectionChanged()
        {
            EventHandler handler = this.facetViewSelectionChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// More standard generated stuff
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
                // The cached icon is owned by this control and disposed here. Nodes built earlier
                // still point to it.
                if (traitBrowserImage != null) traitBrowserImage.Dispose();
            }

            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private QuickSearchTreeEx tree;

        private void InitializeComponent()
        {
            this.tree = new QuickSearchTreeEx();
            this.SuspendLayout();
            // 
            // tree
            // 
            this.tree.CellStyleHandler = null;
            this.tree.CellWidgetHandler = null;
            this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tree.EnableSelectedNodeClickedEvents = false;
            this.tree.Location = new System.Drawing.Point(0, 0);
            this.tree.MaskedFieldNames = null;
            this.tree.MaskedNodeKeys = null;
            this.tree.MultiSelect = true;
            this.tree.Name = "tree";
            this.tree.PreserveNodeState = true;
            this.tree.SearchEnabled = false;
            this.tree.SearchText = "";
            this.tree.SelectOnClick = true;
            this.tree.ShowCheckboxes = false;
            this.tree.ShowColumnHeaders = false;
            this.tree.Size = new System.Drawing.Size(345, 313);
            this.tree.TabIndex = 0;
            this.tree.ToolTipFieldName = "Description";
            this.tree.NodeCheckedChanged += new System.EventHandler<TorleNex.Tree.NodeCheckedChangedEventArgs>(this.tree_NodeCheckedChanged);
            this.tree.SelectionChanged += new System.EventHandler<TorleNex.Tree.SelectedNodeEventArgs>(this.tree_SelectionChanged);
            this.tree.CustomCellImagePaint += new System.EventHandler<TorleNex.CustomCellImagePaintEventArgs>(this.tree_CustomCellImagePaint);
            this.tree.Load += new System.EventHandler(this.tree_Load);
            // 
            // TraitBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tree);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TraitBrowser";
            this.Size = new System.Drawing.Size(345, 313);
            this.ResumeLayout(false);
        }
    }
}
