/*
 * Shows file parse status in a window by hosting a single FileParseStatusControl docked to fill
 * the client area. Both public properties pass straight through to that control, so the form keeps
 * no copy of the status or the filter. The constructor must build the control before either
 * property is read or set.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Qualara.Common;

namespace TorleNex.Common
{
    /// <summary>A file parse status form.</summary>
    public class FileParseStatusForm : Form
    {
        /// <summary>Gets or sets the file parse status.</summary>
        /// <value>The file parse status.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FileParseStatus FileParseStatus
        {
            // Hidden serialization keeps the designer from writing this runtime value into
            // generated code.
            get => fileParseStatusControl.FileParseStatus;
            set => fileParseStatusControl.FileParseStatus = value;
        }

        /// <summary>Gets or sets the severity level.</summary>
        /// <value>The severity level.</value>
        [Description("Gets and sets the severity level to use as a filter.")]
        public ErrorSeverity SeverityLevel
        {
            // The severity filter is applied by the hosted control, not by the form.
            get => fileParseStatusControl.SeverityLevel;
            set => fileParseStatusControl.SeverityLevel = value;
        }

        /// <summary>Initializes a new instance of the <see cref="FileParseStatusForm" /> class.</summary>
        public FileParseStatusForm()
        {
            // Creates the hosted control; until this runs, the property accessors would reach a
            // null field.
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Container components are released only on an explicit dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Layout is suspended while the control is configured, and ResumeLayout(false) resumes it
        /// without forcing an immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.fileParseStatusControl = new FileParseStatusControl();
            this.SuspendLayout();
            // 
            // fileParseStatusControl
            // 
            this.fileParseStatusControl.Dock = DockStyle.Fill;
            this.fileParseStatusControl.Location = new System.Drawing.Point(0, 0);
            this.fileParseStatusControl.Name = "fileParseStatusControl";
            this.fileParseStatusControl.Size = new System.Drawing.Size(372, 242);
            this.fileParseStatusControl.TabIndex = 0;
            // 
            // FileParseStatusForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(372, 242);
            this.Controls.Add(this.fileParseStatusControl);
            this.Name = "FileParseStatusForm";
            this.Text = "FileParseStatusForm";
            this.ResumeLayout(false);
        }

        private FileParseStatusControl fileParseStatusControl;
    }
}
