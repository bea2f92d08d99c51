/*
 * Hosts a FieldChooserEx in a small tool window for picking a grid's visible columns. It fills the
 * chooser from the grid's QuickSearchDataSourceEx, using the FieldTree when one is set and the
 * flat Fields otherwise. It refills the chooser whenever the source raises FieldsChanged or
 * FieldTreeChanged, until the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Qualara;
using Qualara.IO;

namespace TorleNex.Grid
{
    /// <summary>
    /// Displays the column-selecting mini-popup in the QuickSearchGridEx.
    /// </summary>
    [Description("Displays the column-selecting mini-popup in the QuickSearchGridEx.")]
    public class FieldListFormEx : DevExpress.XtraEditors.XtraForm
    {
        private QuickSearchDataSourceEx gridDataSource;

        /// <summary>
        /// Forwards to the chooser's MaskedFieldNames, a different property from the MaskedNodeKeys
        /// list set in the constructor.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<string> MaskedFieldNames
        {
            get { return this.fieldChooser.MaskedFieldNames; }
            set { this.fieldChooser.MaskedFieldNames = value; }
        }

        public FieldListFormEx(QuickSearchDataSourceEx dataSource, IList<string> maskedFieldNames)
        {
            // Must run first, because it creates fieldChooser, which the following lines use.
            this.InitializeComponent();
            this.gridDataSource = dataSource;
            // The as cast yields null for a list that does not implement non-generic IList.
            this.fieldChooser.MaskedNodeKeys = maskedFieldNames as System.Collections.IList;
            this.RebuildFields();

            dataSource.FieldsChanged += this.dataSource_fieldsChanged;
            dataSource.FieldTreeChanged += this.dataSource_fieldTreeChanged;
        }

        /// <summary>
        /// Unsubscribes from the data source, which would otherwise keep calling RebuildFields on a
        /// closed form.
        /// </summary>
        private void FieldListFormEx_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.gridDataSource.FieldsChanged -= this.dataSource_fieldsChanged;
            this.gridDataSource.FieldTreeChanged -= this.dataSource_fieldTreeChanged;

            this.MaskedFieldNames = null;
        }

        /// <summary>
        /// The tree layout wins whenever FieldTree is set. Fields is still passed so that checked
        /// nodes can be mapped back to grid columns.
        /// </summary>
        private void RebuildFields()
        {
            if (this.gridDataSource.FieldTree != null) {
                this.fieldChooser.PopulateTree(this.gridDataSource.FieldTree, this.gridDataSource.Fields);
            }
            else {
                this.fieldChooser.PopulateFlat(this.gridDataSource.Fields);
            }
        }

        private void dataSource_fieldTreeChanged(object sender, ListChangedEventArgs e)
        {
            this.RebuildFields();
        }

        private void dataSource_fieldsChanged(object sender, FieldsChangedEventArgs e)
        {
            this.RebuildFields();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Designer Code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Two-row layout: the chooser fills the stretching top row and the Close button sits in
        /// the auto-sized bottom row. The button is also the CancelButton, so Escape closes the
        /// form.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.fieldChooser = new FieldChooserEx();
            this.layoutMain.SuspendLayout();
            this.SuspendLayout();

            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.buttonClose, 0, 1);
            this.layoutMain.Controls.Add(this.fieldChooser, 0, 0);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Margin = new System.Windows.Forms.Padding(0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.Size = new System.Drawing.Size(208, 332);
            this.layoutMain.TabIndex = 0;

            // buttonClose
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonClose.Location = new System.Drawing.Point(2, 309);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(204, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += this.buttonClose_Click;

            // fieldChooser
            this.fieldChooser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fieldChooser.KeyFieldName = "PropertyName";
            this.fieldChooser.Location = new System.Drawing.Point(0, 0);
            this.fieldChooser.Margin = new System.Windows.Forms.Padding(0);
            this.fieldChooser.MaskedFieldNames = null;
            this.fieldChooser.MaskedNodeKeys = null;
            this.fieldChooser.Name = "fieldChooser";
            this.fieldChooser.CellStyleHandler = null;
            this.fieldChooser.ParentFieldName = "";
            this.fieldChooser.SearchEnabled = false;
            this.fieldChooser.SearchText = "";
            this.fieldChooser.ShowColumnHeaders = false;
            this.fieldChooser.Size = new System.Drawing.Size(208, 309);
            this.fieldChooser.TabIndex = 1;

            // FieldListFormEx
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(208, 332);
            this.Controls.Add(this.layoutMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FieldListFormEx";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Select Columns";
            this.FormClosed += this.FieldListFormEx_FormClosed;
            this.layoutMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private FieldChooserEx fieldChooser;
    }
}
