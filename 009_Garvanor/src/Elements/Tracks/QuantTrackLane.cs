/*
 * Shows one lane of a quantitative track as a bitmap heat map painted from the lane's
 * low-resolution bins. The painting is scaled by the parent track model's chromosome sum and peak
 * scales and uses two fixed colours, passed as the even and odd colours. GetBitmapConfig sizes the
 * bitmap layers and RenderBitmap paints them. QueueRenderBitmap makes sure the parent QuantTrack
 * is told when each render completes, along with any handler the caller supplies.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using LandaNor.Balloon;
using Qualara.Common;
using NorveRel.QuantModels;
using Garvanor.Elements.Bitmaps;
using Qualara.GUI;
using Garvanor.Tracks.Quant;

namespace Garvanor.Elements.Tracks {
    using Balloon = LandaNor.Balloon.Balloon;
    public class QuantTrackLane : BitmapTrackLane, IBalloonEnabled {

        public const int NUM_LAYERS = 4;

        /// <summary>
        /// Same hue notation as the existing note below each colour.
        /// </summary>
        public static readonly Color EVEN_COLOR = Color.FromArgb(153, 51, 0);
        //hsv 20, 100, 60
        public static readonly Color ODD_COLOR = Color.FromArgb(51, 0, 102);
        //hsv 270, 100, 40

        public const int MAX_BITMAP_HEIGHT = 6000;
        readonly QuantTrackModel trackModel;

        public IQuantLaneModel LaneModel { get; private set; }

        /// <summary>
        /// The lane is identified by its model instance.
        /// </summary>
        public override object LaneKey {
            get {
                return LaneModel;
            }
        }

        public QuantTrackLane(RectangleF rectInParent, IQuantLaneModel laneModel, QuantTrackModel trackModel, bool isGray = false)
            : base(rectInParent, isGray) {
            LaneModel = laneModel;
            this.trackModel = trackModel;
            IsGray = isGray;
            // Falls back to the lane id as text when the lane model has no name.
            Name = laneModel.Name ?? laneModel.LaneId.ToString();
        }

        /// <summary>
        /// The height is at least 320, and the scale is log2 of 6000/height but never below 2. For
        /// example, 320 gives about 4.23, while 1500 and 3000 both give 2.
        /// </summary>
        public override BitmapConfig GetBitmapConfig() {
            float high = Math.Max(320, GetInitialBitmapHeight());
            double scale = Math.Max(2, Math.Log(MAX_BITMAP_HEIGHT / high, 2));
            return new BitmapConfig(NUM_LAYERS, 15, false) { ScaleFactor = (float)scale };
        }

        protected override string GetStatusText() {
            return "Coverage: " + Name;
        }

        public override void Render(PaintEventArgs e) {
            Graphics g = e.Graphics;
            Rectangle imageRect = ScreenRect;
            PrepareAndRenderBitmap(g, imageRect);
            RenderHighlight(g, imageRect.SafeRectV());
        }

        public override bool RenderBitmap(BitmapInfo bitmap) {
            // Lowers the priority of whichever thread runs the paint.
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            QuantUtils.PaintBmp(bitmap.Bitmap, LaneModel.LowResHeatMap.Bins, LaneModel.LowResHeatMap.BinSizeNucs, (int)trackModel.MapModel.Length, trackModel.ChromosomeSumScale, trackModel.ChromosomePeakScale, EVEN_COLOR, ODD_COLOR);
            return true;
        }

        public override bool QueueRenderBitmap(int level, bool inBackground, BitmapRenderedHandler completeHandler = null) {
            // Chains the parent track's BitmapRendered first and the caller's handler second;
            // either may be absent.
            BitmapRenderedHandler completeHandlerHandler = null;
            QuantTrack parentTrack = Parent as QuantTrack;
            if (parentTrack != null) {
                completeHandlerHandler = parentTrack.BitmapRendered;
            }
            if (completeHandler != null) {
                if (completeHandlerHandler == null) {
                    completeHandlerHandler = completeHandler;
                } else {
                    completeHandlerHandler += completeHandler;
                }
            }
            return base.QueueRenderBitmap(level, inBackground, completeHandlerHandler);
        }
        /// <summary>
        /// Returns null when the lane is not inside a Track; otherwise it shows the track name as
        /// the title and the lane name as the message.
        /// </summary>
        public virtual Balloon CreateBalloon(Point mouseLocation, Balloon currentBalloon = null) {
            Track parentTrack = Parent as Track;
            return parentTrack == null ? null : BalloonExtensions.CreateMessageBalloon(mouseLocation, new MessageBalloonDto { Title = parentTrack.Name, Message = Name }, currentBalloon);
        }
    }
}
