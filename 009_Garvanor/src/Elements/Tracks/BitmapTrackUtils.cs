/*
 * Builds and draws the bitmap stacks of bitmap lanes. CreateBitmapStack turns the lane's
 * BitmapConfig into a DelegateBitmapStack that calls back into the lane's RenderBitmap.
 * PrepareAndRenderBitmap chooses a stack level for the target height, draws whatever is ready and
 * queues rendering for whatever is not.
 */
using Qualara.Exceptions;
using LandaNor.EngineLib;
using Garvanor.Elements.Bitmaps;
using System;
using System.Drawing;
using System.Linq;

namespace Garvanor.Elements.Tracks
{
    static class BitmapTrackUtils
    {
        public const int DEFAULT_BITMAP_HEIGHT = 800;
        public const int MAX_BITMAP_HEIGHT = 6000;
        public const int DEFAULT_LAYERS = 6;

        /// <summary>
        /// Uses the MapStage's default plate height when the element is drawn on one, otherwise
        /// 800.
        /// </summary>
        public static int GetInitialBitmapHeight(BaseElement element)
        {
            var stage = element.DrawingControl as Controls.MapStage;
            if (stage != null)
            {
                return stage.GetDefaultPlateHeight();
            }
            return DEFAULT_BITMAP_HEIGHT;
        }

        public static bool PrepareAndRenderBitmap(Graphics gr, Rectangle sr, IBitmapLane lane)
        { 
            BitmapStack stack = lane.BitmapStack;

            var level = stack.GetLevelForBitmap(sr.Height);

            // A level of -1 means no layer fits this height, so false tells the caller nothing was
            // drawn.
            if (level == -1)
            {
                return false;
            }

            BitmapInfo info = stack.GetBitmapAt(level);

            if (info == null)
            {
                return false;
            }
            
            if (info.IsReady)
            {
                gr.DrawImage(info.Bitmap, sr);
            }
            else
            {
                BitmapInfo readyRender = stack.GetReadyBitmapAt(level);

                if (readyRender != null)
                {
                    gr.DrawImage(readyRender.Bitmap, sr);
                }
                else
                {
                    // Shrinks the rectangle by 2 pixels on the left and right before filling the
                    // placeholder.
                    sr.Inflate(-2, 0);
                    gr.FillConstructionRectangle(sr);
                }

                // Renders the needed level in the foreground, then queues the next level in the
                // background.
                lane.QueueRenderBitmap(info.Level, false);
                lane.QueueRenderBitmap(info.Level + 1, true);
            }

            return true;
        }

        public static BitmapConfig CreateBitmapConfig(IBitmapLane lane, int defaultWidth, int numLayers = DEFAULT_LAYERS)
        {
            var element = lane as BaseElement;

            if (element == null)
            {
                throw new QualaraException("Lane is not a BaseElement");
            }

            int bitmapHeight = GetInitialBitmapHeight(element);
            int layers = 1;
            // Height doubles per added layer; from 800 it goes 1600, 3200, 6400, stopping at 4
            // layers once it reaches 6000.
            for (; bitmapHeight < MAX_BITMAP_HEIGHT && layers < numLayers; ++layers, bitmapHeight *= 2) { }
            
            return new BitmapConfig(layers, Math.Max(defaultWidth, (int)element.Width));
        }

        public static BitmapStack CreateBitmapStack(IBitmapLane lane)
        {
            BitmapConfig config = lane.GetBitmapConfig();
            // A null configured height falls back to the initial height from
            // GetInitialBitmapHeight.
            int bitmapHeight = config.BitmapHeight == null ? GetInitialBitmapHeight((BaseElement)lane) : config.BitmapHeight.Value;
            return new DelegateBitmapStack(config.NumLayers, config.BitmapWidth, bitmapHeight, config.ScaleFactor, lane.RenderBitmap); 
        }
    }
}
