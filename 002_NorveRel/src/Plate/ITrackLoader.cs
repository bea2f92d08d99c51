/*
 * Contract for checking a track against a map item and loading its high-resolution data,
 * optionally limited to a nucleotide range.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.CommonModels;

namespace NorveRel.Plate
{
    public interface ITrackLoader
    {
        void Validate(IMapItem mapItem, TrackInfo trackInfo);
        ITrackData LoadHighRes(IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem, TrackInfo trackInfo, Interval nucRange = null);
    }
}
