/*
 * Shows the QTLs of a QTL track model as bars in a collapsible panel. It also paints a title,
 * selection and zoom shading, hover status text, balloons, and a details form on left click.
 * Whenever the model reports a visibility or loaded-range change, the panel rebuilds its element
 * list on the UI thread and then calls OnDisplayModeChanged. Each element takes its nucleotide
 * span, its thickness (from the average LOD) and its trait colour from its mapping. It maps that
 * span to pixels through the container's offset, scale and scroll. Elements paint as a translucent
 * strip on one shelf when the panel is collapsed, and as a full QTL glyph otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.QtlModels;
using NorveRel.Tracks;
using TorleNex.Menu;
using LandaNor.Balloon;
using log4net;
using Garvanor.Elements;
using Garvanor.Elements.Collapse;
using Garvanor.Forms;
using Garvanor.Tracks;

namespace Garvanor.Controls.Collapse
{
  /// <summary>
  /// Display charts/tables for QTLs
  /// </summary>
  [SupportedDisplayModes(DisplayMode.STACKED, DisplayMode.STACKED_CONDENSED)]
  [TrackType(TrackType.QTL_TRACK)]
  [HasOverlay(true)]
  public class CollapseQtlPanel : CollapsePanel
  {

    private readonly string SHOW_QTL_NAMES = "Show QTL names";
    private readonly string HIDE_QTL_NAMES = "Hide QTL names";
    public const int SHELF_OFFSET_Y = 3;
    /// <summary>
    /// This is the collapsed bar height plus 8, so 7 + 8 = 15 pixels. ArrangeElements adds it below
    /// the arranged stack; the shelf spacing itself comes from the ShelfPitch property.
    /// </summary>
    private const int SHELF_PITCH = ColQtlElement.COLLAPSED_QTL_HEIGHT + 8;

    public QtlTrackModel QtlTrackModel { get; private set; }

    public override bool IsStrandAgnostic
    {
      get { return true; }
    }

    public CollapseQtlPanel(QtlTrackModel model, CollapseContainerControl parentContainer)
      : base(model, parentContainer)
    {
      QtlTrackModel = model;

      Name = model.Name;
      IsCollapsed = false;

      QtlTrackModel.QtlVisibilityChanged += model_QtlVisibilityChanged;
      QtlTrackModel.LoadedNucRangeChanged += model_LoadedNucRangeChanged;

      // It's safest to remove event subscriptions when the panel is no longer used.
      if (ParentContainer != null && ParentContainer.ParentForm != null)
      {
        // Detaching both handlers when the parent form closes means the model's events no longer
        // reference this panel. Without a parent form, the handlers stay attached.
        ParentContainer.ParentForm.FormClosing += (s, e) =>
        {
          QtlTrackModel.QtlVisibilityChanged -= model_QtlVisibilityChanged;
          QtlTrackModel.LoadedNucRangeChanged -= model_LoadedNucRangeChanged;
        };
      }

      // Builds the initial element list right away. When the model has a map model, this reads
      // ParentContainer.SeqRange.
      RebuildElements();
    }

    /// <summary>
    /// When the sequence changes, we have to rebuild all QTLs
    /// for the new sequence.
    /// </summary>
    private void model_LoadedNucRangeChanged(object sender, EventArgs e)
    {
      // Rebuilding clears and refills zList, so it is marshalled onto the container's UI thread
      // rather than run wherever the model raised the event.
      ParentContainer.OnUiThread(RebuildElements);
    }

    /// <summary>
    /// When the visibility of QTLs changes, we must rebuild the elements.
    /// </summary>
    private void model_QtlVisibilityChanged(object sender, QtlListEventArgs e)
    {
      ParentContainer.OnUiThread(RebuildElements);
    }

    /// <summary>
    /// While the panel is collapsed, no element is reported under the mouse, so the shared shelf
    /// strip never hovers or hits a single QTL.
    /// </summary>
    protected override T FindElementUnderMouse<T>(Point mouseLocation)
    {
      return IsCollapsed
        ? default(T)
        : base.FindElementUnderMouse<T>(mouseLocation);
    }

    public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
    {
      var element = ElementUnderMouse as ColQtlElement;

      // The balloon reuses the element's outline pen and dark brush so its colours match the bar.
      // If the model is null or the hovered element is not a QTL, the base balloon is used.
      return QtlTrackModel != null && element != null
        ? QtlTrackModel.CreateBalloon(mouseLocation, new QtlBalloonDto(Name, element.QtlMapping)
        {
          QtlPen = element.Pen,
          QtlBrush = element.DarkBrush,
          IsVertical = false
        }, balloon)
        : base.CreateBalloon(mouseLocation, balloon);
    }

    protected override void OnElementClick(CollapseMouseEventArgs e, ColBaseElement clickedElement)
    {
      if (e.Button != MouseButtons.Left)
        return;          // We require the left button

      var element = clickedElement as ColQtlElement;

      if (element == null)
        return;

      var d = new QtlMoreDetails(element.QtlMapping);

      // Study details are optional. A missing study id, a missing Studies dictionary or an unknown
      // id leaves the details as built from the mapping alone.
      if (d.StudyId.HasValue && QtlTrackModel?.Studies != null)
      {
        if (QtlTrackModel.Studies.TryGetValue(d.StudyId.Value, out var study))
        {
          d.InitializeFromStudyDetails(study);
        }
      }

      // ToList gives the form its own list. A null model or a null link collection leaves
      // QualifiersLinks null.
      d.QualifiersLinks = QtlTrackModel?.QualifiersLinks?.ToList();
      QtlDetailsForm.ShowForm(d, MainForm.MapStage, Model.MapModel.MapItem, null, ParentContainer.ParentForm);
    }

    private void RebuildElements()
    {
      // The list is cleared first, so a model without a map model leaves the panel empty instead
      // of keeping stale bars.
      zList.Clear();

      if (QtlTrackModel is null 
        || QtlTrackModel.QtlMapModel is null)
      {
        return;
      }
      var range = ParentContainer.SeqRange;

      // Filtering uses MaxSpan but ordering uses Span.Left. For example, QTLs whose spans start at
      // 500 and at 100 are added as 100 then 500.
      var tempList = QtlTrackModel.QtlMapModel.Qtls
        .Where(q => QtlTrackModel.IsQtlVisible(q.Qtl) && q.MaxSpan.Touches(range))
        .OrderBy(a => a.Span.Left);
      foreach (var q in tempList)
      {
        var el = new ColQtlElement(q, true, this);
        zList.AddElement(el, 0, this);
      }
      // Called only after every element is in zList, so the display-mode handling sees the
      // complete set.
      OnDisplayModeChanged();
    }

    protected override ArrangeElementsResult ArrangeElements()
    {
      // The pitch passed here is the ShelfPitch property, not the SHELF_PITCH constant. The
      // reported height adds 15, so an arranged height of 40 becomes 55.
      var arrangeResult = ArrangeElements(zList.OfType<IStackableElement>(), DisplayMode, SHELF_OFFSET_Y, ShelfPitch);
      return new ArrangeElementsResult(arrangeResult.Result, SHELF_OFFSET_Y, arrangeResult.DisplayHeight + SHELF_PITCH, arrangeResult.NumberOfLevels);
    }

    public override void RenderContents(ColPanelPaintRequest e)
    {
      Graphics g = e.Graphics;
      var title = new StringBuilder();

      title.Append(string.IsNullOrEmpty(Name) ? "QTLs" : Name);

      // Paint order matters: background, border and busy range first, then selection and zoom
      // shading, then the title, and elements last so they sit over the shading.
      g.Clear(BackgroundColor);
      g.DrawRectangle(Pens.LightGray, 0, 0, Width - 1, CurrentHeight - 1);
      RenderBusyRange(e);

      if (Model.IsFiltered)
        title.Append(": Filtered");

      if (e.SelectedSpanPix != null && e.SelectedSpanPix.IsValid)
      {
        // The selection and zoom spans are shifted left by the panel margin before filling the
        // full panel height.
        g.FillRectangle(CollapseContainerControl.SELECTION_BRUSH, e.SelectedSpanPix.Left - GetMargin().X, 0, e.SelectedSpanPix.Length,
          CurrentHeight);
      }
      if (e.ZoomSpanPix != null && e.ZoomSpanPix.IsValid)
      {
        g.FillRectangle(CollapseContainerControl.ZOOM_REGION_BRUSH, e.ZoomSpanPix.Left - GetMargin().X, 0, e.ZoomSpanPix.Length, CurrentHeight);
      }

      g.DrawString(title.ToString(), Globals.FontRuler, Globals.GRAY_BRUSH, 0, 0);

      foreach (var el in zList)
        el.Render(e);
    }

    /// <summary>
    /// Returns true; the panel paints both the selection and the zoom shading itself in
    /// RenderContents.
    /// </summary>
    public override bool RenderCustomSelection(PaintEventArgs e)
    {
      return true;
    }

    public override bool RenderCustomZoomRegion(PaintEventArgs e)
    {
      return true;
    }

    protected override void OnElementMouseOver(MouseEventArgs e, ColBaseElement element)
    {
      var qElement = element as ColQtlElement;
      // Hovering anything other than a QTL element passes null, which clears the status text.
      ParentContainer.SetStatusText(qElement == null
        ? null
        : QtlElement.FormatQtlLabel(qElement.QtlMapping));
    }

    public override void SequenceChangedHandler(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Only hands the new range to the model. The rebuild itself happens when the model raises
    /// LoadedNucRangeChanged.
    /// </summary>
    public override void SeqRangeChangedHandler(object sender, EventArgs e)
    {
      QtlTrackModel.UpdateNucRange(ParentContainer.SeqRange);
    }

    public override IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint)
    {
      // A null base result becomes an empty list, and the QTL items are appended only when a
      // context menu is available.
      var menuItems = QualaraUtil.CastList<ICrsMenuItem>(base.GetMenuItems(mouseScreenPoint)) ?? new List<ICrsMenuItem>();
      if (ParentContainer != null && ParentContainer.CrsContextMenu != null)
      {
        menuItems.AddRange(ParentContainer.CrsContextMenu.GetQtlMenuItems(Model as QtlTrackModel, ParentContainer.SeqRange));
      }
      return menuItems;
    }
  }

  /// <summary>
  /// Represents one QTL of the QTL track (e.g. a QTL in Features track)
  /// as implemented in the collapsing version.
  /// </summary>
  public class ColQtlElement : ColBaseElement, IDisposable, ITrackFeature
  {
    /// <summary>
    /// Written by each expanded render and returned by DirtyRectangle. It stays empty until the
    /// first expanded paint.
    /// </summary>
    private Rectangle _qtlRectangle;
    /// <summary>
    /// Black at alpha 64 (about a quarter opacity), shared by all elements. Overlapping collapsed
    /// strips darken where they stack.
    /// </summary>
    private static readonly Brush COLLAPSED_BRUSH = new SolidBrush(Color.FromArgb(64, Color.Black));

    public const int LINE_LENGTH = 15;
    public const int COLLAPSED_QTL_HEIGHT = 7;

    public QtlMappingModel QtlMapping { get; private set; }
    public readonly Brush Brush;
    public readonly Pen Pen;
    public readonly Brush DarkBrush;
    private readonly Color color;

    private int leftWidth, rightWidth, labelY;

    public override Interval NucSpan { get; set; }

    public bool Visible { get; set; }

    /// <summary>
    /// This is an optimization for use in GetFeaturesNearMouseLocation. If a qtl does not touch the current screen,
    /// we can bail out quickly.
    /// </summary>
    public override Rectangle ScreenRectUnSafe
    {
      get
      {
        var c = Container;
        // Example: with Left 1000, NucOffset 900, PixPerNuc 0.5 and ScrollOffsetX 10, X =
        // round(100 × 0.5 + 10) = 60. The width is the span length times PixPerNuc, truncated, and
        // the height is ElementHeight − 1.
        return new Rectangle((int)Math.Round((NucSpan.Left - c.NucOffset) * c.PixPerNuc + c.ScrollOffsetX), Y, (int)(NucSpan.Length * c.PixPerNuc), ParentPanel.ElementHeight - 1);
      }
    }

    /// <summary>
    /// Used by owner panel to determine upper edge of each element.
    /// </summary>
    public override int Y
    {
      get
      {
        // Two levels share each shelf and odd levels drop half a pitch. With pitch 15 and offset
        // 3, Level2 2 gives 3/2 → 1 × 15 + 3 = 18, while Level2 3 gives 18 + 7 = 25.
        var Y = Level2 / 2 * ParentPanel.ShelfPitch + ParentPanel.ShelfTopOffset;
        if (Level2 % 2 > 0)
          Y += ParentPanel.ShelfPitch / 2;

        return Y;
      }
      // The getter ignores the stored base value and always derives Y from Level2.
      set => base.Y = value;
    }

    public Rectangle VisibleScreenRect
    {
      get
      {
        // Rectangles 3 pixels wide or narrower are widened to 4, so tiny QTLs stay visible when
        // collapsed and can still be hit.
        var r = ScreenRect;
        if (r.Width > 3)
          return r;
        else
          return new Rectangle(r.X, r.Y, 4, r.Height);
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public ColQtlElement(QtlMappingModel mapping, bool isVisible, CollapseQtlPanel parent)
      : base()
    {
      QtlMapping = mapping;
      Visible = isVisible;
      ParentPanel = parent;

      Container = parent.ParentContainer;
      // Thickness follows the QTL's average LOD, and the span is truncated to whole nucleotides
      // from MaxSpan.
      Height = QtlElement.CalculateElementThicknessFromLod(QtlMapping.Qtl.AvgLod);
      NucSpan = new Interval((int)QtlMapping.MaxSpan.Start, (int)QtlMapping.MaxSpan.End, QtlMapping.MaxSpan.Ori);
      color = Garvanor.Tracks.QtlTrackModel.GetTraitColor(QtlMapping);
      Brush = new SolidBrush(color);
      // The outline pen is a darker shade of the trait colour, and DarkBrush reuses that same
      // shade for balloons.
      Pen = new Pen(color.DarkerColor());
      DarkBrush = new SolidBrush(Pen.Color);

      leftWidth = rightWidth = labelY = -1;

      AdjustPositionsFromModel();
    }

    public override void Render(ColPanelPaintRequest e)
    {
      // A null parent panel falls through to the expanded rendering.
      if (ParentPanel != null && ParentPanel.IsCollapsed)
        RenderCollapsed(e);
      else
        RenderExpanded(e);
    }

    #region Collapsed

    protected void RenderCollapsed(ColPanelPaintRequest e)
    {
      Graphics gr = e.Graphics;

      var r = VisibleScreenRect;
      // Every collapsed element is drawn at the same Y with height 7, regardless of its level.
      r.Y = CollapseQtlPanel.SHELF_OFFSET_Y;
      r.Height = COLLAPSED_QTL_HEIGHT;

      gr.FillRectangle(COLLAPSED_BRUSH, r);
    }

    #endregion

    #region Expanded

    protected void RenderExpanded(ColPanelPaintRequest e)
    {
      GuiGraphicsExtensions.RenderQtl(e.Graphics, ScreenRectUnSafe, VisibleScreenRect, false, false, QtlMapping, Brush, Pen, IsHighlighted, true);
      // The rectangle is recorded after painting, so DirtyRectangle reports the area last drawn.
      _qtlRectangle = ScreenRect;
    }

    public override Rectangle DirtyRectangle
    {
      get
      {
        var r = base.DirtyRectangle;

        if (IsHighlighted && leftWidth > 0)
        {
          return new Rectangle(_qtlRectangle.Left, r.Top, _qtlRectangle.Width + leftWidth, _qtlRectangle.Height + LINE_LENGTH);
        }
        return _qtlRectangle;
      }
    }

    public Rectangle LeftMarkerRectangle()
    {
      // Returns an empty rectangle when the QTL has no left marker name; otherwise the rectangle
      // is anchored at the element's left screen edge.
      if (string.IsNullOrEmpty(QtlMapping.Qtl.LeftMarkerName))
      {
        return new Rectangle();
      }

      var r = ScreenRect;

      return new Rectangle(r.X, r.Y, r.X, r.Y + LINE_LENGTH);
    }

    public Rectangle? RightMarkerRectangle()
    {
      if (string.IsNullOrEmpty(QtlMapping.Qtl.RightMarkerName))
      {
        return new Rectangle();
      }

      var r = ScreenRect;

      return new Rectangle(r.Right, r.Y, r.Right, r.Y + LINE_LENGTH);
    }

    #endregion

    /// <summary>Check whether a given point, typically a mouse-click, is apt for
    /// this feature element.</summary>
    /// <param name="p">The point in screen coordinates.</param>
    /// <returns>True if the point is invoking this feature. False otherwise.
    /// </returns>
    public override bool IsHit(Point p)
    {
      // Uses the 4-pixel minimum width, so hit testing matches what is drawn.
      return VisibleScreenRect.Contains(p);
    }

    /// <summary>
    /// Cleanup brushes, pens, etc.
    /// </summary>
    public void Dispose()
    {
      // Disposes only the per-element pen and brushes; the static COLLAPSED_BRUSH is shared and is
      // left alone.
      if (Pen != null) { Pen.Dispose(); }
      if (DarkBrush != null) { DarkBrush.Dispose(); }
      if (Brush != null) { Brush.Dispose(); }
    }

    public string Label => QtlMapping.Qtl.QtlName;
  }
}
