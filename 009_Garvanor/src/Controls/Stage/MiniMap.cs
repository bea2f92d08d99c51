/*
 * Shows a minimap of plates and the links between them on a Windows Forms control, and turns mouse
 * clicks on plates into events. RectangleD, MiniPlateLink and MiniMap are value types that the
 * controller compares by content. MiniMapController keeps the current MiniMap and a cache of each
 * plate's screen rectangle. Hit testing reads that cache. On each draw the cache is handed to the
 * renderer, which paints the map and any manual plate or link highlights. AttachMouse and
 * AttachRender must both name the same control, and that cache dictionary is also the lock shared
 * by updates, drawing and hit testing.
 */
using System;
using System.Collections.Generic;

using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara;
using Qualara.GUI;
using Qualara.Threading;
using TorleNex.GraphicsDX;
using Garvanor.Elements;
using Garvanor.Tracks;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Controls.Stage
{
    /// <summary>
    /// Edges in double precision. IsEmpty is true only when both width and height are under 1, so a
    /// rectangle 0.5 wide and 10 tall is not empty; HandleRender uses this to choose between aspect
    /// fitting and filling the whole control.
    /// </summary>
    public struct RectangleD : IEquatable<RectangleD>
    {
        public RectangleD(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public bool IsEmpty => (Right - Left) < 1 && (Bottom - Top) < 1;

        public static RectangleD FromLTRB(double left, double top, double right, double bottom)
        {
            return new RectangleD(left, top, right, bottom);
        }

        public bool Equals(RectangleD other)
        {
            return Left.Equals(other.Left) && Top.Equals(other.Top) && Right.Equals(other.Right) && Bottom.Equals(other.Bottom);
        }

        public override bool Equals(object obj)
        {
            return obj is RectangleD rect && Equals(rect);
        }

        public override int GetHashCode()
        {
            // Combines all four edges with multiplier 397, so the order of the terms changes the
            // result.
            return ((((Left.GetHashCode() * 397) ^ Top.GetHashCode()) * 397) ^ Right.GetHashCode()) * 397 ^ Bottom.GetHashCode();
        }
        
        public readonly double Left;
        public readonly double Top;
        public readonly double Right;
        public readonly double Bottom;
    }

    /// <summary>
    /// Undirected link between two plates: the constructor stores the lower id Value as
    /// FromPlateId, so (5, 3) and (3, 5) both give From=3, To=5. Equality and hash ignore
    /// SelectionIndex, so a set lookup with index 0 matches a stored link with any index.
    /// </summary>
    public struct MiniPlateLink : IEquatable<MiniPlateLink>
    {
        public MiniPlateLink(NumId fromPlateId, NumId toPlateId, int selectionIndex = 0)
        {
            if (fromPlateId.Value < toPlateId.Value)
            {
                FromPlateId = fromPlateId;
                ToPlateId = toPlateId;
            }
            else
            {
                ToPlateId = fromPlateId;
                FromPlateId = toPlateId;
            }
            SelectionIndex = selectionIndex;
        }

        public bool Equals(MiniPlateLink other)
        {
            return FromPlateId.Equals(other.FromPlateId) && ToPlateId.Equals(other.ToPlateId);
        }

        public override bool Equals(object obj)
        {
            return obj is MiniPlateLink link && Equals(link);
        }

        public override int GetHashCode()
        {
            return (FromPlateId.GetHashCode() * 397) ^ ToPlateId.GetHashCode();
        }

        public readonly NumId FromPlateId;
        public readonly NumId ToPlateId;
        public readonly int SelectionIndex;
    }

    /// <summary>
    /// Plates are compared in order, while links are compared as a set, with null and empty link
    /// sets treated as equal.
    /// </summary>
    public struct MiniMap : IEquatable<MiniMap>
    {
        public MiniMap(RectangleD bounds, IList<MiniPlate> plates, ISet<MiniPlateLink> links = null)
        {
            Bounds = bounds;
            Plates = plates;
            Links = links;
        }

        public bool Equals(MiniMap other)
        {
            return Bounds.Equals(other.Bounds)
                && Plates.SafeSequenceEqual(other.Plates)
                && (((Links?.Count ?? 0) == 0 && (other.Links?.Count ?? 0) == 0) || Links.ContainsSameElements(other.Links));
        }

        public override bool Equals(object obj)
        {
            return obj is MiniMap map && Equals(map);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Bounds.GetHashCode() * 397;
                hashCode ^= (Plates != null ? Plates.GetOrderedHashCode() : 0) * 397;
                hashCode ^= Links != null ? Links.GetUnorderedHashCode() : 0;
                return hashCode;
            }
        }

        public readonly RectangleD Bounds;
        public readonly IList<MiniPlate> Plates;
        public readonly ISet<MiniPlateLink> Links;
    }
}

namespace Garvanor.Controls.Stage
{
  public class MiniMapController : IDisposable
  {
    /// <summary>
    /// Screen rectangle of each plate, used for hit testing; the controller itself only removes
    /// entries and passes the dictionary to the renderer on each draw, and it doubles as the lock
    /// object.
    /// </summary>
    private readonly IDictionary<NumId, Rectangle> plateToRect;
    /// <summary>
    /// Plate id to selection index for manually highlighted plates, replaced as a whole by
    /// UpdateManualHighlight.
    /// </summary>
    private readonly IDictionary<NumId, int> manualHighlights;
    /// <summary>
    /// Holds at most one link, chosen by SetLinkHighlight.
    /// </summary>
    private readonly ISet<MiniPlateLink> manualLinks;

    private readonly MiniMapRenderer renderer;

    /// <summary>
    /// Last pointer position in control coordinates; Point.Empty means no pointer, so a real
    /// pointer at (0,0) is treated the same way.
    /// </summary>
    private Point mouseOverLocation;

    public ISynchronizeInvoke ParentControl { get; private set; }

    public bool IsVertical
    {
      get { return renderer.IsVertical; }
      set { renderer.IsVertical = value; }
    }

    public bool RenderBorder
    {
      get { return renderer.RenderBorder; }
      set { renderer.RenderBorder = value; }
    }

    public int Alpha
    {
      get { return renderer.Alpha; }
      set { renderer.Alpha = value; }
    }

    public MiniMap MiniMap { get; private set; }

    public NumId AnchorPlateId { get; private set; }

    /// <summary>
    /// A public delegate field rather than an event, so outside code can also assign it, which
    /// replaces every handler.
    /// </summary>
    public EventHandler<MiniPlateEventArgs> MiniPlateClicked;

    /// <summary>
    /// Passing a control attaches the mouse handlers, and a GraphicsDXControl also has its Render
    /// taken over; the second attach passes the same-control check.
    /// </summary>
    public MiniMapController(Control parentControl = null)
    {
      this.plateToRect = new Dictionary<NumId, Rectangle>();
      this.manualHighlights = new Dictionary<NumId, int>();
      this.manualLinks = new HashSet<MiniPlateLink>();
      this.renderer = new MiniMapRenderer();

      if (parentControl != null)
      {
        AttachMouse(parentControl);
        if (parentControl is GraphicsDXControl g)
        {
          AttachRender(g);
        }
      }

      mouseOverLocation = Point.Empty;
    }

    public void UpdateMiniMap(MiniMap newMiniMap)
    {
      this.MiniMap = newMiniMap;
      // An empty plate set drops highlights too; otherwise only stale rectangles are pruned and
      // highlights for vanished plates are kept. The caches are changed under the lock that
      // drawing and hit testing take, as a worker may call this.
      lock (plateToRect)
      {
        if (this.MiniMap.Plates == null || this.MiniMap.Plates.Count == 0)
        {
          // Empty the cache
          plateToRect.Clear();
          manualHighlights.Clear();
        }
        else
        {
          // Prune out plates that aren't in the current set
          foreach (NumId id in plateToRect.Keys.ToList())
          {
            // Linear scan of the new plate list for each cached id.
            if (!this.MiniMap.Plates.Any(p => object.Equals(id, p.PlateId)))
            {
              plateToRect.Remove(id);
            }
          }
        }
      }

      RefreshIfNeeded();
    }

    public void UpdateManualHighlight(ICollection<NumId> highlightedPlateIds, int selectionIndex = 1)
    {
      // Earlier highlights are always dropped first, so a null or empty collection clears them; a
      // repeated id just writes the same index again.
      manualHighlights.Clear();
      if (highlightedPlateIds != null)
      {
        foreach (var id in highlightedPlateIds)
        {
          manualHighlights[id] = selectionIndex;
        }
      }

      RefreshIfNeeded();
    }

    public void SetLinkHighlight(NumId fromPlateId, NumId toPlateId, int selectionIndex = 1)
    {
      manualLinks.Clear();
      // Built with index 0 only for the lookup, since equality ignores the index; the highlight is
      // kept only if the current map has this link, otherwise none remains.
      var link = new MiniPlateLink(fromPlateId, toPlateId, 0);
      if (MiniMap.Links?.Contains(link) ?? false)
      {
        manualLinks.Add(new MiniPlateLink(fromPlateId, toPlateId, selectionIndex));
      }

      RefreshIfNeeded();
    }
    
    private void RefreshIfNeeded()
    {
      // GraphicsDXControl is tested first because it is also a Control; any other control is
      // invalidated and repainted through UIThread.
      if (ParentControl is GraphicsDXControl g)
      {
        g.RefreshIfNeeded();
      }
      else if (ParentControl is Control ctl)
      {
        ctl.UIThread(() =>
        {
          ctl.Invalidate();
          ctl.Update();
        });
      }
    }

    public void AttachMouse(Control parentControl)
    {
      // Attaching again to the same control is allowed; removing each handler before adding it
      // keeps repeated calls from subscribing twice.
      if (ParentControl != null && !object.ReferenceEquals(ParentControl, parentControl))
      {
        throw new ArgumentException("Already attached to " + ParentControl);
      }

      ParentControl = parentControl;

      parentControl.MouseClick -= this.HandleMouseClick;
      parentControl.MouseClick += this.HandleMouseClick;
      parentControl.MouseMove -= this.HandleMouseMove;
      parentControl.MouseMove += this.HandleMouseMove;
      parentControl.MouseLeave -= this.HandleMouseLeave;
      parentControl.MouseLeave += this.HandleMouseLeave;
    }

    public void AttachRender(GraphicsDXControl parentControl)
    {
      if (ParentControl != null && !object.ReferenceEquals(ParentControl, parentControl))
      {
        throw new ArgumentException("Already attached to " + ParentControl);
      }

      ParentControl = parentControl;
      
      // Replaces whatever Render handler the control had.
      parentControl.Render = HandleRender;
    }

    private void HandleMouseLeave(object sender, EventArgs e)
    {
      if (this.ParentControl is Control control)
      {
        control.Cursor = Cursors.Default;
      }

      mouseOverLocation = Point.Empty;
    }

    public void HandleMouseMove(object sender, MouseEventArgs e)
    {
      if (this.ParentControl is Control control)
      {
        // Hand cursor while the pointer is over a cached plate rectangle, default cursor
        // elsewhere.
        control.Cursor = object.Equals(Qualara.Db.NumId.INVALID_ID, FindPlate(e.Location))
          ? Cursors.Default
          : Cursors.Hand;
      }

      this.mouseOverLocation = e.Location;
    }

    /// <summary>
    /// Returns the first cached rectangle that contains the point; if rectangles overlap, the
    /// winner depends on dictionary order. INVALID_ID means no plate was hit.
    /// </summary>
    public NumId FindPlate(Point mouseLocation)
    {
      lock (plateToRect)
      {
        foreach (var kvp in this.plateToRect)
        {
          if (kvp.Value.Contains(mouseLocation))
          {
            return kvp.Key;
          }
        }
      }

      return Qualara.Db.NumId.INVALID_ID;
    }

    public void HandleMouseClick(object sender, MouseEventArgs e)
    {
      NumId clickedId = FindPlate(e.Location);
      if (!object.Equals(clickedId, Qualara.Db.NumId.INVALID_ID))
      {
        MiniPlateClicked?.Invoke(sender, new MiniPlateEventArgs(clickedId));
      }
    }

    /// <summary>
    /// Works out the drawing area, then draws under the lock so cache updates cannot interleave
    /// with painting.
    /// </summary>
    private void HandleRender(object sender, GraphicsDX g)
    {
      Rectangle bounds;
      // Copies the struct once, so Bounds and Plates stay consistent for this whole draw even if
      // UpdateMiniMap runs meanwhile.
      var miniMap = this.MiniMap;
      if (miniMap.Plates != null)
      {
        var miniMapBounds = miniMap.Bounds;
        if (!miniMapBounds.IsEmpty)
        {
          // Uses the shorter side; a control with no size draws nothing. For a 400x300 control,
          // width is 300.
          var width = Math.Min(g.Width, g.Height);
          if (width < 1)
          {
            return;
          }

          var targetSize = Qualara.GUI.GuiUtils.FitAspectRatio(
            width,
            miniMap.Bounds.Right - miniMap.Bounds.Left,
            miniMap.Bounds.Bottom - miniMap.Bounds.Top);
          // Centres the fitted size: if it came back as 300x150 on a 400x300 control, the origin
          // is ((400-300)/2, (300-150)/2) = (50, 75).
          bounds = new Rectangle(
            (g.Width - targetSize.Width) / 2,
            (g.Height - targetSize.Height) / 2,
            targetSize.Width,
            targetSize.Height);
        }
        else
        {
          // With no usable map bounds the whole control area is used.
          bounds = new Rectangle(0, 0, g.Width, g.Height);
        }
      }
      else
      {
        bounds = new Rectangle(0, 0, g.Width, g.Height);
      }

      lock (plateToRect)
      {
        this.renderer.RenderMiniMap(g, bounds, miniMap, plateToRect, manualHighlights, manualLinks);

        // And draw the selection status
        if (!mouseOverLocation.IsEmpty && !object.Equals(AnchorPlateId, Qualara.Db.NumId.INVALID_ID) &&
            plateToRect.TryGetValue(AnchorPlateId, out Rectangle selectRect))
        {
          var assets = this.renderer.GetAssets(g);
          Point selPoint = selectRect.Center();
          // Draws from the plate's centre to the pointer with the last link pen.
          g.DrawLine(assets.LinkPens[assets.LinkPens.Length - 1], selPoint, mouseOverLocation);
        }
      }
    }

    public void Dispose()
    {
      if (this.ParentControl is Control control)
      {
        control.MouseClick -= this.HandleMouseClick;
        control.MouseMove -= this.HandleMouseMove;
        control.MouseLeave -= this.HandleMouseLeave;
      }

      // Clears Render only if it still refers to this controller's handler; delegate equality
      // compares both the target and the method.
      if (this.ParentControl is GraphicsDXControl dxControl && dxControl.Render == new EventHandler<GraphicsDX>(this.HandleRender))
      {
        dxControl.Render = null;
      }

      renderer?.Dispose();
    }
  }

  /// <summary>
  /// Carries the id of the plate that was clicked, which is never INVALID_ID when raised by
  /// HandleMouseClick.
  /// </summary>
  public class MiniPlateEventArgs : EventArgs
  {
    public readonly NumId ClickedPlateId;

    public MiniPlateEventArgs(NumId clickedPlateId)
    {
      ClickedPlateId = clickedPlateId;
    }
  }
}
