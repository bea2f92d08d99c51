using System;
using System.Drawing;
using System.Windows.Forms;
using NorveRel.Expression;
using NorveRel.QuantModels;
using NorveRel.Tracks;
using Qualara.GUI;
using JetBrains.Annotations;
using Garvanor.Controls.Collapse;
using Garvanor.Tracks;
using Garvanor.Tracks.Quant;

namespace Garvanor.Elements.Tracks
{
    /// <summary>
    /// The expression track of a map shown from the Expression tab's graph: one lane per sample,
    /// each gene drawn as a bar over its span, as long as its value on the chromosome's scale.
    /// </summary>
    [DefaultWidth(nameof(GetDefaultWidth))]
    [TrackType(NorveRel.CommonModels.Maps.TrackType.QUANT_TRACK, ModelClass = typeof(ExprChromModelAdapter))]
    [SupportedDisplayModes(NorveRel.CommonModels.DisplayMode.BARS)]
    public class ExpressionTrack : QuantTrack
    {
        public ExpressionTrack(RectangleF rect, [NotNull] ExprChromModelAdapter model) : base(rect, model)
        {
            Model = model;
            Name = model.Name;
            // the scale is built from the lanes' values, as the model's range load builds it
            if (model.ChromosomePeakScale == null || model.ChromosomePeakScale.IsEmpty)
                model.LoadChromosomeScale();
            SetLabelWidth();
        }

        protected override QuantTrackLane CreateLane(QuantTrackModel trackModel, IQuantLaneModel laneModel,
            RectangleF rectInParent, bool gray)
        {
            return new ExpressionTrackLane(rectInParent, laneModel, trackModel, gray);
        }

        protected override void RenderContents(PaintEventArgs args)
        {
            base.RenderContents(args);
            RenderLabel(args.Graphics, BackgroundColor);
        }

        /// <summary>
        /// The width of the track's lanes, 15 pixels each, plus one pixel.
        /// </summary>
        public static int GetDefaultWidth(TrackModel trackModel, Plate plate)
        {
            return ((ExprChromModelAdapter)trackModel).LaneModels.Count * 15 + 1;
        }
    }

    /// <summary>
    /// A sample's lane: its genes' expression values as bars from the lane's left edge.
    /// </summary>
    public class ExpressionTrackLane : QuantTrackLane
    {
        private readonly QuantTrackModel trackModel;

        public ExpressionTrackLane(RectangleF rectInParent, IQuantLaneModel laneModel, QuantTrackModel trackModel, bool isGray)
            : base(rectInParent, laneModel, trackModel, isGray)
        {
            this.trackModel = trackModel;
        }

        public override void Render(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle sr = ScreenRect.SafeRectV();
            var track = Parent as Track;
            NormScale scale = trackModel.ChromosomePeakScale;
            var lane = LaneModel as IExprChromLaneModel;
            if (track != null && lane?.GeneExpression != null && scale != null && scale.FullScale > 0)
            {
                using (var brush = new SolidBrush(LaneModel.Color ?? ODD_COLOR))
                {
                    foreach (GeneExpressionFeature gene in lane.GeneExpression)
                    {
                        float y1 = track.FromModelToScreenY(gene.Start), y2 = track.FromModelToScreenY(gene.End);
                        float width = (sr.Width - 1) * (gene.ExpressionValue - scale.Min) / scale.FullScale;
                        // a gene shorter than a pixel still shows as one
                        g.FillRectangle(brush, sr.X, Math.Min(y1, y2), width, Math.Max(1, Math.Abs(y2 - y1)));
                    }
                }
            }
            g.DrawRectangle(Pens.Gray, sr);
            RenderHighlight(g, sr);
        }
    }
}
