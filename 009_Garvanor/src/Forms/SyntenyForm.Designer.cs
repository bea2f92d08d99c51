using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Common;
using NorveRel.Plate;
using NorveRel.Session;
using NorveRel.Synteny;
using NorveRel.Tree;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.XtraEditors;

namespace Garvanor.Forms
{
    public partial class SyntenyForm
    {
        private IContainer components;
        private Label label1;
        private Label label2;
        private SimpleButton buttonDisplayAndClose;
        private SimpleButton buttonDisplayMap;
        private SimpleButton buttonClose;
        private QuickSearchGridEx gridMaps;
        private Label labelNoSynteny;
        private LookUpEx lookUpOrganisms;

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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SyntenyForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonDisplayAndClose = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplayMap = new DevExpress.XtraEditors.SimpleButton();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.gridMaps = new TorleNex.Grid.QuickSearchGridEx();
            this.labelNoSynteny = new System.Windows.Forms.Label();
            this.lookUpOrganisms = new TorleNex.DevEx.LookUpEx();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpOrganisms.Properties)).BeginInit();
            this.SuspendLayout();
            //
            // Label label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Organism:";
            //
            // Label label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(126, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Synthenic Chromosomes:";
            //
            // Button buttonDisplayAndClose
            //
            this.buttonDisplayAndClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.buttonDisplayAndClose.Enabled = false;
            this.buttonDisplayAndClose.Location = new System.Drawing.Point(222, 307);
            this.buttonDisplayAndClose.Name = "buttonDisplayAndClose";
            this.buttonDisplayAndClose.Size = new System.Drawing.Size(122, 23);
            this.buttonDisplayAndClose.TabIndex = 4;
            this.buttonDisplayAndClose.Text = "Display Map && Close";
            this.buttonDisplayAndClose.Click += new System.EventHandler(this.buttonDisplayAndClose_Click);
            //
            // Button buttonDisplayMap
            //
            this.buttonDisplayMap.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.buttonDisplayMap.Enabled = false;
            this.buttonDisplayMap.Location = new System.Drawing.Point(94, 307);
            this.buttonDisplayMap.Name = "buttonDisplayMap";
            this.buttonDisplayMap.Size = new System.Drawing.Size(122, 23);
            this.buttonDisplayMap.TabIndex = 5;
            this.buttonDisplayMap.Text = "Display Map";
            this.buttonDisplayMap.Click += new System.EventHandler(this.buttonDisplayMap_Click);
            //
            // Button buttonClose
            //
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(350, 307);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(122, 23);
            this.buttonClose.TabIndex = 6;
            this.buttonClose.Text = "Close";
            //
            // QuickSearchGridEx gridMaps
            //
            this.gridMaps.Anchor = ((System.Windows.Forms.AnchorStyles)(((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right))));
            this.gridMaps.CellStyleHandler = null;
            this.gridMaps.CellWidgetHandler = null;
            this.gridMaps.Enabled = false;
            this.gridMaps.EvenRowColor = System.Drawing.Color.Empty;
            this.gridMaps.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridMaps.Location = new System.Drawing.Point(15, 63);
            this.gridMaps.LookAndFeel.UseDefaultLookAndFeel = false;
            this.gridMaps.MaskedFieldNames = null;
            this.gridMaps.MultiSelect = false;
            this.gridMaps.Name = "gridMaps";
            this.gridMaps.OddRowColor = System.Drawing.Color.Empty;
            this.gridMaps.SearchEnabled = false;
            this.gridMaps.SearchText = "";
            this.gridMaps.Size = new System.Drawing.Size(457, 238);
            this.gridMaps.TabIndex = 7;
            //
            // Label labelNoSynteny
            //
            this.labelNoSynteny.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNoSynteny.BackColor = System.Drawing.Color.Transparent;
            this.labelNoSynteny.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelNoSynteny.Location = new System.Drawing.Point(31, 159);
            this.labelNoSynteny.Name = "labelNoSynteny";
            this.labelNoSynteny.Size = new System.Drawing.Size(428, 23);
            this.labelNoSynteny.TabIndex = 8;
            this.labelNoSynteny.Text = "No syntenic maps were found";
            this.labelNoSynteny.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelNoSynteny.Visible = false;
            //
            // LookUpEx lookUpOrganisms
            //
            this.lookUpOrganisms.DataSource = null;
            this.lookUpOrganisms.DisplayMember = "";
            this.lookUpOrganisms.Enabled = false;
            this.lookUpOrganisms.Location = new System.Drawing.Point(72, 12);
            this.lookUpOrganisms.Name = "lookUpOrganisms";
            this.lookUpOrganisms.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                                         new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
            this.lookUpOrganisms.Properties.DropDownRows = 20;
            this.lookUpOrganisms.Properties.NullValuePrompt = "<Select>";
            this.lookUpOrganisms.Properties.ShowFooter = false;
            this.lookUpOrganisms.Properties.ShowHeader = false;
            this.lookUpOrganisms.SelectedIndex = -1;
            this.lookUpOrganisms.Size = new System.Drawing.Size(229, 20);
            this.lookUpOrganisms.TabIndex = 9;
            this.lookUpOrganisms.ValueMember = "";
            this.lookUpOrganisms.EditValueChanged += new System.EventHandler(this.comboBoxOrganism_SelectedIndexChanged);
            //
            // SyntenyForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(484, 342);
            this.Controls.Add(this.lookUpOrganisms);
            this.Controls.Add(this.labelNoSynteny);
            this.Controls.Add(this.gridMaps);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonDisplayMap);
            this.Controls.Add(this.buttonDisplayAndClose);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SyntenyForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Synthenic Chromosomes";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SyntenyForm_FormClosing);
            this.Load += new System.EventHandler(this.SyntenyForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.lookUpOrganisms.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
