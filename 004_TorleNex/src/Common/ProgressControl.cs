/*
 * Shows an indeterminate marquee until a nonzero percentage arrives, then switches to a
 * determinate bar by giving the full width of a two-column table to one of the two bars. Setting
 * Progress stores the value and, once the control has loaded, calls OnProgressChanged to redo that
 * layout. Before Load the value is only stored, and the Load handler applies it. A value assigned
 * before the control loads is therefore not lost but shown on first load.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Qualara.Threading;

namespace TorleNex.Common
{
    /// <summary>
    /// Shows the progress of an operation.  Shows progress in marquee mode
    /// until initial progress is reported then displays a progress bar.
    /// </summary>
    [Description("Shows the progress of an operation. Shows progress in marquee mode"
        + "until initial progress is reported then displays a progress bar.")]
    public partial class ProgressControl : DevExpress.XtraEditors.XtraUserControl
    {
        private bool isLoaded;
        private ProgressInfo progress;

        /// <summary>
        /// The current progress.
        /// </summary>
        [Description("The current progress.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ProgressInfo Progress
        {
            get { return progress; }
            set
            {
                // Object.Equals skips the relayout when the same or an equal value is assigned
                // again, including null after null.
                if (Object.Equals(progress, value))
                    return;

                progress = value;

                // Until Load has run, the value is only kept; ProgressControl_Load applies it.
                if (!isLoaded)
                    return;

                OnProgressChanged();
            }
        }

        /// <summary>
        /// Creates an instance of the progress control.
        /// </summary>
        public ProgressControl()
        {
            InitializeComponent();
        }

        private void OnProgressChanged()
        {
            // Null and zero percent both mean no progress yet. For example, 0 shows the marquee,
            // and 1 switches to the bar until a later 0 or null switches back.
            if (progress == null || progress.ProgressPercentage == 0)
            {
                // show marquee
                tableLayoutMain.ColumnStyles[1].SizeType = System.Windows.Forms.SizeType.Absolute;
                // An absolute width of 0 collapses the bar's column so the marquee's 100 percent
                // column fills the table.
                tableLayoutMain.ColumnStyles[1].Width = 0;

                progressBarControl.Position = 0;
                progressBarControl.Visible = false;

                tableLayoutMain.ColumnStyles[0].SizeType = System.Windows.Forms.SizeType.Percent;
                tableLayoutMain.ColumnStyles[0].Width = 100;

                marqueeProgressBarControl.Visible = true;
                marqueeProgressBarControl.Properties.Stopped = false;
            }
            else
            {
                // show progress
                tableLayoutMain.ColumnStyles[0].SizeType = System.Windows.Forms.SizeType.Absolute;
                tableLayoutMain.ColumnStyles[0].Width = 0;

                progressBarControl.Visible = true;
                progressBarControl.Position = progress.ProgressPercentage;

                tableLayoutMain.ColumnStyles[1].SizeType = System.Windows.Forms.SizeType.Percent;
                tableLayoutMain.ColumnStyles[1].Width = 100;

                // Stopped halts the marquee animation while it is hidden.
                marqueeProgressBarControl.Properties.Stopped = true;
                marqueeProgressBarControl.Visible = false;
            }
        }

        private void ProgressControl_Load(object sender, EventArgs e)
        {
            isLoaded = true;
            OnProgressChanged();
        }
    }
}
