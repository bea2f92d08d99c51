/*
 * Stores quant-run data in a local SQLite file ("QuantRun.db" by default) and reads it back. It
 * creates the schema and brings older files up to version 3. One QUANT_RUN row is kept per
 * external file, linked to a shared TRACK_STYLE row and to name/value qualifiers. Under each run
 * there is one QUANT_RUN_PAIR row per original map name, and each pair owns QUANT_TILE rows
 * holding compressed blocks keyed by start position. Positions are zero-based in the tile objects
 * but stored one-based: writers add 1 and CreateTile subtracts 1. Most writes run inside one
 * non-read-only session that is committed at the end, and each new row id is read back with SELECT
 * MAX on the same session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Plate;
using NorveRel.QuantModels;
using Utf8Json;
using NorveRel.SQLite;
using System.Data.SQLite;

namespace NorveRel.Bed {
  /// <summary>
  /// Its public methods each open their own session. The CreateQuantRun overload that takes a
  /// session lets CreateQuantRunIfNeeded do its lookup and its insert in one session and one
  /// commit.
  /// </summary>
  public class SQLiteBedGraphDao : SQLiteDaoBase, IBedGraphDaoInternal {

    /// <summary>
    /// Column order 0–5 is what PopulateExternalFileRecord expects: this class reads columns 4 and
    /// 5, and the base implementation is handed the same reader. The inner join means a file record
    /// with no QUANT_RUN row is never listed.
    /// </summary>
    private const string RECORD_QUERY_BASE =
      @"SELECT 
          r.RECORD_ID, r.FILE_PATH, r.FILE_LENGTH, r.LAST_MODIFIED, ifnull(q.MAP_SET_ID, 0) MAP_SET_ID,
          q.MAP_SET_NAME
        FROM FILE_RECORD r
        JOIN QUANT_RUN q on r.FILE_PATH = q.FILE_PATH ";

    /// <summary>
    /// Uses the database file name "QuantRun.db"; the protected constructor lets another file name
    /// be passed to the base.
    /// </summary>
    public SQLiteBedGraphDao() : this("QuantRun.db") {
    }

    protected SQLiteBedGraphDao(string dbFile) : base(dbFile, false) {
    }

    /// <summary>
    /// Only files reporting version 0, 1 or 2 are inspected and then stamped as version 3. Any
    /// other version, including 3 and above, is left untouched. In both cases the schema is marked
    /// as checked.
    /// </summary>
    protected override void UpdateSchema() {
      int version;

      using (SQLiteSession session = LocalDb.OpenSession()) {
        version = SQLiteHelper.GetFileVersion(session);
      }

      // Example: a file at version 2 whose QUANT_RUN_PAIR has no MAP_ID column causes
      // CreateTables(true), after which the version is written as 3.
      if (version >= 0 && version <= 2) {
          if (IsMapSetNameIntegerOrMapSetIdMissing() || IsMapIdMissing()) {
          CreateTables(true);
        }

        using SQLiteSession session2 = LocalDb.OpenSession(false);
        // The version stamp is written in its own writable session and commit, separate from any
        // table creation above.
        SQLiteHelper.SetFileVersion(session2, 3);
        session2.Commit();
      }

      isSchemaVersionChecked = true;
    }

    /// <summary>
    /// Reads the column list of QUANT_RUN and returns true in two cases: when MAP_SET_NAME is
    /// declared INTEGER, or when no MAP_SET_ID column is found. A missing table yields no rows and
    /// therefore true.
    /// </summary>
    private bool IsMapSetNameIntegerOrMapSetIdMissing() {
      bool isMissing = true;

      using (SQLiteSession session = LocalDb.OpenSession(true)) {
        using (SQLiteCommand command = session.CreateCommand("PRAGMA TABLE_INFO(QUANT_RUN)")) {
          using SQLiteDataReader reader = command.ExecuteReader();

          while (reader.Read()) {
            string columnName = reader.GetString(1);

            if (columnName == "MAP_SET_NAME" && reader.GetString(2) == "INTEGER") {
              return true;
            } else if (columnName == "MAP_SET_ID") {
              isMissing = false;
            }
          }
        }
      }

      return isMissing;
    }

    /// <summary>
    /// Returns true unless QUANT_RUN_PAIR lists a MAP_ID column. As above, a missing table gives no
    /// rows and counts as missing.
    /// </summary>
    private bool IsMapIdMissing() {
      bool isMissing = true;

      using (SQLiteSession session = LocalDb.OpenSession(true)) {
        using SQLiteCommand command = session.CreateCommand("PRAGMA TABLE_INFO(QUANT_RUN_PAIR)");
        using (var reader = command.ExecuteReader()) {
          while (reader.Read()) {
            string columnName = reader.GetString(1);

            if (columnName == "MAP_ID") {
              isMissing = false;
            }
          }
        }
      }

      return isMissing;
    }

    /// <summary>
    /// The tables referring to QUANT_RUN are created after it. TRACK_STYLE comes last even though
    /// QUANT_RUN references it, which SQLite allows because a REFERENCES target need not exist when
    /// the table is created.
    /// </summary>
    protected override void CreateTables(SQLiteSession session) {
      CreateQuantRunTable(session);
      CreateQuantRunPairTable(session);
      CreateQuantRunQualifierTable(session);
      CreateQuantTileTable(session);
      CreateTrackStyleTable(session);
    }

    /// <summary>
    /// MAP_SET_ID and MAP_SET_NAME stay null when a run is inserted. Only UpdateMapSet fills or
    /// clears them.
    /// </summary>
    private void CreateQuantRunTable(SQLiteSession session) {
      SQLiteHelper.ExecuteDdl(session,
        @"CREATE TABLE IF NOT EXISTS [QUANT_RUN] (
              [QUANT_RUN_ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
              [RENDER_TYPE] VARCHAR2(32) NOT NULL DEFAULT TWO_VALUED, 
              [LOG_BASE] VARCHAR2(32), 
              [DISPLAY_NAME] VARCHAR2(32), 
              [DESCRIPTION] VARCHAR2(4000),
              [MAP_SET_ID] INTEGER,
              [MAP_SET_NAME] VARCHAR2(1024),
              [FILE_PATH] VARCHAR2(512) CONSTRAINT [FILE_PATH_FK] REFERENCES [FILE_RECORD]([FILE_PATH]),
              [TRACK_STYLE_ID] INTEGER CONSTRAINT [TRACK_STYLE_ID_FK] REFERENCES [TRACK_STYLE]([TRACK_STYLE_ID]))");
    }

    /// <summary>
    /// MAP_ID is left null by CreatePair and later set per original map name by UpdateMapSet.
    /// </summary>
    private void CreateQuantRunPairTable(SQLiteSession session) {
      SQLiteHelper.ExecuteDdl(session,
        @"CREATE TABLE IF NOT EXISTS [QUANT_RUN_PAIR] (
              [QUANT_PAIR_ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
              [QUANT_RUN_ID] INTEGER NOT NULL CONSTRAINT [QUANT_RUN_ID_FK] REFERENCES [QUANT_RUN]([QUANT_RUN_ID]), 
              [ORIGINAL_MAP_NAME] VARCHAR2(32),
              [MAP_ID] INTEGER)");
    }

    private void CreateQuantRunQualifierTable(SQLiteSession session) {
      SQLiteHelper.ExecuteDdl(session,
        @"CREATE TABLE IF NOT EXISTS [QUANT_RUN_QUALIFIER] (
              [QUALIFIER_ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
              [QUANT_RUN_ID] INTEGER NOT NULL CONSTRAINT [QUANT_RUN_ID_FK] REFERENCES [QUANT_RUN]([QUANT_RUN_ID]), 
              [QUAL_NAME] VARCHAR2(32) NOT NULL, 
              [QUAL_VALUE] VARCHAR2(4000))");
    }

    /// <summary>
    /// START_POS and END_POS hold one-based positions, written as the tile's Start/End plus 1.
    /// LINE_COUNT is not written by InsertBlocks.
    /// </summary>
    private void CreateQuantTileTable(SQLiteSession session) {
      SQLiteHelper.ExecuteDdl(session,
        @"CREATE TABLE IF NOT EXISTS [QUANT_TILE] (
              [QUANT_TILE_ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
              [QUANT_PAIR_ID] INTEGER NOT NULL CONSTRAINT [QUANT_PAIR_FK] REFERENCES [QUANT_RUN_PAIR]([QUANT_PAIR_ID]), 
              [MIN_VALUE] DOUBLE, 
              [MAX_VALUE] DOUBLE, 
              [START_POS] INTEGER NOT NULL, 
              [END_POS] INTEGER NOT NULL, 
              [LINE_COUNT] INTEGER, 
              [BLOCK] BLOB)");
    }

    private void CreateTrackStyleTable(SQLiteSession session) {
      SQLiteHelper.ExecuteDdl(session,
        @"CREATE TABLE IF NOT EXISTS [TRACK_STYLE] (
              [TRACK_STYLE_ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
              [BACK_COLOR] VARCHAR2(20), 
              [ELEMENT_COLOR] VARCHAR2(20), 
              [ALT_ELEMENT_COLOR] VARCHAR2(20), 
              [SHOW_LABEL] BOOLEAN, 
              [WIDTH] SMALLINT, 
              [MEMO] VARCHAR2(50))");
    }

    /// <summary>
    /// Returns NumId.INVALID_ID without touching the file when CheckDatabasePresent(false) fails.
    /// Otherwise it inserts in one writable session and commits.
    /// </summary>
    public NumId CreateQuantRun(QuantRun quantRun, IExternalFileRecord metaData = null) {
      if (!CheckDatabasePresent(false)) {
        return NumId.INVALID_ID;
      }

      using SQLiteSession session = LocalDb.OpenSession(false);
      NumId result = CreateQuantRun(session, quantRun, metaData);
      session.Commit();
      return result;
    }

    /// <summary>
    /// Does not commit. The caller owns the session and must call Commit for the run, its style and
    /// its qualifiers to be kept.
    /// </summary>
    public NumId CreateQuantRun(SQLiteSession session, QuantRun quantRun, IExternalFileRecord metaData = null) {
      // When a file record is given, the run takes its FilePath, overwriting any path already on
      // quantRun. A record whose Id is not yet valid is inserted first, so the FILE_RECORD row
      // exists for the FILE_PATH reference.
      if (metaData != null) {
        quantRun.FilePath = metaData.FilePath;

        if (!metaData.Id.IsValid) {
          metaData = InsertExternalFileRecord(session, metaData);
        }
      }

      // Reuses an existing style row with the same two colour names, or adds one; see
      // InsertTrackStyle.
      NumId styleId = InsertTrackStyle(session, quantRun.TrackStyle);
      NumId result;

      using (SQLiteCommand command = session.CreateCommand(
        @"INSERT INTO QUANT_RUN 
            (RENDER_TYPE, LOG_BASE, DISPLAY_NAME, DESCRIPTION, FILE_PATH, TRACK_STYLE_ID) VALUES 
            (:renderType, :logBase, :displayName, :description, :filePath, :trackStyleId)")) {
        command.Parameters.AddWithValue("renderType", quantRun.RenderType);
        command.Parameters.AddWithValue("logBase", quantRun.LogBase);
        command.Parameters.AddWithValue("displayName", quantRun.DisplayName);
        command.Parameters.AddWithValue("description", quantRun.Description);
        command.Parameters.AddWithValue("filePath", quantRun.FilePath);
        command.Parameters.AddWithValue("trackStyleId", styleId);
        command.ExecuteNonQuery();

        // The largest QUANT_RUN_ID is taken as the row just inserted and also written back to
        // quantRun.QuantRunId.
        using (SQLiteCommand command2 = session.CreateCommand("SELECT MAX(QUANT_RUN_ID) FROM QUANT_RUN")) {
          result = new NumId(command2.ExecuteScalar());
          quantRun.QuantRunId = result;
        }

        // Each qualifier becomes its own QUANT_RUN_QUALIFIER row under the new run id. A null
        // dictionary writes none.
        if (quantRun.Qualifiers != null) {
          foreach (KeyValuePair<string, string> keyValuePair in quantRun.Qualifiers) {
            using SQLiteCommand command3 = session.CreateCommand(
              @"INSERT INTO QUANT_RUN_QUALIFIER
            (QUANT_RUN_ID, QUAL_NAME, QUAL_VALUE) VALUES 
            (:quantRunId, :qualName, :qualValue)");
            command3.Parameters.AddWithValue("quantRunId", result.Value);
            command3.Parameters.AddWithValue("qualName", keyValuePair.Key);
            command3.Parameters.AddWithValue("qualValue", keyValuePair.Value);
            command3.ExecuteNonQuery();
          }
        }

        return result;
      }
    }

    /// <summary>
    /// The existence check is an exact, case-sensitive FILE_PATH match on record.FilePath, so
    /// record must not be null. When a run already exists, its id is returned, created is false and
    /// nothing is written or committed.
    /// </summary>
    public NumId CreateQuantRunIfNeeded(QuantRun quantRun, IExternalFileRecord record, out bool created) {
      CheckDatabasePresent(true);

      using SQLiteSession session = LocalDb.OpenSession(false);
      using (SQLiteCommand cmd = session.CreateCommand("select quant_run_id from quant_run where file_path = :filePath")) {
        cmd.Parameters.AddWithValue("filePath", record.FilePath);

        using SQLiteDataReader reader = cmd.ExecuteReader();

        if (reader.Read()) {
          created = false;
          return new NumId(reader.GetInt64(0));
        }
      }

      // The same session is reused, so the new run, its style, qualifiers and any new file record
      // are committed together.
      NumId quantRunId = CreateQuantRun(session, quantRun, record);
      session.Commit();
      created = true;
      return quantRunId;
    }

    /// <summary>
    /// Returns false if the database is absent or no run has this exact path. Only the first
    /// matching run id is deleted.
    /// </summary>
    public bool DeleteQuantRun(string filePath) {
      if (!CheckDatabasePresent(false)) {
        return false;
      }

      using SQLiteSession session = LocalDb.OpenSession(false);
      long quantRunId;

      using (SQLiteCommand cmd = session.CreateCommand("select quant_run_id from quant_run where file_path = :filePath")) {
        cmd.Parameters.AddWithValue("filePath", filePath);

        using SQLiteDataReader reader = cmd.ExecuteReader();

        if (!reader.Read()) {
          return false;
        }

        quantRunId = reader.GetInt64(0);
      }

      // Deletes go child-first: tiles through their pairs, then pairs, qualifiers and the run
      // itself. Each delete therefore runs before the row it references is removed.
      using (SQLiteCommand deleteCmd = session.CreateCommand("delete from quant_tile where quant_pair_id in (  select quant_pair_id from quant_run_pair where quant_run_id = :quantRunId)")) {
        deleteCmd.Parameters.AddWithValue("quantRunId", quantRunId);
        deleteCmd.ExecuteNonQuery();
      }

      using (SQLiteCommand deleteCmd = session.CreateCommand("delete from quant_run_pair where quant_run_id = :quantRunId")) {
        deleteCmd.Parameters.AddWithValue("quantRunId", quantRunId);
        deleteCmd.ExecuteNonQuery();
      }

      using (SQLiteCommand deleteCmd = session.CreateCommand("delete from QUANT_RUN_QUALIFIER where quant_run_id = :quantRunId")) {
        deleteCmd.Parameters.AddWithValue("quantRunId", quantRunId);
        deleteCmd.ExecuteNonQuery();
      }

      // The TRACK_STYLE row is not deleted, since other runs may share it through
      // InsertTrackStyle.
      using (SQLiteCommand deleteCmd = session.CreateCommand("delete from QUANT_RUN where quant_run_id = :quantRunId")) {
        deleteCmd.Parameters.AddWithValue("quantRunId", quantRunId);
        deleteCmd.ExecuteNonQuery();
      }

      // The file record goes last, after the QUANT_RUN row that references its FILE_PATH, and
      // everything is committed in one call.
      DeleteExternalFileRecord(session, filePath);
      session.Commit();

      return true;
    }

    /// <summary>
    /// Finds or creates a style keyed only on element and alternate colour names; the other
    /// TrackStyle properties are not stored. Example: a null style looks up ELEMENT_COLOR = 'Red'
    /// AND ALT_ELEMENT_COLOR = 'Blue'.
    /// </summary>
    private NumId InsertTrackStyle(SQLiteSession session, TrackStyle trackStyle) {
      string elementColor = trackStyle == null ? "Red" : trackStyle.ElementColor.Name;
      string altElementColor = trackStyle == null ? "Blue" : trackStyle.AltElementColor.Name;

      StringBuilder sbSelect = new StringBuilder();
      sbSelect.Append("SELECT TRACK_STYLE_ID FROM TRACK_STYLE ");
      // A null colour name needs "is null" because "= :param" never matches a SQL NULL.
      sbSelect.AppendFormat("WHERE ELEMENT_COLOR {0} ", elementColor == null ? "is null" : "= :elementColor");
      sbSelect.AppendFormat("AND ALT_ELEMENT_COLOR {0}", altElementColor == null ? "is null" : "= :altElementColor");
      using SQLiteCommand command = session.CreateCommand(sbSelect.ToString());
      command.Parameters.AddWithValue("elementColor", elementColor);
      command.Parameters.AddWithValue("altElementColor", altElementColor);
      // ExecuteScalar returns null when no row matches, which selects the insert branch. Otherwise
      // the first matching id is used.
      object result = command.ExecuteScalar();
      return new NumId(result == null ? CreateTrackStyle(session, elementColor, altElementColor) : new NumId(result));
    }

    /// <summary>
    /// Inserts a row holding only the two colour names and reads back the largest TRACK_STYLE_ID as
    /// the new id.
    /// </summary>
    private NumId CreateTrackStyle(SQLiteSession session, string elementColor, string altElementColor) {
      using (SQLiteCommand command = session.CreateCommand(
        @"INSERT INTO TRACK_STYLE(ELEMENT_COLOR, ALT_ELEMENT_COLOR) VALUES (:elementColor, :altElementColor)")) {
        command.Parameters.AddWithValue("elementColor", elementColor);
        command.Parameters.AddWithValue("altElementColor", altElementColor);
        command.ExecuteNonQuery();
      }

      using SQLiteCommand command2 = session.CreateCommand("SELECT MAX(TRACK_STYLE_ID) FROM TRACK_STYLE");
      return new NumId(command2.ExecuteScalar());
    }

    /// <summary>
    /// Tiles are not looked up by track id in this store; this overload always returns null.
    /// </summary>
    public CompressedBedGraphTile LoadBlock(NumId trackId, int tileStartNucs) {
      return null;
    }

    /// <summary>
    /// quantRunId is only checked for validity. The tile is found by exact file path, original map
    /// name and one-based start position.
    /// </summary>
    public CompressedBedGraphTile LoadBlock(NumId quantRunId, string originalFileName, string originalMapName, int tileStartNucs) {
      if (!quantRunId.IsValid) {
        throw new ArgumentException("quantRunId must be valid", nameof(quantRunId));
      }

      using SQLiteSession session = LocalDb.OpenSession();
      using (SQLiteCommand command = session.CreateCommand(
        @"SELECT  
            START_POS, END_POS, MIN_VALUE, MAX_VALUE,
            length(block) len, BLOCK
          FROM QUANT_TILE
          JOIN QUANT_RUN_PAIR USING (QUANT_PAIR_ID)
          JOIN QUANT_RUN USING (QUANT_RUN_ID)
          WHERE file_path = :filePath
            AND ORIGINAL_MAP_NAME = :originalMapName
            AND START_POS = :tileStartNucs")) {
        command.Parameters.AddWithValue("filePath", originalFileName);
        command.Parameters.AddWithValue("originalMapName", originalMapName);
        // Converts the zero-based tile start to the stored one-based value; for example, tile
        // start 0 matches START_POS 1.
        command.Parameters.AddWithValue("tileStartNucs", tileStartNucs + 1);
        using (SQLiteDataReader reader = command.ExecuteReader()) {
          if (reader.Read()) {
            return CreateTile(reader);
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Expects the column order START_POS, END_POS, MIN_VALUE, MAX_VALUE, length(BLOCK), BLOCK,
    /// used by both LoadBlock and LoadBlocks.
    /// </summary>
    private static CompressedBedGraphTile CreateTile(SQLiteDataReader reader) {
      // length(BLOCK) gives the blob size, so the buffer is allocated exactly and filled in one
      // GetBytes call.
      int bufferLength = reader.GetInt32(4);
      byte[] buffer = new byte[bufferLength];
      reader.GetBytes(5, 0, buffer, 0, bufferLength);

      // Subtracts 1 from both stored positions to return to zero-based tiles. A null min or max
      // becomes NaN.
      return new CompressedBedGraphTile(
        reader.GetInt32(0) - 1,
        reader.GetInt32(1) - 1,
        reader.IsDBNull(2) ? double.NaN : reader.GetDouble(2),
        reader.IsDBNull(3) ? double.NaN : reader.GetDouble(3),
        buffer);
    }

    /// <summary>
    /// A null or empty path returns INVALID_ID without opening a session. Otherwise it gives the id
    /// from the first row with exactly this path.
    /// </summary>
    public NumId GetQuantRunId(string filePath) {
      if (String.IsNullOrEmpty(filePath)) {
        return NumId.INVALID_ID;
      }

      using (SQLiteSession session = LocalDb.OpenSession()) {
        using (SQLiteCommand command = session.CreateCommand("SELECT QUANT_RUN_ID FROM QUANT_RUN WHERE FILE_PATH = :filePath")) {
          command.Parameters.AddWithValue("filePath", filePath);
          using (SQLiteDataReader reader = command.ExecuteReader()) {
            while (reader.Read()) {
              return new NumId(reader.GetInt32(0));
            }
          }
        }
      }

      return NumId.INVALID_ID;
    }

    /// <summary>
    /// LoadPair's query filters on run id and map name only, so trackId does not affect the result.
    /// </summary>
    public NumId GetPairId(NumId quantRunId, NumId trackId, string originalMapName) {
      if (String.IsNullOrEmpty(originalMapName)) {
        return NumId.INVALID_ID;
      }


      QuantRunPair pair = LoadPair(quantRunId, trackId, originalMapName);

      if (pair != null) {
        return pair.QuantPairId;
      }

      return NumId.INVALID_ID;
    }

    /// <summary>
    /// Adds a pair with MAP_ID left null. It does not check for an existing pair, so a second call
    /// with the same run and name adds a second row.
    /// </summary>
    public NumId CreatePair(NumId quantRunId, NumId trackId, string originalMapName) {
      if (!CheckDatabasePresent(false)) {
        return NumId.INVALID_ID;
      }

      if (String.IsNullOrEmpty(originalMapName)) {
        return NumId.INVALID_ID;
      }
      
      using SQLiteSession session = LocalDb.OpenSession(false);
      NumId id;

      using (SQLiteCommand command = session.CreateCommand(
        @"INSERT INTO QUANT_RUN_PAIR 
              (QUANT_RUN_ID, ORIGINAL_MAP_NAME) VALUES
              (:quantRunId, :originalMapName)")) {
        command.Parameters.AddWithValue("quantRunId", quantRunId);
        command.Parameters.AddWithValue("originalMapName", originalMapName);
        command.ExecuteNonQuery();
      }

      // As in CreateQuantRun, the largest QUANT_PAIR_ID in the same session is taken as the new
      // row.
      using (SQLiteCommand command2 = session.CreateCommand("SELECT MAX(QUANT_PAIR_ID) FROM QUANT_RUN_PAIR")) {
        id = new NumId(command2.ExecuteScalar());
      }

      session.Commit();
      return id;
    }

    /// <summary>
    /// Returns the first pair under the run with this exact original map name, or null when none
    /// matches.
    /// </summary>
    public QuantRunPair LoadPair(NumId quantRunId, NumId trackId, string originalMapName) {
      using SQLiteSession session = LocalDb.OpenSession();
      using (SQLiteCommand command = session.CreateCommand(
        @"SELECT QUANT_PAIR_ID, ORIGINAL_MAP_NAME FROM
            QUANT_RUN_PAIR
            WHERE QUANT_RUN_ID = :quantRunId AND ORIGINAL_MAP_NAME = :originalMapName")) {
        command.Parameters.AddWithValue("quantRunId", quantRunId);
        command.Parameters.AddWithValue("originalMapName", originalMapName);
        using (SQLiteDataReader reader = command.ExecuteReader()) {
          while (reader.Read()) {
            return new QuantRunPair {
              QuantPairId = new NumId(reader.GetInt32(0)),
              OriginalMapName = reader.GetString(1),
            };
          }
        }
      }
      return null;
    }

    /// <summary>
    /// All tiles are written in one session and one commit. The return value is the number of rows
    /// inserted, which is 0 for an empty sequence.
    /// </summary>
    public int InsertBlocks(NumId quantPairId, IEnumerable<CompressedBedGraphTile> blocks) {
      int count = 0;

      using (SQLiteSession session = LocalDb.OpenSession(false)) {
        foreach (CompressedBedGraphTile block in blocks) {
          using SQLiteCommand command = session.CreateCommand(
            @"INSERT INTO QUANT_TILE
              (QUANT_PAIR_ID, START_POS, END_POS, MIN_VALUE, MAX_VALUE, BLOCK) VALUES
              (:quantPairId, :startPos, :endPos, :minValue, :maxValue, :block)");
          command.Parameters.AddWithValue("quantPairId", quantPairId);
          // Zero-based Start and End are stored one-based; for example, a tile spanning 0–4095 is
          // stored as 1–4096.
          command.Parameters.AddWithValue("startPos", block.Start + 1);
          command.Parameters.AddWithValue("endPos", block.End + 1);
          command.Parameters.AddWithValue("minValue", block.MinValue);
          command.Parameters.AddWithValue("maxValue", block.MaxValue);
          command.Parameters.AddWithValue("block", block.Buffer);
          count += command.ExecuteNonQuery();
        }

        session.Commit();
      }

      return count;
    }

    /// <summary>
    /// Rewrites min, max and block of existing tiles, matched by pair and one-based start; END_POS
    /// is left as it was.
    /// </summary>
    public int UpdateBlocks(NumId quantPairId, IEnumerable<CompressedBedGraphTile> blocks) {
      int count = 0;

      using (SQLiteSession session = LocalDb.OpenSession(false)) {
        foreach (CompressedBedGraphTile block in blocks) {
          using SQLiteCommand command = session.CreateCommand(
              @"UPDATE QUANT_TILE SET MIN_VALUE = :minValue, MAX_VALUE = :maxValue, BLOCK = :block
                WHERE QUANT_PAIR_ID = :quantPairId AND START_POS = :startPos");
          command.Parameters.AddWithValue("quantPairId", quantPairId);
          command.Parameters.AddWithValue("startPos", block.Start + 1);
          command.Parameters.AddWithValue("minValue", block.MinValue);
          command.Parameters.AddWithValue("maxValue", block.MaxValue);
          command.Parameters.AddWithValue("block", block.Buffer);
          // A tile with no matching row updates nothing and adds 0. For example, three tiles with
          // one missing return 2.
          count += command.ExecuteNonQuery();
        }

        session.Commit();
      }
      return count;
    }

    /// <summary>
    /// The file path match ignores case, and quantRunId is not used by the query. An empty or null
    /// path throws ArgumentNullException.
    /// </summary>
    public IList<BedGraphMap> GetBedGraphMaps(NumId quantRunId, string filePath, out ICollection<KeyValuePair<string, NumId>> matches) {
      if (String.IsNullOrEmpty(filePath)) {
        throw new ArgumentNullException(nameof(filePath));
      }

      List<BedGraphMap> maps = new List<BedGraphMap>();
      matches = new List<KeyValuePair<string, NumId>>();

      using (SQLiteSession session = LocalDb.OpenSession()) {
        // Sorting by map name, then start, keeps each map's tiles together and in ascending order.
        // That is what the grouping loop and AddLast rely on.
        using (SQLiteCommand command = session.CreateCommand(
          @"select
              p.original_map_name, p.map_id, t.start_pos, t.end_pos, t.min_value, t.max_value
            from quant_tile t
            join quant_run_pair p on p.quant_pair_id = t.quant_pair_id
            join quant_run r on r.quant_run_id = p.quant_run_id
            where lower(r.file_path) = lower(:filePath)
            order by p.original_map_name, t.start_pos")) {
          command.Parameters.AddWithValue("filePath", filePath);
          string currentMapName = null;
          BedGraphMap map = null;
          SparseSortedList<BedGraphTileBase> currentList = null;

          using (SQLiteDataReader reader = command.ExecuteReader()) {
            while (reader.Read()) {
              string mapName = reader.GetString(0);
              NumId mapId = reader.IsDBNull(1) ? NumId.INVALID_ID : new NumId(reader.GetInt64(1));

              // A change of map name starts a new BedGraphMap with its own tile list. The MAP_ID
              // of that map's first row decides whether a name/id pair is added to matches.
              if (!Object.Equals(currentMapName, mapName)) {
                currentMapName = mapName;
                currentList = new SparseSortedList<BedGraphTileBase>();

                map = new BedGraphMap(currentList) {
                  MapName = mapName,
                  StartPos = Double.NaN,
                  EndPos = Double.NaN,
                  OriginalFileName = filePath
                };
                maps.Add(map);

                if (mapId.IsValid) {
                  matches.Add(new KeyValuePair<string, NumId>(mapName, mapId));
                }
              }

              // Builds a min/max-only tile from the stored positions and values. Null values
              // become NaN, and no block data is read here.
              QuantRunLowResolutionTile t = new QuantRunLowResolutionTile(
                  reader.GetInt32(2),
                  reader.GetInt32(3),
                  reader.IsDBNull(4) ? double.NaN : reader.GetDouble(4),
                  reader.IsDBNull(5) ? double.NaN : reader.GetDouble(5));
              currentList.AddLast(new KeyValuePair<int, BedGraphTileBase>(t.Start, t));
              map.StartPos = QualaraUtil.SafeMin(t.Start, map.StartPos);
              map.EndPos = QualaraUtil.SafeMax(t.End, map.EndPos);
            }
          }
        }
      }

      // After grouping, each map's range is combined with 0 through SafeMin and SafeMax, and fixed
      // start and end tolerances are set.
      foreach (BedGraphMap aMap in maps) {
        aMap.StartPos = QualaraUtil.SafeMin(0, aMap.StartPos);
        aMap.EndPos = QualaraUtil.SafeMax(0, aMap.EndPos);
        aMap.StartPosTolerance = 1;
        aMap.EndPosTolerance = 64000;
      }

      // The final order comes from NaturalCompare on map name, replacing the plain text order used
      // by the SQL.
      maps.Sort((m1, m2) => m1.MapName.NaturalCompare(m2.MapName));
      return maps;
    }

    /// <summary>
    /// Returns null when the database is absent or no run joins a file record for this path,
    /// compared without case.
    /// </summary>
    public override IExternalFileRecord GetExternalFileRecord(string filePath) {
      if (!CheckDatabasePresent(false)) {
        return null;
      }

      using (SQLiteSession session = LocalDb.OpenSession()) {
        // The columns are the same as RECORD_QUERY_BASE, with a case-insensitive path filter
        // added.
        using (SQLiteCommand command = session.CreateCommand(
          @"SELECT 
              r.RECORD_ID, r.FILE_PATH, r.FILE_LENGTH, r.LAST_MODIFIED, ifnull(q.MAP_SET_ID, 0) MAP_SET_ID,
              q.MAP_SET_NAME
            FROM FILE_RECORD r
            JOIN QUANT_RUN q on r.FILE_PATH = q.FILE_PATH
            WHERE lower(r.FILE_PATH) = lower(:filePath)")) {
          command.Parameters.AddWithValue("filePath", filePath);
          using (SQLiteDataReader reader = command.ExecuteReader()) {
            if (reader.Read()) {
              return PopulateExternalFileRecord(reader);
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Lists every file record that has a QUANT_RUN row. It gives an empty list when the database
    /// is absent.
    /// </summary>
    public override IList<IExternalFileRecord> GetExternalFileRecords() {
      List<IExternalFileRecord> records = new List<IExternalFileRecord>();

      if (!CheckDatabasePresent(false)) {
        return records;
      }

      using (SQLiteSession session = LocalDb.OpenSession()) {
        using (SQLiteCommand command = session.CreateCommand(RECORD_QUERY_BASE)) {
          using (SQLiteDataReader reader = command.ExecuteReader()) {
            while (reader.Read()) {
              records.Add(PopulateExternalFileRecord(reader));
            }
          }
        }
      }
      return records;
    }

    /// <summary>
    /// The base reads the common file columns from the same reader. This override adds the map set
    /// id from column 4 and the name from column 5.
    /// </summary>
    protected override ExternalFileRecord PopulateExternalFileRecord(SQLiteDataReader reader) {
      ExternalFileRecord record = base.PopulateExternalFileRecord(reader);
      // Because both queries wrap MAP_SET_ID in ifnull(…, 0), this column is not null for them,
      // and a run without a map set gives NumId(0).
      record.MapSetId = reader.IsDBNull(4) ? NumId.INVALID_ID : new NumId(reader.GetInt64(4));
      record.MapSetName = reader.IsDBNull(5) ? null : reader.GetString(5);
      return record;
    }

    /// <summary>
    /// Takes the name/id pairs that GetBedGraphMaps reports in matches. The path match ignores case
    /// throughout.
    /// </summary>
    public bool UpdateMapSet(string filePath, NumId mapSetId, string mapSetName, IEnumerable<KeyValuePair<string, NumId>> mapMatches) {
      using (SQLiteSession session = LocalDb.OpenSession(false)) {
        // With a valid map set id, the id and name are stored on the run and each listed original
        // map name gets its MAP_ID.
        if (mapSetId.IsValid) {
          using SQLiteCommand command2 = session.CreateCommand(
            @"update quant_run set map_set_id = :mapSetId, map_set_name = :mapSetName where lower(file_path) = lower(:path)");
          command2.Parameters.AddWithValue("mapSetId", mapSetId.Value);
          command2.Parameters.AddWithValue("mapSetName", mapSetName);
          command2.Parameters.AddWithValue("path", filePath);
          // If no run matches the path, it returns false before Commit, so none of the updates
          // above are committed.
          if (command2.ExecuteNonQuery() <= 0) {
            return false;
          }

          // Each match updates every pair of the run with that original name. Names not listed
          // keep whatever MAP_ID they had.
          foreach (KeyValuePair<string, NumId> match in mapMatches) {
            using SQLiteCommand command3 = session.CreateCommand(
              @"update quant_run_pair set map_id = :mapId where original_map_name = :mapName
                  and quant_run_id in
                    (select quant_run_id from quant_run where lower(file_path) = lower(:path))");
            command3.Parameters.AddWithValue("mapId", match.Value.Value);
            command3.Parameters.AddWithValue("mapName", match.Key);
            command3.Parameters.AddWithValue("path", filePath);
            command3.ExecuteNonQuery();
          }

          session.Commit();
          return true;
        } else {
          using SQLiteCommand command = session.CreateCommand("update quant_run set map_set_id = null, map_set_name = null where lower(file_path) = lower(:path)");
          // With an invalid map set id, the run's map set columns and every pair's MAP_ID are set
          // to null, and mapMatches is not read.
          command.Parameters.AddWithValue("path", filePath);
          if (command.ExecuteNonQuery() <= 0) {
            return false;
          }

          using SQLiteCommand command2 = session.CreateCommand(
            @"update quant_run_pair set map_id = null where quant_run_id in 
              (select quant_run_id from quant_run where lower(file_path) = lower(:path))");
          command2.Parameters.AddWithValue("path", filePath);
          command2.ExecuteNonQuery();

          session.Commit();
          return true;
        }
      }
    }

    /// <summary>
    /// No intermediate data is kept in this store; the result is null for any track id.
    /// </summary>
    public byte[] LoadBedGraphIntermediateData(NumId trackId) {
      return null;
    }

    // The local file store holds no database tracks, so, as with the other track queries here,
    // there is no value to give.
    public Tuple<double, double> GetMaxValueOnMapSet(NumId mapSetId, string trackName) {
      return null;
    }

    /// <summary>
    /// Returns null for any track id.
    /// </summary>
    public Tuple<double, double> GetMaxValueOnTrack(NumId trackId) {
      return null;
    }

    /// <summary>
    /// Does nothing; the data passed in is discarded.
    /// </summary>
    public void SaveTrackMiddleData(NumId trackId, byte[] scalerBinary) {
    }

    #region IBedGraphDaoInternal

    /// <summary>
    /// trackId and quantRunId are not used. Tiles are matched by exact file path and map name, and
    /// a null or empty map name returns null rather than an empty list.
    /// </summary>
    public ICollection<CompressedBedGraphTile> LoadBlocks(NumId trackId, NumId quantRunId, string originalFileName, string originalMapName, ICollection<int> tileStartNucs) {
      if (String.IsNullOrEmpty(originalMapName)) {
        return null;
      }

      const string SELECT_BLOCK_BASE =
        @"SELECT  
            START_POS, END_POS, MIN_VALUE, MAX_VALUE,
            length(block) len, BLOCK
          FROM QUANT_TILE
          JOIN QUANT_RUN_PAIR USING (QUANT_PAIR_ID)
          JOIN QUANT_RUN USING (QUANT_RUN_ID)
          WHERE file_path = :filePath
            AND ORIGINAL_MAP_NAME = :originalMapName ";

      List<CompressedBedGraphTile> result = new List<CompressedBedGraphTile>();
      using (SQLiteSession session = LocalDb.OpenSession(true)) {
        // QueryUtils.SplitInClause splits the requested starts into groups, and each group becomes
        // one query with its own IN list.
        foreach (IEnumerable<int> t in QueryUtils.SplitInClause(tileStartNucs)) {
          IList<int> tileSubset = t.CastList<int>();

          StringBuilder sql = new StringBuilder(SELECT_BLOCK_BASE);
          sql.Append("  AND START_POS IN (");
          string sep = "";

          // Builds one named parameter per start. For example, two starts give "START_POS IN
          // (:pos0, :pos1)".
          for (int i = 0; i < tileSubset.Count; i++) {
            sql.Append(sep).Append(":pos").Append(i);
            sep = ", ";
          }
          sql.Append(")");

          using (SQLiteCommand command = session.CreateCommand(sql.ToString())) {
            command.Parameters.AddWithValue("filePath", originalFileName);
            command.Parameters.AddWithValue("originalMapName", originalMapName);

            for (int i = 0; i < tileSubset.Count; i++) {
              // Each zero-based start is bound one-based; for example, starts 0 and 4096 become 1
              // and 4097.
              command.Parameters.AddWithValue("pos" + i, tileSubset[i] + 1);
            }

            using (SQLiteDataReader reader = command.ExecuteReader()) {
              while (reader.Read()) {
                result.Add(CreateTile(reader));
              }
            }
          }
        }
      }

      // Tiles are in the order the queries return them, not the order requested. Starts with no
      // stored tile are simply absent.
      return result;
    }
    #endregion
  }
}
