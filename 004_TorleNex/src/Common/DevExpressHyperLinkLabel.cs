/*
 * Specializes the DevExpress label wrapper for a HyperlinkLabelControl. The base is built without
 * its own event hooks. This class instead forwards HyperlinkClick to the base MouseClick event and
 * HandleCreated to the base Loaded event. It overrides colour and underline handling, because a
 * hyperlink label draws through link appearance settings rather than the plain foreground colour
 * and font style.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using System.Drawing;
using System.Windows.Forms;

namespace TorleNex.Common
{
    public class DevExpressHyperLinkLabel : DevExpressLabel
    {
        private readonly HyperlinkLabelControl hyperLinkLabelControl;

        public override Color ForeColor
        {
            // Reads back LinkColor, which the setter keeps equal to every other state colour.
            get { return hyperLinkLabelControl.Appearance.LinkColor; }
            set
            {
                // One colour is applied to the normal, link, pressed and visited states, so the
                // link never changes colour as it is used.
                hyperLinkLabelControl.Appearance.ForeColor
                = hyperLinkLabelControl.Appearance.LinkColor
                = hyperLinkLabelControl.Appearance.PressedColor
                = hyperLinkLabelControl.Appearance.VisitedColor 
                = value;

                // Hover color
                hyperLinkLabelControl.AppearanceHovered.ForeColor = value;
                // The UseForeColor flags are needed so the hovered and pressed appearances use the
                // colour just set.
                hyperLinkLabelControl.AppearanceHovered.Options.UseForeColor = true;

                // Pressed color
                hyperLinkLabelControl.AppearancePressed.ForeColor = value;
                hyperLinkLabelControl.AppearancePressed.Options.UseForeColor = true;
            }
        }

        public override bool Underlined
        {
            // Reads true only for AlwaysUnderline, so any other LinkBehavior reads as false.
            get { return hyperLinkLabelControl.LinkBehavior == LinkBehavior.AlwaysUnderline; }
            set
            {
                if (value)
                {
                    // An underline also gets the hand cursor, and removing it restores the default
                    // cursor.
                    hyperLinkLabelControl.LinkBehavior = LinkBehavior.AlwaysUnderline;
                    hyperLinkLabelControl.Cursor = Cursors.Hand;
                }
                else
                {
                    hyperLinkLabelControl.LinkBehavior = LinkBehavior.NeverUnderline;
                    hyperLinkLabelControl.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Passing false stops the base from also hooking MouseClick, so a click is not raised
        /// twice through HyperlinkClick.
        /// </summary>
        public DevExpressHyperLinkLabel([NotNull]HyperlinkLabelControl hyperLinkLabelControl) : base(hyperLinkLabelControl, false)
        {
            this.hyperLinkLabelControl = hyperLinkLabelControl;
            hyperLinkLabelControl.HyperlinkClick += HyperLinkLabelControl_HyperlinkClick;
            hyperLinkLabelControl.HandleCreated += LabelControl_HandleCreated;
        }

        private void HyperLinkLabelControl_HyperlinkClick(object sender, HyperlinkClickEventArgs e)
        {
            // Reports the link click as a MouseClick, using the mouse arguments carried by the
            // DevExpress event.
            LabelControl_MouseClick(sender, e.MouseArgs);
        }
    }
}
