/*
 * Base for tracks whose content is wider than the track and scrolls sideways under a scroll bar
 * placed below it. Render calls ScrollGraphics, which shifts the Graphics by -OffsetX and clips it
 * to the visible content. It then renders the contents while currentScrollRenderInfo lets
 * off-screen children be skipped. Disposing ScrollRenderInfo restores the transform and clip
 * before the borders and scroll bar are drawn unshifted. Moving the scroll bar sets OffsetX, and
 * hit tests add OffsetX back. LinkWith ties the width and scroll position of two tracks both ways.
 */
using System.Collections.Generic;
using Garvanor.Tracks;
using JetBrains.Annotations;
using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using LandaNor.EngineLib;
using static Qualara.GUI.GraphicsExtension;
using static LandaNor.EngineLib.AbstractBaseElement.HitTypes;

namespace Garvanor.Elements.Tracks {

    public abstract class ScrollableTrack : ResizableTrack {

        /// <summary>
        /// Dispose resets the whole transform, not just the translation, and sets the clip back to
        /// the paint's clip rectangle.
        /// </summary>
        protected class ScrollRenderInfo : IDisposable {
            internal readonly Graphics Graphics;
            internal readonly Rectangle ScreenRect;
            internal readonly Rectangle OldClipRectangle;
            internal readonly Rectangle NewClipRectangle;

            public ScrollRenderInfo(Graphics graphics, 
                Rectangle screenRect, Rectangle oldClipRectangle, Rectangle newClipRectangle) {
                Graphics = graphics;
                ScreenRect = screenRect;
                OldClipRectangle = oldClipRectangle;
                NewClipRectangle = newClipRectangle;
            }

            public void Dispose(){
                Graphics.ResetTransform();
                Graphics.SetClip(OldClipRectangle);
            }

            /// <summary>
            /// Compares against the clip after it has been shifted by OffsetX, the same space the
            /// translated Graphics draws children in.
            /// </summary>
            public bool IntersectsWith(Rectangle screenRect) {
                return NewClipRectangle.IntersectsWith(screenRect);
            }
        }

        public const string STR_FILTERED = "Filtered";
        protected Color BackgroundColor => (Model?.IsFiltered ?? false) ? Globals.FILTERED_COLOR : Color.White;
        #region fields

        private const int SCROLLBAR_H = 10;
        private const int FIRSTX = 5;
        private const int LEVELPITCH = 10;
        /// <summary>
        /// Keyed by level (column) index. FirstEmtpyLevelX takes its Count to place the next
        /// column.
        /// </summary>
        protected QualaraDictionary<int, List<Qualara.Common.Interval>> Levels = new QualaraDictionary<int, List<Qualara.Common.Interval>>();
        /// <summary>
        /// Horizontal scroll in pixels, derived from the scroll bar in scrollBar_ValueChanged.
        /// </summary>
        protected int OffsetX;
        protected readonly ScrollBarElement ScrollBar;
        protected ScrollRenderInfo currentScrollRenderInfo;
        #endregion

        #region .ctors

        protected ScrollableTrack(RectangleF rect)
            : base(rect) {
            currentScrollRenderInfo = null;

            #region ScrollBar
            // Placed just below the track's height and SCROLLBAR_H pixels tall.
            ScrollBar = new ScrollBarElement {
                RectInParent = new RectangleF(0, Height, Width, SCROLLBAR_H)
            };
            AddChild(ScrollBar, -1);
            ScrollBar.ScrollBarScrolled += scrollBar_ValueChanged;
            #endregion 
        }


        #endregion

        #region methods

        public void AdjustThumbPosition() {
            ScrollBar.AdjustThumbPosition();
        }



        #region render

        protected ScrollRenderInfo ScrollGraphics(PaintEventArgs args) {

            Graphics gr = args.Graphics;
            Rectangle sr = ScreenRect.SafeRectV();
            // Leaves 2 px at the right and 1 px at the bottom for the border lines Render draws
            // afterwards.
            InnerRect = new Rectangle(sr.X, sr.Y, sr.Width - 2, sr.Height - 1);

            // Content at x = OffsetX is drawn at the track's left edge. The content rectangle and
            // the paint clip are shifted the same way, and their intersection, grown by 1 px,
            // becomes the clip.
            gr.TranslateTransform(-OffsetX, 0);
            Rectangle contentRect = InnerRect;
            contentRect.Offset(OffsetX, 0); // used for drawing content
            Rectangle clip = args.ClipRectangle;
            clip.Offset(OffsetX, 0);
            contentRect.Intersect(clip);
            Rectangle contentClipRect = Rectangle.Truncate(contentRect);
            contentClipRect.Inflate(1, 1);
            gr.SetClip(contentClipRect);

            // The unshifted paint clip is kept as the rectangle to restore, and the shifted one as
            // the test rectangle.
            return new ScrollRenderInfo(gr, sr, args.ClipRectangle, clip);
        }

        public override void Render(PaintEventArgs args) {
            if (!(args.ClipRectangle.IntersectsWith(ScreenRect) 
                || args.ClipRectangle.IntersectsWith(ScrollBar.ScreenRect))) {
                return;
            }

            Graphics gr = args.Graphics;
            var scrollRenderInfo = ScrollGraphics(args);
            Rectangle sr = scrollRenderInfo.ScreenRect;
            using (scrollRenderInfo) {
                currentScrollRenderInfo = scrollRenderInfo;
                ScrollBar.Width = scrollRenderInfo.ScreenRect.Width;
                ScrollBar.ContentWidth = ContentWidth;
                RenderContents(args);
            }
            // While null, RenderElementsInContentArea draws every child without a clip test.
            currentScrollRenderInfo = null;
            gr.DrawLine(Pens.LightGray, InnerRect.Left, InnerRect.Y, InnerRect.Left, InnerRect.Bottom);
            gr.DrawLine(Pens.LightGray, InnerRect.Right, InnerRect.Y, InnerRect.Right, InnerRect.Bottom);
            gr.DrawLine(Pens.LightGray, InnerRect.Right + 2, InnerRect.Y, InnerRect.Right + 2, InnerRect.Bottom);
            ScrollBar.Render(args);
            // The highlight fill is drawn last, over the contents and borders.
            if (Model.IsHighlighted) {
                gr.FillRectangle(Globals.BrushTrackHighlight, sr);
            }
        }


        protected override void RenderContents(PaintEventArgs args) {
            RenderElementsInContentArea(args);
        }

        protected void RenderElementsInContentArea(PaintEventArgs args) {
            foreach (var child in zList) {
                if (currentScrollRenderInfo == null || currentScrollRenderInfo.IntersectsWith(child.ScreenRect)) {
                    child.Render(args);
                }
            } // foerach
        }
        #endregion render

        #region mouse
        private void scrollBar_ValueChanged(object sender, EventArgs e) {
            // Scales the slider position to content pixels before the integer cast. For example,
            // slider 50, content 800 and width 200 give an offset of 200.
            OffsetX = (int)((ScrollBar.SliderPosition * ContentWidth) / Width);
            Invalidate();
        }
        #endregion


        #region levels

        protected int FirstEmtpyLevelX() {
            
            return DefineLevelX(Levels.Count);
        }

        protected static int DefineLevelX(int level) {
            // Level 3 gives 5 + 3 * 10 = 35.
            return FIRSTX + level  * LEVELPITCH;

        }

        /// <summary>
        /// Brings back 50 for x == 505
        /// </summary>
        protected int FromScreenXtoLevel(int x) {
            // Inverse of DefineLevelX after removing the parent offset and the track's own x. With
            // both at 0, any x from 35 to 44 gives level 3.
            return (int)((x - parentOffset.X - RectInParent.X - FIRSTX)/LEVELPITCH);

        }
        #endregion levels


        #region mouse events
        public override bool IsChildHit(Point p, ChildHitArgs args) {
            // Points outside the track clear HitChild and report no hit.
            if (!ScreenRect.Contains(p)) {
                args.HitChild = null;
                return false;
            }
            // Shifts the point into content coordinates, matching the scrolled layout of the
            // children.
            p.Offset(OffsetX,0 );
            return base.IsChildHit(p, args);
        }

        #region scroll bar

        public DraggableElement HitThumb(Point p) {
         
            // Tests only the scroll bar, with the mouse-down hit type. It returns null when the
            // hit child is not a DraggableElement.
            var args = new ChildHitArgs(HitTypes.MouseDown);
            if (ScrollBar.IsChildHit(p, args)) {
                return args.HitChild as DraggableElement;
            }
            return null;
        }
        #endregion ScrolLBar
        #endregion mouse events
        #region scroll DistanceUnitTypes linked to other tracks
        public virtual object ScrollLinkKey => null;

        /// <summary>
        /// Logically links this track with other, so when this is resized, other is resized and vv.    
        ///     
        /// </summary>
        public virtual void LinkWith([CanBeNull] ScrollableTrack other) {
            // Subscribes handlers on both tracks, so each call adds another set, and no code here
            // removes them. The other track first takes this track's width.
            if (other == null) {
                return;
            }

            SizeChanged += (s, a) => {
                other.Width = Width;
            };
            ScrollBar.ScrollBarScrolled += (s, a) => PropagateScrollState(other);

            other.SizeChanged += (s, a) => {
                Width = other.Width;
            };
            other.ScrollBar.ScrollBarScrolled += (s, a) => other.PropagateScrollState(this);
            other.Width = Width;
        }

        protected internal void PropagateScrollState(ScrollableTrack other) {
            // Acts only when the positions differ, so when a linked track echoes the change back,
            // the echo stops here instead of looping.
            int was = other.ScrollBar.SliderPosition;
            if (was != ScrollBar.SliderPosition) {
                other.ScrollBar.SliderPosition = ScrollBar.SliderPosition;
                other.ScrollBar.RaiseScrollBarScrolled(this, new ScrollEventArgs(ScrollEventType.ThumbPosition, was, ScrollBar.SliderPosition));
            }
        }

        public virtual void InvalidateLinkedTracks() {
            // Tracks with a ScrollLinkKey on a Plate repaint their whole link group; all others
            // call InvalidateAll.
            if (ScrollLinkKey != null) {
                Plate plate = Parent as Plate;
                if (plate != null) {
                    plate.InvalidateScrollableTrackGroup(ScrollLinkKey);
                    return;
                }
            }
            InvalidateAll();
        }
        #endregion
        #endregion

    }
}
