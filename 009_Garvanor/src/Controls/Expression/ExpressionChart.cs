/*
 * Draws a horizontal bar chart with one row per SampleItem, stacked from the top, where each bar's
 * length is proportional to its ExprValue and bars extend left or right of a vertical axis.
 * SetItems stores the items, then AdjustScale derives the pixels-per-unit factor ScaleX and the
 * axis position AxisX from the value range. When category coloring is on, it also builds a map
 * from each distinct category value to a PaintInfo. The Paint handler walks the items, highlights
 * selected rows, picks each bar's brush through GetPaintInfo, and draws axes and ticks. Resizing
 * recomputes the scale, and changing TopPadding or YPitch rebuilds gradient brushes, because their
 * gradients span that row band.
 */
using Qualara.GUI;
using Qualara.OGNL;
using NorveRel.Expression;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using static Qualara.GUI.GraphUtil;

namespace Garvanor.Controls.Expression
{
    public sealed class ExpressionChart : UserControl
    {
        private static readonly Pen defaultPen = Pens.DimGray;
        private static readonly Pen axisPen = new Pen(Color.Black, 3f);
        public const int LEFT_PADDING = 10;
        private const int BOTTOM_PADDING = 20;
        private const int TICKH = 5;

        /// <summary>
        /// Keyed by the string form of each item's category value, and replaced whole on every
        /// rebuild.
        /// </summary>
        private IDictionary<string, PaintInfo> brushMap;
        private readonly PaintInfo defaultPaintInfo;
        /// <summary>
        /// Name of the item property whose value selects a bar's color.
        /// </summary>
        private string sortedCategoryName;
        private readonly IList<int> selectedRowIndices;
        private IList<SampleItem> Items;
        private IContainer components;

        public float ScaleX = 1f;

        public bool UseCategoryBrushes = true;

        public int AxisX;

        private int _topPadding;

        public int TopPadding
        {
            get => _topPadding;
            // Gradient brushes are anchored to the band from TopPadding to TopPadding + YPitch.
            // The default one is therefore dropped and recreated lazily in Paint, and the category
            // brushes are rebuilt.
            set
            {
                _topPadding = value;
                if (defaultPaintInfo != null)
                {
                    defaultPaintInfo.GradBrush = null;
                }
                if (!String.IsNullOrEmpty(lastCategory))
                {
                    // Clearing lastCategory first is required, since CreateCategoryBrushes does
                    // nothing when its argument equals lastCategory.
                    string lc = lastCategory;
                    lastCategory = null;
                    CreateCategoryBrushes(lc);
                }
            }
        }

        /// <summary>
        /// Half the space right of the left padding, in integer pixels; for example, a Width of 410
        /// gives (410 - 10) / 2 = 200.
        /// </summary>
        private int chartAreaWidth => (Width - LEFT_PADDING) / 2;

        private int _yPitch = 5;
        /// <summary>
        /// Row height in pixels; only the default gradient is rebuilt here, and only when the value
        /// actually changes.
        /// </summary>
        public int YPitch
        {
            get => _yPitch;
            set
            {
                if(value != _yPitch)
                {
                    _yPitch = value;
                    MakeDefaultBrush();
                }
            }
        }
        
        #region Init
        public ExpressionChart()
        {
            defaultPaintInfo = new PaintInfo();
            selectedRowIndices = new List<int>();

            InitializeComponent();
            DoubleBuffered = true;
            defaultPaintInfo.TransparentBrush = new SolidBrush(Color.FromArgb(100, Color.Gray));
            defaultPaintInfo.OutPen = new Pen(Color.FromArgb(100, Color.Gray.DarkerColor()));
        }
        /// <summary>
        /// Once category brushes are turned off here, they stay off on later calls until a caller
        /// sets UseCategoryBrushes back to true, because the flag is tested first.
        /// </summary>
        public void SetItems(string category, IList<SampleItem> items)
        {
            sortedCategoryName = category;
            Items = items;
            AdjustScale();
            if(UseCategoryBrushes && !String.IsNullOrEmpty(category))
            {
                // New items may carry new category values, so the brushes are always rebuilt here.
                lastCategory = null;
                CreateCategoryBrushes(category);
            }
            else
            {
                UseCategoryBrushes = false;
            }
        }
        /// <summary>
        /// Colors are assigned in sorted order of the distinct values, so the same set of values
        /// gets the same colors whatever the item order. lastCategory is recorded even when there
        /// are no items.
        /// </summary>
        private void CreateCategoryBrushes(string category)
        {
            if(category != lastCategory)
            {
                if(Items != null && Items.Count > 0)
                {
                    var distinctCategories = Items.Select(i => ObjectAccessor.GetValue(i, category).ToString()).Distinct().ToList();
                    var clist = GenerateDistinctColors(distinctCategories.Count(), 0.5);
                    int colIndex = 0;
                    brushMap = new Dictionary<string, PaintInfo>();
                    foreach (var c in distinctCategories.OrderBy(s => s))
                    {
                        brushMap[c] = new PaintInfo
                        {
                            GradBrush = new LinearGradientBrush(new Point(0, TopPadding), new Point(0, YPitch + TopPadding), clist[colIndex], clist[colIndex].DarkerColor()),
                            TransparentBrush = new SolidBrush(Color.FromArgb(100, clist[colIndex])),
                            OutPen = new Pen(Color.FromArgb(100, clist[colIndex].DarkerColor()))
                        };
                        ++colIndex;
                    }
                }
                lastCategory = category;
            }
        }
        #endregion

        /// <summary>
        /// Scales the widest extent of values to chartAreaWidth. For example, with values from -2
        /// to 8 and an area of 200, ScaleX = 200 / 10 = 20, and AxisX = |(int)(-2 * 20)| + 10 = 50.
        /// With only positive values, the largest value fills the area; with only negative ones,
        /// the most negative value does.
        /// </summary>
        private void AdjustScale()
        {
            if(Items != null && Items.Count > 0)
            {
                var maxVal = Items.Max(i => i.ExprValue);
                var minVal = Items.Min(i => i.ExprValue);
                if(maxVal > minVal)
                {
                    if(maxVal > 0)
                    {
                        if (minVal < 0)
                            ScaleX = chartAreaWidth / (maxVal - minVal);
                        else
                            ScaleX = chartAreaWidth / maxVal;
                    }
                    else
                    {
                        ScaleX = chartAreaWidth / -minVal;
                    }
                }
                else
                {
                    // Every item has the same value, so the size of that value alone sets the scale.
                    if (maxVal != 0)
                        ScaleX = chartAreaWidth / Math.Abs(maxVal);
                    else
                        ScaleX = 1f;
                }
                // The axis moves right by the pixel length of the most negative bar, so that bar
                // ends exactly at the left padding.
                var minValue = Items.Min(p => p.ExprValue);
                AxisX = minValue < 0 ? Math.Abs((int)(minValue * ScaleX)) + LEFT_PADDING : LEFT_PADDING;
            }
        }

        private void MakeDefaultBrush()
        {
            defaultPaintInfo.GradBrush = new LinearGradientBrush(new Point(0, TopPadding), new Point(0, YPitch + TopPadding), Color.LightGray, Color.Gray);
        }

        public void SetSelectedRows(IEnumerable<int> rowIndices)
        {
            selectedRowIndices.Clear();
            foreach(var i in rowIndices)
            {
                selectedRowIndices.Add(i);
            }
        }

        private string lastCategory;
        /// <summary>
        /// Rows are drawn from TopPadding downward. Drawing stops at the first row that would reach
        /// into the bottom band, so later items are not drawn.
        /// </summary>
        private void ExpressionChart_Paint(object sender, PaintEventArgs e)
        {
            if (Items == null || Items.Count == 0)
                return;

            Graphics g = e.Graphics;
            var y = TopPadding;
            if(defaultPaintInfo.GradBrush == null)
                MakeDefaultBrush();


            g.SmoothingMode = SmoothingMode.HighQuality;
            var ri = 0;
            foreach (var item in Items)
            {
                if ((y + YPitch) > Height - BOTTOM_PADDING)
                    break;

                // ri counts every drawn row, so it matches the item's index in Items.
                if (selectedRowIndices.Contains(ri++))
                    g.FillRectangle(Brushes.LightGray, 0, y, Width, YPitch);

                // A negative bar starts at its value's position and ends at the axis, while a
                // positive bar starts at the axis. With ScaleX 20 and AxisX 50, the value -2 gives
                // px 10 and width 40, and the value 3 gives px 50 and width 60.
                var px = (int)(Math.Min((item.ExprValue * ScaleX), 0)) + AxisX;
                var width = (int)Math.Abs(item.ExprValue * ScaleX);
                // Gradient brush
                g.DrawFilledRectangle(defaultPen, GetPaintInfo(item).GradBrush, new Rectangle(px, y + 2, width, YPitch - 5));
                y += YPitch;
            }

            // Draw axis
            g.DrawLine(axisPen, AxisX, 0, AxisX, Height - BOTTOM_PADDING);
            g.DrawLine(axisPen, 0, Height - BOTTOM_PADDING, Width, Height - BOTTOM_PADDING);

            // Ticks appear only above 50 pixels per unit. The step shrinks as the scale grows, for
            // example ScaleX 150 gives steps of 0.5, which is 75 px apart. Ticks cover only values
            // from 0 up to below 10, on the positive side.
            if(ScaleX > 50)
            {
                float si;
                if (ScaleX < 100)
                    si = 1.0f;
                else if (ScaleX < 200)
                    si = 0.5f;
                else if (ScaleX < 300)
                    si = 0.3f;
                else if (ScaleX < 500)
                    si = 0.2f;
                else
                    si = 0.1f;

                for (float tickVal = 0; tickVal < 10; tickVal = tickVal + si)
                {
                    var tx = tickVal * ScaleX + AxisX;
                    g.DrawLine(Pens.Black, tx, Height - BOTTOM_PADDING, tx, Height - BOTTOM_PADDING + TICKH);
                    // Invariant culture keeps the decimal separator as '.' whatever the user's
                    // locale.
                    var lstr = tickVal.ToString(CultureInfo.InvariantCulture);
                    g.DrawString(lstr, Globals.FontLabel, Brushes.Black, tx, Height - BOTTOM_PADDING + TICKH);
                }
            }
        }
        /// <summary>
        /// Any value with no entry in the map falls back to the gray default.
        /// </summary>
        public PaintInfo GetPaintInfo(string category)
        {
            if (brushMap.TryGetValue(category, out PaintInfo p))
                return p;

            return defaultPaintInfo;
        }
        /// <summary>
        /// Uses the category map only while category coloring is active and a category name is set;
        /// otherwise every bar is gray.
        /// </summary>
        public PaintInfo GetPaintInfo(SampleItem item)
        {
            if (UseCategoryBrushes && !String.IsNullOrEmpty(sortedCategoryName))
                return GetPaintInfo(ObjectAccessor.GetString(item, sortedCategoryName));

            return defaultPaintInfo;
        }
        #region Event handling
        /// <summary>
        /// A new width changes chartAreaWidth, so the scale and axis are recomputed before
        /// repainting immediately.
        /// </summary>
        private void ExpressionChart_SizeChanged(object sender, EventArgs e)
        {
            AdjustScale();
            Refresh();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the resize and paint handlers that drive all drawing.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BorderStyle = BorderStyle.FixedSingle;
            Name = "ExpressionChart";
            Size = new Size(408, 309);
            SizeChanged += new EventHandler(ExpressionChart_SizeChanged);
            Paint += new PaintEventHandler(ExpressionChart_Paint);
            ResumeLayout(false);
        }
    }
    /// <summary>
    /// Brushes and pen for one color group; setters are internal, so only this assembly can assign
    /// them.
    /// </summary>
    public class PaintInfo
    {
        public Brush GradBrush { get; internal set; }
        public Brush TransparentBrush { get; internal set; }
        public Pen OutPen { get; internal set; }
    }
}
