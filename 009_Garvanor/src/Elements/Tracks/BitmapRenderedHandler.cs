/*
 * Callback that carries a bitmap level and whether the rendering was in the background.
 */
namespace Garvanor.Elements.Tracks
{
    public delegate void BitmapRenderedHandler(int bitmapLevel, bool inBackground);
}
