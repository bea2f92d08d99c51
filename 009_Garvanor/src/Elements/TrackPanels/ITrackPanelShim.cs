/*
 * Invalidation target for track panels, with both a plain Invalidate and an InvalidateOnPulse
 * variant.
 */
using System.Drawing;

namespace Garvanor.Elements.TrackPanels
{
    public interface ITrackPanelShim
    {
        void Invalidate(Rectangle dirtRect);
        void InvalidateOnPulse(Rectangle rectangle);
    }
}
