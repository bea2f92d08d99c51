/*
 * Runs the SQL behind the mapping operations against MK_MAPPING and the MAPPING_QUALIFIER,
 * QTL_CONFIDENCE_INTERVAL and ANALYSIS tables, with each method taking the database handle as its
 * first argument and keeping no state. Single-row inserts honour AddMode by first looking for an
 * existing row, then failing, updating or inserting, and generated MAPPING_IDs come back through a
 * RETURNING clause. Methods that take id lists bind them in batches of 1000 and concatenate the
 * results. Deletion removes the rows that refer to a mapping before the mapping rows themselves.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Exceptions;
using NorveRel.Common;

namespace NorveRel.Mappings
{
  public static class MappingsDb
  {
    public static void RebuildMappingIndex(QualaraDb db)
    {
      // USER_INDEXES and the CTXSYS.CONTEXT index type are Oracle features; an existing text index
      // on QUAL_VALUE is rebuilt, otherwise it is created, so the call can be repeated.
      if (db.ExistsB("SELECT * FROM USER_INDEXES WHERE INDEX_NAME = 'MAPPING_QUALIFIER_CTX_IDX'"))
      {
        db.DmlB("ALTER INDEX MAPPING_QUALIFIER_CTX_IDX REBUILD");
      }
      else
      {
        db.DmlB("CREATE INDEX MAPPING_QUALIFIER_CTX_IDX ON MAPPING_QUALIFIER (QUAL_VALUE) INDEXTYPE IS CTXSYS.CONTEXT NOPARALLEL");
      }
    }

    public static string InsertOrSelectMappingMethod(QualaraDb db, string mappingMethod,
      string analysisType = null, string description = null)
    {
      string result;
      // Returns the stored ANALYSIS value when one matches; otherwise it inserts the row and
      // returns the argument, so either way the caller gets the key now present in ANALYSIS.
      if (db.TrySelectScalarB("SELECT ANALYSIS FROM ANALYSIS WHERE ANALYSIS=:mappingMethod", out result, "mappingMethod", mappingMethod))
      {
        return result;
      }
      db.DmlB("INSERT INTO ANALYSIS(ANALYSIS, ANALYSIS_TYPE, DESCRIPTION) VALUES (:mappingMethod, :analysisType, :description)",
        "mappingMethod", mappingMethod, "analysisType", analysisType, "description", description);
      return mappingMethod;
    }
    public static NumId InsertMarkerMapping(QualaraDb db, NumId trackId, NumId markerId, string displayName, string analysis, double startPos, double? endPos,
      double? score, AddMode addMode = AddMode.AddAnyway)
    {
      // With AddAnyway the existence query is skipped and a new row is always inserted, even for a
      // track and marker that already have one.
      if (addMode != AddMode.AddAnyway
        && db.ExistsB("SELECT MAPPING_ID FROM MK_MAPPING WHERE TRACK_ID=:trackId AND MARKER_ID=:markerId",
          "markerId", markerId, "trackId", trackId))
      {
        switch (addMode)
        {
          case AddMode.AddOrDie: throw new QualaraException(
            $"The mapping of {displayName} for marker:{markerId} at track:{trackId} already exists.");
          // Rewrites the existing row for this track and marker and returns its MAPPING_ID through
          // RETURNING, so callers treat an update and an insert alike.
          case AddMode.AddOrUpdate:
            return db.InsertScalarB<NumId>(
              @"UPDATE MK_MAPPING SET ANALYSIS=:analysis, MAP_START_POS=:startPos, MAP_END_POS=:endPos, SCORE=:score WHERE TRACK_ID=:trackId AND MARKER_ID=:markerId
  RETURNING MAPPING_ID INTO :mappingId<numid,out>", "markerId", markerId, "trackId", trackId,
              "analysis", analysis, "startPos", startPos, "endPos", endPos, "score", score);
        }
      }
      // Reached for new rows and for AddAnyway; the database generates MAPPING_ID, which is read
      // back through the out parameter.
      return db.InsertScalarB<NumId>(
        @"INSERT INTO MK_MAPPING(MARKER_ID, TRACK_ID, ANALYSIS, MAP_START_POS, MAP_END_POS, SCORE) VALUES (:markerId, :trackId, :analysis, :startPos, :endPos, :score)
  RETURNING MAPPING_ID INTO :mappingId<numid,out>", "markerId", markerId, "trackId", trackId,
        "analysis", analysis, "startPos", startPos, "endPos", endPos, "score", score);
    }

    public static NumId InsertQtlMapping(QualaraDb db, NumId trackId, NumId qtlId, string displayName, string analysis, double startPos,
      double? endPos, double? lod, string lodCode, AddMode addMode = AddMode.AddAnyway)
    {
      // Follows the same pattern as InsertMarkerMapping, but is keyed on QTL_ID and stores
      // LOD_SCORE and LOD_CODE instead of SCORE; MARKER_ID is left out of the insert.
      if (addMode != AddMode.AddAnyway
        && db.ExistsB("SELECT MAPPING_ID FROM MK_MAPPING WHERE TRACK_ID=:trackId AND QTL_ID=:qtlId",
          "qtlId", qtlId, "trackId", trackId))
      {
        switch (addMode)
        {
          case AddMode.AddOrDie: throw new QualaraException(
            $"The mapping of {displayName} for qtl:{qtlId} at track:{trackId} already exists.");
          case AddMode.AddOrUpdate:
            return db.InsertScalarB<NumId>(
              @"UPDATE MK_MAPPING SET ANALYSIS=:analysis, MAP_START_POS=:startPos, MAP_END_POS=:endPos, LOD_SCORE=:lod, LOD_CODE=:lodCode 
  WHERE TRACK_ID=:trackId AND QTL_ID=:qtlId
  RETURNING MAPPING_ID INTO :mappingId<numid,out>", "qtlId", qtlId, "trackId", trackId,
              "analysis", analysis, "startPos", startPos, "endPos", endPos, "lod", lod, "lodCode", lodCode);
        }
      }
      return db.InsertScalarB<NumId>(
        @"INSERT INTO MK_MAPPING(QTL_ID, TRACK_ID, ANALYSIS, MAP_START_POS, MAP_END_POS, LOD_SCORE, LOD_CODE) VALUES (:qtlId, :trackId, :analysis, :startPos, :endPos, :lod, :lodCode)
  RETURNING MAPPING_ID INTO :mappingId<numid,out>", "qtlId", qtlId, "trackId", trackId,
        "analysis", analysis, "startPos", startPos, "endPos", endPos, "lod", lod, "lodCode", lodCode);
    }

    public static void InsertMappingQualifier(QualaraDb db, NumId mappingId, string qualifierName, string qualifierValue,
      AddMode addMode = AddMode.AddAnyway)
    {
      // A null or empty value is skipped before the name is validated, so no row is written for it
      // in any mode.
      if (string.IsNullOrEmpty(qualifierValue))
        return;

      if (string.IsNullOrEmpty(qualifierName))
        throw new System.ArgumentNullException(nameof(qualifierName));

      // The check ignores case: a stored name Gene matches a new qualifierName of gene, because
      // both sides are lowered.
      if (addMode != AddMode.AddAnyway
        && db.ExistsB(
          "SELECT QUAL_NAME FROM MAPPING_QUALIFIER WHERE LOWER(QUAL_NAME)=:qualifierName AND MAPPING_ID=:mappingId",
          "qualifierName", qualifierName.ToLower(), "mappingId", mappingId))
      {
        switch (addMode)
        {
          case AddMode.AddOrDie: throw new QualaraException(
            "The marker qualifier of " + qualifierName + " already exists.");
          // QUAL_NAME is also set, so the stored name takes the casing of the latest call, and
          // Gene becomes gene in the example above.
          case AddMode.AddOrUpdate:
            // The WHERE clause binds the lowered name against LOWER(QUAL_NAME), as the existence
            // check does.
            db.DmlB(
              "UPDATE MAPPING_QUALIFIER SET QUAL_NAME=:qualifierName, QUAL_VALUE=:qualifierValue WHERE LOWER(QUAL_NAME)=:qualifierNameLower AND MAPPING_ID=:mappingId",
              "qualifierName", qualifierName, "qualifierValue", qualifierValue, "mappingId", mappingId,
              "qualifierNameLower", qualifierName.ToLower());
            break;
        }
        // Once a match exists, no insert follows in any mode, so no second row is added for a name
        // that differs only in case.
        return;
      }
      db.DmlB("INSERT INTO MAPPING_QUALIFIER (MAPPING_ID, QUAL_NAME, QUAL_VALUE) VALUES(:mappingId, :qualifierName, :qualifierValue)"
       , "qualifierName", qualifierName, "qualifierValue", qualifierValue, "mappingId", mappingId);
    }

    public static IList<NumId> SelectMappingIds(QualaraDb db, IList<NumId> markerIds)
    {
      var mappingIds = new List<NumId>();
      if (markerIds.Count == 0)
        return mappingIds;
      // Each batch of at most 1000 ids is a separate query: 2500 marker ids give three queries of
      // 1000, 1000 and 500 ids, and their rows are appended in that order.
      foreach (var markerIdsPart in markerIds.SplitSequence(1000))
      {
        using (var r = db.SelectB(
          $@"
SELECT MAPPING_ID
FROM mk_mapping WHERE MARKER_ID IN (:markerIds<list(numid)>)", "markerIds", markerIdsPart.ToList()))
        {
          while (r.Read())
          {
            mappingIds.Add(r.GetNumId("MAPPING_ID"));
          }
        }
      }
      return mappingIds;
    }

    public static IList<NumId> SelectMappingIdsByQtlIds(QualaraDb db, IList<NumId> qtlIds)
    {
      var mappingIds = new List<NumId>();
      if (qtlIds.Count == 0)
        return mappingIds;
      foreach (var qtlIdsPart in qtlIds.SplitSequence(1000))
      {
        using (var r = db.SelectB(
          @"SELECT MAPPING_ID FROM MK_MAPPING WHERE QTL_ID IN (:qtlIds<list(numid)>)", "qtlIds", qtlIdsPart.ToList()))
        {
          while (r.Read())
          {
            mappingIds.Add(r.GetNumId("MAPPING_ID"));
          }
        }
      }
      return mappingIds;
    }

    public static IList<NumId> SelectMappingIdsByRunId(QualaraDb db, NumId runId, ISet<NumId> foundMarkers = null, ISet<NumId> foundTracks = null)
    {
      // MARKER_ID and TRACK_ID are selected only when the matching set is supplied, so the reader
      // below never asks for a column the query left out; the join on MARKER keeps only mappings
      // whose marker belongs to the run.
      var markerIdMappingIdSql =
           "SELECT MAPPING_ID"
           + (foundMarkers != null ? ", MARKER_ID" : "")
           + (foundTracks != null ? ", TRACK_ID" : "")
           + " FROM MARKER JOIN MK_MAPPING USING (MARKER_ID) WHERE RUN_ID=:runId";
      var mappingIds = new List<NumId>();
      using (var mappingCmd = db.SelectB(markerIdMappingIdSql, "runId", runId))
      {
        while (mappingCmd.Read())
        {
          mappingIds.Add(mappingCmd.GetNumId("MAPPING_ID"));
          // The sets collect ids as a side effect: a marker mapped on several tracks adds one
          // MAPPING_ID per row but is held once in foundMarkers.
          if (foundMarkers != null)
          {
            foundMarkers.Add(mappingCmd.GetNumId("MARKER_ID"));
          }
          if (foundTracks != null)
          {
            foundTracks.Add(mappingCmd.GetNumId("TRACK_ID"));
          }
        }
      }
      return mappingIds;
    }

    public static IList<NumId> SelectMappingIdsByTrackIds(QualaraDb db, IList<NumId> trackIds, ISet<NumId> foundMarkers = null)
    {
      var mappingIds = new List<NumId>();
      if (trackIds.Count == 0)
        return mappingIds;
      var markerIdMappingIdSql =
        "SELECT MAPPING_ID" + (foundMarkers != null ? ", MARKER_ID" : "") + " FROM MK_MAPPING WHERE TRACK_ID IN (:trackIds<list(numid)>)";
      foreach (var trackIdsPart in trackIds.SplitSequence(1000))
      {
        using (var mappingCmd = db.SelectB(markerIdMappingIdSql, "trackIds", trackIdsPart.ToList()))
        {
          while (mappingCmd.Read())
          {
            mappingIds.Add(mappingCmd.GetNumId("MAPPING_ID"));
            if (foundMarkers != null)
            {
              // MARKER_ID is read as nullable because QTL mappings written by InsertQtlMapping do
              // not set it; such rows still contribute their MAPPING_ID.
              var markerId = mappingCmd.GetNumIdNullable("MARKER_ID");
              if (markerId != null)
              {
                foundMarkers.Add(markerId.Value);
              }
            }
          }
        }
      }
      return mappingIds;
    }
    public static IList<NumId> SelectMarkerIds(QualaraDb db, IList<NumId> mappingIds)
    {
      var markerIds = new List<NumId>();
      if (mappingIds.Count == 0)
        return mappingIds;
      foreach (var mappingIdsPart in mappingIds.SplitSequence(1000))
      {
        using (var r = db.SelectB(
          @"SELECT MARKER_ID FROM MK_MAPPING WHERE MAPPING_ID IN (:mappingIds<list(numid)>)", "mappingIds",
          mappingIdsPart.ToList()))
        {
          while (r.Read())
          {
            var markerId = r.GetNumId("MARKER_ID");
            // Only ids that pass IsValid are kept, so the result can be shorter than the number of
            // rows read.
            if (markerId.IsValid)
            {
              markerIds.Add(markerId);
            }
          }
        }
      }
      return markerIds;
    }

    public static int DeleteMappings(QualaraDb db, IList<NumId> mappingIds)
    {
      if (mappingIds.Count == 0)
        return 0;
      // This cheap test compares the first and last elements with the count: for [5, 6, 7], 7 - 5
      // = 2 = 3 - 1, so the sorted copy is then scanned for any gap larger than one.
      if (mappingIds.Count > 1 && (mappingIds[mappingIds.Count-1].Value-mappingIds[0].Value == mappingIds.Count-1))
      {
        //ids are sequential, use simple %Id > minId and %Id < maxId clause
        var ids = mappingIds.Select(n => n.Value).ToList();
        ids.Sort();
        var consecutive = true;
        for (var i = 0; i < ids.Count - 1; i++)
        {
          if (ids[i + 1] - ids[i] != 1)
          {
            consecutive = false;
            break;
          }
        }
        // In the example the three range deletes cover ids 5 to 7. Child tables are cleared before
        // MK_MAPPING so that no qualifier or confidence interval still refers to a removed
        // mapping, and only the MK_MAPPING count is returned.
        if (consecutive)
        {
          db.DmlB("DELETE FROM QTL_CONFIDENCE_INTERVAL WHERE :minId <= MAPPING_ID AND MAPPING_ID <= :maxId", "minId",
            mappingIds[0].Value, "maxId", mappingIds[mappingIds.Count - 1].Value);
          db.DmlB("DELETE FROM MAPPING_QUALIFIER WHERE :minId <= MAPPING_ID AND MAPPING_ID <= :maxId", "minId",
            mappingIds[0].Value, "maxId", mappingIds[mappingIds.Count - 1].Value);
          return db.DmlB("DELETE FROM MK_MAPPING WHERE :minId <= MAPPING_ID AND MAPPING_ID <= :maxId", "minId",
            mappingIds[0].Value, "maxId", mappingIds[mappingIds.Count - 1].Value);
        }
      }
      // Handles a single id or a list that is not one consecutive run; the total counts only the
      // MK_MAPPING rows removed across all batches.
      var deleted = 0;
      foreach (var mappingIdsPart in mappingIds.SplitSequence(1000))
      {
        var part = mappingIdsPart.ToList();
        db.DmlB(@"DELETE FROM QTL_CONFIDENCE_INTERVAL
          WHERE MAPPING_ID IN (:mappingIds<list(numid)>)", "mappingIds", part);
        db.DmlB(@"DELETE FROM MAPPING_QUALIFIER WHERE MAPPING_ID IN (:mappingIds<list(numid)>)",
          "mappingIds", part);
        // Ids are bound in batches of 1000, as the select methods do.
        deleted += db.DmlB(@"DELETE FROM MK_MAPPING WHERE MAPPING_ID IN (:mappingIds<list(numid)>)",
          "mappingIds", part);
      }
      return deleted;

    }
  }
}
