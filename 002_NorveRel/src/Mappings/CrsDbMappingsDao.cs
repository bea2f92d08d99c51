/*
 * Buffers mapping writes for one database and passes every other call to the static MappingsDb
 * helpers. On MySQL, QTL mappings are queued in a bulk insert, and their MAPPING_IDs are assigned
 * in the client counting up from the table's highest existing id. On other databases QTL mappings
 * go straight through MappingsDb. Qualifier inserts and updates are queued on every database.
 * Callers poll IsBulkCommandNeedToBeExecuted and call CommitInsertedRecords to flush the queues;
 * no queued row reaches the database before that.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Exceptions;
using NorveRel.Common;

namespace NorveRel.Mappings
{
  public class CrsDbMappingsDao : NorveRelBase, IMappingsDao, IMappingsWriterDao
  {
    readonly QualaraDb db;
    readonly BulkInsertSqlOperation qtlMappingBulkInsert;
    readonly BulkInsertSqlOperation mappingQualifierBulkInsert;
    readonly BulkUpdateMultiWhereClauseSqlOperation mappingQualifierBulkUpdate;
    bool isMappingBulkInsertSupported;
    /// <summary>
    /// Last id handed out for a queued MK_MAPPING row; it stays -1 unless the constructor reads the
    /// current maximum, and it is only advanced when bulk insert is supported.
    /// </summary>
    long lastMappingIdValue = -1;
    /// <summary>
    /// Holds, per qualifier name, the mapping id that name was last queued for; duplicates are
    /// detected only against this one entry, using the default case-sensitive string comparison.
    /// </summary>
    Dictionary<string, NumId> lastInsertedMappingIdAssignedToQualifierNameDict;
    public CrsDbMappingsDao(QualaraDb db)
    {
      this.db = db;
      isMappingBulkInsertSupported = db.IsMySQL;
      if (isMappingBulkInsertSupported)
      {
        lastMappingIdValue = QualaraDbHelper.GetMaxFieldValue(db, "MK_MAPPING", "MAPPING_ID");
      }
      qtlMappingBulkInsert = new BulkInsertSqlOperation(db, "MK_MAPPING",
        "MAPPING_ID", "QTL_ID", "TRACK_ID", "ANALYSIS", "MAP_START_POS", "MAP_END_POS", "LOD_SCORE", "LOD_CODE");
      mappingQualifierBulkInsert = new BulkInsertSqlOperation(db, "MAPPING_QUALIFIER", "MAPPING_ID", "QUAL_NAME", "QUAL_VALUE");
      mappingQualifierBulkUpdate = new BulkUpdateMultiWhereClauseSqlOperation(db, "MAPPING_QUALIFIER", "QUAL_VALUE", new List<string>() { "MAPPING_ID", "QUAL_NAME" });
      lastInsertedMappingIdAssignedToQualifierNameDict = new Dictionary<string, NumId>();
    }
    public int DeleteMappings(IList<NumId> mappingIds)
    {
      return MappingsDb.DeleteMappings(db, mappingIds);
    }
    public void CommitInsertedRecords()
    {
      // Mapping rows are inserted first so the qualifiers queued for their ids follow them, and
      // queued updates run last because each targets a qualifier row that was queued for insert
      // earlier.
      qtlMappingBulkInsert.Execute(db, true);
      mappingQualifierBulkInsert.Execute(db, true);
      mappingQualifierBulkUpdate.Execute(db, true);
    }

    public void InsertMappingQualifier(NumId mappingId, string qualifierName, string qualifierValue, AddMode addMode = AddMode.AddAnyway)
    {
      // A null or empty value is dropped before the name is checked, so an empty name paired with
      // an empty value does not throw.
      if (string.IsNullOrEmpty(qualifierValue))      
        return;      
      if (string.IsNullOrEmpty(qualifierName))
        throw new ArgumentNullException(nameof(qualifierName));
      // Only a repeat of the most recent mapping id for this name counts as a duplicate: queuing
      // name X for ids 7, 8, then 7 again is not caught, since the entry for X then holds 8.
      if (lastInsertedMappingIdAssignedToQualifierNameDict.ContainsKey(qualifierName)
        && lastInsertedMappingIdAssignedToQualifierNameDict[qualifierName] == mappingId)
      {
        // AddAnyway, like any mode not listed here, falls through and queues another insert for
        // the same id and name.
        switch (addMode)
        {
          case AddMode.AddOrDie: throw new QualaraException(
            "The marker qualifier of " + qualifierName + " already exists.");
          case AddMode.AddOrUpdate:
            mappingQualifierBulkUpdate.AddUpdate(qualifierValue,
              new List<ICollection<object>> { new List<object> { mappingId }, new List<object> { qualifierName } });
            return;
        }
      }
      lastInsertedMappingIdAssignedToQualifierNameDict[qualifierName] = mappingId;
      mappingQualifierBulkInsert.Add(mappingId, qualifierName, qualifierValue);
    }
    public NumId InsertMarkerMapping(NumId trackId, NumId markerId, string displayName, string analysis, double startPos, double? endPos,
      AddMode addMode = AddMode.AddAnyway)
    {
      return MappingsDb.InsertMarkerMapping(db, trackId, markerId, displayName, analysis, startPos, endPos, null, addMode);
    }

    public string InsertOrSelectMappingMethod(string mappingMethod, string analysisType = null, string description = null)
    {
      return MappingsDb.InsertOrSelectMappingMethod(db, mappingMethod, analysisType, description);
    }

    public NumId InsertQtlMapping(NumId trackId, NumId qtlId, string displayName, string analysis, double startPos,
      double? endPos, double? lod, string lodCode, AddMode addMode = AddMode.AddAnyway)
    {
      if (!isMappingBulkInsertSupported)
        return MappingsDb.InsertQtlMapping(db, trackId, qtlId, displayName, analysis, startPos, endPos, lod, lodCode, addMode);
      // The pre-increment yields the next free id: with a stored maximum of 41, the first queued
      // mapping gets 42 and the second 43.
      var mappingId = new NumId(++lastMappingIdValue);
      qtlMappingBulkInsert.Add(mappingId, qtlId, trackId, analysis, startPos, endPos, lod, lodCode);
      return mappingId;
    }
    public bool IsBulkCommandNeedToBeExecuted()
    {
      // Only the two insert queues are checked; true means at least one of them takes no more rows
      // until CommitInsertedRecords runs.
      return !qtlMappingBulkInsert.CanAdd() || !mappingQualifierBulkInsert.CanAdd();
    }
    public void RebuildMappingIndex()
    {
      MappingsDb.RebuildMappingIndex(db);
    }

    public IList<NumId> SelectMappingIds(IList<NumId> markerIds)
    {
      return MappingsDb.SelectMappingIds(db, markerIds);
    }


    public IList<NumId> SelectMappingIdsByQtlIds(IList<NumId> qtlIds)
    {
      return MappingsDb.SelectMappingIdsByQtlIds(db, qtlIds);
    }

    public IList<NumId> SelectMappingIdsByRunId(NumId runId, ISet<NumId> foundMarkers = null,
      ISet<NumId> foundTracks = null)
    {
      return MappingsDb.SelectMappingIdsByRunId(db, runId, foundMarkers, foundTracks);
    }

    public IList<NumId> SelectMappingIdsByTrackIds(IList<NumId> trackIds, ISet<NumId> foundMarkers = null)
    {
      return MappingsDb.SelectMappingIdsByTrackIds(db, trackIds, foundMarkers);
    }

   
  }
}
