/*
 * Shows the export columns for one axis as a checkable tree whose columns are grouped under fixed
 * parent nodes: Basic, Sequence and Qualifier. Update runs on the UI thread and reads the axis's
 * columns from ParentController. Depending on the flags it rebuilds the whole tree, resyncs only
 * the check states, or toggles a loading spinner. When the user checks or unchecks a node, the
 * full set of checked names is sent back through SelectColumns. The handleTreeEvents flag is
 * turned off while the control sets check states itself, so that its own rebuilds are not echoed
 * back to the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TorleNex.Tree;
using ComponentModel=System.ComponentModel;
using Qualara;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Synteny;

namespace Garvanor.Controls.SyntenyMatrix
{
	public class QualifierSelectionControl : DevExpress.XtraEditors.XtraUserControl, IExportOrthologsView
	{
		/// <summary>
		/// False while the control itself is changing check states; tree_NodeCheckedChanged ignores
		/// events during that time.
		/// </summary>
		private bool handleTreeEvents;
		private ComponentModel.IContainer components;
		private DevExpress.XtraEditors.GroupControl groupBoxMapSet;
		private QuickSearchTreeEx tree;

		/// <summary>
		/// The group nodes use fixed ids 1 to 3. Column nodes are numbered above the largest of
		/// these, so the two kinds of id never collide.
		/// </summary>
		private static readonly KeyValuePair<FieldNode, ExportOrthologsColumn.ColumnKind>[] COLUMN_GROUPS = new[]
		{
			new KeyValuePair<FieldNode, ExportOrthologsColumn.ColumnKind>(new FieldNode{ FieldName="Basic", NodeId=new NumId(1), OrderNo=0 }, ExportOrthologsColumn.ColumnKind.Basic),
			new KeyValuePair<FieldNode, ExportOrthologsColumn.ColumnKind>(new FieldNode{ FieldName="Sequence", NodeId=new NumId(2), OrderNo=1 }, ExportOrthologsColumn.ColumnKind.Sequence),
			new KeyValuePair<FieldNode, ExportOrthologsColumn.ColumnKind>(new FieldNode{ FieldName="Qualifier", NodeId=new NumId(3), OrderNo=2 }, ExportOrthologsColumn.ColumnKind.Qualifier),
		};

		[ComponentModel.Description("0 for X, 1 for Y, etc."), ComponentModel.DefaultValue(0)]
		public int AxisIndex { get; set; }

		[ComponentModel.Description("The text to show above the tree"), ComponentModel.DefaultValue("Map Set")]
		public string MapSetName
		{
			get { return groupBoxMapSet.Text; }
			set { groupBoxMapSet.Text = value; }
		}

		public QualifierSelectionControl()
		{
			InitializeComponent();

			tree.Fields = new FieldList { new FieldInfo("Caption", "Column", typeof (string), true, null) };
			tree.ParentFieldName = "ParentId";
			tree.KeyFieldName = "NodeId";

			handleTreeEvents = true;
		}

		[ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Hidden)]
		public ExportOrthologsController ParentController { get; set; }

		public void Update(ExportOrthologsUpdate flags)
		{
			if (ParentController == null) { return; }
			this.UIThread(() =>
			{
				var rebuildFlags = false;
				var rebuildColumns = false;
				var rebuildSpinner = false;

				// An AvailableColumns rebuild takes precedence over SelectedColumns because
				// RebuildColumns already applies the check states. Only the first entry returned
				// by GetAxisColumns is used, and a null or empty result is treated as an empty
				// column list.
				if ((flags & ExportOrthologsUpdate.AvailableColumns) != 0) { rebuildColumns = true; }
				if ((flags & ExportOrthologsUpdate.SelectedColumns) != 0) { rebuildFlags = true; }
				if ((flags & ExportOrthologsUpdate.Busy) != 0) { rebuildSpinner = true; }

				if (rebuildColumns || rebuildFlags || rebuildSpinner)
				{
					var cols = ParentController.GetAxisColumns(AxisIndex);
					var columns = cols == null || cols.Count == 0 ? null : cols[0].Columns;
					if (columns == null) { columns = new List<KeyValuePair<ExportOrthologsColumn, bool>>(0); }

					if (rebuildColumns)
					{
						RebuildColumns(columns);
					}
					else if (rebuildFlags)
					{
						RebuildCheckboxes(columns);
					}

					if (rebuildSpinner)
					{
						// The spinner is shown only while the controller is busy and there are
						// still no columns to display.
						tree.SpinnerVisible = ParentController.Busy && columns.Count == 0;
					}
				}

			});
		}

		private void RebuildColumns(IList<KeyValuePair<ExportOrthologsColumn, bool>> allColumns)
		{
			handleTreeEvents = false;

			using (tree.PerformUpdate())
			{
				// nextId starts at 3, so the first column node gets id 4.
				var nextId = COLUMN_GROUPS.Max(c => c.Key.NodeId).Value;

				var checkedIds = new HashSet<NumId>();
				var nodes = new List<FieldNode>();
				foreach (var group in COLUMN_GROUPS)
				{
					var parent = group.Key;
					var Kind = group.Value;

					var groupedNodes = new List<FieldNode>();
					foreach (var kvp in allColumns)
					{
						var column = kvp.Key;
						var isChecked = kvp.Value;

						// Kinds are compared bitwise, so a column whose Kind matches several
						// groups appears under each of them as separate nodes with distinct ids.
						if ((Kind & column.Kind) != 0)
						{
							var node = new FieldNode
							{
								FieldName = column.Name,
								NodeId = new NumId(++nextId),
								ParentId = group.Key.NodeId,
								NodeLabel = column.Label
							};

							groupedNodes.Add(node);
							if (isChecked) { checkedIds.Add(node.NodeId); }
						}
					}

					// A group with no matching columns is left out entirely, including its parent
					// node.
					if (groupedNodes.Count > 0)
					{
						nodes.Add(parent);
						nodes.AddRange(groupedNodes);
					}
				}

				tree.Items = nodes;
				// Checks are applied after Items is assigned because the node ids are generated
				// anew on every rebuild.
				tree.SetNodesChecked(node => checkedIds.Contains(((FieldNode) node).NodeId), true);
				tree.ExpandAll();
			}

			handleTreeEvents = true;
		}

		private void RebuildCheckboxes(IList<KeyValuePair<ExportOrthologsColumn, bool>> allColumns)
		{
			// If the items are not a FieldNode list, for example before any rebuild has run, there
			// is nothing to sync.
			var nodes = tree.Items as IList<FieldNode>;
			if (nodes == null) { return; }

			handleTreeEvents = false;
			using (tree.PerformUpdate())
			{
				foreach (var kvp in allColumns)
				{
					// find the column (nodes) corresponding to the given kvp, check/uncheck as necessary
					foreach (var node in nodes.Where(n => Equals(n.FieldName, kvp.Key.Name)).ToList())
					{
						// Matching by name reaches every copy of a column that appears under more
						// than one group.
						tree.SetItemChecked(node.NodeId, kvp.Value);
					}
				}
			}
			handleTreeEvents = true;
		}

		private void tree_NodeCheckedChanged(object sender, NodeCheckedChangedEventArgs e)
		{
			if (!handleTreeEvents || ParentController == null) { return; }

			var selected = tree.GetCheckedItems<FieldNode>();
			// The whole checked set is sent, not just the node that changed.
			ParentController.SelectColumns(AxisIndex, selected?.Select(n => n.FieldName));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.groupBoxMapSet = new DevExpress.XtraEditors.GroupControl();
			this.tree = new QuickSearchTreeEx();
			((ComponentModel.ISupportInitialize)(this.groupBoxMapSet)).BeginInit();
			this.groupBoxMapSet.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxMapSet
			// 
			this.groupBoxMapSet.Controls.Add(this.tree);
			this.groupBoxMapSet.Dock = DockStyle.Fill;
			this.groupBoxMapSet.Location = new System.Drawing.Point(0, 0);
			this.groupBoxMapSet.Name = "groupBoxMapSet";
			this.groupBoxMapSet.Size = new System.Drawing.Size(267, 435);
			this.groupBoxMapSet.TabIndex = 0;
			this.groupBoxMapSet.Text = "Map Set";
			// 
			// tree
			// 
			this.tree.CellStyleHandler = null;
			this.tree.CellWidgetHandler = null;
			this.tree.CustomSortHandler = null;
			this.tree.Dock = DockStyle.Fill;
			this.tree.EnableSelectedNodeClickedEvents = false;
			this.tree.ImageIndexFieldName = "ImageIndex";
			this.tree.Location = new System.Drawing.Point(2, 20);
			this.tree.Margin = new Padding(0);
			this.tree.MaskedFieldNames = null;
			this.tree.MaskedNodeKeys = null;
			this.tree.Name = "tree";
			this.tree.NodeImageList = null;
			this.tree.RowPinHandler = null;
			this.tree.SearchText = "";
			this.tree.ShowColumnHeaders = false;
			this.tree.Size = new System.Drawing.Size(263, 413);
			this.tree.TabIndex = 0;
			this.tree.UseAdvancedColumnAutoFit = false;
			this.tree.NodeCheckedChanged += new EventHandler<NodeCheckedChangedEventArgs>(this.tree_NodeCheckedChanged);
			// 
			// QualifierSelectionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoScroll = true;
			this.AutoSize = true;
			this.Controls.Add(this.groupBoxMapSet);
			this.Name = "QualifierSelectionControl";
			this.Size = new System.Drawing.Size(267, 435);
			((ComponentModel.ISupportInitialize)(this.groupBoxMapSet)).EndInit();
			this.groupBoxMapSet.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
