/*
 * Loads a track's cytoband bands into a CytobandTrackData. Validation only checks the track id
 * through TrackLoaderExtensions. Loading reads the bands through MarkerDb and, on maps whose
 * distance unit parses to bp, moves each band's start down by one.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.CommonModels;
using System.Collections.Generic;

namespace NorveRel.Plate {
    public class CytobandTrackLoader : ITrackLoader {

        #region ITrackLoader Members


        public void Validate(IMapItem mapItem, TrackInfo trackInfo) {
            TrackLoaderExtensions.ValidateTrackId(this, trackInfo);
        }

        #endregion

        #region ITrackLoader Members


        public ITrackData LoadHighRes(IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem, TrackInfo trackInfo,
                Interval nucRange = null) {
            var models = new List<Cytoband>();
            // Without a TrackId nothing is read and an empty CytobandTrackData is returned rather
            // than null. nucRange is not read by this loader.
            if (trackInfo.TrackId.HasValue) {
                MarkerDb.FillCytobandTrackModel(conn.Db, trackInfo.TrackId.Value, models);
                // bp maps are 0-based once loaded, as the marker track's intervals are
                if (Maps.DistanceUnitFromDbString(mapItem?.DistanceUnit) == Maps.DistanceUnitTypes.BP_DU)
                    models.ForEach(band => band.MoveTo(band.Start - 1));
            }
            return new CytobandTrackData(models);
        }

        #endregion
    }
}
