/*
 * Bitmap lane that can discard its bitmap and report whether it is painted.
 */
namespace Garvanor.Elements.Tracks
{
    public interface IRepaintableBitmapLane : IBitmapLane
    {
        void DiscardBitmap();
        bool IsPainted { get; }
    }
}
