/*
 * Converts screen coordinates to nucleotides. It reports inversion and scale, and takes content
 * size updates and full invalidation.
 */
namespace Garvanor.Elements.Tracks
{
    public interface INucCoordTransformer
    {
        int FromScreenToNuc(int screenCoord);
        bool IsInverted { get; }

        float GetScale();

        void UpdateContentSize(int newSize);

        void InvalidateAll();
    }
}
