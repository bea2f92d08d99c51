/*
 * Wraps a ProgressButton in a ToolStripControlHost so it can sit on tool strips and status strips.
 * The host creates its own 200×32 button with an 8-point font. Its text, progress and click event
 * pass straight through to that button. Font changes on the host are copied to the hosted control
 * as well.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using Qualara.Threading;
using System.Windows.Forms.Design;

namespace TorleNex.Common
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.StatusStrip | ToolStripItemDesignerAvailability.ToolStrip)]
    [DesignerCategory("code")]
    public class ProgressButtonControlHost
        : ToolStripControlHost
    {
        /// <summary>
        /// Casts the hosted control, which the constructor always creates as a ProgressButton.
        /// </summary>
        [NotNull]
        public ProgressButton ProgressButton { get { return (ProgressButton)this.Control; } }

        public override Font Font
        { 
            get { return base.Font; }
            set
            {
                // Copies the font down to the hosted button so the host and the button keep the
                // same text size.
                base.Font = value;
                var c = Control;
                // Guards against a missing hosted control while the base class is still being set
                // up.
                if(c != null)
                    c.Font = value;
            }
        }


        /// <summary>
        /// Text to show on the button.
        /// </summary>
        [Description("Text to show on the button.")]
        [DefaultValue("Button")]
        public string ButtonText
        {
            get { return this.ProgressButton.ButtonText; }
            set { this.ProgressButton.ButtonText = value; }
        }

        /// <summary>
        /// The progress to display, or null if there's no progress to show
        /// </summary>
        [Description("The progress to display, or null if there's no progress to show")]
        [Browsable(false)]
        public ProgressInfo Progress
        {
            get { return this.ProgressButton.Progress; }
            set { this.ProgressButton.Progress = value; }
        }

        /// <summary>
        /// Fires when the button is clicked.
        /// </summary>
        [Description("Fires when the button is clicked.")]
        public event EventHandler ButtonClick
        {
            add { this.ProgressButton.ButtonClick += value; }
            remove { this.ProgressButton.ButtonClick -= value; }
        }

        public ProgressButtonControlHost()
            : base(CreateControlInstance())
        {
        }

        /// <summary>
        /// Runs before the base constructor, so it has to be static; the font keeps the button's
        /// font family but uses 8 points.
        /// </summary>
        private static Control CreateControlInstance()
        {
            var control = new ProgressButton() { AutoSize = false, Width = 200, Height = 32 };
            control.Font = new Font(control.Font.FontFamily, 8.0f);
            return control;
        }

        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);
        }

        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);
        }
    }
}
