/*
 * Lists the resolution states a quant render can be in, including tile readiness.
 */
namespace Garvanor.Tracks.Bed
{
    public enum QuantRenderResolutionOptions
    {
        LowResolution = 1,
        HighResTileNotReady = 2,
        HighResTileReady = 3,
        MiddleResTilePresent = 4,
        MiddleResTilePresentNeedHighRes = 5
    }
}
