using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A label that draws its message over a shadow (black unless set) one pixel down and right,
    /// so that the text stays readable on any background.
    /// </summary>
    public class ShadowLabel : Control
    {
        private string message;

        public ShadowLabel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            BackColor = Color.Transparent;
        }

        public Color ShadowColor { get; set; } = Color.Black;

        public string Message
        {
            get => message;
            set
            {
                message = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (string.IsNullOrEmpty(message))
                return;
            var bounds = new Rectangle(1, 1, Width - 1, Height - 1);
            TextRenderer.DrawText(e.Graphics, message, Font, bounds, ShadowColor, TextFormatFlags.WordBreak);
            bounds.Offset(-1, -1);
            TextRenderer.DrawText(e.Graphics, message, Font, bounds, ForeColor, TextFormatFlags.WordBreak);
        }
    }
}
