/*
 * Draws a horizontal bar chart of per-organ expression values on a Windows Forms user control.
 * Callers fill the public ExpressionData field, and each Paint walks its entries in enumeration
 * order, drawing a name label, a coloured bar scaled from the value, and the value as text. It
 * then writes the mean of all values as promoter strength. Each key must be one of the nine organ
 * names in colorMap, or painting throws KeyNotFoundException.
 */
#region using

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Collections.Generic;

#endregion

namespace Garvanor.Controls {
    public class AtGenExpressControl : UserControl {
        /// <summary>
        /// Bar fill colour for each organ name; lookups use the default comparer, so keys are
        /// case-sensitive.
        /// </summary>
        private readonly Dictionary<string, Color> colorMap = new Dictionary<string, Color>();
        public LinkedDictionary<string, double>    ExpressionData;

        private System.ComponentModel.IContainer components;
        private GroupBox                         groupBox1;

        public AtGenExpressControl() {
            InitializeComponent();
            colorMap["flower"]   = Color.FromArgb(255, 255, 0);
            colorMap["hypocotyl"] = Color.FromArgb(0,   255, 0);
            colorMap["leaf"]     = Color.FromArgb(0,   180, 0);
            colorMap["pollen"]   = Color.FromArgb(255, 180, 0);
            colorMap["root"]     = Color.FromArgb(180, 0,   0);
            colorMap["seed"]     = Color.FromArgb(180, 180, 0);
            colorMap["shoot"]    = Color.FromArgb(255, 0,   0);
            colorMap["silique"]  = Color.FromArgb(255, 0,   250);
            colorMap["stem"]     = Color.FromArgb(250, 180, 180);

            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        private void AtGenExpressControl_Paint(object sender, PaintEventArgs e) {
            Graphics g         = e.Graphics;
            int      y         = 20;
            double   sumValue  = 0;
            // Drawing nothing when there is no data also keeps the mean below from dividing by
            // zero.
            if (ExpressionData == null || ExpressionData.Count == 0) {
                return;
            }

            foreach (KeyValuePair<string, double> kvp in ExpressionData) {
                sumValue += kvp.Value;
                // Bars grow 20 pixels per unit and the cast truncates, so a value of 2.57 gives a
                // 51-pixel bar.
                int length = (int)(kvp.Value * 20);
                g.DrawString(kvp.Key, Font, Brushes.Black, 15, y);
                // Each entry takes 22 pixels of height: 12 for the label and 10 for the bar row.
                y += 12;
                using (SolidBrush brush = new SolidBrush(colorMap[kvp.Key])) {
                    g.FillRectangle(brush, 15, y, length, 8);
                }

                g.DrawRectangle(Pens.Black, 15, y, length, 8);
                // Shows at most one decimal, so 2.46 prints as "2.5", placed 2 pixels past the
                // bar's end.
                g.DrawString(string.Format("{0:0.#}", kvp.Value), Font, Brushes.Black, 15 + length + 2, y);
                y += 10;
            }

            // Strength is the arithmetic mean, so values 2 and 4 give 3.
            string stength = string.Format("Promoter Strength: {0:0.######}", sumValue / ExpressionData.Count);
            g.DrawString(stength, Font, Brushes.Black, 15, y + 6);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(417, 257);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Expression values (log2) for different plant organs measured in AtGenExpress set " +
    "of experiments";
            // 
            // AtGenExpressControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.DoubleBuffered = true;
            this.Name = "AtGenExpressControl";
            this.Size = new System.Drawing.Size(423, 263);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.AtGenExpressControl_Paint);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
