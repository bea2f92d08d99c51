/*
 * Loads quant run track data for one track ID and returns it in a QuantRunTrackData. LoadHighRes
 * calls GetQuantRun, which runs a joined lookup of the run and its pair. For a found run,
 * GetQuantRun then runs a second query for the run's qualifiers and fetches the track style.
 * LoadHighRes also reads the min and max low-resolution tile rectangles. GetQuantRun assigns its
 * ref outputs only when a row matches, so callers start them at null and treat null as not found.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.QuantModels;
using System.Collections.Generic;

namespace NorveRel.Plate
{
    public class QuantTrackLoader : ITrackLoader
    {
        /// <summary>
        /// Only the track ID is validated; mapItem is not examined.
        /// </summary>
        public void Validate(IMapItem mapItem, TrackInfo trackInfo)
        {
            this.ValidateTrackId(trackInfo);
        }

        public ITrackData LoadHighRes(IQualaraDbConnection conn, IQualaraDbFactory connFactory,
            IMapItem mapItem, TrackInfo trackInfo, Interval nucRange = null)
        {
            var db = conn.Db;

            if (trackInfo.TrackId != null)
            {
                QuantRun quantRun = null;
                QuantRunPair quantRunPair = null;

                // Both locals stay null if no QUANT_RUN_PAIR row matches the track, and those
                // nulls go into the result unchanged.
                GetQuantRun(db, trackInfo.TrackId.Value, ref quantRun, ref quantRunPair);

                // Tiles are read whether or not a quant run was found, as separate min and max
                // rectangle sets.
                CrsDbBedGraphDao.GetLowResolutionTiles(db, trackInfo.TrackId.Value,
                    out var minLowResRectangles, out var maxLowResRectangles);

                return new QuantRunTrackData
                {
                    QuantRun = quantRun,
                    QuantRunPair = quantRunPair,
                    MinLowResRectangles = minLowResRectangles,
                    MaxLowResRectangles = maxLowResRectangles
                };
            }

            // Without a track ID no query runs, and an empty result is returned.
            return new QuantRunTrackData();
        }

        public void GetQuantRun(QualaraDb db, NumId trackId, ref QuantRun quantRun, ref QuantRunPair quantRunPair)
        {
            // Results are built in temporaries and copied to the ref parameters only at the end,
            // so the caller's values are left untouched when no row matches.
            QuantRun quantRunTmp = null;
            QuantRunPair quantRunPairTmp = null;

            // Note that this query cannot return more than one row because there 
            // can be only one quant run pair for a particular track ID.
            using (var rs = QualaraDbHelper.SelectB(db,
                "SELECT " +
                "  QUANT_RUN_ID, QUANT_PAIR_ID, ORIGINAL_MAP_NAME, " +
                "  RUN_ID, RENDER_TYPE, LOG_BASE, DISPLAY_NAME, " +
                "  DESCR_ID, DESCRIPTION, DATE_MODIFIED " +
                "FROM QUANT_RUN_PAIR " +
                "JOIN QUANT_RUN USING (QUANT_RUN_ID) " +
                "JOIN DESCRIPTION USING (DESCR_ID) " +
                "WHERE TRACK_ID = :trackId",
                "trackId", trackId))
            {
                // A missing row leaves both temporaries null, which skips the qualifier and style
                // lookups below.
                if (rs.NextRow())
                {
                    var quantRunId = rs.GetNumId("QUANT_RUN_ID");
                    var quantRunPairId = rs.GetNumId("QUANT_PAIR_ID");
                    var runId = rs.GetNumId("RUN_ID");
                    // Any render type other than ONE_VALUED, including null, maps to TWO_VALUED.
                    var renderType = rs.GetString("RENDER_TYPE") == "ONE_VALUED"
                        ? RenderType.ONE_VALUED
                        : RenderType.TWO_VALUED;
                    var logBase = rs.GetString("LOG_BASE");
                    var displayName = rs.GetString("DISPLAY_NAME");
                    var descriptionId = rs.GetNumId("DESCR_ID");
                    var description = rs.GetString("DESCRIPTION");
                    var originalMapName = rs.GetString("ORIGINAL_MAP_NAME");
                    var dateModified = rs.GetDateTime("DATE_MODIFIED");

                    quantRunTmp = new QuantRun
                    {
                        QuantRunId = quantRunId,
                        DateModified = dateModified,
                        DecrId = descriptionId,
                        Description = description,
                        DisplayName = displayName,
                        LogBase = logBase,
                        RenderType = renderType,
                        RunId = runId
                    };

                    quantRunPairTmp = new QuantRunPair
                    {
                        QuantPairId = quantRunPairId,
                        OriginalMapName = originalMapName,
                        TrackId = trackId
                    };
                }
            }

            // Qualifiers and the track style are loaded only for a found run, using a second query
            // keyed by its QUANT_RUN_ID.
            if (quantRunTmp != null)
            {
                var qualifiers = new Dictionary<string, string>();
                using (var rs = QualaraDbHelper.SelectB(db,
                           "SELECT QUAL_NAME, QUAL_VALUE " +
                           "FROM QUANT_RUN_QUALIFIER " +
                           "WHERE QUANT_RUN_ID = :quantRunId",
                           "quantRunId", quantRunTmp.QuantRunId))
                {
                    foreach (QualaraResultSet rsRow in rs)
                    {
                        var qualName = rsRow.GetString("QUAL_NAME");
                        var qualValue = rsRow.GetString("QUAL_VALUE");
                        // Dictionary.Add throws on a repeated key, so each QUAL_NAME must be
                        // unique within a run for this loop to finish.
                        qualifiers.Add(qualName, qualValue);
                    }
                }

                // A found run always gets a qualifier dictionary, which is empty when the run has
                // no qualifier rows.
                quantRunTmp.Qualifiers = qualifiers;

                // The style is looked up by track ID, not by run ID.
                quantRunTmp.TrackStyle = MapDb.GetTrackStyle(db, trackId);
                quantRun = quantRunTmp;
            }

            // quantRunPairTmp is set in the same branch as quantRunTmp, so both outputs are
            // assigned together or neither is.
            if (quantRunPairTmp != null)
                quantRunPair = quantRunPairTmp;
        }
    }
}
