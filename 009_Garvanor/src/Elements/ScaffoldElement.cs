/*
 * Draws scaffold intervals as rectangles or arrow bars inside a scaffold track and shows a balloon
 * for each one. A generic abstract base handles the mapping, the mouse events, the cursor, hit
 * testing and the balloon, and two subclasses differ only in Render. Both subclasses read their
 * pens and brushes from the parent track's RenderInfo, so the parent must be set before painting.
 * The mapping's direction feeds the balloon interval and the arrow direction, while IsInverted
 * picks the colours.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using Qualara.Common;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;

namespace Garvanor.Elements
{
  /// <summary>
  /// The self-referencing constraint lets each subclass be the element type of its own
  /// AbstractScaffoldTrack and be created with new().
  /// </summary>
  public abstract class AbstractScaffoldElement<TScaffoldElement> : SimpleChildElement<AbstractScaffoldTrack<TScaffoldElement>>, IBalloonEnabled 
    where TScaffoldElement : AbstractScaffoldElement<TScaffoldElement>, new()
  {
    public NorveRel.CommonModels.IScaffoldMapping Mapping;
    public event MouseEventHandler LeftClick;
    public event MouseEventHandler MouseEnters;
    public event System.EventHandler MouseLeaves;

    /// <summary>
    /// The setter casts to AbstractScaffoldTrack&lt;TScaffoldElement&gt;, so assigning any other
    /// kind of Track throws InvalidCastException instead of storing a mismatched parent.
    /// </summary>
    public Track ParentTrack
    {
      private get => parentHost;
      set => parentHost = (AbstractScaffoldTrack<TScaffoldElement>)value;
    }

    /// <summary>
    /// Highlighting is enabled by default, and the handlers only switch the cursor; repainting on
    /// hover is left to the host.
    /// </summary>
    protected AbstractScaffoldElement()
    {
      IsHighlightAllowed = true;
      MouseEnters += ScaffoldElement_MouseEnters;
      MouseLeaves += ScaffoldElement_MouseLeaves;
    }

    private void ScaffoldElement_MouseLeaves(object sender, System.EventArgs e)
    {
      DrawingControl.Cursor = Cursors.Arrow;
    }

    private void ScaffoldElement_MouseEnters(object sender, MouseEventArgs e)
    {
      DrawingControl.Cursor = Cursors.Hand;
    }

    public override string Name { get => Mapping.Name; set { } }

    /// <summary>
    /// Hit testing uses ScreenRect after PixelWiderRectangle rather than the raw rectangle.
    /// </summary>
    public override bool ContainsPoint(Point p)
    {
      return ScreenRect.PixelWiderRectangle().Contains(p);
    }

    #region IBalloonEnabled Members

    /// <summary>
    /// Returns null when there is no parent track or the track has no model, so callers must handle
    /// a missing balloon.
    /// </summary>
    public LandaNor.Balloon.Balloon CreateBalloon(Point mouseLocation, LandaNor.Balloon.Balloon balloon = null)
    {
      if (ParentTrack == null) return null;
      var trackModel = ParentTrack.Model;
      if (trackModel == null) return null;
      var start = Mapping.GetIntStart();
      var end = Mapping.GetIntEnd();
      // The interval's orientation comes from the mapping's IsDir flag, not from IsInverted.
      var ori = Mapping.IsDir ? ORI.DIR : ORI.OPP;
      var dto = new GenericBpBalloonDto { Title = ParentTrack.Name, Label = Name, Interval = new IntervalD(start, end, ori) };
      return trackModel.CreateBalloon(mouseLocation, dto, balloon);
    }

    #endregion

    public override void RaiseLeftClicks(object sender, MouseEventArgs args)
    {
      LeftClick?.Invoke(sender, args);
    }

    public override void RaiseMouseEnters(object sender, MouseEventArgs args)
    {
      MouseEnters?.Invoke(sender, args);
    }

    public override void RaiseMouseLeaves(object sender, System.EventArgs args)
    {
      MouseLeaves?.Invoke(sender, args);
    }
  }
  public class ScaffoldElement : AbstractScaffoldElement<ScaffoldElement>
  {
    /// <summary>
    /// Gives pixels per mapping unit. For example, a Height of 100 with DistToStart 30 and
    /// DistToEnd 20 gives 100 / 50 = 2. The cast requires Mapping to be a concrete ScaffoldMapping.
    /// </summary>
    public float PhysicalScale
    {
      get
      {
        var mapping = (NorveRel.CommonModels.ScaffoldMapping)Mapping;
        return Height / (mapping.DistToStart + mapping.DistToEnd);
      }
    }
    public override void Render(PaintEventArgs args)
    {
      var gr = args.Graphics;
      var screenRect = ScreenRect;
      var ri = parentHost.RenderInfo;
      var pen = IsInverted ? ri.OppPen : ri.DirPen;

      // A rectangle one pixel high or less is drawn as a single horizontal line at its top edge,
      // in the outline pen.
      if (screenRect.Height <= 1)
      {
        gr.DrawLine(pen, screenRect.X, screenRect.Y, screenRect.Right, screenRect.Y);
      }
      else
      {
        Brush fillBrush;
        // Inverted elements use the opposite-orientation colours, and highlighting switches to the
        // lighter variant of the same colour.
        if (!IsInverted)
        {
          fillBrush = IsHighlighted ? ri.HighlightDirBrush : ri.DirBrush;
        }
        else
        {
          fillBrush = IsHighlighted ? ri.HighlightOppBrush : ri.OppBrush;
        }
        gr.FillRectangle(fillBrush, screenRect);
        gr.DrawRectangle(pen, screenRect);
      }
    }
  }
  public class ScaffoldBpElement : AbstractScaffoldElement<ScaffoldBpElement>
  {
    public override void Render(PaintEventArgs args)
    {
      var gr = args.Graphics;
      var screenRect = ScreenRect;
      var ri = parentHost.RenderInfo;
      var pen = IsInverted ? ri.OppPen : ri.DirPen;

      // Abs lets a negative screen height with a magnitude of at most 1 still fall into the line
      // case.
      if (System.Math.Abs(screenRect.Height) <= 1)
      {
        gr.DrawLine(pen, screenRect.X, screenRect.Y, screenRect.Right, screenRect.Y);
      }
      else
      {
        Brush fillBrush;
        if (!IsInverted)
        {
          fillBrush = IsHighlighted ? ri.HighlightDirBrush : ri.DirBrush;
        }
        else
        {
          fillBrush = IsHighlighted ? ri.HighlightOppBrush : ri.OppBrush;
        }
         // The arrow bar's direction follows Mapping.IsDir, while its colours follow IsInverted.
         GuiGraphicsExtensions.RenderVerticalArrowBar(gr, fillBrush, pen, screenRect, Mapping.IsDir);
      }
    }
  }
}
