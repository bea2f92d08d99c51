/*
 * Shows the scaffolds of a scaffold BP track model as directional bars in a collapsible panel that
 * supports only the stacked-condensed mode. The panel creates one element per scaffold the model
 * returns for the container's sequence range. It rebuilds that list whenever the loaded nucleotide
 * range changes and stacks the elements on 10-pixel shelves starting 10 pixels down. All elements
 * draw with the brushes and pens of one RenderInfo object owned by the panel, which disposes it
 * together with its Pulsar. Hovering shows the scaffold name in the status bar and a balloon with
 * its interval.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using TorleNex.Menu;
using LandaNor.Balloon;
using Garvanor.Elements;
using Garvanor.Elements.Collapse;
using Garvanor.Tracks;

namespace Garvanor.Controls.Collapse
{
  /// <summary>
  /// Panel to display BP Locus, collapsable version
  /// </summary>
  [SupportedDisplayModes(DisplayMode.STACKED_CONDENSED)]
  [TrackType]
  [HasOverlay(true)]
  public class CollapseScaffoldBpPanel : CollapsePanel
  {
    public const int SHELF_OFFSET_Y = 10;
    private const int LEVEL_PITCH = 10;
    private const int LINE_LENGTH = 15;

    private readonly ScaffoldBpTrackModel scaffoldBpTrackModel;

    private readonly Pulsar pulsar;

    public readonly ScaffoldRenderInfo RenderInfo;

    public bool FadeOut;

    public CollapseScaffoldBpPanel(ScaffoldBpTrackModel model, CollapseContainerControl parentContainer)
      : base(model, parentContainer)
    {
      scaffoldBpTrackModel = model;

      // Sets the shelf pitch before the first rebuild, so the initial arrangement uses 10-pixel
      // levels.
      UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties { ShelfPitchInfo = new CollapsePanelHeightController.ShelfPitchInfo(LEVEL_PITCH) });

      pulsar = new Pulsar();

      FadeOut = false;

      if (scaffoldBpTrackModel != null)
        Name = scaffoldBpTrackModel.Name;

      RenderInfo = ScaffoldUtils.GetBrushPen(scaffoldBpTrackModel);
      RebuildElements();
    }

    private void RebuildElements()
    {
      zList.Clear();

      if (scaffoldBpTrackModel is null)
        return;
      // One element is created per scaffold the model reports for the container's current range.
      var ranges = scaffoldBpTrackModel.GetScaffoldsInRange(ParentContainer.SeqRange);

      foreach (var s in ranges)
      {
        var el = new ColScaffoldBpElement(s, this);
        zList.AddElement(el, 0, this);
      }
      OnDisplayModeChanged();
    }

    protected override ArrangeElementsResult ArrangeElements()
    {
      var arrangeResult = ArrangeElements(zList.OfType<IStackableElement>(), DisplayMode, SHELF_OFFSET_Y, LEVEL_PITCH);
      // Adds LINE_LENGTH below the arranged stack, so an arranged height of 30 becomes 45.
      return new ArrangeElementsResult(arrangeResult.Result, SHELF_OFFSET_Y,
        arrangeResult.DisplayHeight + LINE_LENGTH, arrangeResult.NumberOfLevels);
    }

    public override void RenderContents(ColPanelPaintRequest e)
    {
      Graphics g = e.Graphics;
      var r = ScreenRect;

      g.FillRectangle(RenderInfo.BackBrush, r);

      RenderName(g);

      // Anti-aliasing applies only inside this block and is restored when the switch is disposed.
      using (g.TemporarilySwitchTo(System.Drawing.Drawing2D.SmoothingMode.AntiAlias))
      {
        foreach (var el in zList)
          el.Render(e);

        // The hovered element is painted a second time, last, so it sits on top of any neighbours
        // overlapping it.
        if (ElementUnderMouse != null)
          ElementUnderMouse.Render(e);
      }
    }

    protected override void LoadedNucRangeChanged(object sender, LoadedNucRangeArgs e)
    {
      // Order: rebuild the elements, invalidate the container so it repaints, then let the base
      // class handle the range change.
      RebuildElements();
      ParentContainer.Invalidate();
      base.LoadedNucRangeChanged(sender, e);
    }

    public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
    {
      var element = ElementUnderMouse as ColScaffoldBpElement;

      return element != null && scaffoldBpTrackModel != null
        ? scaffoldBpTrackModel.CreateBalloon(mouseLocation, new GenericBpBalloonDto
        {
          Title = Name,
          Label = element.ScaffoldMapping.Name,
          Interval = new IntervalD(element.NucSpan)
        }, balloon)
        : base.CreateBalloon(mouseLocation, balloon);
    }

    protected override void OnElementMouseOver(MouseEventArgs e, ColBaseElement element)
    {
      base.OnElementMouseOver(e, element);

      if (ElementUnderMouse != null)
      {
        // The direct cast relies on RebuildElements adding only ColScaffoldBpElement instances to
        // zList.
        ParentContainer.SetStatusText(string.Format("Scaffold Name: {0}", ((ColScaffoldBpElement)ElementUnderMouse).ScaffoldMapping.Name));
        ParentContainer.Cursor = Cursors.Default;
      }
      else
      {
        ParentContainer.SetStatusText(null);
        ParentContainer.Cursor = Cursors.Default;
      }
    }

    protected override void OnElementMouseOut(MouseEventArgs e)
    {
      base.OnElementMouseOut(e);
      ParentContainer.SetStatusText(null);
      ParentContainer.Cursor = Cursors.Default;
    }

    protected override void OnElementClick(CollapseMouseEventArgs e, ColBaseElement clickedElement)
    {
      base.OnElementClick(e, clickedElement);
    }

    public override void SequenceChangedHandler(object sender, System.EventArgs e)
    {
    }

    public override void SeqRangeChangedHandler(object sender, System.EventArgs e)
    {
      // Hands the new range to the model; the rebuild follows when LoadedNucRangeChanged arrives.
      if (scaffoldBpTrackModel != null)
        scaffoldBpTrackModel.UpdateNucRange(ParentContainer.SeqRange);
    }

    /// <inheritdoc />
    public override void Dispose()
    {
      // Base disposal runs first, then the panel-owned Pulsar and the shared RenderInfo.
      base.Dispose();

      pulsar.Dispose();
      if (RenderInfo != null)
        RenderInfo.Dispose();
    }
  }

  /// <summary>
  /// Represents one element of the ScaffoldBp track (e.g. bacs in Features track)
  /// as implemented in the collapsing version.
  /// </summary>
  public class ColScaffoldBpElement : ColBaseElement
  {
    private const int DEFAULT_THICKNESS = 5;
    /// <summary>
    /// Black at alpha 64, shared by all scaffold elements, so overlapping collapsed strips darken.
    /// </summary>
    private static readonly Brush COLLAPSED_BRUSH = new SolidBrush(Color.FromArgb(64, Color.Black));
    public ScaffoldBpMapping ScaffoldMapping { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public ColScaffoldBpElement(ScaffoldBpMapping mapping, CollapseScaffoldBpPanel parent)
    {
      ScaffoldMapping = mapping;
      ParentPanel = parent;
      Container = parent.ParentContainer;
      // Orientation comes from IsDir and later picks the arrow direction in RenderExpanded.
      NucSpan = new Interval(mapping.Start, mapping.End, mapping.IsDir ? ORI.DIR : ORI.OPP);
      Height = DEFAULT_THICKNESS;
      AdjustPositionsFromModel();
    }

    public override Interval NucSpan { get; set; }

    /// <summary>
    /// Check whether a given point, typically a mouse-click, is apt for
    /// this element.
    /// </summary>
    /// <param name="p">The point in screen coordinates.</param>
    /// <returns>True if the point is invoking this element. False otherwise.
    /// </returns>
    public override bool IsHit(Point p)
    {
      return ScreenRect.PixelWiderRectangle().Contains(p);
    }

    /// <inheritdoc />
    public override void Render(ColPanelPaintRequest e)
    {
      if (ParentPanel != null && ParentPanel.IsCollapsed)
        RenderCollapsed(e);
      else
        RenderExpanded(e);
    }

    private void RenderCollapsed(ColPanelPaintRequest e)
    {
      Graphics gr = e.Graphics;

      var shelfY = CollapseScaffoldBpPanel.SHELF_OFFSET_Y;
      var r = ScreenRect;
      // Collapsed strips all sit at y 10 with height 7, ignoring their stacking level.
      r.Y = shelfY;
      r.Height = 7;

      gr.FillRectangle(COLLAPSED_BRUSH, r);
    }

    private void RenderExpanded(ColPanelPaintRequest e)
    {
      Graphics gr = e.Graphics;
      var r = ScreenRect;
      var bcRenderInfo = ((CollapseScaffoldBpPanel)ParentPanel).RenderInfo;

      var pen = ScaffoldMapping.IsDir ? bcRenderInfo.OppPen : bcRenderInfo.DirPen;

      // A scaffold 1 pixel wide or less is drawn as a vertical line, because an arrow bar cannot
      // be formed at that width.
      if (Math.Abs(r.Width) <= 1)
      {
        gr.DrawLine(pen, r.X, r.Y, r.X, r.Bottom);
      }
      else
      {
        // The brush depends on the mapping's direction and on whether the element is highlighted.
        Brush brush = ScaffoldMapping.IsDir ? (IsHighlighted ? bcRenderInfo.HighlightDirBrush : bcRenderInfo.DirBrush) : (IsHighlighted ? bcRenderInfo.HighlightOppBrush : bcRenderInfo.OppBrush);
        GuiGraphicsExtensions.RenderHorizontalArrowBar(gr, brush, pen, r, this.NucSpan.IsDir);
      }
    }
  }
}
