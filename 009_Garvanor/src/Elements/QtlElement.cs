using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.QtlModels;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Garvanor.Elements.Tracks;
using Garvanor.Properties;
using Garvanor.Tracks;

namespace Garvanor.Elements
{
  /// <summary>
  /// The QtlElement denotes the chromosome position and the marker range.
  /// It does not override the Highlight(...) and UnHighlight(...) method for performance reason.
  /// This means that when more then one QtlElement are high lighted, the host must obtain
  /// the HighlightedElements property from the MainEngine class.
  /// </summary>

  public class QtlElement : SimpleChildElement<QtlTrack>, IBalloonEnabled, ITrackFeature, IDisposable
  {
    // Statics
    private static readonly Font MARKER_NAME_FONT = new Font("Verdana", 8);
    public static readonly Font QTL_NAME_FONT = new Font("Verdana", 7);
    public static readonly Brush NAME_BRUSH = Brushes.Black;

    // Constants
    public const int DEFAULT_THICKNESS = 3; // the minimal proportion in which the QTL must be rendered
    public const int MAX_THICKNESS = 8;
    public const double LOD_TO_THICKNESS_RATIO = 1.0; // with a LOD of 5, there is 5 extra pixels in the QTL's thickness
    public const int MIN_SIZE = 3; // the minimal proportion in which the compensatory region must be rendered
    private const int HOR_LINE_LENGTH = 12;
    private const int SLOPE_LINE_LENGTH = 8;
    private const int MARKER_FONT_SIZE = 8;
    private const int NAME_FONT_SIZE = 7; // the size of the Qtl name font
    private const int MIN_DIST_BETWEEN_MARKERS = 12;

    // Properties
    public QtlMappingModel QtlMapping { get; internal set; }
    public float LocalStartPipY { get; set; }
    public float LocalEndPipY { get; set; }
    public double? LocalPeakPosY { get; set; }

    public Pen PenBorder;
    public Brush DarkBrush;

    /// <summary>
    /// This value is read once from the settings when the type loads and is shared by every
    /// QtlElement.
    /// </summary>
    private static bool showName = Settings.Default.ShowQtlNames;
    
    public static bool ShowName
    {
      get => showName;
      set
      {
        // The settings file is written only on a real change, so setting the same value again
        // costs no disk write.
        if (showName != value)
        {
          showName = value;
          Settings.Default.ShowQtlNames = value;
          Settings.Default.Save();
        }
      }
    }
    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    public QtlElement()
    {
      IsHighlightAllowed = true;
      MouseEnters += QtlElement_MouseEnters;
      MouseLeaves += QtlElement_MouseLeaves;
      HitType = HitTypes.MouseOver | HitTypes.LeftClick;
    }

    public override Brush BackBrush { get; set; }

    public override Brush HighlightBrush
    {
      get => Globals.QTL_HIGHLIGHT_BRUSH;
      // The highlight brush is fixed; assignments are ignored.
      set { }
    }

    /// <summary>
    /// The name always comes from the mapping, so a QtlMapping must be set before the name is read;
    /// assignments are ignored.
    /// </summary>
    public override string Name { get => QtlMapping.Qtl.QtlName; set { } }

    /// <summary>
    /// Invokes whenever the mouse enters the element. It calls <c>Highlight(...)</c>
    /// and the has to invalidate the screen area. The exception is when the element
    /// is the child of the QtlTrack. Wen this is the case, the highlighted is readily
    /// drawn and the whole QtlTrack is invalidated.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void QtlElement_MouseEnters(object sender, MouseEventArgs args)
    {
      if (IsHighlightAllowed)
      {
        Highlight();
      }
      // Inside a QtlTrack the track draws the highlight itself, so it records the hit element and
      // repaints in full; elsewhere only the parent or control is invalidated.
      var track = Parent as QtlTrack;
      if (track != null)
      {
        track.HitElement = this;
        track.InvalidateAll();
      }
      else
      {
        InvalidateParent();
      }
      MainForm.SetStatusText(FormatQtlLabel());
      DrawingControl.Cursor = Cursors.Hand;
    }

    private void InvalidateParent()
    {
      if (Parent != null)
      {
        Parent.Invalidate();
      }
      else if (DrawingControl != null)
      {
        DrawingControl.Invalidate();
      }
    }

    private void QtlElement_MouseLeaves(object sender, EventArgs e)
    {
      if (IsHighlightAllowed)
      {
        UnHighlight();
      }
      var track = Parent as QtlTrack;
      if (track != null)
      {
        // The hit element is cleared before the repaint so that the track no longer draws this
        // element as hovered.
        track.HitElement = null;
        track.InvalidateAll();
      }
      else
      {
        InvalidateParent();
      }
      MainForm.SetStatusText("");
      DrawingControl.Cursor = Cursors.Arrow;
    }
    public string FormatQtlLabel()
    {
      return FormatQtlLabel(QtlMapping);
    }
    public static string FormatQtlLabel(QtlMappingModel mapping)
    {
      // With a LOD the label carries the value; without one it gains a "QTL:" prefix instead.
      if (mapping.Qtl.AvgLod != null)
      {
        return $"{mapping.Qtl.QtlName} ({mapping.Qtl.TraitName}) [LOD={mapping.Qtl.AvgLod}]";
      }
      else
      {
        return $"QTL:{mapping.Qtl.QtlName} ({mapping.Qtl.TraitName})";
      }
    }

    /// <summary>
    /// The visible screen rectangle of the element. If the element is very small
    /// it is padded to the minimal visible height.
    /// </summary>
    public override Rectangle VisibleScreenRect
    {
      get
      {
        var rect = ScreenRect.SafeRectV();
        // Intervals of MIN_SIZE pixels or less are drawn MIN_SIZE tall so that they remain visible
        // and can be hit.
        return rect.Height <= MIN_SIZE ? new Rectangle(rect.X, rect.Y, rect.Width, MIN_SIZE) : rect;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void SetPenAndBrush(bool ignoreHighlight = false)
    {
      // The pen and dark brush are built once, from the colour current at first use, and are
      // reused afterwards. A later change of highlight or back brush does not recolour them until
      // PenBorder is reset to null.
      if (PenBorder == null)
      {
        PenBorder = new Pen((ignoreHighlight ? BackBrush : CurrentBrush).BrushColor().DarkerColor());
        DarkBrush = new SolidBrush(PenBorder.Color);
      }
    }

    public override void Render(PaintEventArgs args)
    {
      var gfx = args.Graphics;
      var scrRect = ScreenRect; // execute this just once; RenderQtl places the marks over it whole
      var visibRect = VisibleScreenRect; // idem as above
      SetPenAndBrush();
      GuiGraphicsExtensions.RenderQtl(gfx, scrRect, visibRect, true, IsInverted, QtlMapping, CurrentBrush, PenBorder, IsHighlighted || IsStickyHighlighted, (Parent as QtlTrack)?.IsBp == true);
      if (ShowName)
      {
        gfx.DrawVerticalStringCentered(QtlMapping.Qtl.QtlName, QTL_NAME_FONT, Brushes.Black, visibRect.X + 6, visibRect.Y + visibRect.Height / 2);
      }
    }

    /// <summary>
    /// An override that is called from the ChromosomeTrack to render the track.
    /// The element checks if it is on screen. The tricky part was that when the
    /// element is inverted the location of the pip-lines should be calculated again.
    /// </summary>
    /// <param name="args"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void RenderIfOnScreen(PaintEventArgs args, Rectangle parentScreenRect)
    {
      var scrRect = ScreenRect;
      // The unnormalised rectangle is used for the viewport test; it is normalised only after the
      // element is known to be on screen.
      if (!scrRect.IntersectsWith(parentScreenRect)) return; // not in this viewport

      var safeRect = scrRect.SafeRectV();
      // determine the visible screen rectangle
      var visibRect = safeRect.Height <= MIN_SIZE ? new Rectangle(safeRect.X, safeRect.Y, safeRect.Width, MIN_SIZE) : safeRect;
      var gfx = args.Graphics;
      SetPenAndBrush();
      GuiGraphicsExtensions.RenderQtl(gfx, scrRect, visibRect, true, IsInverted, QtlMapping, CurrentBrush, PenBorder, IsHighlighted || IsStickyHighlighted, (Parent as QtlTrack)?.IsBp == true);
      if (ShowName)
      {
        gfx.DrawVerticalStringCentered(QtlMapping.Qtl.QtlName, QTL_NAME_FONT, NAME_BRUSH, visibRect.X + 6, visibRect.Y + visibRect.Height / 2);
      }
    }

    /// <summary>
    /// Calculates the screen position of a coordinate in the coordinate space of the parent.
    /// </summary>
    /// <param name="coord">The position of the coordinate which need to be transformed in the 
    /// coordinate space of the parent.</param>
    /// <returns>The position of the coordinate in the current coordinate space.</returns>
    private int FromLocalToScreenY(double coord)
    {
      // Without a parent, the offset is not added and the coordinate is only scaled. The cast
      // truncates toward zero.
      return (int)(Parent == null ? coord * ParentScaleY : coord * ParentScaleY + parentOffset.Y);
    }

    /// <summary>
    /// Inverts the element vertically within the track.
    /// </summary>
    /// <param name="trackHeight"></param>
    public void Invert(float trackHeight)
    {
      IsInverted = !IsInverted;
      // Mirrors the element's top edge about the track, e.g. track 100, Y 10, Height 20 gives a
      // new Y of 70, so the element occupies 70..90.
      Y = trackHeight - Y - Height; // calculate the local position
      // calculate the new positions of the PIP lines
      var newStart = trackHeight - LocalEndPipY;
      var newEnd = trackHeight - LocalStartPipY;// mirror along the center line
      LocalStartPipY = newStart;
      LocalEndPipY = newEnd;
      // The peak is optional and is mirrored only when present; a null peak stays null.
      if (LocalPeakPosY != null)
      {
        var newPos = trackHeight - LocalPeakPosY.Value;
        LocalPeakPosY = newPos;
      }
    }

    #region IBalloonEnabled Members

    /// <summary>
    /// Creates the balloon of the QTL, rendered vertically.
    /// </summary>
    /// <param name="mouseLocation"></param>
    /// <param name="balloon"></param>
    /// <returns></returns>
    public LandaNor.Balloon.Balloon CreateBalloon(Point mouseLocation, LandaNor.Balloon.Balloon balloon = null)
    {
      var track = Parent as Track;
      if (track == null || track.Model == null) return null;
      // The balloon asks for the non-highlighted colour, but this only matters if the pen has not
      // been built yet by an earlier render.
      SetPenAndBrush(ignoreHighlight: true);
      return track.Model.CreateBalloon(mouseLocation,
        new QtlBalloonDto(track.Name, QtlMapping) { QtlPen = PenBorder, QtlBrush = DarkBrush, IsInverted = IsInverted, IsVertical = true }, balloon);
    }

    /// <summary>
    /// This disposes only the per-instance pen and brush; the static fonts and brushes are shared
    /// and remain alive.
    /// </summary>
    public void Dispose()
    {
      if (PenBorder != null) PenBorder.Dispose();
      if (DarkBrush != null) DarkBrush.Dispose();
    }

    #endregion

    #region ITrackFeature Members

    public IntervalD Span => QtlMapping.MaxSpan;

    public string Label => QtlMapping.Qtl.QtlName;

    #endregion

    public override void RaiseMouseEnters(object sender, MouseEventArgs args)
    {
      MouseEnters?.Invoke(sender, args);
    }

    public override void RaiseMouseLeaves(object sender, EventArgs args)
    {
      MouseLeaves?.Invoke(sender, args);
    }
    public override void RaiseLeftClicks(object sender, MouseEventArgs args)
    {
      LeftClick?.Invoke(sender, args);
    }

    public event MouseEventHandler MouseEnters;
    public event EventHandler MouseLeaves;
    public event MouseEventHandler LeftClick;

    /// <summary>
    /// Gets the element thickness from the LOD value
    /// </summary>
    /// <param name="lod"></param>
    /// <returns></returns>
    public static int CalculateElementThicknessFromLod(double? lod)
    {
      // A null LOD counts as 1 and a negative LOD adds nothing. With the ratio 1.0, a LOD of 2.7
      // gives 2 extra pixels and thickness 5; a LOD of 9 would give 12, capped at MAX_THICKNESS 8.
      var extraPixels = (int)Math.Max(0, (lod ?? 1d) * LOD_TO_THICKNESS_RATIO);
      return Math.Min(DEFAULT_THICKNESS + extraPixels, MAX_THICKNESS);
    }
  }
}
