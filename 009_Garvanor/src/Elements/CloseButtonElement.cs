using System;
using System.Drawing;
using System.Windows.Forms;
using LandaNor.EngineLib;

namespace Garvanor.Elements
{
    /// <summary>
    /// The button to close a plate.
    /// Just a <see cref="BaseElement"/> which should be added to the mainlayer of the plate as a child-element
    /// </summary>
    class CloseButtonElement : BaseElement
    {
		private Bitmap bmpBack; 
		private Bitmap bmpBackOver;

        /// <summary>
        /// The constructor to create a CloseButtonElement
        /// </summary>
        public CloseButtonElement()
        {
            this.MouseEnters += new MouseEventHandler((se, e) => this.Highlight());
            this.MouseLeaves += new EventHandler((se, e) => this.UnHighlight());

            this.LeftClick += new MouseEventHandler(CloseButtonElementDowns);
            this.IsHighlightAllowed = true;
         }

		public override void Render(PaintEventArgs args)
		{
			// The bitmaps are made on first render from the current Width and are not rebuilt if
			// the width changes later.
			if (bmpBack == null)
			{
			    bmpBack = Garvanor.GuiUtils.CreateCloseButton((int) Width, CLOSE_BUTTON_BACK_COLOR);
			    bmpBackOver = Garvanor.GuiUtils.CreateCloseButton((int) Width, CLOSE_BUTTON_HIGHLIGHT_COLOR);
			}

		    var rect = ScreenRect;
		    // Square button sized by the element width, whatever its height.
		    var buttonRect = new Rectangle(rect.X, rect.Y, rect.Width, rect.Width);
            Graphics gr = args.Graphics;

		    var oldClip = gr.ClipBounds;
            // The clip is cleared so the button can draw outside the parent's clip region. It is
            // only drawn where the invalidated area touches it, and the old clip is put back
            // after.
            gr.ResetClip();
            if (args.ClipRectangle.IntersectsWith(buttonRect))
                gr.DrawImage(IsHighlighted ? bmpBackOver : bmpBack, buttonRect.X, buttonRect.Y);
            gr.SetClip(oldClip);
        }

        public override Rectangle ScreenRect
        {
            get
            {
	            Rectangle parentRect = this.Parent.ScreenRect;
	            // Y is held at 0 or more, so the button stays on screen when the parent is
	            // scrolled up past the top.
	            return new Rectangle((int)(parentRect.X + X), (int)Math.Max(0f, parentRect.Y + Y), (int)Width, (int)Height);
            }
        }

        /// <summary>
        /// Gets called whenever the <see cref="CloseButtonElement"/> gets clicked
        /// </summary>
        /// <param name="sender">MouseEvent Parameter. Not used</param>
        /// <param name="e">MouseEvent Parameter. Not used</param>
        private void CloseButtonElementDowns(object sender, MouseEventArgs e)
        {
            var plate = this.Parent as Plate;
            if (plate != null)
            {
                // Closes the plate only when the button sits directly on a Plate, unpinned first as
                // the stage's RemoveAllPlates does, so the map list's Pin box unticks with it.
                (plate.DrawingControl as Garvanor.Controls.MapStage)?.SetMapPinned(plate.MapId, false);
                plate.ClosePlate(false, false);
            }
        }

		private static readonly Color CLOSE_BUTTON_BACK_COLOR = Pens.Maroon.Color;
		private static readonly Color CLOSE_BUTTON_HIGHLIGHT_COLOR = Pens.Red.Color;
	}
}
