/*
 * Adapts a DevExpress LabelControl to IAnyLabel, mapping text, visibility, colour, underline and
 * ellipsis settings onto the wrapped control. The control's MouseClick and HandleCreated events
 * are re-raised as this wrapper's MouseClick and Loaded events. Subclasses can skip that wiring
 * through the protected constructor and call the protected handlers themselves. ForeColor and
 * Underlined are virtual so a subclass can route them to other appearance settings.
 */
using Qualara.GUI;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.ViewInfo;
using JetBrains.Annotations;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorleNex.Common
{
    public class DevExpressLabel : IAnyLabel
    {
        private readonly LabelControl labelControl;

        public string Text
        {
            get { return labelControl.Text; }
            set { labelControl.Text = value; }
        }

        public bool Visible
        {
            get { return labelControl.Visible; }
            set { labelControl.Visible = value; }
        }

        public virtual Color ForeColor
        {
            get { return labelControl.ForeColor; }
            set { labelControl.ForeColor = value; }
        }

        public virtual bool Underlined
        {
            get { return labelControl.Font.Underline; }
            set
            {
                // Toggles only the underline bit and keeps the other styles. For example, Bold
                // becomes Bold|Underline, and back to Bold.
                var fontStyle = value ? labelControl.Font.Style | FontStyle.Underline : labelControl.Font.Style & ~FontStyle.Underline;
                // Font style can't be changed in place, so a new Font is built from the current
                // one.
                labelControl.Font = new Font(labelControl.Font, fontStyle);
            }
        }

        public bool AutoEllipsis
        {
            get { return labelControl.AutoEllipsis; }
            set
            {
                labelControl.AutoEllipsis = value;
                if (value)
                {
                    labelControl.Appearance.TextOptions.Trimming = Trimming.EllipsisCharacter;
                    // Horizontal autosize together with character trimming lets text past the
                    // available width end in an ellipsis.
                    labelControl.AutoSizeMode = LabelAutoSizeMode.Horizontal;
                    if (labelControl.Parent != null)
                    {
                        // Inside a TableLayoutPanel, a label that is neither docked Fill nor
                        // anchored on both left and right is docked Fill, so its width follows the
                        // cell. A label with no parent is left alone.
                        if ((labelControl.Parent is TableLayoutPanel) && (labelControl.Dock != DockStyle.Fill) && ((labelControl.Anchor & (AnchorStyles.Left | AnchorStyles.Right)) != (AnchorStyles.Left | AnchorStyles.Right)))
                        {
                            labelControl.Dock = DockStyle.Fill;
                        }
                    }
                }
                else
                {
                    // Turning the ellipsis off restores vertical autosize but does not undo a Dock
                    // change made when it was turned on.
                    labelControl.Appearance.TextOptions.Trimming = Trimming.None;
                    labelControl.AutoSizeMode = LabelAutoSizeMode.Vertical;
                }
            }
        }

        public Control WrappedLabel { get { return labelControl; } }

        public event MouseEventHandler MouseClick;
        public event EventHandler Loaded;

        /// <summary>
        /// Public construction always hooks the control's events.
        /// </summary>
        public DevExpressLabel([NotNull]LabelControl labelControl) : this(labelControl, true) { }

        /// <summary>
        /// With hookEvents false, nothing is subscribed, and the subclass must wire the events that
        /// should reach MouseClick and Loaded.
        /// </summary>
        protected DevExpressLabel([NotNull]LabelControl labelControl, bool hookEvents)
        {
            this.labelControl = labelControl;
            if (hookEvents)
            {
                labelControl.MouseClick += LabelControl_MouseClick;
                labelControl.HandleCreated += LabelControl_HandleCreated;
            }
        }

        /// <summary>
        /// Raises Loaded with the label control as sender once its window handle exists.
        /// </summary>
        protected void LabelControl_HandleCreated(object sender, EventArgs e)
        {
            Loaded?.Invoke(sender, e);
        }

        protected void LabelControl_MouseClick(object sender, MouseEventArgs e)
        {
            MouseClick?.Invoke(sender, e);
        }
    }
}
