using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.CommonModels;
using NorveRel.Qtl;
using NorveRel.QtlModels;
using log4net;

namespace NorveRel.Plate
{
    /// <summary>
    /// A qualified <see cref="ITrackLoader"/> class for lower-resolution bp maps, possibly scaffold or chromosome maps.
    /// All info sourced from a GMwebLite SQlite database, not requiring a MySQL-based GMwebDb. 
    /// </summary>
    public class ScaffoldBpTrackLoader : ITrackLoader
    {
        public void Validate(IMapItem mapItem, TrackInfo trackInfo)
        {
            this.ValidateTrackId(trackInfo);
        }

        /// <param name="conn">The DB connection</param>
        /// <param name="connFactory">This parameter is superflous and currently unused</param>
        /// <param name="mapItem">This parameter is unused</param>
        /// <param name="trackInfo">Contains the ID of the scaffold track to load</param>
        /// <param name="nucRange">This parameter is ignored</param>
        public ITrackData LoadHighRes(IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem,
            TrackInfo trackInfo, Interval nucRange = null)
        {
            // TrackId.Value is read without a check here; Validate is expected to have run first
            // and rejected a missing track ID.
            var scaff2Bp = AnnotDb.GetMappedBpScaffolds(conn.Db, trackInfo.TrackId.Value);
            // Sorted by left end so the returned mappings are in positional order, whatever order
            // the database returned them in.
            scaff2Bp.Sort(ScaffoldBpMapping.CompareByLeft);
            return new ScaffoldBpTrackData {ScaffoldMappings = scaff2Bp};
        }
    }

    /// <summary>
    /// A qualified <see cref="ITrackLoader"/> class for scaffold maps. All info sourced from a GMwebLite SQlite 
    /// database, not requiring a MySQL-based GMwebDb. 
    /// </summary>
    public class ScaffoldTrackLoader : ITrackLoader
    {
        public void Validate(IMapItem mapItem, TrackInfo trackInfo)
        {
            this.ValidateTrackId(trackInfo);
        }

        public ITrackData LoadHighRes(
            IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem,
            TrackInfo trackInfo, Interval nucRange = null)
        {
            // The list is created empty before the fill call, because FillScaffoldTrackModel adds
            // into the list it is given rather than returning one.
            var xTrack = new ScaffoldTrackData
            {
                Scaffolds = new List<ScaffoldMapping>(),
            };
            MarkerDb.FillScaffoldTrackModel(conn.Db, trackInfo.TrackId, xTrack.Scaffolds);
            return xTrack;
        }
    }

    public class QtlTrackLoader : ITrackLoader
    {
        public void Validate(IMapItem mapItem, TrackInfo trackInfo)
        {
            this.ValidateTrackId(trackInfo);
            if (mapItem == null)
                throw new ArgumentNullException(nameof(mapItem));
            // Both ends are required because LoadHighRes reads Start.Value and End.Value, which
            // would throw on a missing value.
            if (!mapItem.Start.HasValue || !mapItem.End.HasValue)
                throw new ArgumentException("Both map start and map end must be valid", nameof(mapItem));
        }

        /// <summary>
        /// Relies on Validate having run: mapItem must be non-null with Start and End set, and
        /// TrackId must have a value.
        /// </summary>
        public ITrackData LoadHighRes(IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem,
            TrackInfo trackInfo, Interval nucRange = null)
        {
            var qtlMap = new QtlMapModel
            {
                Start = mapItem.Start.Value,
                End = mapItem.End.Value,
                MapId = mapItem.MapId,
                MapSetId = mapItem.MapSetId,
                MapName = mapItem.MapName,
                OrderNo = trackInfo.OrderNo,
                TrackId = trackInfo.TrackId.Value,
                DistanceUnit = mapItem.DistanceUnit,
            };

            // The model is filled in place, so map bounds, IDs and track ID must all be set before
            // this call.
            QtlDb.LoadQtlMapMappings(conn.Db, qtlMap);
            return new QtlTrackData
            {
                QtlMapModel = qtlMap,
            };
        }
    }
}
