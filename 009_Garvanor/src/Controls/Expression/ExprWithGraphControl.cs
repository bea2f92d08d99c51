/*
 * Lets the user pick a sample attribute and see that attribute's distinct values, each with a
 * colored square, beside an expression graph. At construction one solid icon is made for each
 * entry of Globals.DistinctColors, so an image index doubles as a color index. Choosing an
 * attribute rebuilds the public ExprGroups from the ExpressionAnalysisControl found up the parent
 * chain. It then refills the value list, using each group's Index as its icon, and invalidates the
 * graph so it repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using NorveRel.Expression;
using Qualara.GUI;

namespace Garvanor.Controls.Expression
{
    public class ExprWithGraphControl : UserControl
    {
        /// <summary>
        /// Keyed by distinct attribute value; replaced rather than merged each time a valid
        /// attribute is chosen.
        /// </summary>
        public Dictionary<String, ExprGroup> ExprGroups = new Dictionary<string, ExprGroup>();
        ImageList imgList = new ImageList();
        const int BMP_W = 16;

        private IContainer components;
        private SplitContainer splitContainer1;
        private ExprGraphControl exprGraphControl1;
        private SplitContainer splitContainer2;
        private Label label1;
        private ListView listViewValues;
        private Label label2;
        public ListBox ListBoxAttributes;
        private ColumnHeader columnHeader1;
       
        public ExprWithGraphControl()
        {
            InitializeComponent();
            CreateIcons();
        }

        void CreateIcons()
        {
            // Icons are added in color order, so image i is a square of color i.
            foreach (Color clr in Globals.DistinctColors)
            {
                Bitmap bmp = new Bitmap(BMP_W, BMP_W);
                using (Graphics grfx = Graphics.FromImage(bmp))
                {
                    grfx.Clear(clr);
                }
                imgList.Images.Add(bmp);
            }
            listViewValues.SmallImageList = imgList;
        }

        private void ListBoxAttributes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ListBoxAttributes.SelectedIndex >= 0)
            {
                string attrName = ListBoxAttributes.SelectedItem as string;
                ExpressionAnalysisControl exprCtrl = GuiUtils.FindControlInParentChain<ExpressionAnalysisControl>(this.Parent);
                // Grouping runs only when the name matches a public property of
                // AnnotSampleExpressionItem and an analysis control is found; otherwise nothing
                // changes.
                if (typeof(AnnotSampleExpressionItem).GetProperties().Any((p) => p.Name==attrName) && exprCtrl!=null)
                {
                    ExprGroups = ExprGroup.CreateExprGroups(exprCtrl, attrName);
                    // A group's Index selects its icon, so more groups than colors would point
                    // past the image list; with 8 colors, for example, 9 values stop here.
                    if (ExprGroups.Count > Globals.DistinctColors.Count())
                    {
                        MessageBox.Show("Too many different values for this attribute - not enough colors to draw with");
                        return;
                    }
                    listViewValues.Clear();

                    foreach (KeyValuePair<String, ExprGroup> kvp in ExprGroups)
                    {
                        listViewValues.Items.Add(kvp.Key, kvp.Value.Index);
                    }
                    // Repaints the graph so it reflects the new groups.
                    exprGraphControl1.Invalidate();
                }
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

        private void InitializeComponent()
        {
            this.splitContainer1 = new SplitContainer();
            this.splitContainer2 = new SplitContainer();
            this.label1 = new Label();
            this.ListBoxAttributes = new ListBox();
            this.listViewValues = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.label2 = new Label();
            this.exprGraphControl1 = new ExprGraphControl();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.exprGraphControl1);
            this.splitContainer1.Size = new Size(714, 347);
            this.splitContainer1.SplitterDistance = 238;
            this.splitContainer1.TabIndex = 0;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.label1);
            this.splitContainer2.Panel1.Controls.Add(this.ListBoxAttributes);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.listViewValues);
            this.splitContainer2.Panel2.Controls.Add(this.label2);
            this.splitContainer2.Size = new Size(238, 347);
            this.splitContainer2.SplitterDistance = 162;
            this.splitContainer2.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new Size(54, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Attributes:";
            // 
            // ListBoxAttributes
            // 
            this.ListBoxAttributes.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.ListBoxAttributes.FormattingEnabled = true;
            this.ListBoxAttributes.Location = new Point(3, 20);
            this.ListBoxAttributes.Name = "ListBoxAttributes";
            this.ListBoxAttributes.Size = new Size(232, 134);
            this.ListBoxAttributes.TabIndex = 0;
            this.ListBoxAttributes.SelectedIndexChanged += new EventHandler(this.ListBoxAttributes_SelectedIndexChanged);
            // 
            // listViewValues
            // 
            this.listViewValues.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.listViewValues.CheckBoxes = true;
            this.listViewValues.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1});
            this.listViewValues.Location = new Point(7, 21);
            this.listViewValues.Name = "listViewValues";
            this.listViewValues.Size = new Size(228, 157);
            this.listViewValues.TabIndex = 1;
            this.listViewValues.UseCompatibleStateImageBehavior = false;
            this.listViewValues.View = View.SmallIcon;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(4, 4);
            this.label2.Name = "label2";
            this.label2.Size = new Size(182, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Distinct Values for Selected Attribute:";
            // 
            // exprGraphControl1
            // 
            this.exprGraphControl1.BackColor = SystemColors.Control;
            this.exprGraphControl1.Dock = DockStyle.Fill;
            this.exprGraphControl1.Location = new Point(0, 0);
            this.exprGraphControl1.Name = "exprGraphControl1";
            this.exprGraphControl1.Size = new Size(472, 347);
            this.exprGraphControl1.TabIndex = 0;
            // 
            // ExprWithGraphControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "ExprWithGraphControl";
            this.Size = new Size(714, 347);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
