using System.Collections.Generic;
using System.Drawing;
using JetBrains.Annotations;
using Garvanor.Tracks.Quant;

namespace Garvanor.Elements.Tracks
{
    /// <summary>
    /// A track of quantitative lanes, one lane per lane model of its track model, each drawn from
    /// bitmaps rendered off the UI thread.
    /// </summary>
    public abstract class QuantTrack : MultiLaneTrack<QuantTrackLane, QuantTrackModel, IQuantLaneModel>
    {
        protected QuantTrack(RectangleF rect, [NotNull] QuantTrackModel model) : base(rect, model)
        {
        }

        protected override IEnumerable<IQuantLaneModel> GetLaneModels(QuantTrackModel trackModel)
        {
            return trackModel.LaneModels;
        }

        /// <summary>
        /// Sizes the label column from the model's label placement.
        /// </summary>
        protected void SetLabelWidth()
        {
            UpdateLabelTrackWidth();
        }

        /// <summary>
        /// Called when a lane's bitmap has been rendered: the track repaints to show it.
        /// </summary>
        public void BitmapRendered(int bitmapLevel, bool inBackground)
        {
            Invalidate();
        }
    }
}
