/*
 * Stores one compressed ortholog count blob per annotation track in TRACK_ORTHOLOG, reads it back
 * and creates the table on demand. Each operation first calls TableExist. Its static flag turns
 * true once the table is found or created, and from then on the catalog check is skipped for the
 * rest of the process, for every database handle.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Annot
{
    /// <summary>
    /// Provides loading and storing of pre-calculated annotation track orthologs
    /// </summary>
    public static class QualaraDbAnnotTrackOrthologs
    {
        public const string DB_TRACK_ORTH_TABLE = "TRACK_ORTHOLOG";

        /// <summary>
        /// Only a true result is cached; while the flag is false, every call queries the catalog
        /// again.
        /// </summary>
        static bool dbTableExist = false;

        public static bool TableExist(QualaraDb db)
        {
            if (dbTableExist)
                return true;

            dbTableExist = QualaraDbHelper.TablesExist(db, new[] { DB_TRACK_ORTH_TABLE });
            return dbTableExist;
        }

        /// <summary>
        /// Returns null when the table is missing, the track has no row, or reading or
        /// decompressing the blob throws; the exception is discarded.
        /// </summary>
        public static AnnotTrackOrthologCount LoadOrthologData(QualaraDb db, NumId trackId)
        {
            if (!TableExist(db))
            {
                return null;
            }

            var query = @"
select ORTHOLOG_DATA
from TRACK_ORTHOLOG
where TRACK_ID=:trackId";

            using (var qualara = db.SelectB(query, "trackId", trackId))
            {
                // TRACK_ID is the primary key, so at most one row exists.
                if (qualara.NextRow())
                {
                    try
                    {
                        var data = qualara.GetBytes(0);
                        return new AnnotTrackOrthologCount
                        {
                            AnnotOrthologCount = AnnotTrackOrthologCount.Decompress(data)
                        };
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false when the table is missing or compression throws; a failure inside
        /// InsertOrUpdateB is not caught here.
        /// </summary>
        public static bool StoreOrthologCountData(QualaraDb db, NumId trackId, AnnotTrackOrthologCount data)
        {
            if (!TableExist(db))
            {
                return false;
            }

            byte[] bytesToStore;
            try
            {
                bytesToStore = data.Compress();
            }
            catch (Exception)
            {
                return false;
            }

            db.InsertOrUpdateB("INSERT INTO TRACK_ORTHOLOG(TRACK_ID, ORTHOLOG_DATA) VALUES (:trackId, :bytesToStore)",
                "TRACK_ID", "trackId", trackId, "bytesToStore", bytesToStore);
            return true;
        }

        /// <summary>
        /// Checks existence first, so an existing table is left untouched; the DDL below matches
        /// the provider in use.
        /// </summary>
        public static bool CreateTable(QualaraDb db)
        {
            if (TableExist(db))
                return true;

            List<string> commands = new List<string>();

            switch (db.DbProvider)
            {
                case QualaraDbProvider.MySQL:
                    commands.Add(@"
CREATE TABLE `TRACK_ORTHOLOG` (
  `TRACK_ID` BIGINT COMMENT 'Annotation track id, reference from table TRACK',
  `ORTHOLOG_DATA` LONGBLOB NULL DEFAULT NULL COMMENT 'Compressed binary ortholog data for the whole track',
  CONSTRAINT `TRACK_ORTHOLOG_ID_PK` PRIMARY KEY (`TRACK_ID`),
  CONSTRAINT `TRACK_ORTHOLOG_ID_FK` FOREIGN KEY (`TRACK_ID`) REFERENCES `TRACK` (`TRACK_ID`) on delete cascade
)
Engine = InnoDB,
COMMENT = 'Stores pre-calculated ortholog data for annotation tracks. Need to update it manually (with tool) when there are some updates regarding connection from/to given track';");
                    break;
                case QualaraDbProvider.Oracle:
                    // Oracle's CREATE TABLE has no inline COMMENT clause, so the table and column
                    // comments are separate statements run after it in order.
                    commands.Add(@"
CREATE TABLE TRACK_ORTHOLOG (
  TRACK_ID NUMBER(20),
  ORTHOLOG_DATA BLOB,
  CONSTRAINT TRACK_ORTHOLOG_ID_PK PRIMARY KEY (TRACK_ID),
  CONSTRAINT TRACK_ORTHOLOG_ID_FK FOREIGN KEY (TRACK_ID) REFERENCES TRACK (TRACK_ID) on delete cascade)");
                    commands.Add(
                        "COMMENT ON TABLE TRACK_ORTHOLOG IS 'Stores pre-calculated ortholog data for annotation tracks. Need to update it manually (with tool) when there are some updates regarding connection from/to given track'");
                    commands.Add(
                        "COMMENT ON COLUMN TRACK_ORTHOLOG.TRACK_ID IS 'Annotation track id, reference from table TRACK'");
                    commands.Add(
                        "COMMENT ON COLUMN TRACK_ORTHOLOG.ORTHOLOG_DATA IS 'Compressed binary ortholog data for the whole track'");
                    break;
            }

            foreach (var command in commands)
            {
                db.DmlB(command);
            }

            db.CommandTextCache.FlushAll();

            // Setting the flag lets later calls skip the catalog query.
            dbTableExist = true;
            return true;
        }
    }
}
