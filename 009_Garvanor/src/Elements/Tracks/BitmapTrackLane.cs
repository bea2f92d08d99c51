using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using Qualara;
using Qualara.Exceptions;
using LandaNor.EngineLib;
using log4net;
using Garvanor.Elements.Bitmaps;

namespace Garvanor.Elements.Tracks
{
	/// <summary>
	/// Base class for tracks that are defined by a source rectangle against an available bitmap.
	/// Additionally, when complete, the bitmap will be cloned as a static image.
	/// </summary>
	public abstract class BitmapTrackLane : BaseElement, ITrackLane, IBitmapLane
	{
		#region private read-only data members

		/// <summary>
		/// Shared by all lanes, so every stack created in this process gets a different suffix.
		/// </summary>
		private static int seqNum =0;

		#endregion  //private read-only data members

		#region public read-only properties

        public abstract object LaneKey { get; }

        #endregion  //public read-only properties

        #region public properties

        public abstract BitmapConfig GetBitmapConfig();

        public abstract bool RenderBitmap(BitmapInfo bmp);

        protected BitmapStack bitmapStack = null;

        public BitmapStack BitmapStack
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the stack exists,
                // the inner one stops two threads that both saw null from each building a stack.
                if (bitmapStack == null)
                {
                    lock (this)
                    {
                        if (bitmapStack == null)
                        {
                            // we only create the actual bitmap stack once the object needs to operate so that
                            // lane types can be configured prior to first use
                            bitmapStack = BitmapTrackUtils.CreateBitmapStack(this);
                            // The shared counter keeps stack names distinct when lanes share a
                            // Name; Interlocked guards against two lanes building stacks at once
                            // on different threads.
                            bitmapStack.Name = Name + Interlocked.Increment(ref seqNum).ToString();
                        }
                    }
                }

                return bitmapStack;
            }
        }

        public bool IsGray { get; set; }

        public virtual Color BackgroundColor
        {
            get { return IsGray ? Globals.LANE_BACKGROUND_GRAY : Globals.LANE_BACKGROUND_NORMAL; }
        }

        #endregion  //public properties

		#region constructors and destructors
		
		public BitmapTrackLane(RectangleF rectInParent, bool isGray)
			: base(rectInParent)
		{
		    IsGray = isGray;
            // the bitmap stack is being lazy loaded as lanes can be deserialized
		    bitmapStack = null;

			// allow for highlight status via mouse move / leave
			MouseEnters += OnMouseEnter;
			MouseLeaves += OnMouseLeave;
		}

		#endregion  //constructors and destructors

		#region public methods

        public void InvertElements()
        {
            // Reading BitmapStack here builds the stack if it does not exist yet, so a flip is
            // never lost on a lane that has not drawn.
            if (BitmapStack != null)
            {
                BitmapStack.FlipVertical();
            }
        }

        #endregion //public methods


        #region protected methods
		
		protected virtual string GetStatusText()
		{
			return Name;
		}

		protected virtual void OnMouseLeave(object sender, EventArgs e)
		{
			// Only a change of state touches the status bar and repaints, so repeated leave events
			// cost nothing.
			if (IsHighlighted == true)
			{
				IsHighlighted = false;
				MainForm.SetStatusText("");
			    InvalidateAll();
			}
		}

		protected virtual void OnMouseEnter(object sender, MouseEventArgs e)
		{
			if (IsHighlighted == false)
			{
				IsHighlighted = true;
				MainForm.SetStatusText(GetStatusText());
			    InvalidateAll();
			}
		}

	    void InvalidateAll()
	    {
	        // A lane inside a scrollable track repaints every linked track, so the highlight shows
	        // consistently across them.
	        if (Parent is ScrollableTrack)
	        {
	            ((ScrollableTrack) Parent).InvalidateLinkedTracks();
	        }
	        else if (Parent is Track)
	        {
	            ((Track) Parent).InvalidateAll();
	        }
            else
            {
                Invalidate();
            }
	    }

		#endregion // protected methods

        #region internal methods

	    protected internal int GetInitialBitmapHeight()
	    {
            return BitmapTrackUtils.GetInitialBitmapHeight(this);
	    }

		/// <summary>
		/// outline the given rectangle when the lane is highlighted.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="ssr"></param>
		protected void RenderHighlight(Graphics g, Rectangle ssr)
		{
			// Drawing nothing when not highlighted lets callers invoke this on every paint.
			if (IsHighlighted == false)
			{
				return;
			}
			
			Pen whitePen = Pens.Yellow;
			Pen blackPen = Pens.DarkOrange;

			// The outer outline is one pixel narrower so its right edge stays inside the
			// rectangle; the inner one is inset by one pixel on each side.
			g.DrawRectangle(whitePen, ssr.Left, ssr.Top, ssr.Width - 1, ssr.Height - 0);
			g.DrawRectangle(blackPen, ssr.Left + 1, ssr.Top + 1, ssr.Width - 3, ssr.Height - 2);
		}

        protected bool PrepareAndRenderBitmap(Graphics gr, Rectangle sr)
        {
            return BitmapTrackUtils.PrepareAndRenderBitmap(gr, sr, this);
        }

        /// <summary>
        /// Handing BitmapStack rather than the field builds the stack on demand before rendering is
        /// queued.
        /// </summary>
        public virtual bool QueueRenderBitmap(int level, bool inBackground, BitmapRenderedHandler completeHandler = null)
        {
            return TrackLoadUtils.QueueRenderBitmap(this, BitmapStack, level, inBackground, completeHandler);
        }

	    protected internal void CancelBitmapRendering()
		{
            TrackLoadUtils.CancelBitmapRendering(this);
	    }

        #endregion  //internal methods
	}
}
