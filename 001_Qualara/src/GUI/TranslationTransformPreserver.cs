/*
 * Moves a Graphics' origin by the given offsets for a using block and moves it back on Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public class TranslationTransformPreserver : IDisposable
    {
        private readonly int xOffSet;
        private readonly int yOffSet;
        private readonly Graphics graphics;

        public TranslationTransformPreserver(Graphics graphics, int xOffSet, int yOffSet)
        {
            this.graphics = graphics;
            this.xOffSet = xOffSet;
            this.yOffSet = yOffSet;
            graphics.TranslateTransform(xOffSet, yOffSet);
        }

        public void Dispose()
        {
            // This applies the opposite translation instead of restoring a saved matrix. It
            // therefore returns to the earlier transform only if other transform changes made
            // inside the block are undone first.
            graphics.TranslateTransform(-xOffSet, -yOffSet);
        }
    }
}
