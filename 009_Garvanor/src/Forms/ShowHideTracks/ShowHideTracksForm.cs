/*
 * Shows a tree of track groups for one map set or map, letting the user set each group's
 * visibility by checkbox and, when editing defaults for all maps, its display mode and collapsed
 * state. With no parent controller the map set's properties are fetched in the background and the
 * tree is built in that callback; with a controller the tree is built on Load instead. TreeData
 * holds the rows, and the collapse helpers search it by NodeId and ParentNodeId to push a clicked
 * collapsed state down to descendants and recompute it upward for ancestors. On OK, visibility
 * goes to the controller or to user settings, and changed display modes and collapsed states go to
 * user settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tree;
using TorleNex.Common;
using TorleNex.DevEx;
using LandaNor;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Elements.TrackPanels;
using Garvanor.IoC;
using Garvanor.UserSettings;

namespace Garvanor.Forms.ShowHideTracks
{
  public partial class ShowHideTracksForm : DevExpress.XtraEditors.XtraForm
  { 
    #region Private Properties
    /// <summary>
    /// Assigned only when a parent controller is passed; OK sends visibility to it only if MapId is
    /// also set.
    /// </summary>
    private readonly ITrackPanelController controller;
    /// <summary>
    /// Set once in the constructor: all maps when there is no controller, otherwise horizontal or
    /// vertical depending on horizontalView. It decides how the tree is loaded, which columns
    /// appear and which visibility lookup the check states use.
    /// </summary>
    private readonly FormApplyTo applyTo;
    /// <summary>
    /// Stays Unknown in the controller path, because only the background callback parses it.
    /// CreateColumn reads it to make the Collapsed column read-only.
    /// </summary>
    private MapType MapType;
    private readonly bool horizontalView;
    #endregion

    #region DevexpressTreeItem
    /// <summary>
    /// One tree row. The initial display mode and collapsed state are captured at construction so
    /// OK can write only edited values. The property setters raise nothing, so code that changes
    /// CollapsedState must call OnPropertyChanged itself.
    /// </summary>
    private class TreeItem : INotifyPropertyChanged
    {
      public string Name { get; set; }
      public string DisplayMode { get; set; }
      public string DisplayModeInitValue { get; private set; }
      public bool? CollapsedState { get; set; }
      public bool? CollapsedStateInitValue { get; private set; }
      public NumId? NodeId { get; set; }
      public NumId? ParentNodeId { get; set; }
      /// <summary>
      /// Labels offered in this row's display-mode combo. The list is empty when the group has no
      /// track type or its type has no display modes.
      /// </summary>
      public List<string> DisplayModeValues;
      public GroupInfo TracksInfo;

      /// <summary>
      /// Throws on a null name. The current and initial values start equal, so an untouched row
      /// writes no display mode or collapsed state on OK.
      /// </summary>
      public TreeItem([NotNull] string name, string displayMode, bool? collapsetState)
      {
        if (name == null) throw new ArgumentNullException(nameof(name));
        Name = name;
        DisplayMode = DisplayModeInitValue = displayMode;
        CollapsedState = CollapsedStateInitValue = collapsetState;
      }

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Called by the collapse propagation and link-click code after they change CollapsedState,
      /// so the tree redraws the cell.
      /// </summary>
      public virtual void OnPropertyChanged(string propertyName)
      {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
          handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    #region Public Property
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public TreeStore TreeStore { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public IDataStore DataStore { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    private NumId MapSetId { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    protected NumId? MapId { get; set; }

    public UserSettingsManager UserSettingsManager { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    private string MapSetAccession { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    private string MapAccession { get; set; }

    #endregion

    /// <summary>
    /// Groups supplied by the caller, one row each unless the track type is unsupported. When null,
    /// PopulateData builds nothing.
    /// </summary>
    private readonly IList<GroupInfo> trackIdsByName;
    /// <summary>
    /// Display-mode label used when user settings return no single display mode for the group.
    /// </summary>
    private const string DIFFERENT_DISPLAY_MODE_IDENTIFICATOR = "*";
    private const string COLLAPSED_STATE_PROPERTY_NAME = "CollapsedState";

    private enum FormApplyTo
    {
      APPLY_TO_ALL_MAPS,
      APPLY_TO_VERTICAL_CONTROLLER,
      APPLY_TO_HORIZONTAL_CONTROLLER,
    }
    /// <summary>
    /// Rebuilt by CreateRows and handed to the tree as its items. The collapse helpers scan the
    /// whole list on each call.
    /// </summary>
    private IList<TreeItem> TreeData = new List<TreeItem>();

    /// <summary>
    /// TreeStore and UserSettingsManager are not assigned in this constructor; the fetch and the
    /// row building use them, so they must be set before those run. Passing a mapId only changes
    /// the label and the title.
    /// </summary>
    public ShowHideTracksForm(NumId mapSetId, string name, [NotNull] IList<GroupInfo> trackIdsByName, NumId? mapId = null, string mapSetAccession = null, string mapAccession = null, bool horizontalView = false, ITrackPanelController parentController = null)
    {
      InitializeComponent();
      if (mapId != null)
      {
        this.labelMapOrMapSet.Text = "Map:";
        this.Text = "Show/Hide Tracks...";
      }
      MapType = MapType.Unknown;
      this.textBoxName.Text = name;
      MapSetId = mapSetId;
      MapId = mapId;
      Hades.AutoWire(this);
      this.trackIdsByName = trackIdsByName;
      // The map set's properties are fetched in the background only when the form edits defaults
      // for all maps. The result callback stores the accession, using the map set id's text when
      // the accession is empty. It falls back to Physical when the map type can't be parsed,
      // then builds the tree.
      var mapSetPropertyRetrivingService = new SingleTaskExecutor<NumId, MapSetPropertiesDb>(arg => arg.IsValid ? this.TreeStore.GetMapSetProperties(mapSetId) : new MapSetPropertiesDb(),
                                                                                             (arg, res) =>{
                                                                                                            this.MapSetAccession = res.Accession;
                                                                                                            if (string.IsNullOrEmpty(this.MapSetAccession))
                                                                                                              this.MapSetAccession = this.MapSetId.ToString();
                                                                                                            try
                                                                                                            {
                                                                                                              if (Enum.TryParse(res.MapType, out this.MapType) == false)
                                                                                                                this.MapType = MapType.Physical;
                                                                                                            }
                                                                                                            catch
                                                                                                            {
                                                                                                              this.MapType = MapType.Physical;
                                                                                                            }

                                                                                                            PopulateData();
                                                                                                          },
                                                                                             b => { this.trackSearchTree.SpinnerVisible = b; },
                                                                                             this);
      // In the controller path the accessions come from the caller and no fetch runs, so MapType
      // stays Unknown.
      if (parentController != null)
      {
        this.controller = parentController;
        this.MapSetAccession = mapSetAccession;
        this.MapAccession = mapAccession;
        this.applyTo = horizontalView ? FormApplyTo.APPLY_TO_HORIZONTAL_CONTROLLER : FormApplyTo.APPLY_TO_VERTICAL_CONTROLLER;
      }
      else
      {
        this.applyTo = FormApplyTo.APPLY_TO_ALL_MAPS;
        // Starts the fetch. An invalid id yields empty properties, which the callback turns into
        // the map set id's text as accession.
        mapSetPropertyRetrivingService.Execute(mapSetId, false);
      }
    }

    /// <summary>
    /// The all-maps path builds the tree in the fetch callback, so only the controller path builds
    /// it here.
    /// </summary>
    private void ShowHideTracksForm_Load(object sender, EventArgs e)
    {
      if (this.applyTo != FormApplyTo.APPLY_TO_ALL_MAPS)
        this.PopulateData();
    }

    /// <summary>
    /// Columns must exist before rows are assigned to the tree.
    /// </summary>
    private void PopulateData()
    {
      if (this.trackIdsByName == null)
        return;

      this.CreateColumn();
      this.trackSearchTree.SpinnerVisible = false;
      this.CreateRows(this.trackIdsByName);
    }

    /// <summary>
    /// KeyFieldName and ParentFieldName let the tree nest rows by the NodeId and ParentNodeId of
    /// each TreeItem. In controller mode only the Name column is shown, so only visibility can be
    /// edited.
    /// </summary>
    private void CreateColumn()
    {
      this.trackSearchTree.KeyFieldName = "NodeId";
      this.trackSearchTree.ParentFieldName = "ParentNodeId";

      var fields = new FieldList
                   {
                     new FieldInfo("Name", null),
                   };

      if (this.applyTo == FormApplyTo.APPLY_TO_ALL_MAPS)
      {
        fields.Add(new FieldInfo("DisplayMode", "Display Mode", typeof(string), true, null)
                   {
                     Widget = FieldInfo.WidgetType.ComboBox,
                     OptionsList = Enum.GetNames(typeof(DisplayMode)).ToList()
                   });
        // The Collapsed column can be edited for every map type except optical (MT_BIONANO) consensus maps.
        fields.Add(new FieldInfo(COLLAPSED_STATE_PROPERTY_NAME, "Collapsed", typeof(bool), this.MapType != MapType.MT_BIONANO, null)
                   {
                     Widget = FieldInfo.WidgetType.Checkbox,
                   });
      }
      this.trackSearchTree.Fields = fields;
      
      this.trackSearchTree.CellWidgetHandler = this.fieldChooserEx_CellWidget;
      this.trackSearchTree.CellLinkClicked += this.trackSearchTree_LinkClicked;
    }

    /// <summary>
    /// Does nothing while the form is not visible. For each group it records default visibility
    /// when IsShownFirst has a value and skips unsupported track types. It then picks a
    /// display-mode label and collapsed state from user settings.
    /// </summary>
    private void CreateRows(IEnumerable<GroupInfo> results)
    {
      if (this.Visible == false)
        return;
      
      this.TreeData.Clear();

      foreach (var result in results)
      {
        if (result.IsShownFirst != null)
          this.UserSettingsManager.AddDefaultDbVisibility(this.MapSetAccession, result.Name, result.IsShownFirst.Value);

        var lstDisplayModesLabels = new List<string>();

        // Becomes false only once at least one label has been added, which keeps the index 0
        // lookup below in range.
        var isDisplayModeNone = true;
        if (result.TrackType != null)
        {
          if (NorveRel.CommonModels.Maps.UnsupportedTrackTypes.Contains(result.TrackType.Value))
            continue;
          var displayModes = TrackLoadUtils.GetDisplayModesForTrackType(result.TrackType.Value);
          if (displayModes != null)
          {
            foreach (var mode in displayModes)
            {
              lstDisplayModesLabels.Add(DisplayModeUtils.GetLabel(mode));
              isDisplayModeNone = false;
            }
          }
        }
        
        // Examples: settings return null, so the label is "*". With options "A" and "B" and a
        // stored label "C", the label falls back to "A". With no options, the label is blank.
        var displayMode = UserSettingsManager.GetDisplayModeForAllMaps(this.MapSetAccession, result.Name, true);

        var displayModeLabel = displayMode == null ? DIFFERENT_DISPLAY_MODE_IDENTIFICATOR : DisplayModeUtils.GetLabel(displayMode.Value);
        if (isDisplayModeNone)
        {
          displayModeLabel = "";
        }
        else if (displayModeLabel != DIFFERENT_DISPLAY_MODE_IDENTIFICATOR)
        {
          if (lstDisplayModesLabels.Find(value => value == displayModeLabel) == null)
            displayModeLabel = lstDisplayModesLabels[0];
        }
        
        // May be null; TreeItem keeps it as both its current and initial value.
        var collapsedState = UserSettingsManager.GetCollapsedStateForAllMaps(this.MapSetAccession, result.Name);
        var item = new TreeItem(result.Name, displayModeLabel, collapsedState);
        item.DisplayModeValues = lstDisplayModesLabels;
        item.TracksInfo = result;
        if (isDisplayModeNone)
          item.DisplayMode = "";
        item.TracksInfo = result;
        item.NodeId = result.NodeId;
        item.ParentNodeId = result.ParentNodeId;
        this.TreeData.Add(item);
      }

      // Runs only after every row exists, because a child can come after its parent in the input.
      // Each parent then gets the shared collapsed state of its children, or null when they
      // differ.
      foreach (var item in this.TreeData)
      {
        this.RefreshCollapsedStateForParent(item.ParentNodeId, COLLAPSED_STATE_PROPERTY_NAME);
      }
      this.trackSearchTree.Items = this.TreeData;

      // Gives each row its check state from saved visibility. Rows that are not TreeItems, rows
      // without track-map pairs and rows whose visibility is unknown get Indeterminate. All-maps
      // mode reads visibility across maps; otherwise it reads this map's visibility for the
      // vertical or horizontal view.
      this.trackSearchTree.SetNodesCheckedFromChildren(obj =>
                                                      {
                                                        var item = obj as TreeItem;
                                                        if (item == null)
                                                          return CheckState.Indeterminate;

                                                        if ((item.TracksInfo == null)
                                                            || (item.TracksInfo.TrackMapPairs == null)
                                                            || (item.TracksInfo.TrackMapPairs.Count == 0))
                                                          return CheckState.Indeterminate;
                                                        
                                                        var visible = this.applyTo == FormApplyTo.APPLY_TO_ALL_MAPS
                                                                        ? this.UserSettingsManager.GetTrackVisibilityForAllMaps(this.MapSetAccession, item.Name)
                                                                        : this.UserSettingsManager.IsTrackVisible(this.MapSetAccession, this.MapAccession, item.Name, this.applyTo == FormApplyTo.APPLY_TO_VERTICAL_CONTROLLER);
                                                        if (visible == null)
                                                          return CheckState.Indeterminate;
                                                        if (visible != true)
                                                          return CheckState.Unchecked;

                                                        return CheckState.Checked;
                                                      });
    }

    #region Button Click
    /// <summary>
    /// The designer gives this button DialogResult OK, and Cancel runs no saving code.
    /// Indeterminate rows keep their visibility. A "*" or blank label that was not edited still
    /// equals its initial value, so it is not written.
    /// </summary>
    private void buttonOK_Click(object sender, EventArgs e)
    {
      var checkState = this.trackSearchTree.GetNodeCheckStates<TreeItem>();

      foreach (var row in checkState)
      {
        var tracks = row.Item.TracksInfo;
        if (row.CheckState != CheckState.Indeterminate)
        {
          var visible = row.CheckState == CheckState.Checked;

          // Both a map id and a controller are needed to change the open panel; otherwise the
          // choice is saved as the map set's default.
          if ((this.MapId != null) && (this.controller != null))
            this.controller.SetTrackVisible(tracks.Name, visible);
          else
            this.UserSettingsManager.SetDefaultVisibility(MapSetAccession, tracks.Name, visible);
        }

        if (row.Item.DisplayMode != row.Item.DisplayModeInitValue)
        {
          var displayMode = DisplayModeUtils.GetFromLabel(row.Item.DisplayMode);
          this.UserSettingsManager.SetDefaultDisplayMode(MapSetAccession, tracks.Name, displayMode);
        }
        // A null state means the row's children differ, so nothing is saved for that row.
        if (row.Item.CollapsedState != null)
        {
          if (row.Item.CollapsedState != row.Item.CollapsedStateInitValue)
            this.UserSettingsManager.SetDefaultCollapsedState(MapSetAccession, tracks.Name, row.Item.CollapsedState.Value);
        }
      }
    }
    #endregion

    /// <summary>
    /// Shows Collapsed cells as checkboxes. For the focused cell it supplies a copy of that row's
    /// own labels, so the combo lists only the modes its track type supports.
    /// </summary>
    private void fieldChooserEx_CellWidget(ICellWidgetEventArgs widget)
    {
      if (widget.FieldName == COLLAPSED_STATE_PROPERTY_NAME)
        widget.Widget = FieldInfo.WidgetType.Checkbox;

      if (widget.IsFocused == false)
        return;

      var item = widget.Item as TreeItem;
      if (item?.DisplayModeValues != null)
        widget.ValueList = item.DisplayModeValues.ToList();
    }
    
    /// <summary>
    /// Copies the row's collapsed state to every descendant, depth first, notifying each one. Each
    /// level scans all of TreeData to find direct children. A row without a NodeId has no children
    /// to update.
    /// </summary>
    private void SetCollapsedStateForChildren(TreeItem row, string propertyName)
    {
      if (row.NodeId == null)
        return;

      var currentNodeId = row.NodeId.Value;
      foreach (var node in this.TreeData)
      {
        if (node.ParentNodeId != null)
        {
          if (node.ParentNodeId.Value.Value == currentNodeId.Value)
          {
            node.CollapsedState = row.CollapsedState;
            node.OnPropertyChanged(propertyName);
            this.SetCollapsedStateForChildren(node, propertyName);
          }
        }
      }
    }

    /// <summary>
    /// Returns the collapsed state shared by all direct children of the node. Examples: true, true
    /// gives true; true, false gives null; a null first child gives null; no children gives null.
    /// </summary>
    private bool? CollectCollapsedStateForParent(NumId numId)
    {
      bool? result = null;
      var initNode = true;
      foreach (var node in this.TreeData)
      {
        if (node.ParentNodeId != null)
        {
          if (node.ParentNodeId.Value.Value == numId.Value)
          {
            if (initNode)
            {
              if (node.CollapsedState == null)
                return null;

              result = node.CollapsedState;
              initNode = false;
            }
            else
            {
              if (result != node.CollapsedState)
                return null;
            }
          }
        }
      }
      return result;
    }
    
    /// <summary>
    /// Finds the row with the given id and sets its collapsed state from its children. If that
    /// changes the row, it repeats for the row's parent, so the walk up stops at the first
    /// unchanged ancestor or at a missing id.
    /// </summary>
    private void RefreshCollapsedStateForParent(NumId? numId, string propertyName)
    {
      if (numId == null)
        return;

      TreeItem row = null;
      foreach (var node in this.TreeData)
      {
        if (node.NodeId != null)
        {
          if (node.NodeId.Value.Value == numId.Value.Value)
          {
            row = node;
            break;
          }
        }
      }

      if (row == null)
        return;

      var collapsedState = CollectCollapsedStateForParent(numId.Value);
      if (collapsedState != row.CollapsedState)
      {
        row.CollapsedState = collapsedState;
        row.OnPropertyChanged(propertyName);
        this.RefreshCollapsedStateForParent(row.ParentNodeId, propertyName);
      }
    }

    /// <summary>
    /// A click cycles the state from null to true, and after that between true and false.
    /// Descendants take the new value, then ancestors are recomputed from the clicked row and its
    /// siblings.
    /// </summary>
    private void trackSearchTree_LinkClicked(object sender, CellLinkClickedEventArgs args)
    {
      var row = args.RowItem as TreeItem;
      if (row != null)
      {
        if (args.Field.PropertyName == COLLAPSED_STATE_PROPERTY_NAME)
        {
          if (row.CollapsedState == null)
            row.CollapsedState = true;
          else
            row.CollapsedState = (row.CollapsedState == null) ? null : !row.CollapsedState;

          row.OnPropertyChanged(args.Field.PropertyName);

          this.SetCollapsedStateForChildren(row, args.Field.PropertyName);
          this.RefreshCollapsedStateForParent(row.ParentNodeId, args.Field.PropertyName);
        }
      }
    }
  }
}
