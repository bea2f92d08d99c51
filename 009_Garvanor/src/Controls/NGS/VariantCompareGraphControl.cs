/*
 * Lays out one SnpChromElement per chromosome side by side, scales the vertical axis so the
 * longest chromosome fills the control height, and paints them along with a connector between the
 * hovered lane and its coverage element. SetChromosomes reconciles the element list with a new
 * chromosome list, attaching and detaching elements on the SnpController resolved from Hades, then
 * sorts them and calls ArrangeChromosomes, which derives X positions and Width from ChromPitch.
 * Mouse moves raise HairlinePosChanged, track the highlighted lane and show tooltips, and a click
 * opens the chromosome as a map with extra tracks. ParentControl supplies the ruler, the selected
 * map set, progress display and labels, so it must be set before layout or painting.
 */
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using Garvanor.IoC;
using Garvanor.Controls.Snp;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;
using Garvanor.Tracks.Quant;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Controls.NGS
{
  public class VariantCompareGraphControl : UserControl
  {
    /// <summary>
    /// Left margin and X of the first chromosome, also used as the X offset of the coverage end of
    /// the highlight connector.
    /// </summary>
    public const int PADDING = 10;
    /// <summary>
    /// TOP_PADDING and BOTTOM_PADDING are subtracted from Height before dividing by the longest
    /// chromosome length.
    /// </summary>
    private const int TOP_PADDING = 5;
    private const int BOTTOM_PADDING = 25;
    private const int BETWEEN_CHROMS = 30;
    private const int MIN_CONTROL_WIDTH = 180;

    /// <summary>
    /// OrderNo values for the tracks added on click; the association track uses 3.
    /// </summary>
    public const int SNP_ORDER_NO = 1;
    public const int COVERAGE_ORDER_NO = 2;

    /// <summary>
    /// Kept in natural name order after SetChromosomes, and that order decides each element's X
    /// slot.
    /// </summary>
    private readonly List<SnpChromElement> chromElements;
    /// <summary>
    /// For Height 431 and a longest chromosome of 100,000,000 nucleotides this is (431 - 5 - 25) /
    /// 100,000,000, about 4.01e-6 pixels per nucleotide.
    /// </summary>
    public float PixPerNuc;
    public event EventHandler<ValueChangedEventArgs<int>> HairlinePosChanged;
    /// <summary>
    /// Lane under the mouse; a non-null value makes Paint draw the connector to its coverage
    /// element.
    /// </summary>
    private SnpLaneElement highlightedLane;
    /// <summary>
    /// Lets MouseMove ignore repeated events at an unchanged position.
    /// </summary>
    private Point LastMousePoint;

    private IContainer components;
    public ToolTip ToolTip1;

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	  public int ChromPitch { get; private set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    protected internal VariantCompareControl ParentControl { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    protected internal SnpRulerControl SnpRulerControl => ParentControl != null ? ParentControl.SnpRulerControl : null;

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public NumId SelectedMapSetId => ParentControl != null ? ParentControl.SelectedMapSetId : NumId.INVALID_ID;

    protected internal bool IsEmpty => chromElements == null || chromElements.Count == 0;

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public SnpController Controller { get; set; }
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public GenotypeSnpStore GenotypeSnpStore { get; set; }

    /// <summary>
    /// Outside the designer, resolves the controller and store from Hades and subscribes so a
    /// ShowCoverage toggle re-arranges the chromosomes and progress reaches the parent.
    /// </summary>
    public VariantCompareGraphControl()
    {
      chromElements = new List<SnpChromElement>();

      if (!GuiUtils.IsDesignMode(this))
      {
        Controller = Hades.Get<SnpController>();
        Controller.SnpRenderOptionsChanged += (s, e) => RepaintElements(e.OldOptions, e.NewOptions);
        Controller.ProgressChanged += (s, e) => UpdateProgress(e.Progress);
        GenotypeSnpStore = Hades.Get<GenotypeSnpStore>();
      }
      InitializeComponent();
      highlightedLane = null;
    }

    internal IEnumerable<SnpLaneElement> GetAllLanes() => chromElements.SelectMany(c => c.SnpElements.Values);

    /// <summary>
    /// Lane count is taken from the first element only; with 4 lanes the pitch is 4 *
    /// SnpLaneElement.Pitch + 30, plus 4 * 23 = 92 more when coverage is shown.
    /// </summary>
    private void UpdateChromPitch()
    {
      var lanes = 0;
      if (chromElements.Count > 0)
      {
        lanes = chromElements[0].LaneCount;
      }
      var pitch = lanes * SnpLaneElement.Pitch + BETWEEN_CHROMS;
      if (Controller.GetSnpRenderOptions(SelectedMapSetId).ShowCoverage)
      {
        pitch += lanes * 23;
      }
      ChromPitch = pitch;
    }

    /// <summary>
    /// Returns true only when an element was added or removed; re-sorting alone does not count.
    /// </summary>
    public bool SetChromosomes(IList<NgsBaseChromModel> orderedChromosomes)
    {
      var updated = false;
      var allChroms = new List<NumId>(orderedChromosomes.Select(c => c.GenomeDnaId));
      var existingElements = new List<NumId>();
      // Walking backwards keeps RemoveAt from shifting elements not yet visited.
      for (var i = chromElements.Count - 1; i >= 0; i--)
      {
        var element = chromElements[i];
        var genomeDnaId = element.ChromModel.GenomeDnaId;
        if (allChroms.Contains(genomeDnaId))
        {
          existingElements.Add(genomeDnaId);
          continue;
        }
        chromElements.RemoveAt(i);
        // Each dropped element is detached from the controller before disposal so it no longer
        // receives updates.
        Controller.DetachView(element);
        element.Dispose();
        updated = true;
      }

      // 1 is the default given to MaxOrDefault for an empty list, and the result is the divisor
      // for PixPerNuc and the ruler length.
      var maxLength = orderedChromosomes.MaxOrDefault(c => c.Length, 1);
      PixPerNuc = (Height - (float)TOP_PADDING - BOTTOM_PADDING) / maxLength;
      SnpRulerControl?.Setup(TOP_PADDING, maxLength, this);
      var mapSetId = SelectedMapSetId;
      foreach (var chromModel in orderedChromosomes.Where(c2 => !existingElements.Contains(c2.GenomeDnaId)))
      {
        var element = new SnpChromElement(
          Controller.GetOrCreateChromModel(mapSetId, chromModel),
          this, mapSetId, PADDING, TOP_PADDING);
        chromElements.Add(element);
        Controller.AttachView(element);
        updated = true;
      }

      // The previous highlighted lane may belong to a removed element, so the highlight is
      // cleared.
      highlightedLane = null;
      // Natural ordering places names like chr2 before chr10.
      chromElements.Sort((e1, e2) => QualaraUtil.NaturalCompare(e1.ChromModel.Name, e2.ChromModel.Name, true));
      ArrangeChromosomes();
      Refresh();
      return updated;
    }

    /// <summary>
    /// With 3 elements and a pitch of 150, X becomes 10, 160 and 310 and Width becomes max(180, 450
    /// + 20) = 470.
    /// </summary>
    public void ArrangeChromosomes()
    {
      UpdateChromPitch();
      var xPos = PADDING;
      foreach (var element in chromElements)
      {
        element.X = xPos;
        xPos += ChromPitch;
      }
      Width = Math.Max(MIN_CONTROL_WIDTH, ChromPitch * chromElements.Count + PADDING * 2);
    }

    /// <summary>
    /// Called from the controller's ProgressChanged handler; display is left to the parent control.
    /// </summary>
    public void UpdateProgress(ProgressInfo progressInfo)
    {
      ParentControl.SetProgress(progressInfo);
    }

    protected internal void UpdateLabels() => ParentControl.UpdateLabels();

    /// <summary>
    /// Clears the highlight first so a stale connector is not drawn after the labels change.
    /// </summary>
    protected internal void InvalidateLabels()
    {
      ClearLaneHighlight();
      ParentControl.InvalidateLabels();
    }

    internal void ClearLaneHighlight()
    {
      highlightedLane = null;
    }

    /// <summary>
    /// True when the model or its lanes are null or when every lane has no low-resolution tiles;
    /// such chromosomes get the default cursor and ignore clicks.
    /// </summary>
    private bool AllLanesAreEmpty(SnpChromModel snpChromModel) =>
      snpChromModel?.Lanes?.All(lane => (lane.Value?.LowResChunks?.Tiles?.Count() ?? 0) == 0) ?? true;

    protected internal IEnumerable<SnpChromModel> GetChromosomes() => chromElements.Select(e => e.ChromModel);

    /// <summary>
    /// Only a ShowCoverage change alters ChromPitch, so other option changes cause no re-layout
    /// here.
    /// </summary>
    private void RepaintElements(SnpRenderOptions oldOptions, SnpRenderOptions options)
    {
      bool showCoverageChanged = (oldOptions?.ShowCoverage ?? false) != options.ShowCoverage;
      if (showCoverageChanged)
      {
        ArrangeChromosomes();
      }
    }

    /// <summary>
    /// Recomputes the scale from the current elements' lengths using the same 5 and 25 margins, so
    /// resizing or painting keeps it in step with Height.
    /// </summary>
    public void DefinePixPerNuc()
    {
      if (chromElements.Count > 0)
      {
		  	var chrom = chromElements.MaxOrDefault(e => e.ChromModel.Length, 1);
				PixPerNuc = (this.Height - 5f - 25f) / chrom;
      }
		}

    /// <summary>
    /// The visible area is the parent's width shifted by this control's location, so only
    /// chromosomes scrolled into view are rendered, and the leftmost visible one feeds the ruler's
    /// underlay bitmap.
    /// </summary>
    private void VariantCompareGraphControl_Paint(object sender, PaintEventArgs e)
    {
      var g = e.Graphics;
      if (chromElements != null && chromElements.Any(el => el.SnpElements.Count > 0))
      {
	      DefinePixPerNuc();
	      var isFirst = true;
	      var rect = new Rectangle(-this.Location.X, -this.Location.Y, this.Parent.Width, this.Height);
	      foreach (var ch in chromElements.Where(c => c.ScreenRect.IntersectsWith(rect)).OrderBy(c => c.X))
	      {
	        ch.Render(e);
					if (isFirst)
	        {
	          RefreshAssociationBitmap(ch);
	          isFirst = false;
	        }
	      }
      }
      else
      {
	      g.DrawString("Compare chromosomes", Globals.FontTrack, Brushes.Gray, 10, 10);
      }

      if (highlightedLane != null)
      {
        var chromElement = chromElements.FirstOrDefault(c => c.SnpElements.Any(t => t.Value == highlightedLane));
        if (chromElement?.CoverageElements != null)
        {
          // CoverageElements yields key-value pairs, so when no coverage element matches the
          // lane's DnaLibId the default pair has a null Value and no connector is drawn.
          var el = chromElement.CoverageElements.FirstOrDefault(t => t.Value.DnaLibId == highlightedLane.DnaLibId);
          if (el.Value != null)
          {
            var highlightedRect = highlightedLane.ScreenRect;
            // The connector drops 7 pixels below the lane from X + 17, drops from the coverage
            // element at X + PADDING, and joins the two with a horizontal line at that level.
            var start = highlightedRect.X + 17;
            var end = highlightedRect.Bottom + 7;
            var coverageRect = el.Value.ScreenRect;
            var start2 = coverageRect.X + PADDING;
            g.DrawLine(Pens.Black, start, highlightedRect.Bottom, start, end);
            g.DrawLine(Pens.Black, start2, coverageRect.Bottom, start2, end);
            g.DrawLine(Pens.Black, start, end, start2, end);
          }
        }
      }
      g.DrawDisabledRectangle(this);
    }

    /// <summary>
    /// Hands the element's association bitmap, loading state and chromosome length to the ruler;
    /// force is passed through to the ruler unchanged.
    /// </summary>
    public void RefreshAssociationBitmap(SnpChromElement element, bool force = false)
    {
      SnpRulerControl?.SetUnderlayBitmap(element.SnpAssociationBitmap, element.IsAssociationLoading, element.ChromModel.Length, force);
    }

    /// <summary>
    /// The setter refreshes the ruler only when the value actually changes.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool RulerUnderlayEnabled
    {
      get
      {
        return SnpRulerControl.UnderlayEnabled;
      }
      set
      {
        if (SnpRulerControl.UnderlayEnabled == value) return;
        SnpRulerControl.UnderlayEnabled = value;
        SnpRulerControl.Refresh();
      }
    }

    /// <summary>
    /// Forces the underlay refresh for the leftmost chromosome currently in view, matching the one
    /// Paint selects.
    /// </summary>
    public void RefreshAssociationBitmap()
    {
      var rect = new Rectangle(-this.Location.X, -this.Location.Y, this.Parent.Width, this.Height);
      var firstChrom = chromElements.Where(c => c.ScreenRect.IntersectsWith(rect)).OrderBy(c => c.X).FirstOrDefault();
      if (firstChrom != null)
      {
				RefreshAssociationBitmap(firstChrom, true);
      }
    }

    private void VariantCompareGraphControl_MouseMove(object sender, MouseEventArgs e)
    {
      if (LastMousePoint == e.Location) return;
      LastMousePoint = e.Location;

      // Listeners receive the raw Y coordinate for a hairline.
      var arg = new ValueChangedEventArgs<int> { NewValue = e.Y };
      HairlinePosChanged?.Invoke(this, arg);

      foreach (var element in chromElements)
      {
        if (element.ScreenRect.Contains(e.Location))
        {
          Cursor = AllLanesAreEmpty(element.ChromModel) ? Cursors.Default : Cursors.Hand;

          var prevLane = highlightedLane;
          // Both the new and the previous element's dirty rectangles are invalidated so the old
          // connector is erased and the new one drawn, even across chromosomes.
          highlightedLane = element.HitTrack(e.Location);
          if (highlightedLane != prevLane)
          {
            Invalidate(element.DirtyRect);
            if (prevLane != null)
            {
              var prevElement = prevLane.Parent;
              Invalidate(prevElement.DirtyRect);
            }
          }
          else
          {
            if (prevLane != null)
            {
              var prevElement = prevLane.Parent;
              Invalidate(prevElement.DirtyRect);
            }
            if (highlightedLane == null)
            {
              highlightedLane = null;
            }
          }
          // Showing a tooltip returns early so the hand cursor and active tooltip set above are
          // kept.
          var text = element.GetToolTipText(e.Location, out string title);
          if (text != null)
          {
            ToolTip1.Active = true;
            var p = e.Location;
            p.Offset(20, 20);
            ToolTip1.ToolTipTitle = title;
            ToolTip1.Show(text, this, p);
            return;
          }
	      }
      }
      // Reached when no chromosome under the mouse produced tooltip text.
      Cursor = Cursors.Default;
      ToolTip1.Active = false;
    }

    private void VariantCompareGraphControl_MouseLeave(object sender, EventArgs e)
    {
		  ToolTip1.Active = false;
		  Cursor = Cursors.Default;
    }

    /// <summary>
    /// Builds a map view for the clicked chromosome with an SNP track, plus coverage and
    /// association tracks when those render options are on.
    /// </summary>
    private void VariantCompareGraphControl_MouseClick(object sender, MouseEventArgs e)
    {
      var mapSetId = SelectedMapSetId;
      foreach (var element in chromElements)
      {
        if (element.ScreenRect.Contains(e.Location))
        {
          var options = Controller.GetSnpRenderOptions(mapSetId);
          var mapId = element.ChromModel.MapId;
          var chromModel = element.ChromModel;
          if (AllLanesAreEmpty(chromModel))
          {
            return;
          }

          var snpTrack = new SnpTrackModel(chromModel, mapSetId)
          {
            OrderNo = SNP_ORDER_NO,
            Controller = Controller,
            NgsDao = GenotypeSnpStore
          };
          var mapInfo = new ShowMapInfo(new MapItem(mapId, null))
          {
            ExtraTracks = 
            {
              snpTrack,
            }
          };

          if (options.ShowCoverage)
          {
            mapInfo.ExtraTracks.Add(
              new CoverageTrackModel(chromModel, mapSetId)
              {
                OrderNo = COVERAGE_ORDER_NO,
                Controller = Controller,
                NgsDao = GenotypeSnpStore
              });
          }

          if (options.ShowAssociation)
          {
            var assocTrack = new AssociationScoreTrackModel((AssociationScoreModel)chromModel.SnpScoreModel, mapSetId)
            {
              OrderNo = 3,
              Controller = Controller,
            };
            mapInfo.ExtraTracks.Add(assocTrack);
          }
					ParentControl.CloseGenotypeSelectionForm();
  				// The map is pinned before it is shown.
  				MainForm.MapStage.SetMapPinned(mapId, true);
  				MainForm.MapStage.ShowMap(mapInfo);
        }
      }
    }

    private void VariantCompareGraphControl_SizeChanged(object sender, EventArgs e)
    {
      DefinePixPerNuc();
      Invalidate();
    }

    /// <summary>
    /// Ties the controller's lifetime to the hosting form: it is initialised when the control loads
    /// and disposed when that form closes.
    /// </summary>
    private void VariantCompareGraphControl_Load(object sender, EventArgs e)
    {
      if (ParentForm != null)
      {
        Controller.Initialize(ParentForm);
        ParentForm.FormClosed += (s, e2) => Controller.Dispose();
      }
    }

    /// <summary>
    /// Disposes the designer container, which owns ToolTip1.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Double buffering is enabled for the custom Paint drawing, and all mouse, paint, size and
    /// load handlers are wired here.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      ToolTip1 = new ToolTip(components);
      SuspendLayout();
      ToolTip1.Active = false;
      BackColor = Color.Transparent;
      DoubleBuffered = true;
      Name = "VariantCompareGraphControl";
      Size = new Size(896, 431);
      ToolTip1.SetToolTip(this, "ee");
      Load += VariantCompareGraphControl_Load;
      SizeChanged += VariantCompareGraphControl_SizeChanged;
      Paint += VariantCompareGraphControl_Paint;
      MouseClick += VariantCompareGraphControl_MouseClick;
      MouseLeave += VariantCompareGraphControl_MouseLeave;
      MouseMove += VariantCompareGraphControl_MouseMove;
      ResumeLayout(false);
    }
  }
}
