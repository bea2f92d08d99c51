using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LandaNor.EngineLib
{

  /// <summary>
  /// A node in the element tree that owns its children through zList, keeps their screen offset and
  /// vertical scale in step with its own, and routes hit tests and mouse events to them.
  /// </summary>
  public class BaseElement : AbstractBaseElement, IDisposable
  {
    Brush backBrush;
    protected Brush currentBrush;
    private Control _drawingControl;

    public override string Name { get; set; }

    #region Some Properties
    public override Brush BackBrush
    {
      get
      {
        return backBrush;
      }
      set
      {
        backBrush = value;
        // Setting the back brush also replaces the current brush, so a highlight in progress is
        // dropped until Highlight is called again.
        currentBrush = backBrush;
      }
    }

    public override Brush CurrentBrush
    {
      get
      {
        if (currentBrush == null)
        {
          currentBrush = BackBrush;
        }
        return currentBrush;
      }
    }


    public override Brush HighlightBrush { get; set; }


    public override Control DrawingControl
    {
      get
      {
        if (_drawingControl == null)
        {
          // Looked up once and cached; AddChild sets it directly on each new child.
          _drawingControl = FindDrawingControl(this);
        }
        return _drawingControl;
      }
      set
      {
        _drawingControl = value;
      }
    }

    #endregion

    public override void SetParentOffset(PointF offset)
    {
      // Children are only re-offset when the offset really changes, which keeps a move from
      // cascading through an unchanged subtree.
      if (parentOffset != offset)
      {
        parentOffset = offset;
        if (zList.Count > 0)
        {
          // Children are placed relative to this element's own screen location, so that location
          // is passed down rather than the raw parent offset.
          var rect = PrecisionScreenRect;
          foreach (AbstractBaseElement element in zList)
            element.SetParentOffset(rect.Location);
        }
      }
    }

    public override RectangleF RectInParent
    {
      get => _rectInParent;
      set
      {
        base.RectInParent = value;
        var rect = PrecisionScreenRect;
        foreach (AbstractBaseElement element in zList)
          element.SetParentOffset(rect.Location);
      }
    }

    public override float X
    {
      get => _rectInParent.X;
      set
      {
        // Changes smaller than EPSILON are ignored, which avoids re-offsetting every child for
        // rounding noise.
        if (Math.Abs(_rectInParent.X - value) > EPSILON)
        {
          _rectInParent.X = value;
          if (zList.Count > 0)
          {
            // This uses ScreenRect, while Y and Location use PrecisionScreenRect.
            var rect = ScreenRect;
            foreach (AbstractBaseElement element in zList)
              element.SetParentOffset(rect.Location);
          }
        }
      }
    }

    public override float Y
    {
      get => _rectInParent.Y;
      set
      {
        if (Math.Abs(_rectInParent.Y - value) > EPSILON)
        {
          _rectInParent.Y = value;
          if (zList.Count > 0)
          {
            var rect = PrecisionScreenRect;
            foreach (AbstractBaseElement element in zList)
              element.SetParentOffset(rect.Location);
          }
        }
      }
    }

    public override PointF Location
    {
      get => _rectInParent.Location;
      set
      {
        if (_rectInParent.Location != value)
        {
          _rectInParent.Location = value;
          if (zList.Count > 0)
          {
            var rect = PrecisionScreenRect;
            foreach (AbstractBaseElement element in zList)
              element.SetParentOffset(rect.Location);
          }
        }
      }
    }

    protected float _scaleY;

    public override float ScaleY
    {
      get
      {
        return _scaleY;
      }
      set
      {
        if (Math.Abs(_scaleY - value) > EPSILON)
        {
          // A child's effective scale is this element's scale times the scale inherited from
          // above, so a change here must reach the whole subtree.
          _scaleY = value;
          foreach (AbstractBaseElement element in zList)
            element.SetParentScaleY(_scaleY * ParentScaleY);
        }
      }
    }

    private int _zIndex;

    public ZOrderList zList { get; private set; }


    #region Events


    /// <summary>
    /// Occurs when an elements scores a left click.
    /// </summary>
    public event MouseEventHandler LeftClick;

    /// <summary>
    /// Occurs when mouse is down on this stage.
    /// </summary>
    public event MouseEventHandler MouseDown;

    /// <summary>
    /// Occurs when mouse is released on this stage.
    /// </summary>
    public event MouseEventHandler MouseUp;

    /// <summary>
    /// Occurs when the mouse wheel turns on this stage.
    /// </summary>
    public event MouseEventHandler MouseWheels;

    /// <summary>
    /// Occurs when mouse over is off this stage.
    /// </summary>
    public event EventHandler MouseLeaves;

    /// <summary>
    /// Occurs when mouse enters this stage.
    /// </summary>
    public event MouseEventHandler MouseEnters;

    /// <summary>
    /// Occurs when mouse moves inside this stage.
    /// </summary>
    public event MouseEventHandler MouseOvers;

    public event MouseEventHandler RightClick;

    public event MouseEventHandler ElementMoves;

    public event EventHandler ElementMoved;

    public event MouseEventHandler MouseDoubleClick;

    #endregion

    protected override void Init()
    {
      zList = new ZOrderList(this);
      HighlightBrush = Brushes.Red;
      base.Init();
    }

    public BaseElement()
    {
      Init();
    }

    public BaseElement(RectangleF rectInParent)
      : base(rectInParent)
    {

    }

    public override void CollectAlwaysOnTop(ICollection<AbstractBaseElement> elements)
    {
      foreach (AbstractBaseElement child in zList)
      {
        // A hidden child is skipped together with its subtree; children after it in zList are
        // still collected.
        if (!child.IsVisible)
          continue;
        else if (child.AlwaysOnTop)
          elements.Add(child);
        else
          child.CollectAlwaysOnTop(elements);
      }
    }

    /// <summary>
    /// Z-depth for the stage
    /// with respect to the parent stage.
    /// </summary>
    public override int ZIndex
    {
      get => _zIndex;
      set
      {
        (Parent as BaseElement)?.ReAddChild(this, value);
        _zIndex = value;
      }
    }

    /// <summary>
    /// Renders stage into the PaintEventArgs
    /// </summary>
    public override void Render(PaintEventArgs args)
    {
      foreach (AbstractBaseElement child in zList)
      {
        if (child.IsVisible)
          child.Render(args);
      }
    }

    public virtual void AddChild(AbstractBaseElement child, int zIndex = 0)
    {
      // An element may belong to one parent only; it must be removed from the old parent first.
      if (child.Parent != null)
        throw new Qualara.Exceptions.QualaraProgrammerException(string.Format("Child {0} already has a parent", child));

      // The element is added first, because the ZIndex setter below moves it using its Parent and
      // expects it to be present already.
      zList.AddElement(child, zIndex, this);
      child.ZIndex = zIndex;
      child.DrawingControl = FindDrawingControl(child);
      // Scale and offset are passed down right away, so a new child draws in the right place
      // without waiting for its parent to move.
      child.SetParentScaleY(ParentScaleY * ScaleY);
      child.SetParentOffset(ScreenRect.Location);
      child.IsVisible = true;
    }

    public virtual void RemoveChild(AbstractBaseElement childToRemove)
    {
      if (childToRemove.Parent != this)
        throw new Qualara.Exceptions.QualaraProgrammerException("Element " + childToRemove + " is not a child of " + this);
      // The area is invalidated while the child is still in the list, so the space it covered gets
      // repainted.
      Invalidate();
      zList.RemoveElement(childToRemove);
      childToRemove.Parent = null;
      childToRemove.IsVisible = false;
    }


    /// <summary>
    /// Determines whether given point is hits the stage.
    /// Additionally: CAUTION!!! args.HitChild is re-written with the child containing this point.
    /// </summary>
    public override bool IsChildHit(Point p, ChildHitArgs args)
    {
      if (!IsVisible)
        return false;

      // With AllChildrenInside, a point outside this element cannot hit any child, so the children
      // are not searched.
      if (args.AllChildrenInside)
      {
        if (!ContainsPoint(p))
          return false;

        if (!args.IsNested)
        {
          // Backwards walks from the top of the z order down, so the child drawn on top wins when
          // children overlap.
          foreach (AbstractBaseElement child in zList.Backwards())
          {
            if (child.ReactsTo(args.HitType) && child.IsHit(p))
            {
              args.HitChild = child;
              return true;
            }
          }
          // No children hit, but the parent contains P
          if (ReactsTo(args.HitType))
          {
            args.HitChild = this;
            return true;
          }
        }

        else // (args.IsNested)
        {
          // A nested search goes down the subtree, and the deepest element that reacts becomes the
          // HitChild.
          foreach (AbstractBaseElement child in zList.Backwards())
            if (child.IsChildHit(p, args))
              return true;

          // Searching in children did not find anything... may be the parent contains P, but has no children which contain it, then the parent itself is the HitChild
          if (ReactsTo(args.HitType))
          {
            args.HitChild = this;
            return true;
          }
        }


      }
      else
      {
        if (args.IsNested)
        {
          foreach (AbstractBaseElement child in zList.Backwards())
          {
            if (child.IsChildHit(p, args))
              return true;
          }
          if (ReactsTo(args.HitType))
            if (ContainsPoint(p))
            {
              args.HitChild = this;
              return true;
            }

          return false;
        }

        else // (!args.IsNested)
        {
          foreach (AbstractBaseElement child in zList.Backwards())
          {
            if (child.ReactsTo(args.HitType) && child.IsHit(p))
            {
              args.HitChild = child;
              return true;
            }
          }
          if (ReactsTo(args.HitType) && IsHit(p))
          {
            args.HitChild = this;
            return true;
          }
          else
            return false;
        }
      }

      return false;
    }

    public override void SetParentScaleY(float newValue)
    {
      // As with ScaleY, the scale is passed down only on a change bigger than EPSILON.
      if (Math.Abs(ParentScaleY - newValue) > EPSILON)
      {
        ParentScaleY = newValue;
        foreach (AbstractBaseElement element in zList)
          element.SetParentScaleY(ScaleY * ParentScaleY);
      }
    }

    /// <summary>
    /// Change the ordering of the children of this stage
    /// </summary>
    /// <param name="child">Child to relocate in zList</param>
    /// <param name="newZ">New z position for that child</param>  
    public void ReAddChild(BaseElement child, int newZ)
    {
      // Removing and adding again is how the z position changes; the child is out of the list in
      // between.
      zList.RemoveElement(child);
      zList.AddElement(child, newZ, this);
    }

    /// <summary>
    /// Change the color of the stage
    /// </summary>
    public override void Highlight()
    {

      // With no highlight brush nothing changes and IsHighlighted stays false, but the element is
      // still invalidated.
      if (HighlightBrush != null)
      {
        currentBrush = HighlightBrush;
        IsHighlighted = true;
      }
      Invalidate();
    }

    /// <summary>
    /// Restore back the previously high lightened stage
    /// </summary>
    public override void UnHighlight()
    {
      currentBrush = BackBrush;
      IsHighlighted = false;
      Invalidate();
    }

    #region Disposal
    /// <summary>
    /// Disposes all resources used by this stage.
    /// </summary>
    public virtual void Dispose()
    {
      // Only the children are disposed; brushes and event handlers are left as they are.
      foreach (IDisposable disposable in zList.OfType<IDisposable>())
      {
        disposable.Dispose();
      }
    }
    #endregion

    public IList<AbstractBaseElement> GetElementListCopy()
    {
      // A snapshot, so callers can add or remove children while looping over it.
      return zList.ToList();
    }

    public void ClearAllElements()
    {
      // Parents are cleared before the list is emptied, so the elements can be added elsewhere
      // afterwards.
      foreach (AbstractBaseElement element in zList)
        element.Parent = null;
      zList.Clear();
    }

    #region Raisers

    public override void RaiseMouseDown(object sender, MouseEventArgs args) { MouseDown?.Invoke(sender, args); }

    public override void RaiseMouseUp(object sender, MouseEventArgs args) { MouseUp?.Invoke(sender, args); }

    public override void RaiseMouseMoved(object sender, MouseEventArgs args) { ElementMoves?.Invoke(sender, args); }

    public override void RaiseMouseWheels(object sender, MouseEventArgs args) { MouseWheels?.Invoke(sender, args); }

    public override void RaiseMouseLeaves(object sender, EventArgs args) { MouseLeaves?.Invoke(sender, args); }

    public override void RaiseMouseEnters(object sender, MouseEventArgs args) { MouseEnters?.Invoke(sender, args); }

    public override void RaiseMouseOvers(object sender, MouseEventArgs args) { MouseOvers?.Invoke(sender, args); }

    /// <summary>Hands the mouse over this element on to the children under it (the root to its plates, a plate to its tracks).</summary>
    protected void Root_MouseOver(object sender, MouseEventArgs args)
    {
      foreach (AbstractBaseElement element in zList)
      {
        if (element.IsHit(args.Location))
          element.RaiseMouseOvers(sender, args);
      }
    }

    public override void RaiseRightClicks(object sender, MouseEventArgs args) { RightClick?.Invoke(sender, args); }

    public override void RaiseLeftClicks(object sender, MouseEventArgs args) { LeftClick?.Invoke(sender, args); }

    public override void RaiseElementMoved(object sender, EventArgs args) { ElementMoved?.Invoke(sender, args); }

    public override void RaiseDoubleClick(object sender, MouseEventArgs args) { MouseDoubleClick?.Invoke(sender, args); }


    #endregion
  }

}
