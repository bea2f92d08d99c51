/*
 * Scoped helpers for using blocks that change one Graphics setting on construction and put it back
 * on Dispose. They cover the smoothing mode, the clip, and the text rendering hint. When they are
 * nested, each must be disposed in reverse order so it restores the value it saw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public class SmoothingPreserver : IDisposable
    {
        private readonly SmoothingMode prevMode;
        private readonly Graphics graphics;

        public SmoothingPreserver(Graphics graphics, SmoothingMode newMode)
        {
            this.graphics = graphics;
            // The current mode is read before it is overwritten; that saved value is what Dispose
            // restores.
            this.prevMode = graphics.SmoothingMode;
            graphics.SmoothingMode = newMode;
        }

        public void Dispose()
        {
            graphics.SmoothingMode = prevMode;
        }
    }

    /// <summary>
    /// A struct, so a copy made by assignment shares the same saved region and Graphics reference.
    /// </summary>
    internal struct ClipPreserver : IDisposable
    {
        private readonly Graphics graphics;
        private readonly Region oldClip;

        public ClipPreserver(Graphics graphics, Rectangle clipRect)
        {
            this.graphics = graphics;
            oldClip = graphics.Clip;
            graphics.SetClip(clipRect);
        }

        public void Dispose()
        {
            // Resetting makes the clip unbounded, so intersecting it with the saved region leaves
            // exactly the earlier clip.
            graphics.ResetClip();
            graphics.IntersectClip(oldClip);
        }
    }

    public class TextRenderingMode : IDisposable
    {
        private readonly System.Drawing.Text.TextRenderingHint prevMode;
        private readonly Graphics graphics;

        public TextRenderingMode(Graphics graphics, System.Drawing.Text.TextRenderingHint newMode)
        {
            this.graphics = graphics;
            this.prevMode = graphics.TextRenderingHint;
            graphics.TextRenderingHint = newMode;
        }

        public void Dispose()
        {
            graphics.TextRenderingHint = prevMode;
        }
    }
}
