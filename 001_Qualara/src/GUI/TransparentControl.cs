using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A control with a see-through background: it shows its parent, or the BackgroundControl when
    /// one is set, behind what it paints.
    /// </summary>
    public class TransparentControl : Control
    {
        public TransparentControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
        }

        /// <summary>
        /// The control whose picture is drawn behind this one, for a control that is not this one's
        /// parent but lies beneath it; null for the parent.
        /// </summary>
        public Control BackgroundControl { get; set; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            var background = BackgroundControl;
            if (background == null || background == this || background.Width <= 0 || background.Height <= 0 ||
                !background.Visible)
            {
                base.OnPaintBackground(e);
                return;
            }

            using (var bitmap = new Bitmap(background.Width, background.Height))
            {
                background.DrawToBitmap(bitmap, new Rectangle(Point.Empty, background.Size));
                var offset = IsHandleCreated && background.IsHandleCreated
                    ? background.PointToClient(PointToScreen(Point.Empty))
                    : new Point(Left - background.Left, Top - background.Top);
                e.Graphics.DrawImage(bitmap, -offset.X, -offset.Y);
            }
        }
    }
}
