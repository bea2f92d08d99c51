/*
 * A node in a tree of zoomable, pannable elements. Each node keeps its rectangle in parent units,
 * its own scale, and the scale and screen corner it inherits from its ancestors, and it holds its
 * children in a PanZoomZList ordered by z-index. Changing a scale or offset makes the setters push
 * the products and the node's new screen corner down the subtree, so ScreenRect is computed
 * locally without walking up. Rendering visits visible children in ascending z, while hit testing
 * visits them topmost first. Unless set directly, a node's drawing control is taken lazily from
 * the nearest ancestor that has one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Exceptions;

namespace LandaNor.EngineLib.PanZoom
{
    public class PanZoomElement
    {
        /// <summary>
        /// Flag mask matched by ReactsTo; it defaults to AllHits.
        /// </summary>
        public AbstractBaseElement.HitTypes HitType = AbstractBaseElement.HitTypes.AllHits;

        public Brush BackBrush;
        /// <summary>
        /// Children of this node, kept in z order; the scale and offset setters push values into
        /// each entry.
        /// </summary>
        protected PanZoomZList zList = new PanZoomZList();

        #region scaling
        // current scaling
        private float _scaleX = 1, _scaleY = 1;

        /// <summary>
        /// Product of the ancestors' scales, kept current by the parent's setters; stays 1 for a
        /// node no scaled parent has touched.
        /// </summary>
        private float _parentScaleX = 1, _parentScaleY = 1;
        #endregion
        public bool IsVisible = true;


        #region size and placing

        /// <summary>
        /// Screen position of the parent's top-left corner; a child's ScreenRect adds its scaled
        /// RectInParent offset to it.
        /// </summary>
        protected PointF _parentOffset = Point.Empty;
        /// <summary>
        /// Position and size in the parent's unscaled units; Width and Height read straight from
        /// it.
        /// </summary>
        public RectangleF RectInParent;
        private int _zIndex;

        public PanZoomElement Parent;
        public float               Width      => RectInParent.Width;
        public float               Height     => RectInParent.Height;

        public float ScaleX
        {
            get => _scaleX;
            set
            {
                // Returning early on an unchanged value avoids a needless walk over the subtree.
                // Only the children's inherited scale changes here, because a node's own top-left
                // does not depend on its own scale, so the children keep their offset.
                if (_scaleX == value)
                    return;
                _scaleX = value;
                foreach (var c in zList)
                    // update parent scale of all the zList children
                    c.ParentScaleX = _scaleX * ParentScaleX;
            }
        }

        public float ScaleY
        {
            get => _scaleY;
            set
            {
                if (_scaleY == value)
                    return;
                _scaleY = value;
                foreach (var c in zList) c.ParentScaleY = _scaleY * ParentScaleY;
            }
        }

        public float ParentScaleX
        {
            get => _parentScaleX;
            set
            {
                // Unlike the node's own scale, the inherited scale multiplies RectInParent.Left
                // and so moves this node's corner; the children therefore get both the new product
                // and the new corner.
                if (ParentScaleX == value)
                    return;
                _parentScaleX = value;
                foreach (var c in zList) c.ParentScaleX = ScaleX * ParentScaleX;
                PassScreenCornerToChildren();
            }
        }

        public float ParentScaleY
        {
            get => _parentScaleY;
            set
            {
                if (ParentScaleY == value)
                    return;
                _parentScaleY = value;
                foreach (var c in zList) c.ParentScaleY = ScaleY * ParentScaleY;
                PassScreenCornerToChildren();
            }
        }

        /// <summary>
        /// Virtual so that the root can hand its offset straight to its children instead of its own
        /// computed corner.
        /// </summary>
        public virtual PointF ParentOffset
        {
            get => _parentOffset;
            set
            {
                if (ParentOffset == value)
                    return;
                _parentOffset = value;
                // With no children there is nothing to reposition; ScreenRect reads the new value
                // on demand.
                if (zList.Count <= 0)
                    return;
                PassScreenCornerToChildren();
            }
        }

        /// <summary>
        /// Computes this node's screen top-left once and gives it to every child as ParentOffset,
        /// and each child passes its own corner further down only if it has children.
        /// </summary>
        private void PassScreenCornerToChildren()
        {
            var sl = ScreenRect.Location;
            foreach (var c in zList)
                c.ParentOffset = sl;
        }
        #endregion

        /// <summary>
        /// Area that Invalidate repaints; subclasses may widen it beyond ScreenRect.
        /// </summary>
        public virtual Rectangle DirtyRect => ScreenRect;

        public virtual Rectangle ScreenRect
        {
            get
            {
                // root object
                if (Parent == null)
                {
                    // A root has no parent corner, so its position is RectInParent scaled by the
                    // inherited scale alone, and ParentOffset plays no part here.
                    var oHeight = (int) (RectInParent.Height * ScaleY * ParentScaleY);
                    var oWIdth = (int) (RectInParent.Width * ScaleX * ParentScaleX);

                    return new Rectangle((int) (RectInParent.X * ParentScaleX), (int) (RectInParent.Y * ParentScaleY),
                        oWIdth, oHeight);
                }

                // Example: ParentOffset (10, 20), ParentScaleX 2, RectInParent X 5 and Width 4,
                // and ScaleX 1.5 give left 10 + 5 * 2 = 20 and width (int)(4 * 1.5 * 2) = 12; each
                // part is truncated separately.
                return new Rectangle((int) (ParentOffset.X + RectInParent.Left * ParentScaleX),
                    (int) (ParentOffset.Y + RectInParent.Top * ParentScaleY), (int) (RectInParent.Width * ScaleX * ParentScaleX),
                    (int) (RectInParent.Height * ScaleY * ParentScaleY));
            }
        }

        public int      ZIndex      { get => _zIndex;
            set => _zIndex = value; }
        public string   Name        { get; set; }

        public virtual void Render(PaintEventArgs e)
        {
            // Holds the lock shared by every PanZoomZList for the whole subtree render;
            // enumerating zList takes the same lock again, which Monitor allows on the same
            // thread. Children are drawn in ascending z, so higher z-indexes end up on top, and
            // invisible children are skipped together with their subtrees.
            lock (PanZoomZList.Locker)
            {
                foreach (var c in zList)
                    if (c.IsVisible)
                        // for child in the zList
                        c.Render(e);
            }
        }

        private Control _drawingContol;

        public Control DrawingControl
        {
            // Caches the control it finds; when none is found the stored null makes the search run
            // again on the next read.
            get => _drawingContol ?? (_drawingContol = FindDrawingControl());
            set => _drawingContol = value;
        }

        /// <summary>
        /// Walks up from the parent. Reading each ancestor's DrawingControl may itself resolve that
        /// ancestor's lookup, so the nearest ancestor with a control wins, and the method returns
        /// null when no ancestor has one.
        /// </summary>
        private Control FindDrawingControl()
        {
            PanZoomElement res = Parent;
            while (res != null && res.DrawingControl == null)
                res = res.Parent;
            return res?.DrawingControl;
        }

        /// <summary>
        /// Writes the field directly; PanZoomZList uses it while filing the element under a level,
        /// so the stored level and ZIndex agree.
        /// </summary>
        public void _SetZIndexWithoutReordering(int newZ) { _zIndex = newZ; }

        public virtual bool ContainsPoint(Point p) { return ScreenRect.Contains(p); }

        /// <summary>
        /// Order matters: AddElement sets child.Parent, which FindDrawingControl starts from. The
        /// scales are set before ParentOffset, so the last corner passed to the child's subtree
        /// already uses the new scales.
        /// </summary>
        public void AddChild(PanZoomElement child, int zIndex = 0)
        {
            // An element belongs to one parent only; PanZoomZList.RemoveElement clears Parent,
            // after which the element can be added elsewhere.
            if (child.Parent != null)
                throw new QualaraProgrammerException("Child " + child + " already has a parent");
            zList.AddElement(child, zIndex, this);
            child.ZIndex = zIndex;
            child.DrawingControl = child.FindDrawingControl();
            child.ParentScaleX = ParentScaleX * ScaleX;
            child.ParentScaleY = ParentScaleY * ScaleY;
            child.ParentOffset = ScreenRect.Location;
            child.IsVisible = true;
        }

        public void ClearAllElements() { zList.Clear(); }

        /// <summary>
        /// Hidden elements never count as hit, whatever their rectangle.
        /// </summary>
        public virtual bool IsHit(Point p) { return IsVisible && ContainsPoint(p); }

        /// <summary>
        /// True when the element's mask and the requested mask share at least one flag.
        /// </summary>
        public bool ReactsTo(AbstractBaseElement.HitTypes hitType) { return (HitType & hitType) > 0; }

        /// <summary>
        /// Сначала проверяет детей (в нисходящем z-order), а после - себя
        /// </summary>
        /// <param name="p"></param>
        /// <param name="hitChild"></param>
        /// <param name="isNested"></param>
        /// <param name="allChildrenInside"></param>
        /// <param name="hitType"></param>
        /// <returns></returns>
        public virtual bool IsChildHit(Point p, out PanZoomElement hitChild, bool isNested,
            bool allChildrenInside, AbstractBaseElement.HitTypes hitType)
        {
            // Finds the element under p. Children are preferred over the node itself, and higher
            // children (highest z, most recently added) over lower ones. allChildrenInside lets
            // the search stop at once when p is outside this node, and isNested chooses between
            // descending the whole subtree and looking only at immediate children.
            hitChild = null;
            if (!IsVisible) return false; //invisible items does not processed. This is essential for graphList workability
            // Children are taken to lie within this rectangle, so a miss here rules out the whole
            // subtree. Because visibility and containment are already checked, the node itself
            // needs only ReactsTo below.
            if (allChildrenInside)
            {
                if (!ContainsPoint(p))
                    return false;
                if (!isNested)
                {
                    // for this graphFilter - only first level children are available
                    foreach (PanZoomElement c in zList.Backwards())
                        if (c.ReactsTo(hitType) && c.IsHit(p))
                        {
                            hitChild = c;
                            return true;
                        }

                    if (ReactsTo(hitType))
                    {
                        hitChild = this;
                        return true;
                    }
                }
                else
                {
                    // Each recursive call applies the same pruning, so the deepest reacting
                    // element under p is returned; a child whose subtree yields nothing lets the
                    // scan move on to lower children.
                    foreach (PanZoomElement c in zList.Backwards())
                        if (c.IsChildHit(p, out hitChild, true, true, hitType))
                            return true;
                    if (ReactsTo(hitType))
                    {
                        hitChild = this;
                        return true;
                    }
                }
            }
            else
            {
                // Children may reach outside this rectangle, so nothing is pruned: every visible
                // subtree is searched before the node tests its own bounds.
                if (isNested)
                {
                    foreach (PanZoomElement c in zList.Backwards())
                        if (c.IsChildHit(p, out hitChild, true, false, hitType))
                            return true;
                    if (ReactsTo(hitType) && ContainsPoint(p))
                    {
                        hitChild = this;
                        return true;
                    }

                    return false;
                }

                // Immediate children only, each tested with IsHit, then the node itself.
                foreach (PanZoomElement c in zList.Backwards())
                    if (c.ReactsTo(hitType) && c.IsHit(p))
                    {
                        hitChild = c;
                        return true;
                    }

                if (ReactsTo(hitType) && IsHit(p))
                {
                    hitChild = this;
                    return true;
                }

                return false;
            }

            // Reached when p lies inside this node but neither a child nor the node reacts to
            // hitType.
            return false;
        }

        /// <summary>
        /// Проверяет ТОЛЬКО детей (в нисходящем z-order) и только на первом уровне вложенности
        /// </summary>
        /// <param name="p"></param>
        /// <param name="hitChild"></param>
        /// <param name="hitType"></param>
        /// <param name="selfHit">принудительная проверка родителя</param>
        /// <returns></returns>
        public virtual bool IsImmediateChildHit(Point p, out PanZoomElement hitChild,
            AbstractBaseElement.HitTypes hitType, bool selfHit = true)
        {
            // Works like the non-nested case with allChildrenInside. When selfHit is false the
            // node itself never counts, so only a child can be returned.
            hitChild = null;
            if (!IsVisible) return false; //invisible items does not processed. This is essential for graphList workability
            if (!ContainsPoint(p)) return false;
            foreach (PanZoomElement c in zList.Backwards())
                if (c.ReactsTo(hitType) && c.IsHit(p))
                {
                    hitChild = c;
                    return true;
                }

            if (ReactsTo(hitType) & selfHit)
            {
                hitChild = this;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Нормализует элемент
        /// </summary>
        public void ResetMetrix()
        {
            // The offset goes first. The chained assignment then runs right to left, setting
            // ParentScaleY, ScaleY, ParentScaleX and ScaleX to 1, and each setter pushes its
            // change to the children.
            ParentOffset = Point.Empty;
            ScaleX = ParentScaleX = ScaleY = ParentScaleY = 1.0f;
        }

        public void Invalidate()
        {
            // Does nothing when no drawing control can be found.
            DrawingControl?.Invalidate(DirtyRect);
        }

        public IEnumerable<T> GetZList<T>()
        {
            // Returns a list copied under the lock, so callers can iterate it while the children
            // change.
            return zList.GetZlist<T>();
        }
    }
}
