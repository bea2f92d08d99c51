/*
 * Shows an image in a window whose client area starts at the image's natural size, after which the
 * image scales with the window. A context menu on the picture saves the image as JPEG or PNG.
 */
using DevExpress.XtraEditors;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Garvanor.Forms
{
    public class ImageForm : XtraForm
    {
        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem saveAsToolStripMenuItem;

        public ImageForm(Image image, string caption = null)
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(caption))
            {
                Text = caption;
            }

            // A one-shot handler: with AutoSize, assigning Image resizes the picture box, and the
            // first SizeChanged copies that size to ClientSize (an 800×600 image gives an 800×600
            // client area), switches to Zoom and unsubscribes itself so later resizes only scale.
            // Subscribing and setting AutoSize must come before assigning Image.
            EventHandler sizeChangeDelegate = null;
            sizeChangeDelegate = (sender, e) =>
            {
                pictureBox.SizeChanged -= sizeChangeDelegate;
                pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
                ClientSize = pictureBox.Size;
            };

            pictureBox.SizeChanged += sizeChangeDelegate;
            pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBox.Image = image;
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (pictureBox.Image!=null)
            {
                var saveFileDialog1 = new SaveFileDialog
                {
                    Title = @"Save an Image File",
                    Filter = @"JPeg Image|*.jpg|Png Image|*.png"
                };
                // The dialog result is not checked; an empty FileName is what skips the save.
                saveFileDialog1.ShowDialog();

                if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                {
                    // FilterIndex is 1-based and follows the Filter order, so the chosen filter
                    // decides the format whatever extension the typed name has.
                    switch (saveFileDialog1.FilterIndex)
                    {
                        case 1:
                            pictureBox.Image.Save(saveFileDialog1.FileName, ImageFormat.Jpeg);
                            break;
                        case 2:
                            pictureBox.Image.Save(saveFileDialog1.FileName, ImageFormat.Png);
                            break;
                    }
                }
            }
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
            components = new System.ComponentModel.Container();
            pictureBox = new PictureBox();
            contextMenuStrip = new ContextMenuStrip(components);
            saveAsToolStripMenuItem = new ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)pictureBox).BeginInit();
            contextMenuStrip.SuspendLayout();
            SuspendLayout();

            pictureBox.ContextMenuStrip = contextMenuStrip;
            pictureBox.Dock = DockStyle.Fill;
            pictureBox.Location = new Point(0, 0);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new Size(284, 261);
            pictureBox.TabIndex = 0;
            pictureBox.TabStop = false;

            contextMenuStrip.Items.AddRange(new ToolStripItem[] { saveAsToolStripMenuItem });
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.Size = new Size(153, 48);

            saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            saveAsToolStripMenuItem.Size = new Size(152, 22);
            saveAsToolStripMenuItem.Text = "Save as…";
            saveAsToolStripMenuItem.Click += saveAsToolStripMenuItem_Click;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(284, 261);
            Controls.Add(pictureBox);
            Name = "ImageForm";
            Text = "Image";
            ((System.ComponentModel.ISupportInitialize)pictureBox).EndInit();
            contextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
