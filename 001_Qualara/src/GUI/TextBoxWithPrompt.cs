/*
 * Paints a prompt over an empty, unfocused text box by drawing on top of the native control after
 * each paint message. Every change that can flip IsPromptShown (text, focus, prompt text or
 * colour) invalidates the control, so the next paint either adds the prompt or leaves it out.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A text box that shows a prompt in its own color while it is empty and has no focus.
    /// </summary>
    public class TextBoxWithPrompt : TextBox
    {
        /// <summary>
        /// Windows message number of a paint request, checked in WndProc.
        /// </summary>
        private const int WM_PAINT = 0x000F;

        private string promptText = string.Empty;
        private Color promptColor = SystemColors.GrayText;

        [Category("Appearance")]
        [DefaultValue("")]
        public string PromptText
        {
            get { return promptText; }
            set
            {
                // A null prompt is stored as empty, so IsPromptShown can read its Length, and an
                // empty prompt is never drawn.
                promptText = value ?? string.Empty;
                Invalidate();
            }
        }

        [Category("Appearance")]
        public Color PromptColor
        {
            get { return promptColor; }
            set
            {
                promptColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// True while the prompt is drawn in place of the text.
        /// </summary>
        [Browsable(false)]
        public bool IsPromptShown => TextLength == 0 && !Focused && promptText.Length > 0;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The prompt is drawn after the base handler so that it lands on top of what the
            // native control just painted.
            if (m.Msg == WM_PAINT && IsPromptShown)
            {
                using (var g = CreateGraphics())
                {
                    TextRenderer.DrawText(g, promptText, Font, ClientRectangle, promptColor, BackColor,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
            }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
    }
}
