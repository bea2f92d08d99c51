/*
 * Track panel orientation: Left or Top.
 */
namespace Garvanor.Elements.TrackPanels
{
    public enum TrackPanelStyle
    {
        Left,
        Top
    }
}
