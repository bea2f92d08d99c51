/*
 * Draws expression values as small circles along one shared horizontal scale, one row per group.
 * The data comes from the nearest ExprWithGraphControl above this control in the parent chain. All
 * drawing happens in the Paint handler that InitializeComponent wires up, and nothing is cached,
 * so each repaint rereads the parent's ExprGroups.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI;
using NorveRel.Expression;

namespace Garvanor.Controls.Expression
{
    public class ExprGraphControl : UserControl
    {
        #region Constructor/Dispose/Windows Designer

        private System.ComponentModel.IContainer components;

        public ExprGraphControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        private void ExprGraphControl_Paint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            // The search starts at Parent, so only ancestors are considered; if none is found, the
            // control shows only its back colour.
            var parent = GuiUtils.FindControlInParentChain<ExprWithGraphControl>(this.Parent);
            if (parent != null)
            {
                var exprGroups = parent.ExprGroups;
                if (exprGroups == null || exprGroups.Count == 0) return;
                var max = exprGroups.Values.SelectMany(i => i.Items).Max(it => it.ExprValue);
                var min = exprGroups.Values.SelectMany(i => i.Items).Min(it => it.ExprValue);
                // When every value is equal the range is zero and no scale can be derived, so
                // nothing is drawn.
                if (max > min)
                {
                    // Maps the value range onto the control width less a point's 6 pixels, so the
                    // largest value is drawn inside, e.g. Width 306, min 2, max 8 gives factor 50,
                    // so value 5 is drawn at x 150 and value 8 at x 300.
                    var factor = (this.Width - 6) / (max - min);
                    // Each group takes the next 10-pixel row in the order exprGroups enumerates,
                    // e.g. the third group's circles sit at y 30.
                    int y = 10;
                    foreach (var groupKvp in exprGroups)
                    {
                        // The pen carries the group's Color and is disposed once that group's
                        // circles are drawn.
                        using (var pen = new Pen(groupKvp.Value.Color))
                        {
                            foreach (var item in groupKvp.Value.Items)
                            {
                                g.DrawEllipse(pen, factor * (item.ExprValue - min), y, 6, 6);
                            }
                        }
                        y += 10;
                    }
                }
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ExprGraphControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.Name = "ExprGraphControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ExprGraphControl_Paint);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
