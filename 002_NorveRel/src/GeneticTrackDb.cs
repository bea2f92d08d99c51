/*
 * Inserts one row into the track table and returns its generated id.
 */
using System.Data.Common;
using EvvoLia;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Qualifier;

namespace NorveRel
{
    public class GeneticTrackDb
    {
        public const string NoValue = "<--No value-->";

        public static NumId InsertTrack(QualaraDb db,  NumId mapId,
            TrackInfo trackInfo, string description, string method = null)
        {
            // track_id comes from id_seq.nextval and is read back through the bigint out parameter
            // trackId.
            const string sql = @"insert into track (track_id, map_id, track_type, order_no, track_name, description, is_shown_first, method) values (id_seq.nextval, :mapId, :trackType, :orderNo, :trackName, :description, :isShownFirst, :method)returning track_id into :trackId<bigint,out>";
            // Bound values other than description and method come from trackInfo; the returned
            // value is wrapped in a NumId.
            return new NumId(QualaraDbHelper.InsertReturningB(db, sql, "trackId", 
                new object[]{"mapId", trackInfo.MapId, "trackType", trackInfo.TrackType, "orderNo", trackInfo.OrderNo, "trackName", trackInfo.Name, "description", description, "isShownFirst", trackInfo.IsShownFirst, "method", method}));
        }
    }
}
