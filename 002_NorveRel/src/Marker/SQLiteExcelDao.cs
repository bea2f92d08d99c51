/*
 * Keeps a local SQLite store of Excel file records and, for each file, the names of the maps found
 * in it together with the map ids they were matched to. Records are looked up by file path,
 * compared without regard to case. Each lookup and update method returns null or false without
 * touching the store when CheckDatabasePresent(false) fails. FILE_RECORD rows carry an optional
 * map set, EXTERNAL_MAP rows point at them through RECORD_ID, and UpdateMapSet and LoadMappings
 * write and read those matches.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.Files;
using NorveRel.SQLite;

namespace NorveRel.Marker
{
  public class SQLiteExcelDao : SQLiteDaoBase
  {
    /// <summary>
    /// Column order matters: PopulateExternalFileRecord reads MAP_SET_ID at index 4 and
    /// MAP_SET_NAME at index 5, and ifnull turns a missing map set id into 0 so GetInt64 never
    /// meets a null.
    /// </summary>
    const string RECORD_QUERY_BASE = @"SELECT
  r.RECORD_ID, r.FILE_PATH, r.FILE_LENGTH, r.LAST_MODIFIED, ifnull(r.MAP_SET_ID, 0) MAP_SET_ID, r.MAP_SET_NAME
FROM
  FILE_RECORD r ";
    public SQLiteExcelDao() : base("ExcelFiles.db", false)
    {
    }

    protected override void CreateTables(SQLiteSession session)
    {
      // IF NOT EXISTS lets this run against a store that already has the table; ORIGINAL_MAP_NAME
      // is required, while MAP_NAME and MAP_ID may stay null.
      SQLiteHelper.ExecuteDdl(session, @"CREATE TABLE IF NOT EXISTS [EXTERNAL_MAP] (
  [EXTERNAL_MAP_ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT
, [RECORD_ID] INTEGER NOT NULL REFERENCES [FILE_RECORD]([RECORD_ID])
, [ORIGINAL_MAP_NAME] VARCHAR2(512) NOT NULL
, [MAP_NAME] VARCHAR2(512)
, [MAP_ID] INTEGER
)");
    }
    public override IExternalFileRecord GetExternalFileRecord(string filePath)
    {
      if (!CheckDatabasePresent(false))
        return null;
      using (var session = LocalDb.OpenSession(true))
      {
        using (var selectCommand = session.CreateCommand(
          RECORD_QUERY_BASE + "WHERE lower(r.FILE_PATH) = lower(:filePath)"))
        {
          selectCommand.Parameters.AddWithValue("filePath", filePath);
          using (var r = selectCommand.ExecuteReader())
          {
            // Only the first row the reader returns is used.
            if (r.Read())
            {
              return PopulateExternalFileRecord(r);
            }
          }
        }
      }
      return null;
    }
    protected override ExternalFileRecord PopulateExternalFileRecord(SQLiteDataReader r)
    {
      var result = base.PopulateExternalFileRecord(r);
      result.MapSetId = new NumId(r.GetInt64(4));
      if (!r.IsDBNull(5))
      {
        result.MapSetName = r.GetString(5);
      }
      return result;
    }
    public override IList<IExternalFileRecord> GetExternalFileRecords()
    {
      // A missing store yields null, while a store that holds no records yields an empty list.
      if (!CheckDatabasePresent(false))
        return null;
      var result = new List<IExternalFileRecord>();
      using (var session = LocalDb.OpenSession(true))
      {
        using (var selectCommand = session.CreateCommand(RECORD_QUERY_BASE))
        {
          using (var r = selectCommand.ExecuteReader())
          {
            while (r.Read())
            {
              result.Add(PopulateExternalFileRecord(r));
            }
          }
        }
      }
      return result;
    }

    public bool UpdateMapSet(string filePath, NumId mapSetId, string mapSetName, IEnumerable<KeyValuePair<string,NumId>> mapMatches)
    {
      if (!CheckDatabasePresent(false))
        return false;
      using (var session = LocalDb.OpenSession(false))
      {
        // A valid map set id records the set and its map matches; any other id instead clears the
        // set and every map id of the file.
        if (mapSetId.IsValid)
        {
          using (var updateCommand = session.CreateCommand(
            "update file_record set map_set_id = :mapSetId, map_set_name = :mapSetName where lower(file_path) = lower(:path)"))
          {
            updateCommand.Parameters.AddWithValue("mapSetId", mapSetId.Value);
            updateCommand.Parameters.AddWithValue("mapSetName", mapSetName);
            updateCommand.Parameters.AddWithValue("path", filePath);
            // If no FILE_RECORD row matches the path, there is nothing to attach matches to, so
            // the method returns false before committing anything.
            if (updateCommand.ExecuteNonQuery() <= 0)
              return false;
          }
          // Map names are matched exactly against ORIGINAL_MAP_NAME, unlike the path; a name with
          // no EXTERNAL_MAP row updates nothing and is not reported.
          foreach (var reply in mapMatches)
          {
            using (var updateCommand = session.CreateCommand(
              @"update external_map set map_id = :mapId
  where original_map_name = :mapName
  and record_id in
    (select record_id from file_record where lower(file_path) = lower(:path))"
            ))
            {
              updateCommand.Parameters.AddWithValue("mapId", reply.Value.Value);
              updateCommand.Parameters.AddWithValue("mapName", reply.Key);
              updateCommand.Parameters.AddWithValue("path", filePath);
              updateCommand.ExecuteNonQuery();
            }
          }
          session.Commit();
          return true;
        }
        using (var updateCommand = session.CreateCommand(
          "update file_record set map_set_id = null, map_set_name = null where lower(file_path) = lower(:path)"))
        {
          updateCommand.Parameters.AddWithValue("path", filePath);
          if (updateCommand.ExecuteNonQuery() <= 0)
            return false;
        }
        using (var updateCommand = session.CreateCommand(
          @"update external_map set map_id = null
  where record_id in
  (select record_id from file_record where lower(file_path) = lower(:path))"
          ))
        {
          updateCommand.Parameters.AddWithValue("path", filePath);
          updateCommand.ExecuteNonQuery();
        }
        session.Commit();
      }
      return true;
    }
    public bool DeleteRecord(string filePath)
    {
      if (!CheckDatabasePresent(false))
        return false;
      using (var session = LocalDb.OpenSession(false))
      {
        // Child EXTERNAL_MAP rows go first, in the same session, so the file record is removed
        // after nothing refers to it and both deletes share one commit.
        using (var updateCommand = session.CreateCommand(
          @"delete from external_map where record_id in (
  select record_id from file_record where lower(file_path) = lower(:filePath))"))
        {
          updateCommand.Parameters.AddWithValue("filePath", filePath);
          updateCommand.ExecuteNonQuery();
        }
        var result = DeleteExternalFileRecord(session, filePath);
        session.Commit();
        return result;
      }
    }

    public IDictionary<string,NumId> LoadMappings(string filePath)
    {
      if (!CheckDatabasePresent(false))
        return null;
      var result = new Dictionary<string, NumId>();
      using (var session = LocalDb.OpenSession(true))
      {
        using (var selectCommand = session.CreateCommand(
          @"select m.original_map_name, ifnull(m.map_id, 0) from external_map m
  join file_record r on m.record_id = r.record_id
  where lower(r.file_path) = lower(:filePath)"))
        {
          selectCommand.Parameters.AddWithValue("filePath", filePath);
          using (var r = selectCommand.ExecuteReader())
          {
            while (r.Read())
            {
              // ifnull reads an unmatched map as 0, which is kept only if it passes IsValid; when
              // two rows share a name, the later one overwrites the earlier in the dictionary.
              var mapId = new NumId(r.GetInt64(1));
              if (mapId.IsValid)
              {
                result[r.GetString(0)] = mapId;
              }
            }
          }
        }
      }
      return result;
    }
  }
}
