/*
 * Lane drawn from stacked bitmaps. It supplies its BitmapConfig, renders a BitmapInfo directly, or
 * queues a level with an optional completion callback.
 */
using Garvanor.Elements.Bitmaps;

namespace Garvanor.Elements.Tracks
{
    public interface IBitmapLane
    {
        BitmapConfig GetBitmapConfig();
        bool RenderBitmap(BitmapInfo bmp);
        bool QueueRenderBitmap(int level, bool inBackground, BitmapRenderedHandler completeHandler = null);

        BitmapStack BitmapStack { get; }
    }
}
