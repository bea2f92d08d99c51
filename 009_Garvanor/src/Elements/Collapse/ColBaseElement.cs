/*
 * Base for elements placed in a collapse panel, holding the panel, the container and an unzoomed
 * horizontal position derived from the element's nucleotide span. The screen rectangle applies the
 * container's zoom and scroll and the panel's vertical scale, and hit testing and invalidation
 * both derive from it. Distributors stack elements by writing StackedCoordinate and Level2.
 */
using System.Drawing;
using Qualara.Common;
using Qualara.GUI;
using Garvanor.Controls.Collapse;

namespace Garvanor.Elements.Collapse
{
    public abstract class ColBaseElement : IStackableElement
    {
        public CollapseContainerControl Container;
        public CollapsePanel ParentPanel;   // the DATA panel the element is inside

        /// <summary>
        /// X and Width are in unzoomed pixels, filled by AdjustPositionsFromModel and scaled by
        /// Zoom when the screen rectangle is built.
        /// </summary>
        public double X;

        public double Width;

        public int Height;
        public int ZIndex;
        public const int GAPY = 1;

        public virtual int Y { get; set; }

        private bool isHighlighted;
        public virtual bool IsHighlighted { get { return isHighlighted; } set { isHighlighted = value; } }
        public bool IsStickyHighlighted { get; set; }

        public bool IsSelected;

        public abstract Interval NucSpan { get; set; }

        public virtual Rectangle ScreenRect { get { return ScreenRectUnSafe.SafeRectH(); } }

        public virtual Rectangle ScreenRectUnSafe
        {
            get
            {
                CollapseContainerControl cont = Container;
                // GAPY is added after vertical scaling, so each element's rectangle extends one
                // pixel below its scaled height.
                Rectangle sr = new Rectangle((int)(X * cont.Zoom + cont.ScrollOffsetX), (int)(Y * ParentPanel.ScaleY),
                    (int)(Width * cont.Zoom), (int)(Height * ParentPanel.ScaleY) + GAPY);
                return sr;
            }
        }

        public virtual bool IsHit(Point p)
        {
            return ScreenRect.Contains(p);
        }

        public virtual Rectangle DirtyRectangle
        {
            get
            {
                Rectangle r = ScreenRect;
                r.Inflate(5, 5);
                // Inflating adds 5 px on every side, and then 5 more are added to the right and
                // bottom. Example: (10,10,20,20) becomes (5,5,30,30) and then (5,5,35,35).
                return new Rectangle(r.X, r.Y, r.Width + 5, r.Height + 5);
            }
        }

        public virtual void Invalidate()
        {
            if (ParentPanel != null) ParentPanel.Invalidate(DirtyRectangle);
        }

        public abstract void Render(ColPanelPaintRequest e);

        /// <summary>
        /// Requires Container and a non-null NucSpan, because both are read here.
        /// </summary>
        public void AdjustPositionsFromModel()
        {
            //Element inside container takes in account the offsets

            X = (NucSpan.Left - Container.NucOffset) * Container.PixPerNucUnzoomed;
            Width = NucSpan.Length * Container.PixPerNucUnzoomed;
        }

        public override string ToString()
        { return string.Format("[element at {0}]", X); }

        /// <summary>
        /// Goes through the parent panel's container rather than Container, and shifts left by one
        /// nucleotide's width.
        /// </summary>
        protected int ModelToScreenX(int nucCoordinate)
        { return (int)((nucCoordinate - ParentPanel.ParentContainer.NucOffset) * ParentPanel.ParentContainer.PixPerNuc + ParentPanel.ParentContainer.ScrollOffsetX) - (int)ParentPanel.ParentContainer.PixPerNuc; }


        public IntervalD Span
        {
            get
            {
                var span = NucSpan;
                // Returns null when the element has no span.
                return span != null ? new IntervalD(span.Start, span.End, span.Ori) : null;
            }
        }

        #region IStackableElement Members

        /// <summary>
        /// Distributors move an element by writing this, which writes Y; subclasses may derive Y
        /// differently.
        /// </summary>
        public int StackedCoordinate
        {
            get { return Y; }
            set { Y = value; }
        }

        public short Level2 { get; set; }
        #endregion
    }
}
