/*
 * Draws a scatter plot of the model's points in one of three modes: raw X against Y (Diagonal),
 * sum against difference detrended by a running mean (MA), or sum against a per-bin z-score (MAZ).
 * Painting drives all computation: XYChart_Paint enumerates ScreenPoints, which lazily builds the
 * pixel sizes, the rulers, maPoints and the bins, and only then calls RenderAxes, which reads
 * those rulers. Changing the mode, IsLog, the model or the size clears the cached rulers and
 * points, so the next paint rebuilds them. The lasso overlay is hooked to this control's mouse
 * events and reset whenever the coordinates change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.Ruler;
using Qualara.Statistics;
using NorveRel.CommonModels;

namespace LandaNor
{
  /// <summary>
  /// XY scatter plot.
  /// </summary>
  public class XYChart : UserControl
  {
    /// <summary>
    /// Pairs a point's pixel position with the model point it came from, so painting and selection
    /// can map back to the point's Id.
    /// </summary>
    public class PointPair
    {
      public readonly Point ScreenPoint;
      public readonly NamedPoint ModelPoint;

      public PointPair(Point screenPoint, NamedPoint modelPoint)
      {
        ScreenPoint = screenPoint;
        ModelPoint = modelPoint;
      }
    }
    /// <summary>
    /// TranslatedPoint is not readonly because CalcZ overwrites its Y in place with a z-score;
    /// since this is a class, the change is seen through maPoints.
    /// </summary>
    class PointFPair
    {
      public PointF TranslatedPoint;
      public readonly NamedPoint ModelPoint;

      public PointFPair(PointF screenPoint, NamedPoint modelPoint)
      {
        TranslatedPoint = screenPoint;
        ModelPoint = modelPoint;
      }
    }
    /// <summary>
    /// One MAZ strip: the mean and sample standard deviation of the raw differences in the strip,
    /// and the X range it covers.
    /// </summary>
    class Bin
    {
      public MeanStdPair<float> MeanStd;
      public IntervalF Span;
      
      public Bin(MeanStdPair<float> meanStd,IntervalF iv)
      {
        MeanStd = meanStd;
        Span = iv;
      }
    }
    
    /// <summary>
    /// Changing the scale invalidates every cached derived value: both rulers, the MA points, and
    /// in MAZ mode the bins and z-scores too.
    /// </summary>
    public bool IsLog
    {
      get { return Model?.IsLog??false; }
      set
      {
        if (Model == null) return;
        if (Model.IsLog != value)
        {
          Model.IsLog = value;
          rulerX = null; rulerY = null; // Force recalculation
          if (Model.Mode == XYChartModel.Modes.MA)
          {
            maPoints = null;
          }  else if (Model.Mode == XYChartModel.Modes.MAZ)
          {
            Model.IsMazCalculated = false;
            maPoints = null;
          }
        }
      }
    }

    /// <summary>
    /// Layout in pixels: AXISX is the width left of the Y axis, BOTTOM_PADDING the height below the
    /// X axis, and INTERNAL_PADDING the gap between the frame and the outermost dots.
    /// </summary>
    private const int EDGE_PADDING = 3;
    private const int AXISX = 70;
    private const int INTERNAL_PADDING = 10;
    private const int BOTTOM_PADDING = 30;
    private const int VTITLE_WX = 10;
    /// <summary>
    /// Null means stale; ScreenPoints rebuilds a ruler from the current pixel size the next time it
    /// runs.
    /// </summary>
    private Ruler rulerX;
    private Ruler rulerY;
    public string Title;
    public string AxisTitleX;
    public string AxisTitleY;
    private List<NumId> _selectedIds;
    private XYChartModel _model;
    private int chartWidth;
    private int chartHeight;
    private static readonly StringFormat RightAlignment = new StringFormat { Alignment = StringAlignment.Far };
    private static readonly StringFormat CenterAlignment = new StringFormat { Alignment = StringAlignment.Center };
    private static readonly Font axisFont = new Font("Verdana", 8);
    private static readonly Pen dotPen = new Pen(Color.FromArgb(100, Color.Black));
    private static readonly Pen binPen = new Pen(Color.FromArgb(230, 230, 230));
    private static readonly Brush dotBrush = new SolidBrush(Color.FromArgb(100, Color.Black));
    private static readonly Brush selectedDotBrush = new SolidBrush(Color.FromArgb(100, Color.Red));
    private static readonly Brush binBrushDark = new SolidBrush(Color.FromArgb(255, 240, 240, 240));
    private static readonly Brush binBrushLight = new SolidBrush(Color.FromArgb(255, 245, 245, 245));
    /// <summary>
    /// Points in (sum, difference) space for MA and MAZ, kept in model order; in MAZ their Y is
    /// replaced by the z-score.
    /// </summary>
    private List<PointFPair> maPoints;
    /// <summary>
    /// Model-space origin and span used by the MA and MAZ modes; Diagonal uses Model.MinX/MinY
    /// instead.
    /// </summary>
    private float minX, minY;
    private float fullX, fullY;
    /// <summary>
    /// Built only in MAZ mode and read by Paint to draw the alternating background strips.
    /// </summary>
    private List<Bin> bins;
    private const int NBINS = 30;
    private const int TICK_H = 3;
    private const int LABEL_OFFSET_FROM_X = 4;
    private const int LABEL_OFFSET_FROM_Y = 4;
    private const int LABEL_ADJUST_Y = 6;
    private System.ComponentModel.IContainer components;
    private Lasso lasso;

    public List<NumId> SelectedIds
    {
      get { return _selectedIds; }
      set
      {
        _selectedIds = value;
        Invalidate();
      }
    }

    public XYChartModel Model
    {
      get { return _model; }
      set
      {
        if (_model!=value)
        {
          _model = value;
          // Subscribed here, so a mode change resets caches and titles through Model_ModeChanged.
          _model.ModeChanged += Model_ModeChanged;
          maPoints = null;
          _model.IsMazCalculated = false;
          rulerX = null; rulerY = null; // Force recalculation
          Refresh();
        }
      }
    }

    public Color XAxisColor { get; set; }
    public Color YAxisColor { get; set; }

    public XYChart()
    {
      XAxisColor = Color.Black;
      YAxisColor = Color.Black;
      InitializeComponent();
      // InitializeComponent creates the lasso, so hooking its mouse events has to come after it.
      lasso.HookMouseEvents(this);
    }

    /// <summary>
    /// Screen positions change with the mode, so the cached points and rulers are cleared, the
    /// lasso is reset, and the titles are set to match the new axes.
    /// </summary>
    private void Model_ModeChanged(object sender, EventArgs e)
    {
      maPoints = null;
      Model.IsMazCalculated = false;
      rulerX = null; rulerY = null; // Force recalculation
      lasso.Open();
      switch (Model.Mode)
      {
        case XYChartModel.Modes.Diagonal:
          Title = "Treatment vs. Control";
          AxisTitleX = "Control";
          AxisTitleY = "Treatment";
          break;
        case XYChartModel.Modes.MA:
          Title = "MA-plot";
          AxisTitleX = "Treatment+Control";
          AxisTitleY = "Treatment-Control";
          break;
        case XYChartModel.Modes.MAZ:
          Title = "Normalized MA-plot";
          AxisTitleX = "Treatment+Control";
          AxisTitleY = "Z-score";
          break;
        default:
          // Any mode other than the three handled ones is rejected.
          throw new ArgumentOutOfRangeException();
      }
      Refresh();
    }

    private void XYChart_Paint(object sender, PaintEventArgs e)
    {
      var gr = e.Graphics;
      if (DesignMode || Model == null)
      {
        gr.Clear(Color.White);
        var format = new StringFormat() { Alignment = StringAlignment.Center };
        gr.DrawString("XY scatter plot", Font, Brushes.Gray, new Point(Width / 2, Height / 2), format);
        return;
      }
      gr.DrawString(Title, Font, Brushes.LightGray, AXISX + 2, EDGE_PADDING + 2);
      gr.DrawString(AxisTitleX, Font, Brushes.Gray, Right - EDGE_PADDING, Height - 12, RightAlignment);
      gr.DrawVerticalString(AxisTitleY, Font, Brushes.Gray, EDGE_PADDING, EDGE_PADDING, true);
      
      // Enumerating here, before drawing, is what fills chartWidth, chartHeight, the rulers and
      // the bins that the code below and RenderAxes read.
      var points = ScreenPoints().ToList();

      if (Model.Mode == XYChartModel.Modes.MAZ && bins!=null)
      {
        // Fills the whole plot area light first, then paints each bin's strip from its start to
        // end X, alternating dark and light, with a vertical line at each bin's left edge.
        bool isDark = true;
        gr.FillRectangle(binBrushLight,  AXISX,
          EDGE_PADDING,chartWidth+2*INTERNAL_PADDING,  chartHeight+2*INTERNAL_PADDING);
        foreach (var bin in bins)
        {
          int startX = ModelToScreenX(bin.Span.Start);
          int endX = ModelToScreenX(bin.Span.End);
          gr.FillRectangle(isDark? binBrushDark:binBrushLight,
            startX,EDGE_PADDING, endX-startX, Height-EDGE_PADDING-BOTTOM_PADDING);
          gr.DrawLine(binPen,startX,EDGE_PADDING,startX,Height-BOTTOM_PADDING);
          isDark = !isDark;
        }
      }
      foreach (var ppt in points)
      {
        DrawDot(gr, dotBrush, ppt.ScreenPoint);
      }
      using (gr.TemporarilySwitchTo(SmoothingMode.HighQuality))
      {
        lasso.Render(gr);
      }
      // Selected points are drawn after the dots and the lasso so their red cross and 8-pixel
      // circle stay on top.
      if (SelectedIds!=null)
        foreach (var point in points.Where(pp => SelectedIds.Contains(pp.ModelPoint.Id)).Select(ppp => ppp.ScreenPoint))
        {
          gr.DrawLine(Pens.Red, point.X - 1, point.Y - 1, point.X + 1, point.Y + 1);
          gr.DrawLine(Pens.Red, point.X - 1, point.Y + 1, point.X + 1, point.Y - 1);
          gr.DrawEllipse(Pens.Red, point.X - 4, point.Y-4, 8,8);
        }
      gr.DrawRectangle(Pens.Gray, AXISX, EDGE_PADDING, Width - EDGE_PADDING- AXISX, Height - BOTTOM_PADDING-EDGE_PADDING);
      RenderAxes(gr);
      gr.DrawDisabledRectangle(this);
    }

    /// <summary>
    /// Draws the axes: the line as well as the tick marks + labels.
    /// </summary>
    /// <param name="gr"></param>
    private void RenderAxes(Graphics gr)
    {
      int baseY = Height-BOTTOM_PADDING;
      using (var axisColorPenThick = new Pen(XAxisColor,  3))
      using (var axisColorPenThin = new Pen(XAxisColor))
      using (var axisColorPenThickY = new Pen(YAxisColor,   3))
      using (var axisColorPenThinY = new Pen(YAxisColor))
      {
        // The axis lines are 3 pixels wide; tick length is TICK_H times the ruler's TickLength, so
        // a tick of length 2 is 6 pixels.
        gr.DrawLine(axisColorPenThick, AXISX, baseY, Width - EDGE_PADDING, baseY);
        gr.DrawLine(axisColorPenThickY, AXISX, EDGE_PADDING, AXISX, baseY);
        // Tick marks and labels
        if (Model.Mode == XYChartModel.Modes.Diagonal)
        {
          // Diagonal rulers exist only when the model has its bounds, so ticks are skipped without
          // them.
          if (Model.MinX.HasValue && Model.MaxX.HasValue)
          {
            foreach (var tick in rulerX.Ticks)
            {
              int x = ModelToScreenX(tick.ModelCoord);
              // Ticks at or left of the Y axis are skipped so labels don't overlap the Y labels;
              // labels use "0.##", so 3.456 prints as 3.46.
              if (x > AXISX)
              {
                gr.DrawLine(Pens.Black, x, baseY - TICK_H * tick.TickLength, x, baseY);
                gr.DrawString(string.Format("{0:0.##}", tick.ModelCoord), axisFont, Brushes.Black, x,
                  baseY + LABEL_OFFSET_FROM_X, CenterAlignment);
              }
            }
          }

          if (Model.MinY.HasValue && Model.MaxY.HasValue)
            foreach (var tick in rulerY.Ticks)
            {
              int y = ModelToScreenY(tick.ModelCoord);
              if (y < baseY)
              {
                // In Diagonal mode Y ticks point into the plot, while the branch below draws them
                // to the left of the axis.
                gr.DrawLine(axisColorPenThinY, AXISX, y, AXISX + TICK_H * tick.TickLength, y);
                gr.DrawString(string.Format("{0:0.##}", tick.ModelCoord), axisFont, Brushes.Black,
                  AXISX-LABEL_OFFSET_FROM_Y, y - LABEL_ADJUST_Y, RightAlignment);
              }
            }
        }
        else
        {
          foreach (var tick in rulerX.Ticks)
          {
            int x = ModelToScreenX(tick.ModelCoord);
            if (x > AXISX)
            {
              gr.DrawLine(axisColorPenThin, x, baseY - TICK_H * tick.TickLength, x, baseY);
              gr.DrawString(string.Format("{0:0.##}", tick.ModelCoord), axisFont, Brushes.Black, x,
                baseY + LABEL_OFFSET_FROM_X, CenterAlignment);
            }
          }

          foreach (var tick in rulerY.Ticks)
          {
            int y = ModelToScreenY(tick.ModelCoord);
            if (y < baseY)
            {
              gr.DrawLine(axisColorPenThinY, AXISX - TICK_H * tick.TickLength, y, AXISX, y);
              gr.DrawString(string.Format("{0:0.##}", tick.ModelCoord), axisFont, Brushes.Black,
                AXISX-LABEL_OFFSET_FROM_Y, y - LABEL_ADJUST_Y, RightAlignment);
            }
          }
        }
      }
    }

    /// <summary>
    /// This is a lazy iterator: its side effects on chartWidth, chartHeight, the rulers, maPoints,
    /// minY and fullY happen only as it is enumerated.
    /// </summary>
    public IEnumerable<PointPair> ScreenPoints()
    {
      if (Model != null)
      {
        if (Model.MaxX == null)
          Model.CalcMinMax();
        if (Model.MinX != null && Model.MinY != null && Model.MaxX != null && Model.MaxY != null)
        {
          // The plot area excludes both paddings on each side plus the axis margin; at the default
          // 328x212 this gives 232 by 156 pixels.
          chartWidth = Width - INTERNAL_PADDING * 2 - EDGE_PADDING * 2 - AXISX;
          chartHeight = Height - INTERNAL_PADDING * 2 - EDGE_PADDING * 2 - BOTTOM_PADDING;
        }


        if (Model.Mode == XYChartModel.Modes.Diagonal)
        {
          if (Model.MinX != null && Model.MinY != null && Model.MaxX != null && Model.MaxY != null
              && chartWidth > 0 && chartHeight > 0)
          {
            // Might need to recalculate the rulers
            if (rulerX == null)
            {
              // The X ruler is built from the model's minimum, its span and the available pixels.
              rulerX = GraphUtil.CalcTicks((float) Model.MinX, (float) Model.Width, chartWidth, false);
            }
            if (rulerY == null)
            {
              rulerY = GraphUtil.CalcTicks((float) Model.MinY, (float) Model.Height, chartHeight, true);
            }

            foreach (var pp in Model.Points)
              yield return new PointPair(new Point(ModelToScreenX(pp.X), ModelToScreenY(pp.Y)), pp);
          }
        }
        else if (Model.Mode == XYChartModel.Modes.MA)
        {
          if (chartWidth > 0 && chartHeight > 0)
          {
            if (maPoints == null)
            {
              CalcMApoints();
            }

            if (rulerX == null)
            {
              rulerX = GraphUtil.CalcTicks(minX, fullX, chartWidth, false);
            }
            if (maPoints != null)
            {
              float sum = 0;
              // Points are sorted by sum so the running mean follows the X axis; Y becomes the
              // difference minus the mean of the last n differences. Up to index 999 n is i+1 (for
              // example i=0 gives 0); from i=1000 on, the point 1000 back is removed, so the
              // window stays 1000 points wide.
              List<PointFPair> points = maPoints.OrderBy(o => o.TranslatedPoint.X).ToList();
              float[] detrendedY = new float[points.Count];
              for (int i = 0; i < points.Count; i++)
              {
                PointFPair pp = points[i];
                sum += pp.TranslatedPoint.Y;
                int n;
                if (i >= 1000)
                {
                  n = 1000;
                  sum -= points[i - n].TranslatedPoint.Y;
                }
                else n = i + 1;

                float averageY = sum / n;
                detrendedY[i] = pp.TranslatedPoint.Y - averageY;
              }
              // The Y axis spans the detrended values that are drawn, not the raw differences.
              minY = detrendedY.Min();
              fullY = detrendedY.Max() - minY;
              if (rulerY == null)
              {
                rulerY = GraphUtil.CalcTicks(minY, fullY, chartHeight, true);
              }
              // The detrended values exist only in this local array, so maPoints and
              // GetPointValues keep the raw differences.
              for (int i = 0; i < points.Count; i++)
                yield return new PointPair(
                  new Point(ModelToScreenX(points[i].TranslatedPoint.X), ModelToScreenY(detrendedY[i])),
                  points[i].ModelPoint);
            }
          }
        }
        else if (Model.Mode == XYChartModel.Modes.MAZ)
        {
          // In MAZ mode the point and bin work runs once per invalidation; later calls only
          // refresh minX, minY, fullX and fullY.
          CalcMAZpoints();
          if (rulerX == null)
          {
            rulerX = GraphUtil.CalcTicks(minX, fullX, chartWidth, false);
          }
          if (rulerY == null)
          {
            rulerY = GraphUtil.CalcTicks(minY, fullY, chartHeight, true);
          }

          foreach (var pp in maPoints)
            yield return new PointPair(new Point(ModelToScreenX(pp.TranslatedPoint.X), ModelToScreenY(pp.TranslatedPoint.Y)),
              pp.ModelPoint);
        }
      }
    }

    /// <summary>
    /// Binning must run only once on a fresh maPoints, because CalcZ overwrites Y in place;
    /// IsMazCalculated records that it has run.
    /// </summary>
    private void CalcMAZpoints()
    {
      if (!Model.IsMazCalculated)
      {
        if (maPoints == null)
        {
          CalcMApoints();
          minY = maPoints.Min(p => p.TranslatedPoint.Y);
        }
        CalculateBins();
      }
      if (maPoints != null)
      {
        minX = maPoints.Min(p => p.TranslatedPoint.X);
        minY = maPoints.Min(p => p.TranslatedPoint.Y);
        fullX = maPoints.Max(p => p.TranslatedPoint.X) - minX;
        fullY = maPoints.Max(p => p.TranslatedPoint.Y) - minY;
      }
      Model.IsMazCalculated = true;

    }

    /// <summary>
    /// Divide the X-axis into N bins, each containing approximately the same
    /// number of MA points.
    /// </summary>
    private void CalculateBins()
    {
      List<PointFPair> currentBin = new List<PointFPair>();
      // The bin size is a fractional point count, and a bin closes once the running count reaches
      // binWidth times the bin index. With 100 points binWidth is about 3.33, so bins close at 4,
      // 7 and 10 points; with fewer than 30 points each point closes its own bin.
      float binWidth = maPoints.Count / (float) NBINS;
      int currentBinIndex = 1;
      int currentPoints = 0;
      bins = new List<Bin>();
      float startBin;
      List<PointFPair> ordered = maPoints.OrderBy(pp => pp.TranslatedPoint.X).ToList();
      if (ordered.Count > 0)
      {
        startBin = ordered.First().TranslatedPoint.X;


        for (int i = 0; i < ordered.Count; i++)
        {
          PointFPair pp = ordered[i];
          currentBin.Add(pp);
          // The last point always closes a bin, so every point is standardized.
          if (currentPoints + currentBin.Count >= binWidth * currentBinIndex || i == ordered.Count - 1)
          {
            float sd = currentBin.Select(ppp => ppp.TranslatedPoint.Y).SampleStandardDeviation();
            Bin newBin = new Bin(new MeanStdPair<float>(currentBin.Average(ppp => ppp.TranslatedPoint.Y), sd),
              new IntervalF(startBin, pp.TranslatedPoint.X));
            // The next bin starts at this bin's last X, so adjacent spans share an edge.
            startBin = pp.TranslatedPoint.X;
            bins.Add(newBin);
            CalcZ(currentBin, newBin);
            currentPoints += currentBin.Count;
            currentBinIndex++;
            currentBin = new List<PointFPair>();
          }
        }
      }

    }

    private void CalcZ(IEnumerable<PointFPair> binPoints, Bin bin)
    {
      // With no spread (for example all differences in the bin equal), every z-score in the bin is
      // set to 0 rather than divided by zero.
      if (bin.MeanStd.StDev<=0)
      {
        foreach (PointFPair point in binPoints)
          point.TranslatedPoint.Y = 0;
        return;
      }
      foreach (PointFPair point in binPoints)
        point.TranslatedPoint.Y = (point.TranslatedPoint.Y - bin.MeanStd.Mean) / bin.MeanStd.StDev;
    }

    /// <summary>
    /// Given a set of IDs, return a dictionary from annotation IDs to coordinates
    /// within the chart. If a given ID is not within the chart, it is not present
    /// in the returned dictionary, so be aware that the number of IDs in the output
    /// may be smaller than the input.
    /// </summary>
    public Dictionary<NumId, PointF> GetPointValues(IEnumerable<NumId> annotIds)
    {
      Dictionary<NumId, PointF> rval = new Dictionary<NumId, PointF>();
      // Diagonal returns raw model coordinates; in the other modes these are maPoints values,
      // which are raw (sum, difference) in MA and (sum, z-score) in MAZ, as last computed by
      // ScreenPoints.
      if (Model.Mode == XYChartModel.Modes.Diagonal)
      {
        foreach (NamedPoint pp in Model.Points.Where(pp => annotIds.Contains(pp.Id)))
        {
          rval[pp.Id] = new PointF(pp.X, pp.Y);
        }
      }
      else
      {
        foreach (var pp in maPoints.Where(pp => annotIds.Contains(pp.ModelPoint.Id)))
        {
          // A repeated Id overwrites the earlier entry.
          rval[pp.ModelPoint.Id] = pp.TranslatedPoint;
        }
      }
      return rval;
    }

    private void CalcMApoints()
    {
      maPoints = new List<PointFPair>();
      foreach (var pp in Model.Points)
      {
        // A point at (2, 5) becomes (7, 3): X is the sum and Y is the difference, Y minus X.
        var ma = new PointFPair(new PointF(pp.Y + pp.X, pp.Y - pp.X), pp);
        maPoints.Add(ma);
      }
      minX = maPoints.Min(p => p.TranslatedPoint.X);
      minY = maPoints.Min(p => p.TranslatedPoint.Y);
      fullX = maPoints.Max(p => p.TranslatedPoint.X) - minX;
      fullY = maPoints.Max(p => p.TranslatedPoint.Y) - minY;
    }

    private int ModelToScreenX(float modelX)
    {
      if (Model.Mode == XYChartModel.Modes.Diagonal)
      {
        float? model = (modelX - Model.MinX) * rulerX.Scale;
        // The result is null only when Model.MinX is null, in which case this falls through and
        // returns 0; with MinX 0 and a Scale of 2, X=5 maps to 10+83=93.
        if (model != null) return (int) model + INTERNAL_PADDING + EDGE_PADDING+AXISX;
      }
      else
      {
        return (int) ((modelX - minX) * rulerX.Scale) + INTERNAL_PADDING + EDGE_PADDING+AXISX;
      }

      return 0;
    }

    /// <summary>
    /// Screen Y grows downward, so the value is measured up from the bottom padding; with Height
    /// 212 the minimum maps to pixel 172 in both branches.
    /// </summary>
    private int ModelToScreenY(float modelY)
    {
      if (Model.Mode == XYChartModel.Modes.Diagonal)
      {
        if (Model.MinY != null)
          return Height - BOTTOM_PADDING - (int) ((modelY - Model.MinY.Value) * rulerY.Scale) - INTERNAL_PADDING;
      }
      else
        return Height - ((int) ((modelY - minY) * rulerY.Scale) + INTERNAL_PADDING + BOTTOM_PADDING);

      return 0;
    }

    /// <summary>
    /// Draw a single point on the chart.
    /// </summary>
    private void DrawDot(Graphics g, Brush currentDotBrush, Point screenPoint)
    {
      // A 3x3 square centered on the point.
      g.FillRectangle(currentDotBrush, screenPoint.X - 1, screenPoint.Y - 1, 3, 3);
    }

    /// <summary>
    /// The rulers depend on the pixel size, and the lasso's screen coordinates no longer fit, so
    /// both are reset.
    /// </summary>
    private void XYChart_SizeChanged(object sender, EventArgs e)
    {
      lasso.Open();
      rulerX = null;
      rulerY = null;
      Refresh();
    }

    private void lasso_LassoClosed(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// This is used by the parent form to close the lasso if there is a zoom button
    /// or similar.
    /// </summary>
    public void HideLasso()
    {
      if (lasso != null)
        lasso.Open();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      lasso = new Lasso();
      SuspendLayout();
      lasso.ClickRadius = 3;
      lasso.Color = Color.CornflowerBlue;
      lasso.DistanceThreshold = 4;
      lasso.LassoClosed += lasso_LassoClosed;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      DoubleBuffered = true;
      MinimumSize = new Size(100, 80);
      Name = "XYChart";
      Size = new Size(328, 212);
      SizeChanged += XYChart_SizeChanged;
      Paint += XYChart_Paint;
      ResumeLayout(false);
    }
  }
}
