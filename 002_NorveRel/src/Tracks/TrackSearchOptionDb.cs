/*
 * Manages the SEARCH_OPTIONS table, which holds per-track-name search settings serialised as JSON,
 * optionally tied to one map set. Table presence is cached in a static flag that
 * IsSearchOptionPresent sets and UpdateTrackOptionsWithSkipIndex may create the table for; write
 * methods return false without touching the database while the table is absent. UpdateSkipIndexing
 * and UpdateSkipIndexingInGeneral upsert rows for a specific map set or for all map sets, and the
 * GetSkipIndexingOptions overloads list tracks of selected types with any options row matched to
 * them. Options travel as TrackSearchOptions through Utf8Json in both directions.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using JetBrains.Annotations;
using System.Runtime.Serialization;
using Utf8Json;
using Utf8Json.Resolvers;

namespace NorveRel.Tracks
{
    /// <summary>
    /// Holds the search flags stored as JSON in the OPTIONS column; the DataMember names give the
    /// JSON keys.
    /// </summary>
    public class TrackSearchOptions
    {
        [DataMember(Name = "skip_indexing")]
        public bool SkipIndexing;

        [DataMember(Name = "enable_wildcard")]
        public bool EnableWildcard;

        public static TrackSearchOptions FromJsonString(string json)
        {
            // A null or empty column value means no options and yields null instead of a
            // deserialised object.
            if (string.IsNullOrEmpty(json))
                return null;
            return JsonSerializer.Deserialize<TrackSearchOptions>(json);
        }

        public string ToJsonString()
        {
            // ExcludeNull omits null members, but both fields are bool, so both keys are always
            // written.
            return JsonSerializer.ToJsonString(this, StandardResolver.ExcludeNull);
        }
    }

    public class SearchOptions
    {
        public NumId Id { get; set; }

        public string TrackName { get; set; }

        /// <summary>
        /// Null means the options apply to tracks of this name in every map set.
        /// </summary>
        public NumId? MapSetId { get; set; }
        public TrackSearchOptions Options { get; set; }
    }

    public class TrackSearchOptionDb
    {
        public const string DB_TABLE_NAME = "SEARCH_OPTIONS";
        
        private const string DB_COL_ID = "SEARCH_OPTIONS_ID";
        private const string DB_COL_TRACK_NAME = "TRACK_NAME";
        private const string DB_COL_MAP_SET_ID = "MAP_SET_ID";
        private const string DB_COL_OPTIONS_JSON = "OPTIONS";

        /// <summary>
        /// Static and shared by every database this process touches; it is only ever set true after
        /// the table is seen or created, and false only by UpdateTrackOptionsWithSkipIndex when
        /// creation fails.
        /// </summary>
        private static bool isSeachOptionPresent = false;

        public static bool IsSearchOptionPresent(QualaraDb db)
        {
            // hmm, maybe we should check against database version in the future, but for now
            // checking for the table presence should be enough (table is always added in a single
            // database upgrade in one batch, either all succeeds or fails)
            if (isSeachOptionPresent)
            {
                return true;
            }

            if (db.TablesExist(DB_TABLE_NAME))
            {
                isSeachOptionPresent = true;
                return true;
            }

            return false;
        }

        private static bool CreateSearchOptionsTable(QualaraDb db)
        {
            var sqlQueries = new List<string>();
            // Only Oracle and MySQL get DDL; for any other provider the list stays empty and the
            // method reports success.
            switch (db.DbProvider)
            {
                case QualaraDbProvider.Oracle:
                {
                    sqlQueries.Add(@"
CREATE TABLE SEARCH_OPTIONS (
   SEARCH_OPTIONS_ID NUMBER(20) NOT NULL,
   TRACK_NAME VARCHAR2(128) NOT NULL,
   MAP_SET_ID NUMBER(20) DEFAULT NULL,
   OPTIONS VARCHAR2(4000) DEFAULT NULL,
   CONSTRAINT SEARCH_OPTIONS_ID_PK PRIMARY KEY (SEARCH_OPTIONS_ID),
   CONSTRAINT SEARCH_OPTIONS_MAP_SET_ID_FK FOREIGN KEY (MAP_SET_ID) REFERENCES MAP_SET (MAP_SET_ID)
)");
                    sqlQueries.Add(@"COMMENT ON TABLE SEARCH_OPTIONS IS 'Enables specific features for searching tracks (by name, and optionally filtering by map_set_id)'");
                    sqlQueries.Add(@"COMMENT ON COLUMN SEARCH_OPTIONS.SEARCH_OPTIONS_ID IS 'Search id'");
                    sqlQueries.Add(@"COMMENT ON COLUMN SEARCH_OPTIONS.TRACK_NAME IS 'Track name (equal to one of the values from TRACK.TRACK_NAME), case sensitive'");
                    sqlQueries.Add(@"COMMENT ON COLUMN SEARCH_OPTIONS.MAP_SET_ID IS 'If null, all tracks with this name will be treated equally for all map sets'");
                    sqlQueries.Add(@"COMMENT ON COLUMN SEARCH_OPTIONS.OPTIONS IS 'Options such as index skipping in json format (skip_index, ensable_wildcard, etc.)'");
                    sqlQueries.Add("CREATE INDEX SEARCH_OPTIONS_TRACK_NAME_IX ON SEARCH_OPTIONS (TRACK_NAME)");
                    break;
                }
                case QualaraDbProvider.MySQL:
                {
                    sqlQueries.Add(@"
CREATE TABLE `SEARCH_OPTIONS` (
   `SEARCH_OPTIONS_ID` BIGINT AUTO_INCREMENT COMMENT 'Search id',
   `TRACK_NAME` VARCHAR(128) NOT NULL COMMENT 'Track name (equal to one of the values from TRACK.TRACK_NAME), case sensitive',
   `MAP_SET_ID` BIGINT COMMENT 'If null, all tracks with this name will be treated equally for all map sets',
   `OPTIONS` VARCHAR(4000) NULL DEFAULT NULL COMMENT 'Options such as index skipping in json format (skip_index, ensable_wildcard, etc.)',
   PRIMARY KEY (`SEARCH_OPTIONS_ID`),
   INDEX `SEARCH_OPTIONS_TRACK_NAME_IX` (`TRACK_NAME`),
   CONSTRAINT `SEARCH_OPTIONS_MAP_SET_ID_FK` FOREIGN KEY (`MAP_SET_ID`) REFERENCES `MAP_SET` (`MAP_SET_ID`)
)
Engine = InnoDB,
COMMENT = 'Enables specific features for searching tracks (by name, and optionally filtering by map_set_id)';");
                    break;
                }
            }

            try
            {
                foreach (var sql in sqlQueries)
                {
                    db.DmlB(sql);
                }
            }
            catch
            {
                // Any failing statement ends the attempt with false; statements already run before
                // it are not undone here.
                return false;
            }

            // The command text cache is flushed only after every statement succeeded.
            db.CommandTextCache.FlushAll();
            return true;
        }

        public static bool UpdateTrackOptionsWithSkipIndex(
            QualaraDb db, 
            Action<string> printSuccess)
        {
            // Nothing is dropped or created once the table is known to exist.
            if (IsSearchOptionPresent(db))
            {
                return true;
            }

            // The primary key of TRACK_OPTIONS is dropped first; its result is overwritten by the
            // next line, so only table creation decides the return value and the flag.
            isSeachOptionPresent = TracksDb.DropPrimaryKeyForTrackOptions(db);

            isSeachOptionPresent = CreateSearchOptionsTable(db);
            if (isSeachOptionPresent)
            { 
                // The callback runs only after a successful creation.
                printSuccess("Table SEARCH_OPTIONS has been created");
            }
            return isSeachOptionPresent;
        }

        /// <summary>
        /// Avoid in critical places
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static IList<SearchOptions> GetSearchOptions([NotNull] QualaraDb db)
        {
            var res = new List<SearchOptions>();
            // Checks the table directly on each call rather than the cached flag, and reads every
            // row; Options is null for rows with an empty OPTIONS column.
            if (db.TablesExist(DB_TABLE_NAME))
            {
                using (var rs = db.SelectB(@"select * from SEARCH_OPTIONS"))
                {
                    foreach (var row in rs)
                    {
                        var opt = new SearchOptions
                        {
                            Id = row.GetNumId(DB_COL_ID),
                            TrackName = row.GetString(DB_COL_TRACK_NAME),
                            MapSetId = row.GetNumIdNullable(DB_COL_MAP_SET_ID),
                            Options = TrackSearchOptions.FromJsonString(row.GetString(DB_COL_OPTIONS_JSON))
                        };

                        res.Add(opt);
                    }
                }
            }

            return res;
        }


        public static bool UpdateSkipIndexing(
                QualaraDb db,
                NumId mapSetId,
                string trackName,
                bool skipIndexing = true)
        {
            if(!IsSearchOptionPresent(db))
            {
                // this db is not supported for index skipping
                return false;
            }

            // Upsert keyed on track name plus map set: InsertIfNotExistB uses TRACK_NAME and
            // MAP_SET_ID as the key columns, and a true result (record already there) triggers the
            // update.
            const string insertSql = @"
INSERT INTO SEARCH_OPTIONS
   (TRACK_NAME, MAP_SET_ID, OPTIONS)
VALUES
   (:trackName, :mapSetId, :options)";
            const string updateSql = @"
UPDATE
   SEARCH_OPTIONS
SET
   OPTIONS=:options
WHERE
   TRACK_NAME=:trackName
   AND MAP_SET_ID=:mapSetId";
            var opts = new TrackSearchOptions
            {
                SkipIndexing = skipIndexing,
                EnableWildcard = false     // not supporting this for now, too risky with loading too many tracks
            };

            var recordExists = db.InsertIfNotExistB(
                insertSql,
                new[] { DB_COL_TRACK_NAME, DB_COL_MAP_SET_ID },
                "trackName", trackName,
                "mapSetId", mapSetId,
                "options", opts.ToJsonString());

            if (recordExists)
            {
                db.DmlB(updateSql,
                    "trackName", trackName,
                    "mapSetId", mapSetId,
                    "options", opts.ToJsonString());
            }

            // True is returned whenever the table exists, whether a row was inserted or updated.
            return true;
        }

        public static bool UpdateSkipIndexingInGeneral(
                QualaraDb db,
                string trackName,
                bool skipIndexing = true)
        {
            if (!IsSearchOptionPresent(db))
            {
                // this db is not supported for index skipping
                return false;
            }

            // Targets only the general row whose MAP_SET_ID is null, separate from any per-map-set
            // rows for the same track name.
            const string existsSql = @"
SELECT 1
FROM SEARCH_OPTIONS
WHERE
   TRACK_NAME=:trackName
   AND MAP_SET_ID IS NULL";
            const string insertSql = @"
INSERT INTO SEARCH_OPTIONS
   (TRACK_NAME, OPTIONS)
VALUES
   (:trackName, :options)
RETURNING TRACK_NAME INTO :name<varchar,out>";
            const string updateSql = @"
UPDATE
   SEARCH_OPTIONS
SET
   OPTIONS=:options
WHERE
   TRACK_NAME=:trackName
   AND MAP_SET_ID IS NULL";  
            
            var opts = new TrackSearchOptions
            {
                SkipIndexing = skipIndexing,
                EnableWildcard = false     // not supporting this for now, too risky with loading too many tracks
            };

            var needsUpdate = db.ExistsB(existsSql, "trackName", trackName);

            // The existence check picks update or insert, so repeated calls keep a single general
            // row per track name when nothing else writes in between.
            db.DmlB(needsUpdate ? updateSql : insertSql,
                "trackName", trackName,
                "options", opts.ToJsonString());

            return true;
        }

        /// <summary>
        /// Returns IDictionary with Id -> options
        /// </summary>
        /// <param name="db"></param>
        /// <param name="mapSetId"></param>
        /// <returns></returns>
        public static IDictionary<int, SearchOptions> GetSkipIndexingOptions(
            QualaraDb db,
            NumId mapSetId)
        {
            // The left join keeps tracks without a matching options row, giving them null Options;
            // options match only on both track name and map set.
            var query = new Qualara.Db.Query.SimpleQueryBuilder(@"
SELECT DISTINCT
   t.TRACK_NAME
   , o.OPTIONS
FROM track t
   JOIN mk_map mm ON t.map_id=mm.map_id
   LEFT JOIN SEARCH_OPTIONS o ON (t.track_name=o.track_name AND mm.map_set_id=o.map_set_id)
");
            query.AddWhere("mm.map_set_id = :mapSetId", "mapSetId", mapSetId);
            return CollectSkipIndexingOptions(db, query);
        }

        /// <summary>
        /// Returns IDictionary with Id -> options
        /// </summary>
        /// <param name="db"></param>
        public static IDictionary<int, SearchOptions> GetSkipIndexingOptions(QualaraDb db)
        {
            // Options are joined on track name alone, so a row for any map set, or the general
            // row, matches every track with that name, and a name may appear once per distinct
            // options value.
            var query = new Qualara.Db.Query.SimpleQueryBuilder(@"
SELECT
   DISTINCT
   t.TRACK_NAME
   , o.OPTIONS
FROM track t
   LEFT JOIN SEARCH_OPTIONS o ON t.track_name=o.TRACK_NAME
");
            query.OrderBy = DB_COL_TRACK_NAME;
            return CollectSkipIndexingOptions(db, query);
        }

        private static IDictionary<int, SearchOptions> CollectSkipIndexingOptions(
            QualaraDb db,
            Qualara.Db.Query.SimpleQueryBuilder query)
        {

            // Only these seven track types are returned; other types never appear in the
            // dictionary.
            var trackTypes = new List<string>
            {
                TrackType.ANNOT_TRACK.ToString(),
                TrackType.QTL_TRACK.ToString(),
                TrackType.MARKER_TRACK.ToString(),
                TrackType.GENERIC_BP_TRACK.ToString(),
                TrackType.HEAT_TRACK.ToString(),
                TrackType.DENSE_BP_MARKER_TRACK.ToString(),
                TrackType.CYTOBAND_TRACK.ToString(),
            };
            query.AddWhere("t.track_type in (:trackTypes<list(varchar)>)", "trackTypes", trackTypes);

            var result = new Dictionary<int, SearchOptions>();
            // use index as Id, important for sorting on the client
            var id = 0;
            using (var rs = db.SelectB(query.BuildSql(), query.BuildBindVars()))
            {
                while (rs.Read())
                {
                    // Keys are the row positions 0, 1, 2 and so on in query order, so three rows
                    // give keys 0 to 2; the Id and MapSetId properties stay unset.
                    result[id++] = new SearchOptions
                    {
                        TrackName = rs.GetString(DB_COL_TRACK_NAME),
                        Options = TrackSearchOptions.FromJsonString(rs.GetString(DB_COL_OPTIONS_JSON))
                    };
                }
            }

            return result;
        }

        public static int DeleteMapsetRecords(QualaraDb db, NumId mapSetId)
        {
            // Returns the number of deleted rows, or 0 when the table is absent; general rows with
            // a null MAP_SET_ID never match and are kept.
            return db.TablesExist(DB_TABLE_NAME)
                ? db.DmlB(@"delete from SEARCH_OPTIONS where map_set_id=:mapSetId", "mapSetId", mapSetId)
                : 0;
        }
    }
}
