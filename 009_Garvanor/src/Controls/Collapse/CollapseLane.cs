/*
 * Base types for lanes inside collapse panels and for panels that hold a list of such lanes.
 * CollapseLane converts between nucleotide positions and pixels from the paint request's offset,
 * zoom and scroll, and exposes mouse enter and leave events that its panel raises.
 * CollapseLanePanel tracks which lane is under the mouse, raising leave on the old lane before
 * enter on the new one, renders lanes in list order, and builds balloons for the highlighted lane.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Db;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Tracks;
using TorleNex.Menu;
using LandaNor.Balloon;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Tracks;

namespace Garvanor.Controls.Collapse {
  public abstract class CollapseLane : IHasBusyRange {
    public virtual string FullName { get; internal set; }
    public abstract string Name { get; }
    public virtual System.Drawing.Point ScreenOffset { get; internal set; }
    public virtual int Width { get { return ParentContainer.InnerWidth; } }
    public virtual int Height { get; internal set; }
    public CollapseContainerControl ParentContainer { get; internal set; }
    public CollapsePanel ParentPanel { get; set; }

    public virtual Rectangle ScreenRect {
      // Only Y and height are scaled by the panel's ScaleY; example: offset Y 40, height 20,
      // ScaleY 0.5 gives top 20 and height 10.
      get { return new Rectangle(ScreenOffset.X, (int)(ScreenOffset.Y * ParentPanel.ScaleY), Width, (int)(Height * ParentPanel.ScaleY)); }
    }

    public event EventHandler MouseEnter;
    public event EventHandler MouseLeave;

    protected internal void RaiseMouseEnter() {
      if (MouseEnter!=null)
        MouseEnter(this, EventArgs.Empty);
    }

    protected internal void RaiseMouseLeave() {
      if (MouseLeave!=null)
        MouseLeave(this, EventArgs.Empty);
    }

    /// <summary>
    /// Example: nuc 1200, NucOffset 1000, PixPerNuc 0.5, ScrollOffsetX 10, ScreenOffset.X 5 gives
    /// 100 + 10 + 5 = 115.
    /// </summary>
    public int NucToPix(ColPanelPaintRequest e, int nuc) {
      return (int)((nuc - e.NucOffset) * e.PixPerNuc + e.ScrollOffsetX + ScreenOffset.X);
    }

    /// <summary>
    /// Inverse of NucToPix: (115 - 5 - 10) / 0.5 + 1000 = 1200; both truncate, so a round trip can
    /// land one off at fractional zoom.
    /// </summary>
    public int PixToNuc(ColPanelPaintRequest e, int pix) {
      return (int)(((double)pix - ScreenOffset.X - e.ScrollOffsetX) / e.PixPerNuc + e.NucOffset);
    }

    public abstract void RenderContents(ColPanelPaintRequest e);

    public virtual void RenderBusyRange(System.Drawing.Graphics g, Interval busyRange) {
      ParentContainer.RenderBusyRange(g, this, busyRange);
    }

    protected CollapseLane(Point screenOffset, [NotNull] CollapseContainerControl parentContainer) {
      ScreenOffset = screenOffset;
      ParentContainer = parentContainer;
    }
  }

  public abstract class CollapseLanePanel<T> : CollapsePanel
    where T : CollapseLane {

    public IList<T> Lanes { get; private set; }
    public virtual T HighlightedLane { get; set; }
    public readonly object SyncRoot = new object();
    protected Qualara.Common.Interval TranslationRegion { get; set; }

    protected CollapseLanePanel(Tracks.TrackModel model, CollapseContainerControl containerControl) : base (model, containerControl) {
      Lanes = new List<T>();
      HighlightedLane = null;
      TranslationRegion = null;

      MouseOver += LaneMouseOver;
    }

    protected System.Drawing.Rectangle GetTranslationRegionRect(Qualara.Common.Interval iv) {
      // Null or invalid intervals give an empty rectangle.
      if(iv==null || !iv.IsValid)
        return System.Drawing.Rectangle.Empty;

      // The rectangle spans the panel's full current height.
      return new System.Drawing.Rectangle(ParentContainer.FromModelToLocalX(iv.Left), 0, (int)(iv.Length * ParentContainer.PixPerNuc), CurrentHeight).SafeRectH();
    }

    protected virtual void LaneMouseOver(object sender, MouseEventArgs e) {
      // The first lane containing the point wins and the method returns; if none contains it, the
      // current highlight is cleared.
      var highlightedLanes = Lanes.Where(lane => lane.ScreenRect.Contains(e.Location));
      foreach(var lane in highlightedLanes) {
        if(lane != HighlightedLane) {
          if(HighlightedLane != null) HighlightedLane.RaiseMouseLeave();
          HighlightedLane = lane;
          lane.RaiseMouseEnter();
        }
        return;
      }
      if(HighlightedLane != null) {
        HighlightedLane.RaiseMouseLeave();
        HighlightedLane = null;
      }
    }

    public override void UnhighlightElements() {
      if(HighlightedLane != null) {
        HighlightedLane.RaiseMouseLeave();
        HighlightedLane = null;
      }
      base.UnhighlightElements();
    }

    protected virtual void RenderLanes(ColPanelPaintRequest e) {
      foreach(var lane in Lanes)
        lane.RenderContents(e);
    }

    /// <summary>
    /// Example: bounds 100..300, offset 0, panel top 50, lane height 20, ScaleY 1 gives first 2 and
    /// last min(12, Count - 1); null bounds cover all lanes, and an empty list gives last -1.
    /// </summary>
    protected virtual void GetOnScreenLaneIndices(Interval vBounds, int laneHeight, int offset, out int firstLane, out int lastLane) {
      firstLane = 0;
      lastLane = Lanes.Count - 1;
      if(vBounds != null) {
        var panelRect = ScreenRect;
        float h = laneHeight * ScaleY;
        firstLane = Math.Max(firstLane, (int)((vBounds.Left - offset - panelRect.Top) / h));
        lastLane = Math.Min(lastLane, (int)((vBounds.Right + offset - panelRect.Top) / h));
      }
    }

    public override void RenderBusyRange(ColPanelPaintRequest e) {
      // Every lane gets the panel's whole sequence range, not just the requested area.
      var visibleRange = this.SeqRange;
      foreach (var lane in Lanes)
        lane.RenderBusyRange(e.Graphics, visibleRange);
    }

    /// <summary>
    /// A lane implementing IBalloonEnabled supplies its own balloon; otherwise a message balloon
    /// shows the panel name and lane FullName, and with no highlighted lane the base balloon is
    /// used.
    /// </summary>
    public override Balloon CreateBalloon(System.Drawing.Point mouseLocation, Balloon balloon = null) {
      if(HighlightedLane != null) {
        var b = null as Balloon;
        if(HighlightedLane is IBalloonEnabled)
          b = (HighlightedLane as IBalloonEnabled).CreateBalloon(mouseLocation, balloon);
        if(b == null)
          b = BalloonExtensions.CreateMessageBalloon(mouseLocation, new MessageBalloonDto { Title = this.Name, Message = HighlightedLane.FullName }, balloon);
        return b;
      }
      return base.CreateBalloon(mouseLocation, balloon);
    }
  }
}
