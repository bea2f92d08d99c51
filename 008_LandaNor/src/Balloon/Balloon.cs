using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Qualara.GUI;
using LandaNor.Balloon.RenderableItem;

namespace LandaNor.Balloon
{
    /// <summary>
    /// Draws a message box type thing at a given location; changes location by some known amount if it needs to
    /// </summary>
    public abstract class Balloon : IDisposable, IEquatable<Balloon>
    {
        // padding around message
        protected const int PADDING = 3;
        // radius of rounded corner
        protected const int ROUNDING = 2;
        // padding around the area to repaint with respect to lifetime of the balloon; add to balance antialiased pixels
        public const int DIRTY_RECTANGLE_PADDING = 3;

        /// <summary>
        /// The colour value of the default fill, for callers that need a Color rather than a Brush.
        /// </summary>
        public static readonly Color DEFAULT_FILL_COLOR = Color.Cornsilk;
        protected static readonly Brush DEFAULT_FILL_BRUSH = Brushes.Cornsilk;
        protected static readonly Pen DEFAULT_OUTLINE_PEN = Pens.DarkGray;
        public static readonly Brush DEFAULT_TITLE_BRUSH = Brushes.DimGray;
        public static readonly Brush DEFAULT_MESSAGE_BRUSH = Brushes.Black;

        /// <summary>
        /// Per-letter sizes used to estimate text when no Graphics is available. They stay zero
        /// until the first measurement with a real Graphics, so estimates made before that are
        /// zero-sized.
        /// </summary>
        public static int DefaultWidthPerLetter = 0;
        public static int DefaultHeightPerLetter = 0;

        private string title;
        private Font titleFont;
        private Font messageFont;

        private IRenderable renderableItem;

        // these aren't really need to be cached but they make the code easier to read
        protected SizeF TitleSize;
        /// <summary>
        /// Cached by UpdateBalloonSize and read by GetSize and the render methods, so it is only
        /// valid after a measurement.
        /// </summary>
        public SizeF MessageSize;

        // this is because I am a terrible person and use two different ways to try to prevent measuring when I don't need to
        public bool Measured;

        // previous location of the hover balloon
        protected Rectangle SrRect;
        // to save having to recalculate this really annoying 90 degree rotation thing all the time
        public int RightExtent;
        /// <summary>
        /// Public fields that the balloon's own code never sets.
        /// </summary>
        public int BottomExtent;

        /// <summary>
        /// Get the MessageSize via graphics
        /// </summary>
        /// <param name="graphics">If non-<c>null</c>, will be used to get the measurements, if <c>null</c>, will go off of the default
        /// sizes derived from other objects rendering in that container.</param>
        /// <returns>The dimensions of the message as rendered in graphics</returns>
        protected abstract SizeF GetMessageMeasurements(Graphics graphics);
        /// <summary>
        /// Called on every render after the size is updated, before the frame is drawn, so it sees
        /// the current size.
        /// </summary>
        public abstract void ShiftIfNeeded();

        /// <summary>
        /// Render the string part of this balloon
        /// </summary>
        /// <param name="graphics">If non-<c>null</c>, will be used to get the measurements, if <c>null</c>, will go off of the default
        /// sizes derived from other objects rendering in that container.</param>
        /// <param name="xLoc">Upper left x coordinate of the balloon</param>
        /// <param name="yLoc">Y coordinate of where we should start rendering; incremented or decremented as appropriate for accurate rendering of next element</param>
        protected abstract void RenderMessage(Graphics graphics, int xLoc, ref int yLoc);

        /// <summary>
        /// Decides whether a balloon already shows the given content; derived classes compare the
        /// title and their messages.
        /// </summary>
        public abstract bool Equals(Balloon other);

        // because we need to know how to rebuild the balloon, and that is sealed up in here
        public string Title
        {
            get { return title; }
            protected set
            {
                title = value;
                // If this is changed, we should re-measure
                Measured = false;
            }
        }
        public Font TitleFont
        {
            get { return titleFont; }
            set
            {
                titleFont = value;
                // If this is changed, we should re-measure
                Measured = false;
            }
        }

        public Brush TitleBrush { get; set; }
        public Font MessageFont
        {
            get { return messageFont; }
            set
            {
                messageFont = value;
                // If this is changed, we should re-measure
                Measured = false;
            }
        }

        public Brush FillBrush { get; set; }
        public Pen OutlinePen { get; set; }

        public IRenderable RenderableItem
        {
            get { return renderableItem; }
            set
            {
                 // Only a value that differs from the current item forces a new measurement.
                 if (!Equals(renderableItem, value))
                    Measured = false;

                // The previous item is disposed when replaced, so the balloon owns whatever item
                // it holds.
                if (!ReferenceEquals(renderableItem, value))
                    renderableItem?.Dispose();

                renderableItem = value;
            }
        }

        // Remember where we were drawing before; need to make sure we refresh both of those rectangles.
        protected Rectangle PreviousDirtyRect = Rectangle.Empty;

        public void SetLocation(int x, int y)
        {
            // Saves the old redraw area before moving, so DirtyRect can cover both the old and the
            // new position.
            PreviousDirtyRect = CurrentDirtyRect;
            SrRect.Y = y;
            SrRect.X = x;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">x-coordinate of upper left corner of the message</param>
        /// <param name="y">y-coordinate of upper left corner of the message</param>
        /// <param name="title">Title of the message</param>
        /// <param name="renderableItem">Something to render inside the balloon in addition to the message</param>
        public Balloon(int x, int y, string title, IRenderable renderableItem = null)
        {
            TitleBrush = DEFAULT_TITLE_BRUSH;
            FillBrush = DEFAULT_FILL_BRUSH;
            OutlinePen = DEFAULT_OUTLINE_PEN;
            Measured = false;

            // The size starts as zero and is filled in by UpdateBalloonSize.
            SrRect = new Rectangle(x, y, 0, 0);

            Title = title;
            RenderableItem = renderableItem;
        }

        public virtual Rectangle ScreenRect => SrRect;

        /// <summary>
        /// Rectangle that needs to be redrawn for the current location and size
        /// </summary>
        protected virtual Rectangle CurrentDirtyRect
        {
            get
            {
                // Grows ScreenRect by PADDING and by DIRTY_RECTANGLE_PADDING to cover antialiased
                // edge pixels. Example: for a 100x40 balloon at (10,20) this gives (7,14,109,58).
                return new Rectangle(ScreenRect.X - PADDING,
                    ScreenRect.Y - PADDING - DIRTY_RECTANGLE_PADDING,
                    ScreenRect.Width + 2 * PADDING + DIRTY_RECTANGLE_PADDING,
                    ScreenRect.Height + 2 * PADDING + 2 * DIRTY_RECTANGLE_PADDING);
            }
        }

        /// <summary>
        /// Rectangle(s) to invalidate, which include the current and previous one in a single rect for call simplicity
        /// </summary>
        public virtual Rectangle DirtyRect => PreviousDirtyRect.SafeUnion(CurrentDirtyRect);

        /// <summary>
        /// Convenience method so we can use this information in derived renderings as well;
        /// </summary>
        public static SizeF MeasureString(Graphics grahics, string toMeasure, Font stringFont)
        {
            // A null string measures as empty, which lets a missing title or message take up no
            // space.
            if (toMeasure == null)
                return SizeF.Empty;

            if (grahics == null)
                return new SizeF(DefaultWidthPerLetter * toMeasure.Length, DefaultHeightPerLetter);

            return grahics.MeasureString(toMeasure, stringFont);
        }

        protected virtual SizeF GetTitleMeasurements(Graphics graphics)
        {
            return MeasureString(graphics, Title, TitleFont);
        }

        /// <summary>
        /// Get our size based on our measures
        /// </summary>
        protected virtual Size GetSize()
        {
            // The title and message are stacked, so their heights add up while only the wider of
            // the two counts, plus PADDING on each side.
            int width = (int)Math.Max(MessageSize.Width, TitleSize.Width) + 2 * PADDING;
            int height = (int)(TitleSize.Height + MessageSize.Height + 2 * PADDING);

            if (RenderableItem == null)
                return new Size(width, height);

            // The item sits below the text, so its height is added; the balloon is at least as
            // wide as the item plus padding.
            return new Size(Math.Max(width, RenderableItem.Width + 2 * PADDING), RenderableItem.Height + height);
        }
        /// <summary>
        /// Should we allow this window to redraw itself if we think it goes off the client area
        /// </summary>
        public bool NoShift { get; set; }

        /// <summary>
        /// Measure the default letter size
        /// </summary>
        /// <param name="graphics"></param>
        protected void SetDefaultLetterSize(Graphics graphics)
        {
            // Measures only once per process; the first balloon measured with a real Graphics sets
            // the size for all balloons.
            if (DefaultHeightPerLetter != 0)
                return;

            // 1.1 times the measured letter size, so text estimated without a Graphics errs on the
            // large side.
            DefaultHeightPerLetter = (int)(1.1 * graphics.MeasureString("Bp", TitleFont).Height);
            DefaultWidthPerLetter = (int)(1.1 * graphics.MeasureString("W", TitleFont).Width);
        }
        public void UpdateBalloonSize(Graphics graphics)
        {
            // Just to make the name/location consistent with the rest of the program; makes this static font less
            // static and keeps other code from needing to call this
            if (Measured)
                return;

            TitleSize = GetTitleMeasurements(graphics);
            MessageSize = GetMessageMeasurements(graphics);
            RenderableItem?.GetMeasurements(graphics);

            // Only the size is replaced; the location set by SetLocation is kept.
            SrRect.Size = GetSize();

            // If there are default graphics, we won't need to force a rerender at draw time.
            if (graphics == null)
                return;

            Measured = true;
            SetDefaultLetterSize(graphics);
        }

        /// <summary>
        /// Draw the bounding box and shadow
        /// </summary>
        /// <param name="graphics">What to render into</param>
        /// <returns>True if we have increased our size, indicating .our listener should remeasure</returns>
        protected virtual bool RenderBalloon(Graphics graphics)
        {
            // The size from before this render, used to detect growth.
            Size formerScreenRectSize = ScreenRect.Size;

            UpdateBalloonSize(graphics);

            // Must follow the size update so that any shift uses the current size.
            ShiftIfNeeded();
            graphics.DrawFilledRectangleWithShadow(OutlinePen, FillBrush, SrRect, PADDING, ROUNDING);

            Size newSize = ScreenRect.Size;
            // Only growth is reported; a shrinking balloon returns false.
            return (newSize.Width > formerScreenRectSize.Width) ||
                (newSize.Height > formerScreenRectSize.Height);
        }

        /// <summary>
        /// Draw the title of this balloon (if specified)
        /// </summary>
        /// <param name="graphics"> What to render into</param>
        /// <param name="xLoc">Upper left x coordinate of the balloon</param>
        /// <param name="yLoc">Y coordinate of where we should start rendering; incremented or decremented as appropriate for accurate rendering of next element</param>
        protected virtual void RenderTitle(Graphics graphics, int xLoc, ref int yLoc)
        {
            if (Title == null)
                return;

            graphics.DrawString(Title, TitleFont, TitleBrush, xLoc, yLoc);
            // Moves the next element down by the cached title height, which keeps drawing in step
            // with GetSize.
            yLoc += (int)TitleSize.Height;
        }

        /// <summary>
        /// RenderableItem
        /// </summary>
        /// <param name="graphics">What to render into</param>
        /// <param name="xLoc">Upper left x coordinate of the balloon</param>
        /// <param name="yLoc">Y coordinate of where we started rendering; needed to transpose our graphics from the larger canvas to within our window</param>
        protected virtual void RenderItem(Graphics graphics, int xLoc, int yLoc)
        {
            if (RenderableItem == null)
                return;

            // The item draws in its own coordinates starting at (xLoc, yLoc); the translation is
            // undone when the using block ends.
            using (graphics.TemporarirlyTranslateTo(xLoc, yLoc))
            {
                // The inner width, matching the PADDING that GetSize added on each side.
                int width = SrRect.Width - 2 * PADDING;
                RenderableItem.Render(graphics, width);
            }
        }

        /// <summary>
        /// Render the balloon completely; draw the frame, then draw each item (title, string, image) individually
        /// </summary>
        /// <param name="args">Paint arguments holding the graphics to render into</param>
        /// <returns>True if we have modified our size; client should re-measure if true</returns>
	    public virtual bool Render(PaintEventArgs args)
	    {
	        Graphics graphics = args.Graphics;
	        // The ClearType hint applies only while the balloon is drawn and is switched back
	        // afterwards.
	        using (graphics.TemporarilySwitchTo(TextRenderingHint.ClearTypeGridFit))
	        {
	            // The frame is drawn first because it measures and may shift SrRect; the positions
	            // below are read only after that.
	            var measureNeeded = RenderBalloon(graphics);
	            int xLoc = SrRect.X + PADDING;
	            int yLoc = SrRect.Y + PADDING;

	            RenderTitle(graphics, xLoc, ref yLoc);

	            // RenderMessage advances yLoc
	            RenderMessage(graphics, xLoc, ref yLoc);

	            // The item goes below the title and message, because yLoc has already been moved
	            // past both.
	            RenderItem(graphics, xLoc, yLoc);

	            return measureNeeded;
	        }
	    }

        public virtual void Dispose()
        {
            renderableItem?.Dispose();
        }
    }
}
