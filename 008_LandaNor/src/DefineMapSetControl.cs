/*
 * Lets the user either pick an existing map set node from a tree or stage a new map set under a
 * chosen parent node, and tells the host through Ready whether the current choice is complete.
 * Model must be set before PopulateAsync, because the background worker loads the tree hierarchy
 * from it while the organism picker fills in parallel. Clicking a node sets ParentNode; Preview
 * adds an unsaved node with a negative id to the tree's item list, and Undo removes it. Nearly
 * every state change calls CheckReady, which evaluates IsReady and raises Ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using DevExpress.XtraEditors;
using System.ComponentModel;
using NorveRel.CommonModels;
using NorveRel;
using Qualara.Db;
using Qualara.Collections.Generic;
using TorleNex.Tree;
using TorleNex.DevEx;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;

namespace LandaNor {
  public partial class DefineMapSetControl : XtraUserControl {
    /// <summary>
    /// Staged preview node; it is non-null between Preview and Undo, and while it is set, tree
    /// clicks no longer change ParentNode.
    /// </summary>
    MapSetTreeNode addedNode = null;   // Newly added node
    public MapSetTreeNode ParentNode;  // Selected node
    /// <summary>
    /// Last node clicked while a preview existed; Undo makes it the new ParentNode.
    /// </summary>
    MapSetTreeNode lastNode = null;    // Previous selected node
    public NorveRel.Tree.IMapSetTreeModel Model;
    /// <summary>
    /// Predecremented for each preview, so preview ids run -2, -3 and so on, and stay negative.
    /// </summary>
    int nodeId = -1;
    bool reactToErrors;
    readonly Font nodeFont = new Font("Arial", 8, FontStyle.Regular);
    readonly Font nodeFontMapSet = new Font("Arial", 8, FontStyle.Bold);

    /// <summary>
    /// Stays 0 when the version box is empty or not an integer; IsReady needs it above 0 for
    /// sequence map sets.
    /// </summary>
    public int GenomeVersion;
    string connectionString;
    /// <summary>
    /// When false, no genome version is needed and organism readiness leaves the version button
    /// alone.
    /// </summary>
    public bool IsSequenceMapSet = true;
    public event EventHandler<BoolEventArgs> Ready;

    public DefineMapSetControl() {
      InitializeComponent();
      // Set after InitializeComponent, because the designer code sets this handler to null.
      this.mapSetTree.CellStyleHandler = ChangeNodeFont;
      reactToErrors = true;
    }

    /// <summary>
    /// The tree loads on a worker thread and is bound in the completion handler; the organism
    /// control populates at the same time.
    /// </summary>
    public void PopulateAsync(string connectString, string suggestedMapSetName) {
      this.textBoxMapSetDisplayName.Text = suggestedMapSetName;
      this.connectionString = connectString;
      BackgroundWorker bw = new BackgroundWorker();
      bw.DoWork += new DoWorkEventHandler(PopulateMapSet_work);
      bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PopulateMapSet_complete);
      bw.RunWorkerAsync();
      organismExControl1.PopulateAsync(connectionString);

      reactToErrors = true;
    }
    /// <summary>
    /// Forces existing-map-set mode; the radios' CheckedChanged handlers then disable the
    /// new-map-set group.
    /// </summary>
    public void DisableNew() {
      radioExistingMapSet.Checked = true;
      radioNewMapSet.Checked = false;
      radioNewMapSet.Enabled = false;
    }

    /// <summary>
    /// In new mode this returns the preview node, which is null until Preview is pressed.
    /// </summary>
    public MapSetTreeNode GetSelectedNode() {
      if (radioExistingMapSet.Checked) {
        return ParentNode;
      } else {
        return addedNode;
      }
    }

    public bool IsNewMapSet() {
      return radioNewMapSet.Checked;
    }

    public void EnableGenomeVersion(bool value) {
      this.textBoxChromVersion.Enabled = value;
      this.buttonVersion.Enabled = value;
    }

    /// <summary>
    /// Runs on the worker thread; the ObservableList lets Preview and Undo add and remove the
    /// staged node in the tree's own items.
    /// </summary>
    void PopulateMapSet_work(object sender, DoWorkEventArgs e) {
      e.Result = new ObservableList<MapSetTreeNode>(Model.GetTreeHierarchy(false));
    }

    void PopulateMapSet_complete(object sender, RunWorkerCompletedEventArgs e) {
      // Columns are set up before the error check, so a failed load leaves a configured but empty
      // tree.
      this.mapSetTree.DataSource.ItemType = typeof(MapSetTreeNode);
      this.mapSetTree.Fields = new FieldList {
        new FieldInfo("DisplayName", "Map Set", typeof(string), true, null),
        new FieldInfo("Description", "Description", typeof(string), false, null),
      };
      this.mapSetTree.ToolTipFieldName = "Description";
      if (e.Error != null) {
        MessageBox.Show(e.Error.Message);
        return;
      }
      this.mapSetTree.Items = e.Result;
    }

    void mapSetTree_SelectionChanged(object sender, SelectedNodeEventArgs e) {
      var selectedItems = mapSetTree.GetSelectedItems<MapSetTreeNode>();
      if (selectedItems.Count > 0) {
        // While a preview node exists, clicks only record lastNode; the parent stays fixed so the
        // preview keeps a valid ParentId. A click on the preview node records nothing, as Undo
        // removes that node.
        if (addedNode == null) {
          ParentNode = selectedItems[0];
          this.textBoxParentNode.Text = ParentNode.DisplayName;
        } else if (selectedItems[0] != addedNode) {
          lastNode = selectedItems[0];
        }
      }
      CheckReady();
    }

    /// <summary>
    /// Writes a real node through Model: option 0 adds a root node, and any other option adds under
    /// the first selected tree item, or adds nothing if no item is selected. FlushCache comes
    /// before the reload so the new node appears.
    /// </summary>
    void buttonAddNode_Click(object sender, EventArgs e) {
      var frm = new AddNewNodeForm(this.ParentNode?.DisplayName);
      if (frm.ShowDialog(this) != DialogResult.OK)
        return;

      string parentDisplayName = null;
      if (frm.RadioGroup.SelectedIndex == 0) {
        Model.AddNewNode(null, frm.NodeName);
      } else {
        var selectedItems = mapSetTree.GetSelectedItems<MapSetTreeNode>();
        if (selectedItems.Count > 0) {
          Model.AddNewNode(selectedItems[0].NodeId, frm.NodeName);
          parentDisplayName = selectedItems[0].DisplayName;
        }
      }
      Model.FlushCache();
      this.mapSetTree.Items = new ObservableList<MapSetTreeNode>(Model.GetTreeHierarchy(false));
      if (parentDisplayName != null) {
        mapSetTree.SetExpandedNodesByField("DisplayName", true, parentDisplayName);
      }
    }

    /// <summary>
    /// Existing mode needs a clicked node that carries a MapSet. New mode needs a preview node, an
    /// organism and, for sequence map sets, a version above 0; for example, version text "0" keeps
    /// it false.
    /// </summary>
    bool IsReady() {
      if (radioExistingMapSet.Checked) {
        return (ParentNode != null) && (ParentNode.MapSet != null);
      } else {
        return (addedNode != null) && (IsSequenceMapSet == false || GenomeVersion > 0) && (organismExControl1.SelectedOrganism != null);
      }
    }

    void CheckReady() {
      if (Ready != null) {
        Ready(this, new BoolEventArgs(IsReady()));
      }
    }

    /// <summary>
    /// Checks the trimmed name and description, then rejects a name already used by a sibling. That
    /// match is exact and case-sensitive, on items whose ParentId equals ParentNode.NodeId. Only
    /// then is the preview node staged.
    /// </summary>
    void buttonAdd_Click(object sender, EventArgs e) {
      if (this.ParentNode != null) {
        string newMapSetname = this.textBoxMapSetDisplayName.Text.Trim();
        if (newMapSetname.Length == 0) {
          MessageBox.Show("Map set name cannot be empty");
          return;
        }
        string newMapSetDescription = textDescription.Text.Trim();
        if (newMapSetDescription.Length == 0) {
          MessageBox.Show("Map set description cannot be empty");
          return;
        }
        IList<MapSetTreeNode> itemsList = mapSetTree.Items as IList<MapSetTreeNode>;
        if (itemsList != null) {
          bool nodeNameFound = itemsList.Where(n => n.ParentId == this.ParentNode.NodeId && n.DisplayName == newMapSetname).Any();
          if (nodeNameFound) {
            MessageBox.Show("Node with name " + newMapSetname + " already exists under selected parent");
            return;
          }
          // Locked so the staged node keeps matching the text; Undo unlocks them.
          this.textBoxMapSetDisplayName.Enabled = false;
          this.textDescription.Enabled = false;
          addedNode = new MapSetTreeNode(new NumId(--nodeId), newMapSetname, new MapSetTreeItem()) {
            ParentId = this.ParentNode.NodeId,
            Description = newMapSetDescription
          };
          itemsList.Add(addedNode);
          CheckReady();
          mapSetTree.SetExpandedNodesByField("DisplayName", true, this.ParentNode.DisplayName);
        }
        // Preview and Undo take turns: only one of the two buttons is enabled at a time.
        this.buttonAdd.Enabled = false;
        this.buttonUndo.Enabled = true;
        return;
      } else {
        MessageBox.Show("Select parent node first");
      }
    }

    void buttonUndo_Click(object sender, EventArgs e) {
      this.buttonAdd.Enabled = true;
      this.buttonUndo.Enabled = false;
      this.textBoxMapSetDisplayName.Enabled = true;
      this.textDescription.Enabled = true;
      if (this.mapSetTree.Items is ObservableList<MapSetTreeNode> fromList) {
        fromList.Remove(addedNode);
      }
      addedNode = null;
      mapSetTree.ClearSelection();

      ParentNode = lastNode;
      lastNode = null;
      this.textBoxParentNode.Text = ParentNode != null ? ParentNode.DisplayName : "<none>";
      CheckReady();
    }

    /// <summary>
    /// Each edit resets GenomeVersion first: "12" gives 12, empty gives 0 with no message, and "1a"
    /// gives 0 plus a message when reactToErrors is set.
    /// </summary>
    void textBoxChromVersion_EditValueChanged(object sender, EventArgs e) {
      string newValue = this.textBoxChromVersion.Text.Trim();
      this.GenomeVersion = 0;
      if (newValue.Length > 0) {
        if (!Int32.TryParse(newValue, out this.GenomeVersion)) {
          if (reactToErrors) {
            MessageBox.Show("Genome Version Number should be numeric");
          }
        }
      }
      CheckReady();
    }

    /// <summary>
    /// The preview node is drawn in blue; nodes that carry a MapSet are drawn bold and the rest
    /// regular.
    /// </summary>
    void ChangeNodeFont(ICellStyleEventArgs nodeStyle) {
      if (nodeStyle.Item == addedNode) {
        nodeStyle.ForeColor = Color.Blue;
      }
      if (nodeStyle.Item is MapSetTreeNode msNode) {
        if (msNode.MapSet != null) {
          nodeStyle.Font = nodeFontMapSet;
        } else {
          nodeStyle.Font = nodeFont;
        }
      }
    }

    /// <summary>
    /// For sequence map sets, the version button is enabled only while the organism control reports
    /// it is ready.
    /// </summary>
    void organismExControl1_Ready(object sender, BoolEventArgs e) {
      CheckReady();
      if (IsSequenceMapSet) {
        this.buttonVersion.Enabled = e.Value;
      }
    }

    /// <summary>
    /// max(...)+1 is null when the organism has no map_set rows, so the box shows "1". Setting Text
    /// raises EditValueChanged, which updates GenomeVersion.
    /// </summary>
    void buttonVersion_Click(object sender, EventArgs e) {
      if (organismExControl1.SelectedOrganism != null) {
        using (QualaraDb db = new QualaraDb(connectionString, false)) {
          using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, @"select max(chrom_version)+1 from map_set
                     where organism_id=:orgId",
                     "orgId", organismExControl1.SelectedOrganism.OrganismId)) {
            if (rs.NextRow()) {
              int? maxVal = rs.GetInt32Nullable(0);
              if (maxVal != null) {
                this.textBoxChromVersion.Text = maxVal.ToString();
              } else {
                this.textBoxChromVersion.Text = "1";
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true when no Physical map set exists with this organism and version, or when the
    /// user answers Yes; it reads SelectedOrganism directly, so an organism must be chosen.
    /// </summary>
    public bool CheckGenomeVersion() {
      using (QualaraDb db = new QualaraDb(connectionString, false)) {
        using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, @"select 1 from map_set where map_type='Physical' and organism_id=:orgId and chrom_version=:chromVer",
            "orgId", organismExControl1.SelectedOrganism.OrganismId,
            "chromVer", this.GenomeVersion)) {
          if (rs.NextRow()) {
            if (MessageBox.Show("Version " + this.GenomeVersion.ToString() + " of " + organismExControl1.SelectedOrganism.Name +
                          " already exists. Do you still want to create another map set with the same version?", "Version exists",
                          MessageBoxButtons.YesNo) != DialogResult.Yes) {
              return false;
            }
          }
          return true;
        }
      }
    }

    /// <summary>
    /// In existing mode this loads the selected map set's organism from the database; it returns
    /// null when there is no node or no organism is found.
    /// </summary>
    public OrganismLookupItem GetOrganism() {
      if (IsNewMapSet()) {
        return organismExControl1.SelectedOrganism;
      } else {
        MapSetTreeNode node = GetSelectedNode();
        if (node != null) {
          using (QualaraDb db = new QualaraDb(connectionString, false)) {
            EvvoLia.Organism org = OrganismDao.GetOrganism(db, node.MapSet.Organism);
            if (org != null) {
              return new OrganismLookupItem {
                CommonName = org.CommonName,
                Name = org.Name,
                OrganismId = org.Id,
                TaxNum = new NumId(org.TaxonomyId)
              };
            }
          }
        }
      }
      return null;
    }

    private void textBoxMapSetDisplayName_EditValueChanged(object sender, EventArgs e) {
      CheckReady();
    }

    /// <summary>
    /// Both radio handlers enable the group only in new mode; one switch fires both handlers, so
    /// CheckReady runs twice.
    /// </summary>
    private void radioExistingMapSet_CheckedChanged(object sender, EventArgs e) {
      groupNewMapSet.Enabled = radioNewMapSet.Checked;
      CheckReady();
    }

    private void radioNewMapSet_CheckedChanged(object sender, EventArgs e) {
      groupNewMapSet.Enabled = radioNewMapSet.Checked;
      CheckReady();
    }

    /// <summary>
    /// Sends the first Ready state once the control has loaded.
    /// </summary>
    private void DefineMapSetControl_Load(object sender, EventArgs e) {
      CheckReady();
    }
  }
}
