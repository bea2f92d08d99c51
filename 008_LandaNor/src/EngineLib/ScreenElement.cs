/*
 * Lightweight screen items that pair a pixel rectangle with a model object, and a container that
 * tracks which item is under the mouse. The container keeps a flat list and turns MouseMove,
 * MouseOut and MouseClick into enter, leave and click events. It switches the control's cursor
 * between Default and Hand, and answers highlight and selection questions by comparing models.
 * IndexedElementBuilder works on a list of intervals sorted by Left. For a visible coordinate
 * range it finds the index window and creates elements only for the intervals in it, clearing
 * everything when the window holds more than the allowed maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace LandaNor.EngineLib
{
  public class ScreenElement<T> : IHasScreenRect
  {
    public readonly T Model;
    public virtual Rectangle ScreenRect { get; set; }

    public virtual bool ContainsPoint(Point p)
    {
      // Rectangle.Contains excludes the right and bottom edges.
      return ScreenRect.Contains(p);
    }

    public ScreenElement(T model)
    {
      Model = model;
    }
  }

  public class ScreenElementContainer<TE, TM> where TE : ScreenElement<TM>
  {
    #region Events
    public event EventHandler<ElementEventArgs<TE, TM>> ElementMouseLeave;
    public event EventHandler<ElementEventArgs<TE, TM>> ElementMouseEnter;
    public event EventHandler<ElementEventArgs<TE, TM>> ElementClick;
    #endregion

    #region Fields
    protected readonly IList<TE> Elements;

    /// <summary>
    /// Model shown as highlighted regardless of the mouse position; see IsHighlighted.
    /// </summary>
    public TM StickyHighlightedItem { get; set; }
    public ICollection<TM> SelectedItems { get; set; }
    public Control DrawingControl { get; set; }
    public bool IsInverted { get; protected set; }
    public TE ElementUnderMouse { get; protected set; }
    #endregion

    public virtual void Clear()
    {
      // The list is emptied first, and MouseOut then still raises a leave event for the element
      // that was under the mouse.
      ClearElements();
      MouseOut();
    }

    /// <summary>
    /// Does not call MouseOut, so ElementUnderMouse keeps its old reference until the next
    /// MouseMove or MouseOut.
    /// </summary>
    public virtual void Rebuild(IEnumerable<TE> newElements)
    {
      ClearElements();

      Elements.AddRange(newElements);
    }

    protected virtual void ClearElements()
    {
      Elements.Clear();
    }

    public IEnumerable<TE> GetElements()
    {
      return Elements;
    }

    public int CountElements()
    {
      return Elements.Count;
    }

    protected virtual void InvalidateParent(TE element)
    {
    }

    public void MouseOut()
    {
      if (ElementUnderMouse != null)
      {
        TE element = ElementUnderMouse;
        // Cleared before the leave event is raised, so handlers already see no element under the
        // mouse.
        ElementUnderMouse = null;
        // Resets the cursor only if it is Hand, so a cursor set by other code is left alone.
        if (DrawingControl != null && DrawingControl.Cursor == Cursors.Hand) DrawingControl.Cursor = Cursors.Default;
        InvalidateParent(element);
        OnElementMouseLeave(element);
      }
    }

    public void MouseMove(MouseEventArgs e)
    {
      TE elUnderMouseNew = GetElementUnderMouse(e.Location);
      TE elUnderMouseOld = ElementUnderMouse;
      // Compares references, so two distinct elements holding equal models still count as a
      // change.
      if (!ReferenceEquals(elUnderMouseNew, elUnderMouseOld))
      {
        ElementUnderMouse = elUnderMouseNew;

        // The old element's leave is handled before the new element's enter.
        if (elUnderMouseOld != null)
        {
          InvalidateParent(elUnderMouseOld);
          OnElementMouseLeave(elUnderMouseOld);
        }

        if ((elUnderMouseNew != null))
        {
          // Switches to Hand only from Default, mirroring the reset in MouseOut.
          if ((DrawingControl != null) && DrawingControl.Cursor == Cursors.Default) DrawingControl.Cursor = Cursors.Hand;

          OnElementMouseEnter(elUnderMouseNew);
          InvalidateParent(elUnderMouseNew);
          return;
        }
        else
        {
          if ((DrawingControl != null) && DrawingControl.Cursor == Cursors.Hand) DrawingControl.Cursor = Cursors.Default;

        }
      }
    }

    public void MouseClick(MouseEventArgs e)
    {
      if (ElementUnderMouse != null)
      {
        OnElementClick(ElementUnderMouse);
        InvalidateParent(ElementUnderMouse);
      }
    }

    public virtual bool IsHighlighted(TE element)
    {
      if (element == null)
        return false;

      // An element is highlighted when it is the one under the mouse or its model matches the
      // sticky item.
      return ReferenceEquals(ElementUnderMouse, element) || ModelMatches(StickyHighlightedItem, element.Model);
    }

    public bool IsSelected(TE element)
    {
      // A null or empty selection answers false without comparing any models.
      if (element == null || SelectedItems == null || SelectedItems.Count == 0)
        return false;

      TM model = element.Model;
      return SelectedItems.Any(it => ModelMatches(model, it));
    }

    protected virtual bool ModelMatches(TM a, TM b)
    {
      // Uses object.Equals, so two null models count as a match.
      return Equals(a, b);
    }

    public virtual TE GetElementUnderMouse(Point location)
    {
      // When elements overlap, the earliest one in the list wins.
      return Elements.FirstOrDefault(el => el.ContainsPoint(location));
    }

    public virtual void InvertElements()
    {
      // Empties the elements and flips the flag, leaving the caller to build the inverted set.
      Clear();
      IsInverted = !IsInverted;
    }

    public ScreenElementContainer()
    {
      Elements = new List<TE>();
      IsInverted = false;
    }

    protected virtual void OnElementMouseLeave(TE element)
    {
      ElementMouseLeave?.Invoke(this, new ElementEventArgs<TE, TM>(element));
    }

    protected virtual void OnElementMouseEnter(TE element)
    {
      ElementMouseEnter?.Invoke(this, new ElementEventArgs<TE, TM>(element));
    }

    protected virtual void OnElementClick(TE element)
    {
      ElementClick?.Invoke(this, new ElementEventArgs<TE, TM>(element));
    }
  }

  public class ElementEventArgs<TE, TM> : EventArgs where TE : ScreenElement<TM>
  {
    public readonly TE Element;

    public ElementEventArgs(TE element)
    {
      Element = element;
    }
  }

  public abstract partial class IndexedElementBuilder<TE, TM, TC> : ScreenElementContainer<TE, TM>
    where TE : ScreenElement<TM> where TM : ILightInterval<TC> where TC : IComparable<TC>
  {
    public readonly ILightInterval<TC> MapSpan;

    private IList<TM> intervals;
    private readonly int maxElementsOnScreen;
    private int topIndex;
    private int bottomIndex;

    protected IndexedElementBuilder(ILightInterval<TC> mapSpan, int maxElementsOnScreen = int.MaxValue)
    {
      MapSpan = mapSpan;
      this.maxElementsOnScreen = maxElementsOnScreen;
      // -1 means no window has been found yet.
      topIndex = bottomIndex = -1;
    }

    public void Rebuild(IList<TM> newIntervals)
    {
      // Clear runs ClearElements, which also resets the viewport indexes, before the new interval
      // list is stored.
      Clear();
      intervals = newIntervals;
    }

    protected override void ClearElements()
    {
      base.ClearElements();
      InvalidateViewport();
    }

    private void FindBottomIndex(TC bottomModelCoord)
    {
      // Scans from topIndex for the first interval whose Left is strictly past the bottom
      // coordinate, falling back to the last index. Example: Lefts 0,10,20,30, a bottom of 15 and
      // a topIndex of 0 give bottomIndex 2. The interval just beyond the range is therefore
      // included, and topIndex must already be set.
      bottomIndex = intervals.Count - 1;

      for (int index = topIndex; index < intervals.Count; index++)
      {
        if (intervals[index].Left.CompareTo(bottomModelCoord) > 0)
        {
          bottomIndex = index;
          break;
        }
      }
    }

    private bool FindIndexes(TC topModelCoord, TC bottomModelCoord)
    {
      int oldTopIndex = topIndex;
      int oldBottomIndex = bottomIndex;

      FindTopIndex(topModelCoord);
      FindBottomIndex(bottomModelCoord);

      return oldTopIndex != topIndex || oldBottomIndex != bottomIndex;
    }

    protected abstract TE CreateElement(TM model);

    public virtual bool CreateElements(TC topModelCoord, TC bottomModelCoord)
    {
      // When the window is unchanged, no elements are rebuilt and the result only reports whether
      // its size fits. Example: a top of 2 and a bottom of 5 is 4 elements.
      if (!FindIndexes(topModelCoord, bottomModelCoord))
      {
        return bottomIndex - topIndex + 1 <= maxElementsOnScreen;
      }

      return RebuildElementsOnScreen();
    }

    protected virtual bool RebuildElementsOnScreen()
    {
      int circlesCount = bottomIndex - topIndex + 1;

      if (circlesCount > maxElementsOnScreen)
      {
        // A window larger than the limit removes every element rather than showing a partial set.
        Clear();
        return false;
      }

      // Creates one element per interval in the window through the subclass's CreateElement.
      Rebuild(intervals.GetRange(topIndex, circlesCount).Select(CreateElement));
      return true;
    }

    public virtual void InvalidateViewport()
    {
      // Restores the same -1 state the constructor starts from.
      topIndex = bottomIndex = -1;
    }

    public override void InvertElements()
    {
      base.InvertElements();
      // After inversion the old index window no longer applies, so it is reset as well.
      InvalidateViewport();
    }
  }
}
