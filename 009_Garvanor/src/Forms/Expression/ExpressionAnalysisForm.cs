/*
 * Hosts an expression-analysis control that fills a resizable dialog, handing it the full sample
 * list and a starting selection. The lists are captured in the constructor but only passed to the
 * control on Load, because the designer code sets both to null first. When no selection is
 * supplied, the samples picked in the main expression control are used instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using NorveRel.Expression;
using DevExpress.XtraEditors;
using Garvanor.Controls.Expression;
using Garvanor.Properties;

namespace Garvanor.Forms.Expression
{
    public class ExpressionAnalysisForm : XtraForm
    {
        private readonly IList<SampleItem> items;
        private readonly IList<SampleItem> selectedItems;

        private IContainer components = null;
        public ExpressionAnalysisControl expressionAnalysisControl;

        public ExpressionAnalysisForm(IList<SampleItem> items, IList<SampleItem> selectedItems)
        {
            this.items = items;
            this.selectedItems = selectedItems;
            InitializeComponent();
            // This can only be set after InitializeComponent has created the control, and it makes
            // Escape act like the control's close button.
            this.CancelButton = expressionAnalysisControl.ButtonClose;
        }

        /// <summary>
        /// Runs after InitializeComponent, so these assignments replace the designer's nulls. If
        /// selectedItems is null and no main expression control exists, SelectedItems stays null.
        /// </summary>
        private void ExpressionAnalysisForm_Load(object sender, System.EventArgs e)
        {
            expressionAnalysisControl.Items = items;
            if (selectedItems != null)
            {
                expressionAnalysisControl.SelectedItems = selectedItems;
            }
            else
            {
                var mainInstance = ExpressionControl.MainInstance;
                if (mainInstance != null)
                    expressionAnalysisControl.SelectedItems = mainInstance.Model.PickedSamples;
            }
        }

        /// <summary>
        /// The container is disposed only on an explicit Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.expressionAnalysisControl = new ExpressionAnalysisControl();
            this.SuspendLayout();
            // 
            // expressionAnalysisControl
            // 
            this.expressionAnalysisControl.Dock = DockStyle.Fill;
            this.expressionAnalysisControl.Items = null;
            this.expressionAnalysisControl.Location = new Point(0, 0);
            this.expressionAnalysisControl.Name = "expressionAnalysisControl";
            this.expressionAnalysisControl.SelectedItems = null;
            this.expressionAnalysisControl.Size = new Size(984, 712);
            this.expressionAnalysisControl.TabIndex = 0;
            // 
            // ExpressionAnalysisForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(984, 712);
            this.Controls.Add(this.expressionAnalysisControl);
            this.MinimumSize = new Size(200, 100);
            this.Name = "ExpressionAnalysisForm";
            this.ShowIcon = false;
            this.Text = "Expression Analysis";
            this.Load += new System.EventHandler(this.ExpressionAnalysisForm_Load);
            this.ResumeLayout(false);
        }
    }
}
