/*
 * Placement of a track label at the top, center or bottom, or None.
 */
namespace Garvanor.Elements.TrackPanels
{
    public enum TrackLabelPlacementStyle
    {
        None,
        Top,
        Center,
        Bottom
    }
}
