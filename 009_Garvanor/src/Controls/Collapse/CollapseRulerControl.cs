/*
 * Draws a ruler strip for a collapsible track panel: a black axis with labelled ticks spaced about
 * 100 pixels apart and, when the panel is expanded, distance boxes between adjacent guides and
 * motif marks for two strands. Motif lists come in through MotifsP and MotifsN. Drawing asks a
 * shared MotifsVisibleIntervals cache for the visible part of each list, and each setter clears
 * that cache so a new list is cut again. A sequence change drops both lists, while a range change
 * only repaints. Hovering shows a balloon with the mouse position and, if there is one, the
 * selected span.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Qualara;
using DevExpress.XtraGrid.Views.Layout.ViewInfo;
using LandaNor.Balloon;
using NorveRel.CommonModels;
using Qualara.Common;
using Qualara.GUI;
using JetBrains.Annotations;
using Garvanor.Tracks;
using Color = System.Drawing.Color;

namespace Garvanor.Controls.Collapse
{
    [SupportedDisplayModes(DisplayMode.DEFAULT)]
    [HasOverlay(false)]
    public class CollapseRulerControl : CollapsePanel
    {
        private const int AXIS_Y = 15;
        private const int BARH = 4;
        private const int TICK_H = 4;
        private const int FONT_H = 10;

        /// <summary>
        /// P marks sit in the 5 pixels above MOTIF_AXIS_Y and N marks below it. Guide boxes are 20
        /// pixels tall from GUIDE_AXIS_Y, and the line joining the guides runs at their middle (y
        /// 45).
        /// </summary>
        private const int MOTIF_AXIS_Y = 25;
        private const int GUIDE_AXIS_Y = 35;

        private IList<IntLightInterval> _motifsP;
        private IList<IntLightInterval> _motifsN;
        
        public IList<IntLightInterval> MotifsP
        {
            get => _motifsP;
            set
            {
                _motifsP = value;
                // The cache is keyed only by view values, not by list, so it must be emptied here
                // or intervals cut from the old list would still be drawn.
                motifsDrawingIntervals.Clear();
            }
        }

        public IList<IntLightInterval> MotifsN
        {
            get => _motifsN;

            set
            {
                _motifsN = value;
                // Same reset as in MotifsP; the one cache holds both strands.
                motifsDrawingIntervals.Clear();
            }
        }

        public int HighlightedMotifCenterPos { get; set; }
        public bool HighlightedMotifIsDir { get; set; }
        public override bool IsStrandAgnostic => true;

        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
        {
            return BalloonExtensions.CreateMessageBalloon(mouseLocation, new MessageBalloonDto
            {
                Message = GetBalloonText(mouseLocation.X)
            }, balloon);
        }

        private string GetBalloonText(int x)
        {
            // Returns null when the track has no map model, since no distance unit is available to
            // format positions.
            if (Model?.MapModel == null)
            {
                return null;
            }
            var unit = Model.MapModel.MapItem.DistanceUnit;
            var sb = new StringBuilder();
            sb.AppendLine(ModelUtils.GetLocationText(FromScreenToModel(x), unit, true));

            // Selection lines are added only for a valid span longer than one unit.
            if (ParentContainer.SelectedSpan.IsValid && ParentContainer.SelectedSpan.Length > 1)
            {
                sb.AppendLine("Selection: ");
                sb.Append(ModelUtils.GetLocationText(ParentContainer.SelectedSpan.Start, ParentContainer.SelectedSpan.End, unit));
                sb.Append(", length ");
                sb.AppendLine(ParentContainer.SelectedSpan.Length.ToString());
            }


            return sb.ToString();
        }

        private readonly Brush brush;
        private readonly Brush collapseBrush;
        private readonly Pen pen;

        private static Brush MOTIF_IS_DIR_COLOR = Brushes.Green;

        private static Brush MOTIF_IS_OPP_COLOR = Brushes.Red;
        private MotifsVisibleIntervals motifsDrawingIntervals = new MotifsVisibleIntervals();

        public CollapseRulerControl(TrackModel model, CollapseContainerControl parentContainer) : base(model, parentContainer)
        {
            _displayMode = DisplayMode.DEFAULT;

            Name = model.Name;
            brush = Brushes.Black;
            collapseBrush = Brushes.Gray;
            pen = Pens.Black;
            // One level with a 55-pixel pitch, which matches the bottom of the guide boxes (35 +
            // 20). These heights must be set before ResizeToBestFit uses them.
            UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties
            {
                ShelfPitchInfo = new CollapsePanelHeightController.ShelfPitchInfo(55),
                MaxNumberOfLevels = 1,
                MinPanelHeight = 20
            });
            ResizeToBestFit();
            PanelScalingEnabled = false;
        }

        public override void RenderContents(ColPanelPaintRequest e)
        {
            var g = e.Graphics;
            g.FillRectangle(brush, 0, AXIS_Y-2, InnerWidth, BARH);

            var pixelInterval = 100;
            // Tick spacing aims at about 100 pixels. For example, at 37.4 nucleotides per pixel
            // the value 3740 is passed to ClosestHumanNumber. The result is kept at 1 or more so
            // the loop below always moves forward.
            var intervalLength = GraphUtil.ClosestHumanNumber(Math.Round(e.NucPerPix * pixelInterval));
            intervalLength = Math.Max(intervalLength, 1);
            var tickMarkFormatter = GraphUtil.GetTickMarkFormatter(intervalLength, true);
            // Starts at the last multiple of the spacing at or before the first visible position,
            // minus one, and labels add the one back. For example, first 1234 and spacing 500 give
            // startNuc 999, labelled 1000.
            var startNuc = Math.Floor(e.FirstVisibleNuc / intervalLength) * intervalLength - 1;
            while (startNuc <= e.LastVisibleNuc)
            {
                float x = (float)((startNuc - SeqRange.Left) * e.PixPerNuc + e.ScrollOffsetX);
                var label = tickMarkFormatter(startNuc + 1);
                // Ticks lying more than 100 pixels left of x = 0 are not drawn, but the loop still
                // steps past them.
                if (x > -pixelInterval)
                {
                    g.DrawLine(pen, x, AXIS_Y, x, AXIS_Y - 7);
                    g.DrawString(label, Globals.FontRuler, brush, x, 1);
                }

                startNuc += intervalLength;
            }

            // A collapsed panel shows only the axis and ticks.
            if (IsCollapsed)
                return;

            List<Guide> guides;
            if (ParentContainer.MeasureFeaturesMode)
            {
                // In measuring mode the pending guide at the new-guide position joins a copy of
                // the list, sorted by position, so the container's own list stays unchanged.
                guides = ParentContainer.Guides.ToList();
                guides.Add(new Guide {Position = ParentContainer.GetNewGuidePosition()});
                guides.Sort((g1, g2) => g1.Position - g2.Position);
            }
            else
            {
                guides = ParentContainer.Guides;
            }

            // With fewer than two guides there is no distance to show.
            if (guides.Count > 1)
            {
                var x1 = ParentContainer.FromModelToLocalX(guides[0].Position);
                var x2 = ParentContainer.FromModelToLocalX(guides[guides.Count - 1].Position);
                g.DrawLine(Pens.Black, x1, GUIDE_AXIS_Y + 10, x2, GUIDE_AXIS_Y + 10);
                for (var i = 0; i < guides.Count - 1; i++)
                {
                    RenderMeasurement(e, guides[i], guides[i + 1]);
                }
            }
            //Motifs
            if ((MotifsP != null && MotifsP.Any()) || (MotifsN != null && MotifsN.Any()))
            {
                // The gray motif axis and the highlight marker are drawn only when at least one
                // list has items; a null list is skipped inside RenderMotifs.
                g.FillRectangle(collapseBrush, 0, MOTIF_AXIS_Y, InnerWidth, 2);
                RenderMotifs(e, MotifsP, true);
                RenderMotifs(e, MotifsN, false);
                RenderHighlightedMotif(e);
            }
        }

        private void RenderMeasurement(ColPanelPaintRequest e, Guide first, Guide second)
        {
            int x1 = ParentContainer.FromModelToLocalX(first.Position);
            int x2 = ParentContainer.FromModelToLocalX(second.Position);
            var distance = first.GetDistance(second);
            // Centres a 53x20 box on the midpoint of the two guides. For example, x 100 and 300
            // give a box from x 174 to 227.
            int xLabel = (x1 + x2) / 2 - 26;
            var g = e.Graphics;
            g.FillRectangle(Brushes.White, xLabel, GUIDE_AXIS_Y, 53, 20);
            g.DrawRectangle(Pens.Black, xLabel, GUIDE_AXIS_Y, 53, 20);
            var size = g.MeasureString(distance.ToString("N0"), Globals.FontLabel);
            // The text is centred in the box from its measured size; N0 adds group separators and
            // no decimals.
            g.DrawString(distance.ToString("N0"), Globals.FontLabel, Brushes.Black, xLabel + (53 - size.Width) / 2, GUIDE_AXIS_Y + (20 - size.Height) / 2);
        }

        private void RenderMotifs(ColPanelPaintRequest e, [CanBeNull] IList<IntLightInterval> motifs, bool isDir)
        {
            if (motifs == null) return;

            var g = e.Graphics;
            // P motifs go green in y 20 to 25, just above the axis, and N motifs go red in y 27 to
            // 32, just below the 2-pixel axis.
            var yStart = isDir ? MOTIF_AXIS_Y - 5 : MOTIF_AXIS_Y + 2;
            var color = isDir ? MOTIF_IS_DIR_COLOR : MOTIF_IS_OPP_COLOR;
            foreach (var motif in motifsDrawingIntervals.GetVisibleMotifsIntervals(motifs, e.FirstVisibleNuc,
                e.LastVisibleNuc, e.NucOffset, e.PixPerNuc, isDir))
            {
                // Positions and widths are cast to int, so fractional pixels are dropped.
                g.FillRectangle(color, (int)(motif.Start * e.PixPerNuc + e.ScrollOffsetX), yStart, (int)(motif.Length * e.PixPerNuc), 5);
            }
        }

        private void RenderHighlightedMotif(ColPanelPaintRequest e)
        {
            // The marker is anchored at the highlighted centre on its strand's side of the axis: y
            // 20 for the P side and y 31 for the N side.
            Point point = new Point((int)(HighlightedMotifCenterPos*e.PixPerNuc + e.ScrollOffsetX),
                HighlightedMotifIsDir ? MOTIF_AXIS_Y - 5 : MOTIF_AXIS_Y + 6);
            e.Graphics.FillTriangle(HighlightedMotifIsDir ? MOTIF_IS_DIR_COLOR : MOTIF_IS_OPP_COLOR, point,
                3, HighlightedMotifIsDir ? System.Windows.Forms.DockStyle.Bottom : System.Windows.Forms.DockStyle.Top);
        }

        public override void SizeChanged()
        {
        }
        
        public override void SequenceChangedHandler(object sender, EventArgs e)
        {
            // Going through the setters also clears the interval cache.
            MotifsP = null;
            MotifsN = null;
            ParentContainer.Invalidate(ScreenRect);
        }

        public override void SeqRangeChangedHandler(object sender, EventArgs e)
        {
            // The cache needs no reset here; it drops its lists itself when the window or scale it
            // is given changes.
            ParentContainer.Invalidate(ScreenRect);
        }
    }
}
