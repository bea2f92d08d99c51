/*
 * Shows export columns as a checkable tree and keeps two pieces of state in step: the working list
 * of selected columns and a snapshot of the field infos the tree was last built from. Field lists
 * given before Load are held, then applied once the Load handler has set up the tree's fields and
 * key names. UpdateColumnFields rebuilds the tree only when membership, masking or captions differ
 * from the snapshot, and UpdateColumnField routes a single edited field through that same path.
 * Ticking nodes adds or removes columns, flips the matching Selected flags and raises
 * SelectedColumnsChanged. The parameter button on a column opens an edit dialog and, when the
 * parameters change, updates the snapshot and raises ColumnParametersChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.Export;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.Tree;
using DevExpress.XtraEditors;
using LandaNor.ExportEngine.UI.Forms;

namespace LandaNor.ExportEngine.UI.Controls
{
  [Description("Displays a list of columns in a tree allowing the user to select which ones to be included in an export.")]
  public class ExportColumnChooserControl : XtraUserControl
  {
    /// <summary>
    /// Working selection, matched by column equality through Contains, Remove and IndexOf; the
    /// SelectedColumns getter hands out clones of it.
    /// </summary>
    private readonly IList<IExportDataColumn> selectedColumns;
    /// <summary>
    /// Checked first in tree_NodeCheckedChanged; while false, tree check events leave the selection
    /// and snapshot untouched.
    /// </summary>
    private bool handleSelectionChangedEvent = true;
    private bool isExportingToFile;
    /// <summary>
    /// Set by the Load handler; until then UpdateColumnFields only stores its argument in
    /// columnFieldsOnLoad.
    /// </summary>
    private bool isLoaded;
    /// <summary>
    /// Only the most recent list passed before Load is kept, and it is applied once when Load runs.
    /// </summary>
    private IList<ExportColumnFieldInfo> columnFieldsOnLoad;
    /// <summary>
    /// Clones of the last applied field list; FieldsChanged compares against it, and check handlers
    /// swap in InvertSelected copies so its Selected flags follow the tree.
    /// </summary>
    private readonly IList<ExportColumnFieldInfo> currentFieldInfos;
    private System.ComponentModel.IContainer components;
    private QuickSearchTreeEx tree;
    private TransparentSpinnerControl spinner;

    /// <summary>
    /// Handles the columns parameters changed event.
    /// </summary>
    [Description("Handles the columns parameters changed event.")]
    public event EventHandler<ExportDataColumnEventArgs> ColumnParametersChanged;

    /// <summary>
    /// Handles the columns changed event.
    /// </summary>
    [Description("Handles the columns changed event.")]
    public event EventHandler<EventArgs> SelectedColumnsChanged;

    /// <summary>
    /// Creates the proper control to manipulate the column's parameters.
    /// </summary>
    [Description("Creates the proper control to manipulate the column's parameters.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public IExportUiFactory ExportUiFactory { get; set; }

    /// <summary>
    /// Whether or not the control is busy.
    /// </summary>
    [DefaultValue(false)]
    [Description("Whether or not the control is busy.")]
    public bool IsBusy
    {
      // Busy state is simply the spinner's visibility, with no separate flag.
      get => this.spinner.Visible;
      set => this.spinner.Visible = value;
    }

    /// <summary>
    /// The selected columns.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("The selected columns.")]
    public IList<IExportDataColumn> SelectedColumns
    {
      // Returns clones, so callers can edit the result without changing this control's selection.
      get => this.selectedColumns.Select(c => c.Clone() as IExportDataColumn).ToList();
    }

    /// <summary>
    /// Whether or not an export to file task is executing.
    /// </summary>
    [Description("Whether or not an export to file task is executing.")]
    public bool IsExportingToFile
    {
      get => this.isExportingToFile;
      set
      {
        // Assigning the current value returns early, so IsExportingToFileChanged runs only on a
        // real change.
        if (this.isExportingToFile == value)
          return;
        this.isExportingToFile = value;
        this.IsExportingToFileChanged();
      }
    }

    /// <summary>
    /// A grouping-node check never adds or removes this column, so it keeps whatever selection
    /// state it already has.
    /// </summary>
    public IExportDataColumn PrimaryKeyColumn { get; set; }

    public ExportColumnChooserControl()
    {
      this.InitializeComponent();
      this.spinner.AutoCenter = true;
      this.selectedColumns = new List<IExportDataColumn>();
      this.currentFieldInfos = new List<ExportColumnFieldInfo>();
      // The tree builds ExportDataColumnNode items, which the event handlers cast back to reach
      // NodeId and Column.
      this.tree.DataSource.ItemType = typeof (ExportDataColumnNode);
    }

    public void UpdateColumnFields(IList<ExportColumnFieldInfo> columnFields)
    {
      if (!this.isLoaded)
      {
        this.columnFieldsOnLoad = columnFields;
      }
      else
      {
        // A list that differs only in Selected flags passes this check, so the tree and the
        // selection are left as they are.
        if (!this.FieldsChanged(columnFields))
          return;
        List<ExportDataColumnNode> nodeItems = new List<ExportDataColumnNode>();
        List<ItemState<int>> nodeStates = new List<ItemState<int>>();
        List<int> maskedFields = new List<int>();
        // The factory turns the columns into nodes; a node with no Column is a grouping node and
        // always starts unchecked.
        foreach (ExportDataColumnNode exportDataColumnNode in this.ExportUiFactory.BuildExportColumnTree(columnFields.Select(c => c.Column)))
        {
          if (exportDataColumnNode.Column == null)
          {
            nodeStates.Add(new ItemState<int>(exportDataColumnNode.NodeId, CheckState.Unchecked));
            nodeItems.Add(exportDataColumnNode);
          }
          else
          {
            // The matching field info, found by column equality, supplies the caption and masked
            // flag instead of the node.
            ExportColumnFieldInfo exportColumnFieldInfo = columnFields.FirstOrDefault(c => c.Column.Equals(exportDataColumnNode.Column));
            exportDataColumnNode.Caption = exportColumnFieldInfo.Caption;
            if (exportColumnFieldInfo.Masked)
              maskedFields.Add(exportDataColumnNode.NodeId);
            CheckState newCheckedValue;
            // The Selected flag sets both the check state and membership in selectedColumns; the
            // Contains guards keep duplicates out.
            if (exportColumnFieldInfo.Selected)
            {
              if (!this.selectedColumns.Contains(exportColumnFieldInfo.Column))
                this.selectedColumns.Add(exportColumnFieldInfo.Column);
              newCheckedValue = CheckState.Checked;
            }
            else
            {
              if (this.selectedColumns.Contains(exportColumnFieldInfo.Column))
                this.selectedColumns.Remove(exportColumnFieldInfo.Column);
              newCheckedValue = CheckState.Unchecked;
            }
            nodeItems.Add(exportDataColumnNode);
            nodeStates.Add(new ItemState<int>(exportDataColumnNode.NodeId, newCheckedValue));
          }
        }
        // Items go in before check states and masked keys, because both of those address nodes by
        // NodeId.
        this.tree.Items = nodeItems;
        this.tree.SetNodesCheckedByKey<int>(nodeStates);
        this.tree.MaskedNodeKeys = maskedFields;
        this.tree.ExpandAll();
        this.currentFieldInfos.Clear();
        // The snapshot holds clones, so later edits to the caller's objects do not affect what
        // FieldsChanged compares against.
        this.currentFieldInfos.AddRange(columnFields.Select(cf => cf.Clone() as ExportColumnFieldInfo));
      }
    }

    /// <summary>
    /// Finds the field by column, then returns when the column is not in the snapshot or its mask
    /// and caption match. Otherwise it swaps the field into a cloned copy of the snapshot. Because
    /// that copy keeps the same columns but differs in mask or caption, FieldsChanged reports true
    /// and the tree is rebuilt.
    /// </summary>
    public void UpdateColumnField(ExportColumnFieldInfo field)
    {
      int index = this.currentFieldInfos.IndexOf(f => f.Column.Equals(field.Column));
      if (index < 0)
        return;
      if (!this.FieldChanged(index, field))
        return;
      List<ExportColumnFieldInfo> list = this.currentFieldInfos.Select(f => f.Clone() as ExportColumnFieldInfo).ToList();
      list[index] = field;
      this.UpdateColumnFields(list);
    }

    /// <summary>
    /// Makes two passes. First, every snapshot column must still be present with the same Masked
    /// and Caption. Second, every new column must already be in the snapshot. For example, with a
    /// snapshot {A, B} and new fields {A, B, C}, the first pass finds nothing and the second
    /// returns true on C. Order and Selected flags are not compared.
    /// </summary>
    private bool FieldsChanged(IList<ExportColumnFieldInfo> newFields)
    {
      for (int index = 0; index < this.currentFieldInfos.Count; ++index)
      {
        ExportColumnFieldInfo existingField = this.currentFieldInfos[index];
        int newIndex = newFields.IndexOf(f => f.Column.Equals(existingField.Column));
        if (newIndex == -1)
          return true;
        ExportColumnFieldInfo newField = newFields[newIndex];
        if (existingField.Masked != newField.Masked)
          return true;
        if (!existingField.Caption.Equals(newField.Caption))
          return true;
      }
      foreach (ExportColumnFieldInfo newField in newFields)
      {
        if (this.currentFieldInfos.IndexOf(f => f.Column.Equals(newField.Column)) < 0)
          return true;
      }
      return false;
    }

    private bool FieldChanged(int index, ExportColumnFieldInfo field)
    {
      ExportColumnFieldInfo currentFieldInfo = this.currentFieldInfos[index];
      // Only the mask and caption at the given index are compared.
      return currentFieldInfo.Masked != field.Masked || !currentFieldInfo.Caption.Equals(field.Caption);
    }

    public void EnableDisableControls(bool enabled)
    {
      // While an export to file runs, the tree stays disabled even when the caller passes true.
      enabled &= !this.isExportingToFile;
      this.tree.Enabled = enabled;
    }

    private void IsExportingToFileChanged()
    {
      this.EnableDisableControls(!this.isExportingToFile);
    }

    private void tree_NodeCheckedChanged(object sender, NodeCheckedChangedEventArgs e)
    {
      if (!this.handleSelectionChangedEvent)
        return;
      if (!(e.NodeItem is ExportDataColumnNode exportDataColumnNode))
        return;
      // Ticking a grouping node applies the new state to each direct child column that holds a
      // column, but the hidden primary key, which stays selected; each change also flips that
      // field info's Selected flag so the snapshot matches the selection.
      if (exportDataColumnNode.Column == null)
      {
        foreach (object childNode in this.tree.GetChildNodes(exportDataColumnNode.NodeId))
        {
          ExportDataColumnNode childColumnNode = childNode as ExportDataColumnNode;
          // Child nodes without a column are skipped rather than descended into.
          if (childColumnNode?.Column != null && !Equals(childColumnNode.Column, this.PrimaryKeyColumn))
          {
            if (e.NewCheckedValue)
            {
              if (!this.selectedColumns.Contains(childColumnNode.Column))
              {
                this.selectedColumns.Add(childColumnNode.Column);
                int index = this.currentFieldInfos.IndexOf(c => c.Column.Equals(childColumnNode.Column));
                // InvertSelected flips the flag rather than setting it, so it stays correct only
                // because it runs inside the Contains guard, where the selection really changes.
                this.currentFieldInfos[index] = this.currentFieldInfos[index].InvertSelected();
              }
            }
            else if (this.selectedColumns.Contains(childColumnNode.Column))
            {
              this.selectedColumns.Remove(childColumnNode.Column);
              int index = this.currentFieldInfos.IndexOf(c => c.Column.Equals(childColumnNode.Column));
              this.currentFieldInfos[index] = this.currentFieldInfos[index].InvertSelected();
            }
          }
        }
      }
      else if (e.NewCheckedValue)
      {
        if (!this.selectedColumns.Contains(exportDataColumnNode.Column))
        {
          this.selectedColumns.Add(exportDataColumnNode.Column);
          int index = this.currentFieldInfos.IndexOf(c => c.Column.Equals(exportDataColumnNode.Column));
          this.currentFieldInfos[index] = this.currentFieldInfos[index].InvertSelected();
        }
      }
      else if (this.selectedColumns.Contains(exportDataColumnNode.Column))
      {
        this.selectedColumns.Remove(exportDataColumnNode.Column);
        int index = this.currentFieldInfos.IndexOf(c => c.Column.Equals(exportDataColumnNode.Column));
        this.currentFieldInfos[index] = this.currentFieldInfos[index].InvertSelected();
      }
      // Raised after every handled check on an ExportDataColumnNode, even when the selection ended
      // up unchanged.
      this.OnSelectedColumnsChanged();
    }

    /// <summary>
    /// Only rows whose column supports parameters get a button widget; grouping rows and other
    /// columns keep the default cell.
    /// </summary>
    private static void tree_CellWidgetHandler(ICellWidgetEventArgs widget)
    {
      IExportDataColumn exportDataColumn = (widget.Item as ExportDataColumnNode)?.Column;
      if (exportDataColumn == null || !exportDataColumn.SupportsParameters)
        return;
      widget.Widget = FieldInfo.WidgetType.Button;
    }

    private void tree_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
    {
      ExportDataColumnNode rowItem = e.RowItem as ExportDataColumnNode;
      // The old parameters are captured before the dialog, so a cancel or an unchanged value
      // returns without raising anything.
      object parameters = rowItem.Column.Parameters;
      using (ExportDataColumnParametersForm editParamsForm = new ExportDataColumnParametersForm(rowItem.Column)
      {
        ExportUiFactory = this.ExportUiFactory
      })
      {
        if (editParamsForm.ShowDialog(this) != DialogResult.OK || object.Equals(parameters, rowItem.Column.Parameters))
          return;
        // Writes the column back into its existing slot in the selection; a column that is not
        // selected is not added.
        int index = this.selectedColumns.IndexOf(rowItem.Column);
        if (index >= 0)
          this.selectedColumns[index] = rowItem.Column;
        this.OnColumnParametersChanged(rowItem.Column);
      }
    }

    private void OnColumnParametersChanged(IExportDataColumn column)
    {
      int index = this.currentFieldInfos.IndexOf(fi => fi.Column.Equals(column));
      // The snapshot entry gets the new parameters, then goes through UpdateColumnField, which
      // rebuilds the tree only if its mask or caption changed; the event is raised either way.
      ExportColumnFieldInfo columnFieldInfo = this.currentFieldInfos[index].UpdateColumnParameter(column.Parameters, this.ExportUiFactory);
      this.UpdateColumnField(columnFieldInfo);
      this.ColumnParametersChanged?.Invoke(this, new ExportDataColumnEventArgs(column));
    }

    private void ExportColumnChooserControl_Load(object sender, EventArgs e)
    {
      this.tree.CellWidgetHandler += new CellWidgetHandler(tree_CellWidgetHandler);
      this.tree.Fields = new FieldList()
      {
        new FieldInfo("Caption", "Column", typeof (string), true, null),
        new FieldInfo("NodeId", "NodeId", typeof (int), false, null),
        new FieldInfo("ParentId", "ParentId", typeof (int), false, null)
      };
      // These key and parent names replace the designer's "TreeNode.*" names to match the node
      // fields declared just above.
      this.tree.KeyFieldName = "NodeId";
      this.tree.ParentFieldName = "ParentId";
      // isLoaded is set before the stored list is applied, so UpdateColumnFields takes the rebuild
      // branch instead of storing the list again.
      this.isLoaded = true;
      if (this.columnFieldsOnLoad == null)
        return;
      this.UpdateColumnFields(this.columnFieldsOnLoad);
    }

    private void OnSelectedColumnsChanged()
    {
      // The control repaints before subscribers are notified.
      this.Refresh();
      this.SelectedColumnsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.spinner = new Qualara.GUI.TransparentSpinnerControl();
      this.tree = new TorleNex.Tree.QuickSearchTreeEx();
      this.SuspendLayout();
      // 
      // spinner
      // 
      this.spinner.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.spinner.BackColor = System.Drawing.Color.Transparent;
      this.spinner.FirstBladeColor = System.Drawing.Color.Black;
      this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
      this.spinner.Location = new System.Drawing.Point(57, 54);
      this.spinner.Name = "spinner";
      this.spinner.Size = new System.Drawing.Size(35, 41);
      this.spinner.TabIndex = 1;
      this.spinner.Text = "transparentSpinnerControl1";
      this.spinner.Visible = false;
      // 
      // tree
      // 
      this.tree.CellStyleHandler = null;
      this.tree.CellWidgetHandler = null;
      this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tree.EnableSelectedNodeClickedEvents = false;
      this.tree.KeyFieldName = "TreeNode.NodeId";
      this.tree.Location = new System.Drawing.Point(0, 0);
      this.tree.MaskedFieldNames = null;
      this.tree.MaskedNodeKeys = null;
      this.tree.MultiSelect = true;
      this.tree.Name = "tree";
      this.tree.ParentFieldName = "TreeNode.ParentId";
      this.tree.SearchText = "";
      this.tree.Size = new System.Drawing.Size(193, 337);
      this.tree.TabIndex = 0;
      this.tree.UseAdvancedColumnAutoFit = false;
      this.tree.NodeCheckedChanged += new System.EventHandler<TorleNex.Tree.NodeCheckedChangedEventArgs>(this.tree_NodeCheckedChanged);
      this.tree.CellLinkClicked += new System.EventHandler<TorleNex.Common.CellLinkClickedEventArgs>(this.tree_CellLinkClicked);
      // 
      // ExportColumnChooserControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.spinner);
      this.Controls.Add(this.tree);
      this.Name = "ExportColumnChooserControl";
      this.Size = new System.Drawing.Size(193, 337);
      this.Load += new System.EventHandler(this.ExportColumnChooserControl_Load);
      this.ResumeLayout(false);

    }

    #endregion
  }
}
