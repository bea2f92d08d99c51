/*
 * Two-step quant data source. GetTiles returns tiles for a nucleotide range as an opaque object,
 * and CreateRenderArgs takes that object back, together with the visible range, to build render
 * arguments.
 */
using Qualara.Common;
using Garvanor.Elements.Tiles;
using Garvanor.Tracks;
using Garvanor.Tracks.Quant;

namespace Garvanor.Controls.Collapse.DetailView
{
    public interface IQuantDataProvider
    {
        object GetTiles(QuantTrackModel trackModel, Interval tileNucRange);

        HighResRenderArgs CreateRenderArgs(QuantTrackModel trackModel, IQuantLaneModel laneModel, object tiles, Interval tileNucRange, Interval visibleNucRange);
    }
}
