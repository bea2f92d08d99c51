/*
 * Draws a strip of circles for sample expression values inside a WinForms control, one row per
 * group key. SetItems groups the samples by the value of a named property, read through
 * ObjectAccessor, when the linked ExpressionChart uses category brushes, and under the single key
 * "all" otherwise. Painting places each circle with the chart's AxisX and ScaleX, so BigChart must
 * be assigned before anything is drawn.
 */
using Qualara.Collections.Generic;
using NorveRel.Expression;
using Qualara.OGNL;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garvanor.Controls.Expression
{
    public sealed class BlotPlotControl : UserControl
    {
        #region Members
        private const int TOP_PADDING = 10;
        private const int CIRCLE_W = 10;
        private const int ROW_PITCH = 15;
        /// <summary>
        /// Gray fill at alpha 100 of 255, used only when the chart has no per-category brushes.
        /// </summary>
        private Brush semiBrush = new SolidBrush(Color.FromArgb(100, Color.Gray));

        public ExpressionChart BigChart;

        private QualaraDictionary<string, List<SampleItem>> _items;

        private IContainer components = null;

        public QualaraDictionary<string, List<SampleItem>> Items
        {
            set
            {
                _items = value;
                Invalidate();
            }
            get => _items;
        }
        #endregion

        public BlotPlotControl()
        {
            InitializeComponent();

            DoubleBuffered = true;
        }

        public void SetItems(string category, IEnumerable<SampleItem> items)
        {
            // Assigning a new dictionary calls Invalidate, which only queues a repaint, so the
            // items added below still appear in that paint.
            Items = new QualaraDictionary<string, List<SampleItem>>();

            if (BigChart != null && BigChart.UseCategoryBrushes)
            {
                foreach (SampleItem item in items)
                {
                    // The property value is turned into a string to form the group key, so each
                    // distinct value gets its own row.
                    string v = ObjectAccessor.GetValue(item, category).ToString();
                    Items[v].Add(item);
                }
            }
            else
            {
                foreach (SampleItem item in items)
                {
                    Items["all"].Add(item);
                }
            }
        }

        private void BlotPlotControl_Paint(object sender, PaintEventArgs e)
        {
            if (Items == null || Items.Count == 0)
            {
                return;
            }

            if (BigChart == null)
            {
                return;
            }

            Graphics g = e.Graphics;
            // TOP_PADDING also serves below as a horizontal offset.
            int y = TOP_PADDING;
            foreach(var kv in Items)
            {
                List<SampleItem> arr = kv.Value;
                string v = kv.Key;
                foreach (SampleItem item in arr)
                {
                    // The circle is centred on the scaled value: with AxisX 20, ScaleX 5 and
                    // ExprValue 4, the left edge is 20+20+10-5 = 45, so the 10-pixel circle
                    // centres on x 50.
                    RectangleF r = new RectangleF(BigChart.AxisX + BigChart.ScaleX * item.ExprValue + TOP_PADDING - CIRCLE_W / 2f, y, CIRCLE_W, CIRCLE_W);
                    g.FillEllipse(BigChart.UseCategoryBrushes ? BigChart.GetPaintInfo(v).TransparentBrush : semiBrush, r);
                    g.DrawEllipse(BigChart.UseCategoryBrushes ? BigChart.GetPaintInfo(v).OutPen : Pens.DarkGray, r);
                    }
                g.DrawString(v, Globals.FontLabelBold, Brushes.Black, Width / 2 + TOP_PADDING + 20, y);
                // Rows are 15 pixels apart and circles are 10 high, which leaves a 5-pixel gap
                // between rows.
                y += ROW_PITCH;
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BlotPlotControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Name = "BlotPlotControl";
            this.Size = new System.Drawing.Size(148, 148);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BlotPlotControl_Paint);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
