/*
 * Manages the MARKER_TRACK table, which stores compressed marker track packs, one row per pack,
 * each row tagged with its map set and the range of track ids it covers. It creates the table with
 * MySQL or Oracle syntax, and it can add the MAPPING_ID_MAX column later to a table that lacks it.
 * All three queries pick their columns the same way: when MAPPING_ID_MAX is missing they select a
 * constant 0 under that name, so ReadTrackData can read every result by column name. A static flag
 * records a positive column check, which CreateMappingIdMaxColumn also sets. The insert method
 * works out the min and max track ids of a pack, and the track-id overload of
 * GetCompressedTrackData filters on that range.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Qualara.Db;
using NorveRel.CompressedDataBlock;

namespace NorveRel.Marker {
    /// <summary>
    /// DAO for the marker compressed track table.
    /// </summary>
    public static class CrsDbMarkerCompressed {
        /// <summary>
        /// Table name of the marker compressed track table
        /// </summary>
        public const string DB_MARKER_TRACK_TABLE = "MARKER_TRACK";

        /// <summary>
        /// Column name of the mapping id max column
        /// </summary>
        public const string DB_MAPPING_ID_MAX_COLUMN = "MAPPING_ID_MAX";

        /// <summary>
        /// Set to true by MappingIdMaxColumnExist or CreateMappingIdMaxColumn and never reset, so
        /// once set, later checks skip the database query. A false result is not cached, so it is
        /// checked again on each call.
        /// </summary>
        private static bool mappingIdMaxColumnExist;

        #region comments

        /// <summary>
        /// These texts are embedded in both the MySQL and Oracle DDL inside single quotes, so none
        /// of them may contain a single quote.
        /// </summary>
        private const string tableComment = "Stores compressed marker mapping data for marker tracks.";
        private const string markerTrackIdComment = "Auto generated id for each record";
        private const string columnMapSetIdComment = "Map set id, reference from table MAP_SET";
        private const string columnTrackMinIdComment = "Min track id for tracks encoded in blob";
        private const string columnTrackMaxIdComment = "Max track id for tracks encoded in blob";
        private const string columnTrackNameComment =
            "Marker track name, reference from table TRACK. This must be set if the entry is for multiple tracks (a bunch" +
            " of small marker tracks with the same name for the same map_set_id)";
        private const string columnTrackDataComment = "Compressed binary marker mappings data for the whole track (or multiple small tracks)";
        private const string columnMappingCountComment = "Number of mappings compressed in the data block";
        private const string columnMappingIdMaxComment = "Maximum value of mapping_id among records mappings";

        #endregion

        /// <summary>
        /// Whether table exist in the database
        /// </summary>
        /// <param name="db">Crs database object</param>
        /// <returns>Whether the table exist</returns>
        public static bool TableExist(QualaraDb db) {
            // Wraps the one table name in an array for the helper's multi-table check.
            return QualaraDbHelper.TablesExist(db, new[] { DB_MARKER_TRACK_TABLE });
        }

        /// <summary>
        /// Create the marker compressed track table if it does not exist already
        /// </summary>
        /// <param name="db">Crs database object</param>
        public static bool CreateTable(QualaraDb db) {
            // Makes the call idempotent: an existing table, whatever its columns, counts as
            // success and nothing is run.
            if (TableExist(db)) {
                return true;
            }
            List<string> cmds = new List<string>();
            // Providers other than MySQL and Oracle add no commands, so the loop below runs
            // nothing, the cache is still flushed and true is returned.
            switch (db.DbProvider) {
                case QualaraDbProvider.MySQL:
                    // MySQL fills MARKER_TRACK_ID through AUTO_INCREMENT, which lets
                    // InsertMarkerTrack leave that column out.
                    cmds.Add(@"
CREATE TABLE `MARKER_TRACK` (
  MARKER_TRACK_ID BIGINT NOT NULL AUTO_INCREMENT COMMENT '" + markerTrackIdComment + @"',
  MAP_SET_ID BIGINT NOT NULL COMMENT '" + columnMapSetIdComment + @"',
  TRACK_MIN_ID BIGINT NOT NULL COMMENT '" + columnTrackMinIdComment + @"',
  TRACK_MAX_ID BIGINT NOT NULL COMMENT '" + columnTrackMaxIdComment + @"',
  TRACK_NAME VARCHAR(50) COLLATE utf8_bin NULL COMMENT '" + columnTrackNameComment + @"',
  TRACK_DATA LONGBLOB NULL COMMENT '" + columnTrackDataComment + @"',
  MAPPING_COUNT INT NOT NULL DEFAULT 0 COMMENT '" + columnMappingCountComment + @"',
  MAPPING_ID_MAX BIGINT NOT NULL DEFAULT 0 COMMENT '" + columnMappingIdMaxComment + @"',
  CONSTRAINT MARKER_TRACK_PK PRIMARY KEY (MARKER_TRACK_ID),
  CONSTRAINT MARKER_TRACK_MAP_SET_ID_FK FOREIGN KEY (MAP_SET_ID) REFERENCES MAP_SET (MAP_SET_ID) on delete cascade
)
Engine = InnoDB,
COMMENT = '" + tableComment + "';"
);
                    break;
                // In the Oracle form, the column comments go in separate COMMENT ON statements,
                // and the id is filled by a trigger rather than an identity clause.
                case QualaraDbProvider.Oracle:
                    cmds.Add(@"
CREATE TABLE MARKER_TRACK (
  MARKER_TRACK_ID NUMBER(20) NOT NULL,
  MAP_SET_ID NUMBER(20) NOT NULL,
  TRACK_MIN_ID NUMBER(20) NOT NULL,
  TRACK_MAX_ID NUMBER(20) NOT NULL,
  TRACK_NAME VARCHAR2(50 BYTE) NULL,
  TRACK_DATA BLOB NULL,
  MAPPING_COUNT NUMBER(10) DEFAULT 0,
  MAPPING_ID_MAX NUMBER(20) DEFAULT 0,
  CONSTRAINT MARKER_TRACK_PK PRIMARY KEY (MARKER_TRACK_ID),
  CONSTRAINT MARKER_TRACK_MAP_SET_ID_FK FOREIGN KEY (MAP_SET_ID) REFERENCES MAP_SET (MAP_SET_ID) on delete cascade)");
                    cmds.Add($"COMMENT ON TABLE MARKER_TRACK IS '{tableComment}'");
                    cmds.Add($"COMMENT ON COLUMN MARKER_TRACK.MARKER_TRACK_ID IS '{markerTrackIdComment}'");
                    cmds.Add($"COMMENT ON COLUMN MARKER_TRACK.MAP_SET_ID IS '{columnMapSetIdComment}'");
                    cmds.Add($"COMMENT ON COLUMN MARKER_TRACK.TRACK_MIN_ID IS '{columnTrackMinIdComment}'");
                    cmds.Add($"COMMENT ON COLUMN MARKER_TRACK.TRACK_MAX_ID IS '{columnTrackMaxIdComment}'");
                    cmds.Add($"COMMENT ON COLUMN MARKER_TRACK.TRACK_NAME IS '{columnTrackNameComment}'");
                    cmds.Add($"COMMENT ON COLUMN MARKER_TRACK.TRACK_DATA IS '{columnTrackDataComment}'");
                    cmds.Add($"COMMENT ON COLUMN MARKER_TRACK.MAPPING_COUNT IS '{columnMappingCountComment}'");
                    cmds.Add($"COMMENT ON COLUMN MARKER_TRACK.MAPPING_ID_MAX IS '{columnMappingIdMaxComment}'");
                    // Gives each inserted row its MARKER_TRACK_ID from ID_SEQ, so the Oracle
                    // insert can leave the id out just as the MySQL one does.
                    cmds.Add(@"CREATE OR REPLACE TRIGGER MARKER_TRACK_INSERT_TRG
  BEFORE INSERT
  ON MARKER_TRACK
  FOR EACH ROW
  BEGIN
     SELECT ID_SEQ.NEXTVAL INTO :NEW.MARKER_TRACK_ID FROM DUAL;
  END;");
                    break;
            }
            foreach (string cmd in cmds) {
                // Commands run one by one in list order; the trigger can only be created after the
                // CREATE TABLE statement has run.
                db.DmlB(cmd);
            }
            // The command text cache is flushed only on the path that creates the table; the early
            // return and CreateMappingIdMaxColumn skip it.
            db.CommandTextCache.FlushAll();
            return true;
        }

        /// <summary>
        /// Whether the MAPPING_ID_MAX column exist in the marker track table
        /// </summary>
        /// <param name="db">Crs database object</param>
        /// <returns>Whether it exist</returns>
        public static bool MappingIdMaxColumnExist(QualaraDb db) {
            // Only a positive result short-circuits here; see the field.
            if (mappingIdMaxColumnExist) {
                return true;
            }
            if (QualaraDbHelper.ColumnsExist(db, DB_MARKER_TRACK_TABLE, new[] { DB_MAPPING_ID_MAX_COLUMN })) {
                mappingIdMaxColumnExist = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Create table for MAPPING_ID_MAX column
        /// </summary>
        /// <param name="db">Crs database object</param>
        public static void CreateMappingIdMaxColumn(QualaraDb db) {
            // Does not check for the column itself, so callers should first get false from
            // MappingIdMaxColumnExist. Like the table DDL, the existing rows get 0 as the default.
            List<string> cmds = new List<string>();
            switch (db.DbProvider) {
                case QualaraDbProvider.MySQL:
                    cmds.Add("ALTER TABLE MARKER_TRACK ADD COLUMN MAPPING_ID_MAX BIGINT NOT NULL DEFAULT 0 COMMENT '" + columnMappingIdMaxComment + "'");
                    break;
                case QualaraDbProvider.Oracle:
                    // Oracle needs the column comment as a separate statement; in MySQL it is
                    // inline.
                    cmds.Add("ALTER TABLE MARKER_TRACK ADD MAPPING_ID_MAX NUMBER(20) DEFAULT 0");
                    cmds.Add($"COMMENT on column MARKER_TRACK.MAPPING_ID_MAX is '{columnMappingIdMaxComment}'");
                    break;
            }
            foreach (string cmd in cmds) {
                db.DmlB(cmd);
            }
            // Marks the column as present, so later selects read the real column instead of the
            // constant 0.
            mappingIdMaxColumnExist = true;
        }

        /// <summary>
        /// Returns the compressed blocks data from the table
        /// </summary>
        /// <param name="db">Crs database object</param>
        /// <param name="mapSetId">Map set id</param>
        /// <param name="trackName">Track name</param>
        /// <param name="excludePackIds">List of CompressedDataBlocksPack::Id to be excluded</param>
        /// <returns>List of CompressedDataBlocksPack</returns>
        public static IList<CompressedDataBlocksPack>
            GetCompressedTrackData(QualaraDb db, NumId mapSetId, string trackName = null,
                IList<NumId> excludePackIds = null) {
            var data = new List<CompressedDataBlocksPack>();
            // TRACK_DATA comes first and holds the full compressed blob;
            // GetCompressedTrackMetaData replaces it with NULL.
            string selectColumns = "TRACK_DATA, MARKER_TRACK_ID, MAP_SET_ID, TRACK_NAME, TRACK_MIN_ID, TRACK_MAX_ID";
            if (MappingIdMaxColumnExist(db)) {
                selectColumns += ", MAPPING_ID_MAX";
            } else {
                // The alias keeps the result shape the same as when the column exists, so
                // ReadTrackData's read by name works and MaxMappingId comes back as 0 for old
                // tables.
                selectColumns += ", 0 MAPPING_ID_MAX";
            }
            string cmd =
                $"select {selectColumns} " +
                "from MARKER_TRACK where MAP_SET_ID = :mapSetId";
            // A null or empty name leaves the filter out, which returns every pack of the map set.
            if (!string.IsNullOrEmpty(trackName)) {
                cmd += " and TRACK_NAME = :trackName";
            }
            // The exclusion clause is appended only for a non-empty list; an empty list would give
            // an empty NOT IN list.
            if (excludePackIds != null && excludePackIds.Count > 0) {
                cmd += " and MARKER_TRACK_ID not in (:excludePackIds<list(numid)>)";
            }
            // All three parameter names are passed whether or not the SQL text uses them.
            using (QualaraResultSet rs = db.SelectB(cmd, "mapSetId", mapSetId, "trackName", trackName, "excludePackIds", excludePackIds)) {
                // Each row becomes one pack, in the order the database returns them; no ORDER BY
                // is given.
                while (rs.NextResult()) {
                    data.Add(ReadTrackData(rs));
                }
            }
            return data;
        }

        /// <summary>
        /// Returns the compressed blocks data from the table
        /// </summary>
        /// <param name="db">Crs database object</param>
        /// <param name="mapSetId">Map set id</param>
        /// <param name="trackName">Track name</param>
        /// <param name="excludePackIds">List of CompressedDataBlocksPack::Id to be excluded</param>
        /// <param name="trackId">Track id inside the track range</param>
        /// <returns>List of CompressedDataBlocksPack</returns>
        public static IList<CompressedDataBlocksPack>
            GetCompressedTrackData(QualaraDb db, NumId mapSetId, NumId trackId, string trackName = null,
                IList<NumId> excludePackIds = null) {
            var data = new List<CompressedDataBlocksPack>();
            string selectColumns = "TRACK_DATA, MARKER_TRACK_ID, MAP_SET_ID, TRACK_NAME, TRACK_MIN_ID, TRACK_MAX_ID";
            if (MappingIdMaxColumnExist(db)) {
                selectColumns += ", MAPPING_ID_MAX";
            } else {
                selectColumns += ", 0 MAPPING_ID_MAX";
            }
            string cmd =
                $"select {selectColumns}\r\n" +
                "from MARKER_TRACK where MAP_SET_ID = :mapSetId and TRACK_MIN_ID <= :trackId and :trackId <= TRACK_MAX_ID";
            if (!string.IsNullOrEmpty(trackName)) {
                cmd += " and TRACK_NAME = :trackName";
            }
            if (excludePackIds != null && excludePackIds.Count > 0) {
                cmd += " and MARKER_TRACK_ID not in (:excludePackIds<list(numid)>)";
            }
            using (QualaraResultSet rs = db.SelectB(cmd, "mapSetId", mapSetId, "trackId", trackId, "trackName", trackName, "excludePackIds", excludePackIds)) {
                while (rs.NextResult()) {
                    data.Add(ReadTrackData(rs));
                }
            }
            return data;
        }

        /// <summary>
        /// Returns the compressed blocks data from the table, but excludes the track data
        /// </summary>
        /// <param name="db">Crs database object</param>
        /// <param name="mapSetId">Map set id</param>
        /// <param name="trackName">Track name</param>
        /// <returns>List of CompressedDataBlocksPack</returns>
        public static IList<CompressedDataBlocksPack> GetCompressedTrackMetaData(QualaraDb db, NumId mapSetId, string trackName = null) {
            var data = new List<CompressedDataBlocksPack>();
            // Selects NULL in place of the blob, so the metadata comes back without the compressed
            // data being transferred; the column name stays so the shared reader still finds it.
            string selectColumns = "NULL TRACK_DATA, MARKER_TRACK_ID, MAP_SET_ID, TRACK_NAME, TRACK_MIN_ID, TRACK_MAX_ID";
            if (MappingIdMaxColumnExist(db)) {
                selectColumns += ", MAPPING_ID_MAX";
            } else {
                selectColumns += ", 0 MAPPING_ID_MAX";
            }
            string cmd =
                $"select {selectColumns} " +
                "from MARKER_TRACK where MAP_SET_ID = :mapSetId";
            if (!string.IsNullOrEmpty(trackName)) {
                cmd += " and TRACK_NAME = :trackName";
            }
            // Unlike the other queries, this one has no exclusion list.
            using (QualaraResultSet rs = db.SelectB(cmd, "mapSetId", mapSetId, "trackName", trackName)) {
                while (rs.NextResult()) {
                    data.Add(ReadTrackData(rs));
                }
            }
            return data;
        }

        /// <summary>
        /// Inserts the given compressed track data into the database
        /// </summary>
        /// <param name="db">Crs database object</param>
        /// <param name="mapSetId">Map set id</param>
        /// <param name="trackName">Track name</param>
        /// <param name="trackData">Track data</param>
        /// <param name="mappingCount">Number of mappings</param>
        /// <param name="maxMappingId">Maximum entry mapping id in the database</param>
        public static void InsertMarkerTrack(QualaraDb db, NumId mapSetId, string trackName, DataBlocksPack trackData,
            int mappingCount, NumId maxMappingId) {
            // A track name is required here, although the table allows a null TRACK_NAME.
            if (string.IsNullOrEmpty(trackName)) {
                throw new ArgumentException("Track name is invalid");
            }
            if (trackData == null) {
                throw new ArgumentNullException(nameof(trackData));
            }
            // min/max track ids
            NumId minTrackId = new NumId(Int64.MaxValue);
            NumId maxTrackId = new NumId(Int64.MinValue);
            foreach (DataBlocksPack.BlockInfo bi in trackData.GetBlocksInfo()) {
                if (bi.TrackId < minTrackId) {
                    minTrackId = bi.TrackId;
                }
                if (bi.TrackId > maxTrackId) {
                    maxTrackId = bi.TrackId;
                }
            }

            // Only the compressed bytes are stored; the min and max values computed above go into
            // their own columns.
            CompressedDataBlocksPack cbp = CompressedDataBlocksPack.CreateFromDataBlocksPack(trackData);
            // Names MAPPING_ID_MAX outright, so the column must already exist. On an older table,
            // CreateMappingIdMaxColumn has to run first. MARKER_TRACK_ID is left out and filled by
            // the database.
            db.DmlB(
                "INSERT INTO MARKER_TRACK(MAP_SET_ID, TRACK_MIN_ID, TRACK_MAX_ID, TRACK_NAME, TRACK_DATA, MAPPING_COUNT, MAPPING_ID_MAX)\r\n" +
                "  VALUES (:mapSetId, :minTrackId, :maxTrackId, :trackName, :trackData, :mappingCount, :maxMappingId)", "mapSetId", mapSetId,
                "minTrackId", minTrackId, "maxTrackId", maxTrackId, "trackName", trackName, "trackData",
                cbp.CompressedBytes, "mappingCount", mappingCount, "maxMappingId", maxMappingId);
        }

        /// <summary>
        /// Deletes marker track table for the given map_set
        /// </summary>
        /// <param name="db">Crs database object</param>
        /// <param name="mapSetId">Map set id</param>
        /// <param name="trackName">Track name</param>
        /// <returns>Number of rows deleted</returns>
        public static int DeleteMarkerTracks(QualaraDb db, NumId mapSetId, string trackName = null) {
            // Without a track name, this deletes every pack of the map set.
            string cmd = "MAP_SET_ID = :mapSetId";
            if (!string.IsNullOrEmpty(trackName)) {
                cmd += " AND TRACK_NAME = :trackName";
            }
            // Returns the value of DmlB, documented above as the number of rows deleted.
            return db.DmlB($"DELETE FROM MARKER_TRACK WHERE {cmd}", "mapSetId", mapSetId,
                "trackName", trackName);
        }

        #region Private Methods

        /// <summary>
        /// Reads columns by name, so it relies on each query selecting all seven names, the
        /// constant aliases included.
        /// </summary>
        private static CompressedDataBlocksPack ReadTrackData(QualaraResultSet rs) {
            CompressedDataBlocksPack cbp = new CompressedDataBlocksPack();
            cbp.Id = rs.GetNumId("MARKER_TRACK_ID");
            cbp.MapSetId = rs.GetNumId("MAP_SET_ID");
            cbp.TrackName = rs.GetString("TRACK_NAME");
            cbp.TrackMinId = rs.GetNumId("TRACK_MIN_ID");
            cbp.TrackMaxId = rs.GetNumId("TRACK_MAX_ID");
            cbp.CompressedBytes = rs.GetBytes("TRACK_DATA");
            // Reads the real column or the constant 0 alias, whichever the query selected.
            cbp.MaxMappingId =
                rs.GetNumId(DB_MAPPING_ID_MAX_COLUMN);
            return cbp;
        }

        #endregion
    }
}
