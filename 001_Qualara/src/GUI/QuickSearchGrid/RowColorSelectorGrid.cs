/*
 * Shows one row of radio buttons, one per field of a QuickSearchDataSource, where the checked
 * button names the column used for row coloring. Each cell's label shows how many values that
 * field's color spec has. Any change of fields, visibility, row color or data on the source
 * rebuilds the columns and row from scratch. A left click selects or toggles the coloring column
 * on the source. A right click opens a menu to edit the color list or clear the coloring.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid
{
    public class RowColorSelectorGrid : DataGridView
    {
        private ContextMenuStrip contextMenu;
        private IContainer components;

        private ToolStripMenuItem menuItemEditColors;
        private ToolStripMenuItem menuItemReset;

        private QuickSearchDataSource dataSource;
        private RowColorListEditorForm rowColorListEditorForm;

        [Description("The list of columns that should be visible in this view.")]
        public QuickSearchDataSource QuickSearchDataSource
        {
            get
            {
                return this.dataSource;
            }
            set
            {
                // The same instance returns early, so handlers are never attached twice. The old
                // source is detached before the new one is attached, and the grid is rebuilt
                // either way, which empties it when set to null.
                if(this.dataSource == value) {
                    return;
                }
                if(this.dataSource != null) {
                    this.dataSource.FieldsChanged -= OnFieldsChanged;
                    this.dataSource.FieldVisibilityChanged -= OnFieldVisibilityChanged;
                    this.dataSource.RowColorChanged -= OnRowColorChanged;
                    this.dataSource.DataChanged -= OnDataChanged;
                }
                this.dataSource = value;
                if(value != null) {
                    value.FieldsChanged += OnFieldsChanged;
                    value.FieldVisibilityChanged += OnFieldVisibilityChanged;
                    value.RowColorChanged += OnRowColorChanged;
                    value.DataChanged += OnDataChanged;
                }
                RebuildColumns();
            }
        }

        [Description("The name of the column whose radio button is currently selected, or null if no radio buttons are selected.")]
        public string SelectedColumnName {
            get {
                if(this.dataSource != null) {
                    return this.dataSource.RowColorColumnName;
                }
                return null;
            }
            set {
                // With no source, a new one is assigned to the field directly, so none of its
                // events are handled and no rebuild runs.
                if(this.dataSource == null) {
                    this.dataSource = new QuickSearchDataSource();
                }
                this.dataSource.RowColorColumnName = value;
            }
        }

        /// <summary>
        /// When true, which is the default, clicking the already selected button clears the
        /// coloring column.
        /// </summary>
        public bool ToggleOnClick { get; set; }

        public RowColorSelectorGrid() {
            InitializeComponent();
            this.dataSource = null;
            this.ReadOnly = true;
            this.ToggleOnClick = true;
            this.menuItemEditColors.Click += menuItemEditColors_click;
            this.menuItemReset.Click += menuItemReset_click;
        }

        protected virtual void OnFieldsChanged(FieldList fieldList, EventArgs e) {
            RebuildColumns();
        }

        protected virtual void OnFieldVisibilityChanged(FieldList fieldList, FieldInfo e) {
            RebuildColumns();
        }

        protected virtual void OnRowColorChanged(object sender, RowColorChangedEventArgs e) {
            RebuildColumns();
        }

        protected virtual void OnDataChanged(object sender, EventArgs e) {
            RebuildColumns();
        }

        public void RebuildColumns() {
            // Clean up event handlers (when reseting)
            this.Columns.Clear();
            foreach(DataGridViewRow row in this.Rows) {
                foreach(ColorSpecCell cell in row.Cells) {
                    cell.Click -= HandleCellClicked;
                }
            }

            this.Rows.Clear();
            // Without a source, fields or data rows, the grid stays empty after the clears above.
            if(this.dataSource == null || this.dataSource.Fields == null || this.dataSource.Rows.Count < 1) {
                return;
            }

            // Values are filled in field order, the same order the columns are added, so each
            // count lands under its own column.
            object[] cellValues = new object[this.dataSource.Fields.Count];
            int index = 0;
            foreach(FieldInfo field in this.dataSource.Fields) {
                ColorSpecDataGridViewColumn colorColumn = new ColorSpecDataGridViewColumn {
                    Name = field.PropertyName,
                    DataPropertyName = field.PropertyName,
                    ValueType = field.DataType
                };
                colorColumn.HeaderText = field.Caption;
                this.Columns.Add(colorColumn);

                if(!field.Visible) {
                    colorColumn.Visible = false;
                }

                // Fields whose spec is not a SingleColumnColorSpec get a null count, shown as N/A.
                SingleColumnColorSpec colorSpec = this.dataSource.GetRowColorSpec(field.PropertyName) as SingleColumnColorSpec;
                cellValues[index++] = this.FormatItemCount(colorSpec != null ? colorSpec.ItemCount : null);
            }

            // Add the single row where the actual radio buttons are located.
            this.Rows.Add();
            this.Rows[0].SetValues(cellValues);

            // Every column is a ColorSpecDataGridViewColumn, so each cell casts to ColorSpecCell.
            // A null RowColorColumnName leaves all buttons unchecked.
            foreach(ColorSpecCell cell in this.Rows[0].Cells) {
                cell.Checked = cell.OwningColumn.Name.Equals(this.dataSource.RowColorColumnName);
                cell.Click += HandleCellClicked;
            }
        }

        /// <summary>
        /// For example, null gives N/A, 0 gives None, 1 gives Single and 5 gives 5 values.
        /// </summary>
        protected virtual string FormatItemCount(int? count) {
            if(count == null) {
                return "N/A";
            }
            switch((int)count) {
            case 0:
                return "None";
            case 1:
                return "Single";
            default:
                return count + " values";
            }
        }

        private void HandleCellClicked(object sender, MouseEventArgs e) {
            if(this.dataSource == null) {
                return;
            }

            ColorSpecCell cell = (ColorSpecCell)sender;
            // The event location is relative to the cell, so it is shifted by the cell's display
            // rectangle to place the menu in grid coordinates.
            if(e.Button == MouseButtons.Right) {
                Point pt = new Point(e.Location.X, e.Location.Y);
                pt.Offset(GetCellDisplayRectangle(cell.ColumnIndex, cell.RowIndex, true).Location);
                this.contextMenu.Show(this, pt);
            } else {
                string cellName = cell.OwningColumn.Name;
                // A left click has already checked the cell before Click is raised. If the column
                // was already the source's selection and toggling is on, the selection is cleared;
                // otherwise the column becomes the selection.
                if(cell.Checked) {
                    if(this.ToggleOnClick && cellName != null && cellName.Equals(this.dataSource.RowColorColumnName)) {
                        // Click to toggle
                        this.dataSource.RowColorColumnName = null;
                        cell.Checked = false;
                    } else {
                        this.dataSource.RowColorColumnName = cell.OwningColumn.Name;
                    }
                }
                // Re-syncs every button with the source, so the previously checked one is cleared.
                UpdateCheckedColumns();
            }
        }

        private void UpdateCheckedColumns() {
            if(this.Columns.Count < 1 || this.Rows.Count < 1) {
                return;
            }
            DataGridViewRow row = this.Rows[0];
            QuickSearchDataSource src = this.dataSource;
            if(src == null) {
                return;
            }
            foreach(ColorSpecCell cell in row.Cells) {
                cell.Checked = cell.OwningColumn.Name.Equals(src.RowColorColumnName);
            }
        }

        private void menuItemReset_click(object sender, EventArgs e) {
            SelectedColumnName = null;
        }

        /// <summary>
        /// Only a RowColorList source can be edited. One editor form is kept and reused. Closing it
        /// drops the reference so the next click builds a fresh one, and an already open form is
        /// just brought to the front.
        /// </summary>
        private void menuItemEditColors_click(object sender, EventArgs e) {
            if(this.dataSource == null) {
                return;
            }
            RowColorList list = this.dataSource.RowColorSource as RowColorList;
            if(list == null) {
                return;
            }
            if(this.rowColorListEditorForm == null) {
                this.rowColorListEditorForm = new RowColorListEditorForm(list);
                this.rowColorListEditorForm.FormClosed += (a, b) => this.rowColorListEditorForm = null;
            }
            if(!this.rowColorListEditorForm.Visible) {
                this.rowColorListEditorForm.Show(this);
                // The form is moved to the cursor only after Show, and only when it was not
                // already visible.
                this.rowColorListEditorForm.Location = Cursor.Position;
            }
            this.rowColorListEditorForm.BringToFront();
        }

        /// <summary>
        /// Builds the context menu and its two items. Their click handlers are wired in the
        /// constructor, and the menu is shown only from HandleCellClicked.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuItemEditColors = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemReset = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemEditColors,
            this.menuItemReset});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(181, 48);
            // 
            // menuItemEditColors
            // 
            this.menuItemEditColors.Name = "menuItemEditColors";
            this.menuItemEditColors.Size = new System.Drawing.Size(180, 22);
            this.menuItemEditColors.Text = "Edit Colors...";
            // 
            // menuItemReset
            // 
            this.menuItemReset.Name = "menuItemReset";
            this.menuItemReset.Size = new System.Drawing.Size(180, 22);
            this.menuItemReset.Text = "Remove Row Colors";
            this.contextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
