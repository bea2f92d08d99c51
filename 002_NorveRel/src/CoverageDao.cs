/*
 * Builds the read coverage of one map region for one experiment from the database. Alignments come
 * from read_alignment joined to experiment_read on experiment_read_id and filtered by map and
 * experiment; the map's start and end coordinates come from mk_map. A Coverage is returned only
 * when at least one read was found.
 */
#region using


using Qualara.Common;
using Qualara.Db;

#endregion

namespace NorveRel
{
    public class CoverageDao
    {
        public static Coverage LoadCoverage(QualaraDb db, int mapId, int expId)
        {
            const string qryCoverage =
                @"select map_start_pos, align_start_pos, align_end_pos, is_complemented
                from read_alignment ra, experiment_read er
                where ra.experiment_read_id=er.experiment_read_id and map_id=:mapId and experiment_id=:expId";

            const string qryMapStartCoord =
                @"select start_pos, end_pos from mk_map where map_id=:mapId";

            // A null database yields null rather than an exception, the same result as a map with
            // no reads, so callers cannot tell the two apart.
            if (db == null)
            {
                return null;
            }

            var coverage = new Coverage(mapId);

            using (var rs = QualaraDbHelper.SelectB(db, qryCoverage, 
                "mapId", mapId, "expId", expId))
            {
                while (rs.NextRow())
                {
                    var read = new ReadAlignment
                    {
                        MapStartPos = rs.GetInt32("map_start_pos"),
                        AlignStartPos = rs.GetInt32("align_start_pos"),
                        AlignEndPos = rs.GetInt32("align_end_pos"),
                        IsComplemented = rs.GetBoolean("is_complemented")
                    };

                    coverage.Add(read);
                }
            }

            using (var rs = QualaraDbHelper.SelectB(db, qryMapStartCoord, "mapId", mapId))
            {
                // If mk_map has several rows for mapId the last one read wins; if it has none, the
                // coordinates keep Coverage's defaults.
                while (rs.NextRow())
                {
                    coverage.MapStartCoord = rs.GetInt32("start_pos");
                    coverage.MapEndCoord = rs.GetInt32("end_pos");
                }
            }

            // The map query above runs even when no reads were added, and its result is then
            // discarded by returning null.
            return coverage.ReadCount > 0 ? coverage : null;
        }
    }
}
