/*
 * Draws a grid of synteny cells, one for each pair of an X map and a Y map, on a pan-and-zoom
 * surface, with gray header strips that carry the axis titles and map labels. Init stores the map
 * lists and labels, clears old cells, then runs DoWork on a background worker behind a modal
 * progress dialog. DoWork fetches each cell's linked points from TrackLinkStore and adds the cell
 * to rootElement; Progress repaints each new cell and LoadComplete closes the dialog. The wheel
 * zooms around the cursor, a shift-drag zooms to a rectangle, and a double-click opens the maps
 * under the cursor. mapLocker guards the label lists that Init writes and Paint reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorveRel.CommonModels;
using NorveRel.Plate.Link;
using NorveRel.Tree;
using NorveRel;
using Qualara.Common;
using Qualara.GUI;
using LandaNor.EngineLib;
using LandaNor.EngineLib.PanZoom;
using JetBrains.Annotations;
using Garvanor.IoC;

namespace Garvanor.Controls.SyntenyMatrix
{
    public class SyntenyMatrixDrawControl : PanZoomControl
    {
        /// <summary>
        /// Height of the top header strip. Paint and the zoom maths also use the literal 50 for
        /// this padding.
        /// </summary>
        public const int TOP_PADDING = 50;
        public const int LEFT_PADDING = 50;
        /// <summary>
        /// Dialog that runs the load. Progress and LoadComplete reach it through this field.
        /// </summary>
        private ThreadCancelForm progressForm;
        private IList<MapGridViewItem> mapsX;
        private IList<MapGridViewItem> mapsY;

        public string AxisTitleX;
        public string AxisTitleY;

        public List<string> MapLabelsX;
        public List<string> MapLabelsY;
        public List<string> OrigMapNamesX;
        public List<string> OrigMapNamesY;

        /// <summary>
        /// Shift-drag selection in client pixels. It is Empty when no selection is being drawn.
        /// </summary>
        private Rectangle zoomRect = Rectangle.Empty;
        private Point screenMouseDown = Point.Empty;

        private IContainer components;

        [Browsable(false),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private TrackLinkStore TrackLinkStore { get; set; }

        private Color dotColor;
        public Color DotColor
        {
            get
            {
                return this.dotColor;
            }

            set
            {
                // Refreshes only when the colour actually changes, so assigning the same colour
                // costs nothing.
                if (this.dotColor != value)
                {
                    this.dotColor = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Width left for the cells after the left label strip. The vertical matching value is
        /// innerHeight.
        /// </summary>
        private int innerWidth => Width - LEFT_PADDING;
        private int innerHeight => Height - TOP_PADDING;

        private readonly ScrollMessageFilter filter;

        private readonly object mapLocker = new object();

        public SyntenyMatrixDrawControl()
        {
            InitializeComponent();
            MouseWheel += SyntenyMatrixDrawControl_ZoomOnWheel;
            filter = new ScrollMessageFilter(this);
            dotColor = SyntenyChromElement.DEFAULT_DOT_COLOR;
            TrackLinkStore = Hades.Get<TrackLinkStore>(this);
        }

        public void Init([NotNull] IList<MapGridViewItem> mapsX1,
                         [NotNull] IList<MapGridViewItem> mapsY1,
                         [NotNull] string trackNameX,
                         [NotNull] string trackNameY,
                         [NotNull] string organismX,
                         [NotNull] string organismY)
        {
            AxisTitleX = organismX;
            AxisTitleY = organismY;

            mapsX = mapsX1;
            mapsY = mapsY1;
            ResetMetrix();

            lock (mapLocker)
            {
                // Labels are rebuilt under the lock because Paint enumerates them under the same
                // lock.
                MapLabelsX = mapsX.Select(m => m.MapName).ToList();
                MapLabelsY = mapsY.Select(m => m.MapName).ToList();
                // OrigMapNamesX refers to the same list object as MapLabelsX, not a copy.
                OrigMapNamesX = MapLabelsX;
                OrigMapNamesY = MapLabelsY;
            }

            // The old cells are removed and the control repainted before the dialog opens, so a
            // previous matrix never shows beside new labels.
            rootElement.ClearAllElements();
            Refresh();

            var loadInfo = new SyntenyLoadInfo
            {
                MapsX = mapsX1,
                MapsY = mapsY1,
                TrackNameX = trackNameX,
                TrackNameY = trackNameY
            };

            progressForm = new ThreadCancelForm("Loading synteny", DoWork, Progress, LoadComplete, loadInfo);
            progressForm.SetContinuousProgressBar();
            // ShowDialog blocks the caller until LoadComplete closes the dialog or the load is
            // cancelled.
            progressForm.ShowDialog();
        }

        /// <summary>
        /// Calls the root's ResetMetrix, then lays the cells out again through the size handler so
        /// cell rectangles match the current size.
        /// </summary>
        public void ResetMetrix()
        {
            rootElement.ResetMetrix();
            SyntenyMatrixDrawControl_SizeChanged(this, EventArgs.Empty);
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            var info = e.Argument as SyntenyLoadInfo;
            var backgroundWorker = sender as BackgroundWorker;

            // Cell sizes are computed from the bounds captured here. A later resize is handled by
            // SizeChanged.
            rootElement.OriginalSize = Bounds.Size;

            if (info != null && info.MapsX.Count > 0 && info.MapsY.Count > 0 && backgroundWorker != null)
            {
                // Integer division drops any remainder. For example, a width of 850 with 4 X maps
                // gives (850 - 50) / 4 = 200 pixels per column.
                int width = (rootElement.OriginalSize.Width - LEFT_PADDING) / info.MapsX.Count;
                int height = (rootElement.OriginalSize.Height - TOP_PADDING) / info.MapsY.Count;

                int row = 0;
                int elementsTotal = info.MapsX.Count*info.MapsY.Count;
                int elementsLoaded = 0;
                // Rows follow the Y maps and columns follow the X maps, so the cell at (column,
                // row) compares MapsX[column] with MapsY[row].
                foreach (var mapY in info.MapsY)
                {
                    int column = 0;
                    foreach (var mapX in info.MapsX)
                    {
                        var rect = new RectangleF(column*width, row*height, width, height);

                        IList<PointF> points = TrackLinkStore.GetLinkedCoords(mapX.MapId, mapY.MapId, info.TrackNameX,
                                                                              info.TrackNameY, true);
                        var toAdd = new SyntenyChromElement(rect, mapX, mapY, column, row, points)
                        {
                            DrawingControl = this
                        };
                        // Cancellation is checked after the points are fetched but before the cell
                        // is added, so the cell being built at that moment is discarded.
                        if (backgroundWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        rootElement.AddChild(toAdd, 0);
                        // The percentage is integer arithmetic. For example, 3 of 12 cells gives
                        // 3*100/12 = 25.
                        backgroundWorker.ReportProgress(++elementsLoaded*100/elementsTotal, toAdd);
                        column++;
                    }
                    row++;
                }
            }
        }

        /// <summary>
        /// Runs for each reported cell. The new element arrives as UserState.
        /// </summary>
        private void Progress(object sender, ProgressChangedEventArgs e)
        {
            if (progressForm != null)
            {
                progressForm.SetProgress(e.ProgressPercentage);
            }
            var loaded = e.UserState as PanZoomElement;
            if (loaded != null)
            {
                Rectangle screenRect = loaded.ScreenRect;
                // The two-pixel inflate makes the repainted area cover the cell's border as well
                // as its interior.
                screenRect.Inflate(2, 2);
                Invalidate(screenRect);
                // Update forces the invalidated area to paint now, so cells appear one by one
                // while loading.
                Update();
            }
        }

        private void LoadComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled load returns before closing the dialog or repainting, and any cells
            // added so far stay in rootElement.
            if (e.Cancelled)
            {
                return;
            }
            if (progressForm != null)
            {
                progressForm.Close();
            }
            Refresh();
        }

        /// <summary>
        /// Each wheel notch multiplies or divides both scales by 1.05. The offset is then
        /// recomputed so the content point under the cursor stays under it.
        /// </summary>
        private void SyntenyMatrixDrawControl_ZoomOnWheel(object sender, MouseEventArgs e)
        {
            float oldX = rootElement.ScaleX;
            float oldY = rootElement.ScaleY;
            float pmX = rootElement.ParentOffset.X;
            float pmY = rootElement.ParentOffset.Y;

            if (e.Delta > 0)
            {
                rootElement.ScaleY *= 1.05f;
                rootElement.ScaleX *= 1.05f;
            }
            else
            {
                rootElement.ScaleY /= 1.05f;
                rootElement.ScaleX /= 1.05f;

                // Zooming out stops at scale 1, so the matrix never becomes smaller than the
                // control.
                if (rootElement.ScaleX < 1)
                {
                    rootElement.ScaleX = 1;
                }

                if (rootElement.ScaleY < 1)
                {
                    rootElement.ScaleY = 1;
                }
            }

            // Example with the cursor at x = 200, offset 0 and scale 1 going to 1.05: the new
            // offset is -(200 - 0) / 1 * 1.05 + 200 = -10, and content x 200 still lands at 200.
            // Math.Min keeps the offset at or below zero.
            rootElement.ParentOffset = new PointF(
                Math.Min(0, -(e.X - pmX)/oldX*rootElement.ScaleX + e.X),
                Math.Min(0, -(e.Y - pmY)/oldY*rootElement.ScaleY + e.Y));

            Refresh();
        }

        private void SyntenyMatrixPzDrawControl_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            float scaleX = rootElement.ScaleX;
            float scaleY = rootElement.ScaleY;

            // The header strips stretch with the zoom so they span the scaled cell area.
            int grayedWidth = (int) (innerWidth*scaleX);
            int grayedHeight = (int) (innerHeight*scaleY);

            int visibleWidth = grayedWidth + LEFT_PADDING;
            int visibleHeight = grayedHeight + TOP_PADDING;

            g.FillRectangle(Brushes.LightGray, new Rectangle(0, 0, visibleWidth, TOP_PADDING));
            g.FillRectangle(Brushes.LightGray, new Rectangle(0, 0, LEFT_PADDING, visibleHeight));

            // A darker 15-pixel band along the top and left edges holds the axis titles. Map
            // labels are drawn just below it, at 15.
            g.FillRectangle(Brushes.Gray, new Rectangle(0, 0, visibleWidth, 15));
            g.FillRectangle(Brushes.Gray, 0, 0, 15, visibleHeight);

            g.DrawRectangle(Pens.DimGray, 50, 50, grayedWidth - 1, grayedHeight - 1);

            lock (mapLocker)
            {
                if (MapLabelsX != null && MapLabelsY != null && mapsX.Count > 0 && mapsY.Count > 0)
                {
                    // Label spacing uses integer division. For example, 800 scaled pixels over 4
                    // maps gives step 200, so label 1 is centred at offset.X + 200 + 50 + 100 =
                    // 350 when the offset is 0.
                    int step = grayedWidth/mapsX.Count;
                    int i = 0;

                    g.DrawString(AxisTitleX, Globals.FontTitleBold, Brushes.White, (grayedWidth/2.0f)+LEFT_PADDING, 0, Globals.CenterAlignment);

                    foreach (string mapLabel in MapLabelsX)
                    {
                        g.DrawString(mapLabel, Globals.FontTrack, Brushes.Black,
                                     rootElement.ParentOffset.X + i*step + LEFT_PADDING + step/2.0f, 15,
                                     Globals.CenterAlignment);
                        i++;
                    }

                    SizeF param = g.MeasureString(AxisTitleY, Globals.FontTitleBold);
                    // After moving the origin to the bottom-left and rotating 270 degrees, text
                    // runs upward, and the rotated x coordinate equals visibleHeight minus the
                    // screen y.
                    g.TranslateTransform(0, visibleHeight);
                    g.RotateTransform(270);
                    g.DrawString(AxisTitleY, Globals.FontTitleBold, Brushes.White, grayedHeight/2.0f - param.Width, 0);

                    i = 0;
                    int stepY = grayedHeight/mapsY.Count;
                    int yPos = visibleHeight;

                    foreach (string mapLabel in MapLabelsY)
                    {
                        // Mapped back to the screen, label i sits at y = i*stepY + stepY/2 +
                        // offset.Y + 50. With stepY 100, offset 0 and i = 0, that is y = 100, the
                        // centre of the first row.
                        g.DrawString(
                            mapLabel,
                            Globals.FontTrack,
                            Brushes.Black,
                            yPos - i*stepY - stepY/2 - rootElement.ParentOffset.Y - 50,
                            15,
                            Globals.CenterAlignment);
                        i++;
                    }
                    // The transform is reset so the zoom rectangle below is drawn in plain client
                    // coordinates.
                    g.ResetTransform();
                }
                else
                {
                    g.DrawString("Select two map sets", Globals.FontTrack, Brushes.Gray, Width/2.0f, Height/2.0f);
                }
            }

            if (!zoomRect.IsEmpty)
            {
                Rectangle toDraw = zoomRect;
                // The glass rectangle is drawn one pixel inside the selection, within the area
                // that MouseMove invalidates.
                toDraw.Inflate(-1, -1);
                g.DrawGlassRectangle(toDraw.X, toDraw.Y, toDraw.Width, toDraw.Height, default(Color), null);
            }
        }

        public void ExportImage(ExportImageForm form)
        {
            using (var map = new Bitmap(form.ImgWidth, form.ImgHeight))
            {
                ResetMetrix();
                map.SetResolution(96, 96);
                Graphics g = Graphics.FromImage(map);
                // The scale stretches the cell area to the image size. For example, an 850-pixel
                // control and a 1650-pixel image give (1650 - 50) / (850 - 50) = 2.
                rootElement.ScaleX = (float) (form.ImgWidth - LEFT_PADDING)/(Width - LEFT_PADDING);
                rootElement.ScaleY = (float) (form.ImgHeight - TOP_PADDING)/(Height - TOP_PADDING);

                g.Clear(BackColor);
                var e = new PaintEventArgs(g, new Rectangle(0, 0, form.ImgWidth, form.ImgHeight));
                // Paint draws the headers and labels into the bitmap, and Render then draws the
                // cells on top using the same scale.
                SyntenyMatrixPzDrawControl_Paint(map, e);

                rootElement.Render(e);

                if (File.Exists(form.FullPath))
                {
                    var result = MessageBox.Show(@"File " + form.FullPath + @" exists. Overwrite?", @"Overwrite?",
                                                 MessageBoxButtons.YesNo);
                    // Answering No leaves the existing file untouched and nothing is saved.
                    if (result == DialogResult.Yes)
                    {
                        map.Save(form.FullPath);
                    }
                }
                else
                {
                    map.Save(form.FullPath);
                }

                // Restores the on-screen scale that the export replaced.
                ResetMetrix();
                Invalidate();
            }
        }

        /// <summary>
        /// The message filter is registered only while the pointer is over the control, and is
        /// removed again on MouseLeave.
        /// </summary>
        private void SyntenyMatrixDrawControl_MouseEnter(object sender, EventArgs e)
        {
            Application.AddMessageFilter(filter);
        }

        private void SyntenyMatrixDrawControl_MouseLeave(object sender, EventArgs e)
        {
            Application.RemoveMessageFilter(filter);
        }

        private void SyntenyMatrixDrawControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            PanZoomElement el;
            if (rootElement.IsImmediateChildHit(e.Location, out el, AbstractBaseElement.HitTypes.DoubleClick, false))
            {
                var comparisonRect = el as SyntenyChromElement;
                if (comparisonRect != null)
                {
                    if (ParentForm != null)
                    {
                        ParentForm.WindowState = FormWindowState.Normal;

                        if (ParentForm.Owner != null)
                        {
                            // When the parent form has an owner, it is resized to half the owner's
                            // width and the owner's full height, and moved to the top.
                            ParentForm.Width = ParentForm.Owner.Width/2;
                            ParentForm.Left = ParentForm.Width - 10;
                            ParentForm.Height = ParentForm.Owner.Height;
                            ParentForm.Top = 0;
                        }
                    }

                    // The pixel distance from the cell's left edge is divided by PixPerNucX to get
                    // a position in map units.
                    float xPos = (e.Location.X - comparisonRect.ScreenRect.X)/comparisonRect.PixPerNucX;
                    // The window spans 10% of the map length on each side. For example, a
                    // 5,000,000-long map gives a 1,000,000-wide window, trimmed to the map's start
                    // and end.
                    double area = comparisonRect.MapX.GetLength()*0.1;
                    var xInt = new IntervalD(xPos - area, xPos + area);
                    xInt.TrimWithin(comparisonRect.MapX.Start.Value, comparisonRect.MapX.End.Value);

                    ShowMap(comparisonRect.MapX, xInt);

                    // A cell that compares a map with itself opens that map only once.
                    if (comparisonRect.MapY.MapId != comparisonRect.MapX.MapId)
                    {
                        float yPos = (e.Location.Y - comparisonRect.ScreenRect.Y)/comparisonRect.PixPerNucY;
                        area = comparisonRect.MapY.GetLength()*0.1;
                        xInt = new IntervalD(yPos - area, yPos + area);
                        xInt.TrimWithin(comparisonRect.MapY.Start.Value, comparisonRect.MapY.End.Value);

                        ShowMap(comparisonRect.MapY, xInt);
                    }
                }
            }
        }

        private void ShowMap(IMapItem map, IntervalD zoomRegion)
        {
            MainForm.MapStage.ShowAndPin(map, zoomRegion, null);
        }

        private void SyntenyMatrixDrawControl_MouseDown(object sender, MouseEventArgs e)
        {
            // A shift-press turns off root dragging and records the start point, so the drag draws
            // a zoom rectangle instead of panning.
            if ((ModifierKeys & Keys.Shift) > 0)
            {
                isRootDragAllowed = false;

                screenMouseDown = e.Location;
            }
        }

        private void SyntenyMatrixDrawControl_MouseUp(object sender, MouseEventArgs e)
        {
            isRootDragAllowed = true;

            // A click without drag leaves the width and height at zero, so no zoom happens and
            // only the drag flag and selection are reset.
            if (zoomRect.Width > 0 && zoomRect.Height > 0)
            {
                float xPos = (zoomRect.X - rootElement.ParentOffset.X)/rootElement.ScaleX;
                float yPos = (zoomRect.Y - rootElement.ParentOffset.Y)/rootElement.ScaleY;

                // The scale grows so the selection fills the inner area. For example, a 200-wide
                // selection with innerWidth 800 at scale 1 gives scale 4.
                rootElement.ScaleX = innerWidth/(float) zoomRect.Width*rootElement.ScaleX;
                rootElement.ScaleY = innerHeight/(float) zoomRect.Height*rootElement.ScaleY;

                // Continuing that example, a selection at x = 250 with offset 0 gives xPos 250 and
                // an offset of -250*4 + 50 = -950.
                rootElement.ParentOffset = new PointF(-xPos*rootElement.ScaleX+50,
                                                      -yPos*rootElement.ScaleY+50);
            }

            zoomRect = Rectangle.Empty;
            screenMouseDown = Point.Empty;
            Invalidate();
        }

        private void SyntenyMatrixDrawControl_MouseMove(object sender, MouseEventArgs e)
        {
            if ((ModifierKeys & Keys.Shift) > 0 && !screenMouseDown.IsEmpty)
            {
                if (!zoomRect.IsEmpty)
                {
                    // The old rectangle is invalidated first, so the previous glass outline is
                    // erased when the new one is drawn.
                    Invalidate(zoomRect);
                }
                // Min and Abs normalise the rectangle, so dragging up or left from the start point
                // also gives a positive size.
                int left = Math.Min(screenMouseDown.X, e.X);
                int top = Math.Min(screenMouseDown.Y, e.Y);

                zoomRect = new Rectangle(left, top,
                                         Math.Abs(e.X - screenMouseDown.X),
                                         Math.Abs(e.Y - screenMouseDown.Y));

                Invalidate(zoomRect);
            }
            Update();
        }

        private void SyntenyMatrixDrawControl_SizeChanged(object sender, EventArgs e)
        {
            // The size stays zero when a list is null or empty, so cells collapse rather than
            // dividing by zero.
            int width = 0;
            if (mapsX != null && mapsX.Count > 0)
            {
                width = innerWidth/mapsX.Count;
            }

            int height = 0;
            if (mapsY != null && mapsY.Count > 0)
            {
                height = innerHeight/mapsY.Count;
            }

            foreach (SyntenyChromElement syn in rootElement.GetZList<SyntenyChromElement>())
            {
                // Each cell keeps the Row and Column it got during loading. Only its rectangle is
                // recomputed from the new size.
                syn.RectInParent = new RectangleF(syn.Column*width, syn.Row*height, width, height);
            }
            Invalidate();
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "SyntenyMatrixDrawControl";
            this.SizeChanged += new EventHandler(this.SyntenyMatrixDrawControl_SizeChanged);
            this.Paint += new PaintEventHandler(this.SyntenyMatrixPzDrawControl_Paint);
            this.MouseDoubleClick += new MouseEventHandler(this.SyntenyMatrixDrawControl_MouseDoubleClick);
            this.MouseDown += new MouseEventHandler(this.SyntenyMatrixDrawControl_MouseDown);
            this.MouseEnter += new EventHandler(this.SyntenyMatrixDrawControl_MouseEnter);
            this.MouseLeave += new EventHandler(this.SyntenyMatrixDrawControl_MouseLeave);
            this.MouseMove += new MouseEventHandler(this.SyntenyMatrixDrawControl_MouseMove);
            this.MouseUp += new MouseEventHandler(this.SyntenyMatrixDrawControl_MouseUp);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Bundles the load arguments that Init passes to DoWork as the worker's argument.
    /// </summary>
    internal class SyntenyLoadInfo
    {
        public IList<MapGridViewItem> MapsX;
        public IList<MapGridViewItem> MapsY;
        public string TrackNameX;
        public string TrackNameY;
    }
}
