/*
 * Reads and writes marker data in a Qualara database: marker, assay and organism lists for a map
 * set, filtered marker searches on a map, track and cytoband contents, scaffold links,
 * marker-to-annotation links, and inserts of markers, names, qualifiers, sequences and mappings.
 * Methods without a QualaraDb argument open their own connection with the inherited
 * ConnectionString and hand it to an overload that takes the connection, so callers holding a
 * connection can run several calls on it. Several lookups take a map id, resolve its map set
 * through the inherited GetMapSetId, and look only at tracks with order_no 0. Mapping positions
 * are stored one greater than the Interval values given, and MappingExists applies the same shift
 * so that a later lookup matches what was inserted. SelectMarkerIds resolves names in stages,
 * first on a map, then by organism, then across all markers, and only passes names not yet found
 * to each later stage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Db;

namespace NorveRel
{
  /// <summary>
  /// A stateless set of static query and insert helpers. Its only field is a static query string,
  /// and it uses ConnectionString and GetMapSetId from MapDb.
  /// </summary>
  public class MarkerDb : MapDb
  {               
    /// <summary>
    /// Finds all the marker types for the given map.
    /// </summary>
    /// <param name="mapId">Map ID for which to search.</param>
    /// <param name="markerTypes">Populated parameter.</param>
    /// <returns>True, if the map set of the given map was found; false otherwise.</returns>
    public static bool GetMapSetMarkerTypes(NumId mapId, ref Dictionary<string, string> markerTypes)
    {
      // A null dictionary is replaced, and that new instance is handed back through the ref
      // parameter. A dictionary that already holds entries is added to, not cleared.
      if (markerTypes == null) 
        markerTypes = new Dictionary<string, string>();

      using (var db = new QualaraDb(ConnectionString))
      {
        NumId msId;
        // The map id is turned into its map set id first. If that fails, the method returns false,
        // and the caller gets back an empty dictionary or its own unchanged one.
        if (!GetMapSetId(db, mapId, out msId))
        {
          return false;
        }

        // Only markers mapped on order_no 0 tracks of any map in the set are counted. nvl shows
        // the type name when the marker_type row has no display text. distinct applies to the
        // whole row (type and text), not just the type.
        var sql =
          "select distinct(mr.marker_type), nvl(mt.display_text, mt.type_name) as display_text " +
          "from mk_mapping mg inner join " +
          "track t on mg.track_id = t.track_id inner join " +
          "mk_map m on m.map_id = t.map_id inner join " +
          "marker mr on mg.marker_id = mr.marker_id inner join " +
          "marker_type mt on mt.type_name = mr.marker_type " +
          "where t.order_no = 0 and m.map_set_id = :mapSetId";

        using (var rs = db.SelectB(sql, "mapSetId", msId))
        {
          while (rs.NextRow())
          {
            var markerType = rs.GetString("marker_type");
            var qualValue = rs.GetString("display_text");
            // The indexer is used instead of Add, so a type seen twice overwrites its earlier text
            // and never throws. The last row read wins.
            markerTypes[markerType] = qualValue;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Finds all the marker types within the given mapSetId.
    /// </summary>
    /// <param name="mapSetId">Map Set Id to search.</param>
    /// <returns>List of marker types.</returns>
    public static IList<string> GetMapSetMarkerTypes(NumId mapSetId)
    {
      // Unlike the ref overload above, this one takes a map set id directly, not a map id. It
      // opens a connection only for the call.
      using (var db = new QualaraDb(ConnectionString))
        return GetMapSetMarkerTypes(db, mapSetId);
    }

    /// <summary>
    /// Finds all the marker types within the given mapSetId.
    /// </summary>
    /// <param name="mapSetId">Map Set Id to search.</param>
    /// <returns>List of marker types.</returns>
    public static List<string> GetMapSetMarkerTypes(QualaraDb db, NumId mapSetId)
    {
      var ls = new List<string>();
      // This query does not filter on order_no, so markers on every track of every map in the set
      // count. It also does not use marker_type, so raw type names are returned without display
      // text.
      const string sql = @"select distinct marker_type from map_set ms
               join mk_map mp using(map_set_id)
               join track using(map_id)
               join mk_mapping using(track_id)
               join marker using(marker_id)
               where map_set_id=:mapSetId";

      using (var rs = db.SelectB(sql, "mapSetId", mapSetId))
        while (rs.NextRow())
          ls.Add(rs.GetString(0));

      return ls;
    }

    /// <summary>
    /// Finds all the assay types within the given mapId.
    /// </summary>
    /// <param name="mapId">Map ID for which to search.</param>
    /// <param name="assayTypes">Populated parameter.</param>
    /// <returns>True, if the map set of the given map was found; false otherwise.</returns>
    public static bool GetMapSetAssayTypes(NumId mapId, ref Dictionary<string, string> assayTypes)
    {
      // Same null handling as GetMapSetMarkerTypes: a null dictionary is replaced and returned
      // through ref, and existing entries are kept.
      if (assayTypes == null)
        assayTypes = new Dictionary<string, string>();

      using (var db = new QualaraDb(ConnectionString))
      {
        NumId msId;
        if (!GetMapSetId(db, mapId, out msId))
        {
          return false;
        }

        // The inner join to assay_type drops markers whose assay type has no row there.
        // display_text is selected raw, and the fallback is done in C# below.
        const string sql =
          "select distinct(mr.assay_type), at.display_text from mk_mapping mg inner join track t on t.track_id = mg.track_id" +
          " inner join mk_map m on m.map_id = t.map_id inner join marker mr on mg.marker_id = mr.marker_id inner join assay_type at on at.assay_type_name = mr.assay_type where t.order_no = 0 and m.map_set_id = :mapSetId";
        using (var rs = db.SelectB(sql, "mapSetId", msId))
        {
          while (rs.NextRow())
          {
            var descr = rs.GetString("display_text");
            var key = rs.GetString("assay_type");
            // An empty or null display text falls back to the key. For example, the row
            // (assay_type "X", display_text null) stores "X" → "X".
            if (string.IsNullOrEmpty(descr))
              descr = key;
            assayTypes[key] = descr;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Finds all the marker source organisms within the given mapId.
    /// </summary>
    /// <param name="mapId">Map ID for which to search.</param>
    /// <param name="dictionary">Populated parameter.</param>
    /// <returns>True, if the map set of the given map was found; false otherwise.</returns>
    public static bool GetMapSetSourceOrganism(NumId mapId, ref Dictionary<NumId, string> dictionary)
    {
      // The dictionary is keyed by organism id and maps to the organism name. A null argument is
      // replaced, as in the methods above.
      if (dictionary == null)
        dictionary = new Dictionary<NumId, string>();

      using (var db = new QualaraDb(ConnectionString))
      {
        NumId msId;
        if (!GetMapSetId(db, mapId, out msId))
        {
          return false;
        }

        // Uses comma joins with the join conditions in the WHERE clause, limited to order_no 0
        // tracks of the map set. It is sorted by name in SQL, but the results are stored in a
        // Dictionary keyed by id.
        const string sql = @"select distinct(o.id), o.name from mk_mapping mg, track t, mk_map m, marker mr, organism o where " +
                           " mg.track_id = t.track_id and m.map_id = t.map_id and mg.marker_id = mr.marker_id and mr.source_organism_id = o.id " +
                           " and m.map_set_id = :mapSetId and t.order_no = 0 order by o.name";

        using (var rs = db.SelectB(sql, "mapSetId", msId))
        {
          while (rs.NextRow())
          {
            var id = rs.GetNumId("id");
            var descr = rs.GetString("name");
            dictionary[id] = descr;
          }
        }

        // Returning inside the using block still disposes the connection before the caller gets
        // control.
        return true;
      }
    }

    /// <summary>
    /// Finds markers in a given map based on provided parameters.
    /// </summary>
    /// <param name="mapId">Map ID for which to search.</param>
    /// <param name="markerName">Marker name or expression, like M*1_1.</param>
    /// <param name="markerTypes">List of marker types.</param>
    /// <param name="sourceOrganism">List of source organisms.</param>
    /// <param name="assayTypes">List of assay types.</param>
    /// <param name="qualifiers">Dictionary of qualifiers.</param>
    public static List<CommonModels.MarkerIntervalModel> QueryMapMarkers(
            NumId mapId, string markerName, List<string> markerTypes, List<NumId> sourceOrganism, List<string> assayTypes,
            Dictionary<string, List<string>> qualifiers)
    {
      // Builds a WHERE prefix in which each restriction ends with " and ", so it can be placed
      // directly before the fixed map_id condition. parameters holds alternating name and value
      // entries, the flat form that SelectB takes.
      StringBuilder sbRestrictions = new StringBuilder();
      var parameters = new List<object>();
      if (!string.IsNullOrEmpty(markerName))
      {
        // The marker name is bound unchanged to a SQL LIKE, so any LIKE wildcard characters in it
        // act as wildcards. A null or empty name adds no restriction.
        sbRestrictions.Append("primary_name like :markerName and ");
        parameters.Add("markerName");
        parameters.Add(markerName);
      }

      if (markerTypes != null && markerTypes.Count > 0)
      {
        // The <list(varchar)> suffix binds the whole list as the IN list. A null or empty list
        // adds no restriction, so every marker type is allowed.
        sbRestrictions.Append("marker_type in (:markerTypes<list(varchar)>) and ");
        parameters.Add("markerTypes");
        parameters.Add(markerTypes);
      }

      // Organism ids are written into the SQL text, not bound. For example, ids 5 and 7 give
      // "source_organism_id in (5, 7) and ". A non-null but empty list leaves sb empty and adds
      // nothing.
      if (sourceOrganism != null)
      {
        StringBuilder sb = new StringBuilder();
        foreach (var organism in sourceOrganism)
        {
          if (sb.Length == 0)
            sb.AppendFormat("source_organism_id in ({0}", organism);
          else
            sb.AppendFormat(", {0}", organism);
        }

        // The closing parenthesis and the trailing "and" are added only when at least one id
        // opened the IN clause.
        if (sb.Length > 0)
          sb.Append(") and ");
        sbRestrictions.Append(sb);
      }

      if (assayTypes != null && assayTypes.Count > 0)
      {
        sbRestrictions.Append("assay_type in (:assayTypes<list(varchar)>) and ");
        parameters.Add("assayTypes");
        parameters.Add(assayTypes);
      }

      if (qualifiers != null)
      {
        // qualIndex gives each used qualifier its own parameter names (qualName0/qualValues0,
        // qualName1/qualValues1, …). It increases only for qualifiers whose value list is not
        // empty, so skipped ones leave no gaps.
        int qualIndex = 0;
        foreach (var qualifier in qualifiers)
        {
          if (qualifier.Value.Count > 0)
          {
            // Each qualifier adds a separate subquery joined by AND. A marker must therefore match
            // every qualifier, but only one of the listed values for each. For example,
            // {color:[red,blue], size:[L]} requires (color red or blue) and size L.
            sbRestrictions.AppendFormat(
              "m.marker_id in (select marker_id from marker_qualifier where qual_name = :qualName{0} and qual_value in (:qualValues{0}<list(varchar)>)) and ",
              qualIndex);
            parameters.Add("qualName" + qualIndex);
            parameters.Add(qualifier.Key);
            parameters.Add("qualValues" + qualIndex);
            parameters.Add(qualifier.Value);
            qualIndex++;
          }
        }
      }

      var result = new List<CommonModels.MarkerIntervalModel>();
      // The restrictions are inserted at {0}, right after "where". Since each ends with "and", the
      // text stays valid, and with no restrictions it reads "where  t.map_id …". Only the map's
      // order_no 0 track is searched, and results are ordered by start position.
      string query = string.Format(
              "select " +
              "  mg.score, " +
              "  m.marker_id, " +
              "  mg.map_start_pos, " +
              "  mg.map_end_pos, " +
              "  m.primary_name, " +
              "  m.marker_type, " +
              " mg.mapping_id " +
              "from track t " +
              "inner join mk_mapping mg on t.track_id = mg.track_id " +
              "inner join marker m on m.marker_id = mg.marker_id " +
              "where {0} " +
              "t.map_id = :mapId and t.order_no = 0 " +
              "order by mg.map_start_pos", sbRestrictions);

      // mapId is appended last, after all optional parameters, and then the list is flattened for
      // SelectB.
      parameters.Add("mapId");
      parameters.Add(mapId);

      using (var db = new QualaraDb(ConnectionString))
      using (var rs = db.SelectB(query, parameters.ToArray()))
      {
        foreach (var record in rs)
        {
          double start = record.GetDouble("map_start_pos");
          double? end = record.GetDoubleNullable("map_end_pos");
          var name = record.GetString("primary_name");
          NumId markerId = record.GetNumId("marker_id");
          var score = record.GetDoubleNullable("score");
          // A null end position becomes a point interval at start. For example, start 12.5 with
          // end null gives the interval 12.5–12.5.
          result.Add(new CommonModels.MarkerIntervalModel(markerId, start, end ?? start, score)
          {
            Name = name,
            MappingId = record.GetNumId("mapping_id"),
          });
        }
      }

      return result;
    }

    //Method returns a distinct list of all markers that have a connection to a specified track, including connections to itself.
    public static List<NumId> GetConnectedMarkers(QualaraDb db, NumId trackId1, NumId trackId2)
    {
      // The HashSet removes duplicates, because one marker can appear in many pairs and in both
      // columns.
      HashSet<NumId> connections = new HashSet<NumId>();
      // The second branch swaps the track roles and the output columns. Pairs match when the
      // markers share a marker_name display name or are the same marker. Both ids of every pair
      // are collected, so the result holds markers from both tracks.
      var query =
          "select mk1.marker_id as from_marker_id, mk2.marker_id as to_marker_id\r\n" +
          "   from mk_mapping mk1\r\n" +
          "   join marker_name mn1 on mn1.marker_id = mk1.marker_id,\r\n" +
          "        mk_mapping mk2\r\n" +
          "   join marker_name mn2 on mn2.marker_id = mk2.marker_id\r\n" +
          "   WHERE mk1.track_id = :trackId1\r\n" +
          "     AND MK2.TRACK_ID = :trackId2\r\n" +
          "     AND (MN1.DISPLAY_NAME = MN2.DISPLAY_NAME or mk1.marker_id = mk2.marker_id)\r\n" +
          "   union  \r\n" +
          "   select mk2.marker_id as from_marker_id, mk1.marker_id as to_marker_id\r\n" +
          "   from mk_mapping mk1\r\n" +
          "   join marker_name mn1 on mn1.marker_id = mk1.marker_id,\r\n" +
          "        mk_mapping mk2\r\n" +
          "   join marker_name mn2 on mn2.marker_id = mk2.marker_id\r\n" +
          "   WHERE mk1.track_id = :trackId2\r\n" +
          "     AND MK2.TRACK_ID = :trackId1\r\n" +
          "     AND (MN1.DISPLAY_NAME = MN2.DISPLAY_NAME or mk1.marker_id = mk2.marker_id)";

      using (var rs = db.SelectB(query, "trackId1", trackId1, "trackId2", trackId2))
      {
        while (rs.NextRow())
        {
          connections.Add(rs.GetNumId("from_marker_id"));
          connections.Add(rs.GetNumId("to_marker_id"));
        }
      }

      // The order of the returned list comes from the HashSet and is not sorted.
      return connections.ToList();
    }

    /// <summary>
    /// Opens a connection only for this call and delegates to the overload below.
    /// </summary>
    public static IList<string> GetMarkerQualifierNamesForMapSet(NumId mapSetId)
    {
      using (var db = new QualaraDb(ConnectionString))
        return GetMarkerQualifierNamesForMapSet(db, mapSetId);
    }

    public static List<string> GetMarkerQualifierNamesForMapSet(QualaraDb db, NumId mapSetId)
    {
      var ls = new List<string>();
      // Collects distinct qualifier names from markers mapped on any track of any map in the set.
      // There is no order_no filter.
      const string sql = @"select distinct qual_name from marker_qualifier 
               join mk_mapping using(marker_id)
               join track using(track_id)
               join mk_map using(map_id) where map_set_id=:mapSetId";
      using (var rs = db.SelectB(sql, "mapSetId", mapSetId))
        while (rs.NextRow())
          ls.Add(rs.GetString(0));

      return ls;
    }

    public static List<Plate.MarkerAnnotLink> GetLinkedMarkers(QualaraDb db, NumId annotMapId, NumId genTrackId)
    {
            // Links markers on the given track to annotations that share genome DNA with the
            // annotation map. "mapId" is bound to annotMapId and "trackId" to genTrackId.
            var query = "select from_marker_id marker_id, annot_id, mr.log10_pvalue \r\n" +
                        "            from marker_relation mr\r\n" +
                        "            join mk_mapping mk on MK.MARKER_ID=MR.FROM_MARKER_ID\r\n" +
                        "            join track t on t.track_id = mk.track_id\r\n" +
                        "            join gdna_annot ga on GA.ANNOT_ID=MR.TO_ANNOT_ID\r\n" +
                        "            join mk_map mp on mp.genome_dna_Id=ga.genome_dna_id\r\n" +
                        "            where t.TRACK_ID=:trackId and mp.MAP_ID = :mapId";

      // Selection and filtering of the links are shared with GetLinkedMarkersForTracks through
      // FindLinkedMarkers.
      return FindLinkedMarkers(db, query, "mapId", annotMapId, "trackId", genTrackId);
    }

    public static List<Plate.MarkerAnnotLink> GetLinkedMarkersForTracks(QualaraDb db, NumId annotTrackId, NumId markerTrackId)
    {
      // The base joins match GetLinkedMarkers. The join that ties the annotation to its track is
      // chosen below, so the query is finished step by step.
      string query = "select from_marker_id marker_id, annot_id, mr.log10_pvalue \r\n" +
                    "            from marker_relation mr\r\n" +
                    "            join mk_mapping mk on MK.MARKER_ID=MR.FROM_MARKER_ID\r\n" +
                    "            join track tm on tm.track_id = mk.track_id\r\n" +
                    "            join gdna_annot ga on GA.ANNOT_ID=MR.TO_ANNOT_ID\r\n" +
                    "            join mk_map mp on mp.genome_dna_Id=ga.genome_dna_id ";
      // When AnnotDb.CanLoadByTrackId allows it, the annotation's own track_id is joined directly.
      // Otherwise its track is found by the same method on the annotation map.
      query += AnnotDb.CanLoadByTrackId(db) ? "join track ta on ta.track_id = ga.track_id " : "join track ta on ta.method = ga.method and ta.map_id = mp.map_id ";

      query += "where tm.TRACK_ID =:markerTrackId and ta.track_id = :annotTrackId ";
      
      return FindLinkedMarkers(db, query, "markerTrackId", markerTrackId, "annotTrackId", annotTrackId);
    }

    /// <summary>
    /// p holds the alternating parameter name/value pairs from the caller and is passed to SelectB
    /// unchanged.
    /// </summary>
    private static List<Plate.MarkerAnnotLink> FindLinkedMarkers(QualaraDb db, string query, params object[] p)
    {
      var tempMarkToLinks =
              new Qualara.Collections.Generic.QualaraDictionary<NumId, List<Plate.MarkerAnnotLink>>();
      using (var rs = db.SelectB(query, p))
      {
        while (rs.NextRow())
        {
          var l = new Plate.MarkerAnnotLink()
          {
            AnnotId = rs.GetNumId("annot_id"),
            LogPvalue = rs.GetDouble("log10_pvalue"),
            MarkerId = rs.GetNumId("marker_id")
          };
          // No entry is created before this line, so indexing with a marker id not seen yet must
          // give a new list. Links are grouped per marker id.
          tempMarkToLinks[l.MarkerId].Add(l);
        }
      }

      var markToLinks = new List<Plate.MarkerAnnotLink>();
      foreach (var markerLinks in tempMarkToLinks)
      {
        // After each group is sorted by MarkerAnnotLink's own ordering, only its first element is
        // considered. So each marker adds at most one link.
        markerLinks.Value.Sort();
        // The first link is kept only when log10 p is below -20, meaning p < 1e-20. For example,
        // -25 is kept and -15 is dropped, which also removes that marker.
        if (markerLinks.Value[0].LogPvalue < -20)
          markToLinks.Add(markerLinks.Value[0]);
      }

      return markToLinks;
    }

    /// <summary>
    /// Reads the given result set to the end but does not dispose it. The caller owns the result
    /// set.
    /// </summary>
    public static IList<Plate.AnnotAnnotLink> PopulateAnnotAnnotLinks(QualaraResultSet rs)
    {
      var result = new List<Plate.AnnotAnnotLink>();

      // When both rank columns exist, a row is kept only if rank_no and rank_no_rev are each null
      // or 1. For example, (1, null) is kept and (1, 2) is dropped. Kept links always get Rank 1.
      if (rs.HasColumn("rank_no") && rs.HasColumn("rank_no_rev"))
      {
        while (rs.NextRow())
        {
          var rank1 = rs.GetInt32Nullable("rank_no");
          if (!rank1.HasValue || rank1.Value == 1)
          {
            var rank2 = rs.GetInt32Nullable("rank_no_rev");
            if (!rank2.HasValue || rank2.Value == 1)
            {
              result.Add(new Plate.AnnotAnnotLink()
              {
                AnnotId1 = rs.GetNumId("from_id"),
                AnnotId2 = rs.GetNumId("to_id"),
                Rank = 1
              });
            }
          }
        }
      }
      else
      {
        // Without rank columns, every row is kept, again with Rank 1.
        while (rs.NextRow())
        {
          result.Add(new Plate.AnnotAnnotLink()
          {
            AnnotId1 = rs.GetNumId("from_id"),
            AnnotId2 = rs.GetNumId("to_id"),
            Rank = 1
          });
        }
      }

      return result;
    }


    /// <summary>
    /// Returns all track ids of the map in order_no order. It throws when no track has order_no 0,
    /// and that includes a map with no tracks at all.
    /// </summary>
    public static IEnumerable<NumId> GetTrackIds(QualaraDb db, NumId mapId)
    {
      var track = new List<NumId>();

      const string sql = @"select track_id, order_no from track where map_id=:mapId order by order_no";

      using (var rs = db.SelectB(sql, "mapId", mapId))
      {
        bool foundGeneticTrack = false;
        while (rs.NextRow())
        {
          var trackId = rs.GetNumId("track_id");
          track.Add(trackId);

          var orderNo = rs.GetInt32("order_no");
          if (orderNo == 0)
            foundGeneticTrack = true;
        }
        // The check runs only after all rows are read, so the full list has been built before the
        // exception is thrown.
        if (!foundGeneticTrack)
          throw new Qualara.Exceptions.QualaraException("No main track for mapId " + mapId);
      }
      return track;
    }

    /// <summary>
    /// Every row is read into a list before returning. The result can therefore be used after the
    /// connection is disposed, as FillMarkerTrackModel does.
    /// </summary>
    public static IEnumerable<CommonModels.MarkerIntervalModel> StreamTrackMarkers(QualaraDb db, NumId trackId)
    {
      List<CommonModels.MarkerIntervalModel> result = new List<CommonModels.MarkerIntervalModel>();
      // Rows are sorted by start plus end, with end defaulting to start, which is twice the
      // midpoint. For example, 10–20 sorts as 30 and a point at 14 as 28, so the point comes
      // first.
      using (var rs = db.SelectB("select \r\n" +
                                 "               m.score, map_start_pos, map_end_pos, primary_name, m.marker_id, display_name, \r\n" +
                                 "               m.mapping_id \r\n" +
                                 "              from mk_mapping m, track t, marker mm\r\n" +
                                 "              where t.track_id=:trackId\r\n" +
                                 "              and M.TRACK_ID=T.TRACK_ID \r\n" +
                                 "              and mm.marker_id=m.marker_id\r\n" +
                                 "              order by (map_start_pos+nvl(map_end_pos,map_start_pos))", "trackId", trackId))
      {
        foreach (var r in rs)
        {
          var start = r.GetDouble("map_start_pos");
          var end = r.GetDoubleNullable("map_end_pos");
          // The display_name column is used, falling back to primary_name only when it is null. An
          // empty string is kept as is.
          string name = r.GetString("display_name") ?? r.GetString("primary_name");
          NumId markerId = r.GetNumId("marker_id");
          var score = r.GetDoubleNullable("score");
          var m = new CommonModels.MarkerIntervalModel(markerId, start, end ?? start, score)
          {
            Name = name,
            MappingId = r.GetNumId("mapping_id"),
          };
          result.Add(m);
        }
      }
      return result;
    }

    public static bool FillMarkerTrackModel(NumId trackId,
      List<CommonModels.MarkerIntervalModel> intervals)
    {
      // The caller's list is cleared first. The method returns true only when the track had at
      // least one marker.
      intervals.Clear();

      using (var db = new QualaraDb(ConnectionString))
      {
        intervals.AddRange(StreamTrackMarkers(db, trackId));
      }

      return intervals.Count > 0;
    }

    public static bool FillCytobandTrackModel(QualaraDb db, NumId trackId, List<CommonModels.Cytoband> cytobands)
    {
      cytobands.Clear();
      // A marker appears only if it has a GieStain qualifier and a FULL_NAME name row. Because of
      // the joins, a marker with two such rows of either kind produces more than one cytoband.
      using (var rs = db.SelectB(@"SELECT 
               O.NAME AS ORGANISM_NAME, MARKER_ID, MAPPING_ID,
               PRIMARY_NAME, N.DISPLAY_NAME AS FULL_NAME, MAP_START_POS, MAP_END_POS, 
               QUAL_VALUE AS GIESTAIN
                  FROM MK_MAPPING
                  JOIN MARKER USING (MARKER_ID)
                  JOIN MARKER_NAME N USING (MARKER_ID)
                  JOIN MARKER_QUALIFIER USING(MARKER_ID)
                  JOIN ORGANISM O ON (O.ID = SOURCE_ORGANISM_ID)
                  WHERE QUAL_NAME = 'GieStain'
                  AND NAME_TYPE = 'FULL_NAME'
                  AND TRACK_ID = :trackId
                  ORDER BY MAP_START_POS", "trackId", trackId))
      {
        foreach (var r in rs)
        {
          var organismName = r.GetString("ORGANISM_NAME");
          var markerId = r.GetNumId("MARKER_ID");
          var markerName = r.GetString("PRIMARY_NAME");
          var markerFullName = r.GetString("FULL_NAME");
          // Positions are read as Int32 here, while other methods in this class read the same
          // columns as doubles.
          var markerStart = r.GetInt32("MAP_START_POS");
          var markerEnd = r.GetInt32("MAP_END_POS");
          var giemsa = r.GetString("GIESTAIN");
          var mapping = r.GetNumId("MAPPING_ID");
          // The GieStain qualifier value is passed as the stain field of each Cytoband.
          cytobands.Add(new CommonModels.Cytoband(organismName, markerId,
            markerName, markerFullName, markerStart, markerEnd, giemsa, mapping));
        }
      }
      return cytobands.Count > 0;
    }

    public static string GetGiemsaStainFromMarkerId(NumId markerId)
    {
      using (var db = new QualaraDb(ConnectionString))
        return GetGiemsaStainFromMarkerId(db, markerId);
    }

    /// <summary>
    /// Looks up the marker's GieStain qualifier value with a single scalar query.
    /// </summary>
    public static string GetGiemsaStainFromMarkerId(QualaraDb db, NumId markerId)
    {
      string giemsaStain;
      db.SelectScalarStringB(@"SELECT QUAL_VALUE FROM MARKER_QUALIFIER WHERE QUAL_NAME = 'GieStain' AND MARKER_ID = :markerId"
          , out giemsaStain, "markerId", markerId);
      return giemsaStain;
    }

    public static bool FillCytobandTrackModel(NumId trackId, List<CommonModels.Cytoband> cytobands)
    {
      using (var db = new QualaraDb(ConnectionString))
      {
        return FillCytobandTrackModel(db, trackId, cytobands);
      }
    }

    /// <summary>
    /// A null trackId returns false right away. The list is not cleared, so rows are appended, and
    /// the result is true if the list ends up non-empty, counting entries it already had.
    /// </summary>
    public static bool FillScaffoldTrackModel(QualaraDb db, NumId? trackId,
      IList<CommonModels.ScaffoldMapping> scaffolds)
    {
      if (!trackId.HasValue)
        return false;

      // Only scaffolds with more than one connection are read, starting with the highest
      // connection count.
      using (var rs = db.SelectB(@"select scaf_map_id,gen_anchor, dist_to_start, dist_to_end, mp.accession_no
               from scaffold_map_genetic join mk_map mp on mp.map_id=scaf_map_id 
               where scaf_track_id=:trackId 
               and cnt_conn > 1
               order by cnt_conn desc", "trackId", trackId))
      {
        while (rs.NextRow())
        {
          scaffolds.Add(new CommonModels.ScaffoldMapping
          {
            MappingId = rs.GetNumId("scaf_map_id"),
            GenAnchor = rs.GetDouble("gen_anchor"),
            DistToStart = (int)rs.GetDouble("dist_to_start"),
            DistToEnd = (int)rs.GetDouble("dist_to_end"),
            Name = rs.GetString("accession_no")
          });
        }
      }
      return scaffolds.Count > 0;
    }

    public static bool FillScaffoldTrackModel(NumId? trackId, IList<CommonModels.ScaffoldMapping> scaffolds)
    {
      using (var db = new QualaraDb(ConnectionString))
      {
        return FillScaffoldTrackModel(db, trackId, scaffolds);
      }
    }

    public static IEnumerable<CommonModels.MapMapping> GetMainTracksForMapSet(NumId mapSetId)
    {
      using (var db = new QualaraDb(ConnectionString))
        return GetMainTracksForMapSet(db, mapSetId);
    }

    /// <summary>
    /// Works in two phases. First it builds one MapMapping per map on that map's lowest-order
    /// track. Then it attaches that track's marker positions, using the dictionary keyed by track
    /// id.
    /// </summary>
    public static IEnumerable<CommonModels.MapMapping> GetMainTracksForMapSet(QualaraDb db, NumId mapSetId)
    {
      var result = new List<CommonModels.MapMapping>();
      var trackMarkerMap = new Dictionary<NumId, CommonModels.MapMapping>();
      // The subquery finds the smallest order_no across the whole map set, not per map. A map that
      // has no track with that number is left out. Rows follow the map's order_no.
      var query = @"
            select track_id, map_name, centro_pos, accession_no, start_pos, end_pos
            from mk_map mp
            join track t using(map_id)
            where map_set_id = :mapSetId and t.order_no = (select min(tt.order_no) from track tt join mk_map using(map_id) where map_set_id=:mapSetId)
            order by mp.order_no";
      using (var rs = db.SelectB(query, "mapSetId", mapSetId))
      {
        while (rs.NextRow())
        {
          var mm = new CommonModels.MapMapping { Map = new CommonModels.MkMapModel
          {
            Name = rs.GetString("map_name"),
            CentroPos = (float?)rs.GetDoubleNullable("centro_pos"),
            AccessionNo = rs.GetString("accession_no"),
            Start = rs.GetDouble("start_pos"),
            End = rs.GetDouble("end_pos"),
          } };
          var trackId = rs.GetNumId("track_id");

          result.Add(mm);
          // The same MapMapping object goes into both the returned list and the lookup, so markers
          // added through the dictionary show up in the result.
          trackMarkerMap.Add(trackId, mm);
        }
      }

      // pos is the mapping's midpoint, with a null end treated as start. For example, 10–20 gives
      // 15.
      var infoQuery = @"
            select track_id, marker_id, mapping_id, 
                   (map_start_pos + nvl(map_end_pos, map_start_pos))/2 pos
            from mk_mapping 
            where track_id in (:trackIds<list(numid)>)";

      // Track ids are bound in chunks from SplitSequence(1000), one query per chunk.
      foreach (var b in trackMarkerMap.Keys.SplitSequence(1000))
      {
        using (var rs = db.SelectB(infoQuery,
                 "trackIds", b))
        {
          while (rs.NextRow())
          {
            var pos = rs.GetDouble("pos");
            // Each marker is reduced to a zero-length interval at its midpoint with a null score.
            var m = new CommonModels.MarkerIntervalModel(rs.GetNumId("marker_id"), pos, pos, null)
            {
              MappingId = rs.GetNumId("mapping_id")
            };
            trackMarkerMap[rs.GetNumId("track_id")].Markers.Add(m);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns a list of marker ids from a given list of marker ids that contains specified qualifier name.
    /// </summary>
    /// <param name="markerIds">Source list of marker ids.</param>
    /// <param name="qualName">Qualifier name.</param>
    /// <returns>List of marker ids that have given qualifier.</returns>
    public static IList<NumId> GetMarkersWithQualifiers([JetBrains.Annotations.NotNull] List<NumId> markerIds,
            string qualName)
    {
      // Opens a connection only for this call and delegates to the overload below.
      using (var db = new QualaraDb(ConnectionString))
        return GetMarkersWithQualifiers(db, markerIds, qualName);
    }

    /// <summary>
    /// Returns a list of marker ids from a given list of marker ids that contains specified qualifier name.
    /// </summary>
    /// <param name="markerIds">Source list of marker ids.</param>
    /// <param name="qualName">Qualifier name.</param>
    /// <returns>List of marker ids that have given qualifier.</returns>
    public static IList<NumId> GetMarkersWithQualifiers(QualaraDb db, [JetBrains.Annotations.NotNull] List<NumId> markerIds,
      string qualName)
    {
      var list = new List<NumId>();
      // An empty input returns an empty list without querying. The SQL has no distinct, so a
      // marker with several rows for the same qualifier name appears more than once.
      if (markerIds.Count > 0)
      {
        // The ids are split by QueryUtils.SplitInClause and each chunk is converted with CastList
        // to the NumId list that the <list(numid)> binding expects.
        foreach (var b in QueryUtils.SplitInClause(markerIds))
        {
          using (var rs = db.SelectB(
            "select marker_id from marker_qualifier where qual_Name=:qualName and marker_id in (:markerIds<list(numid)>)", 
            "qualName", qualName, 
            "markerIds", Qualara.Common.QualaraUtil.CastList<NumId>(b)))
          {
            while (rs.NextRow())
            {
              list.Add(rs.GetNumId(0));
            }
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Returns a list of marker ids from a given list of marker ids that have specified type.
    /// </summary>
    /// <param name="markerIds">Source list of marker ids.</param>
    /// <param name="markerType">Marker type.</param>
    /// <returns>List of marker ids that have given type.</returns>
    public static IList<NumId> GetMarkersOfType(List<NumId> markerIds, string markerType)
    {
      // Opens a connection only for this call and delegates to the overload below.
      using (var db = new QualaraDb(ConnectionString))
        return GetMarkersOfType(db, markerIds, markerType);
    }

    /// <summary>
    /// Returns a list of marker ids from a given list of marker ids that have specified type.
    /// </summary>
    /// <param name="markerIds">Source list of marker ids.</param>
    /// <param name="markerType">Marker type.</param>
    /// <returns>List of marker ids that have given type.</returns>
    public static IList<NumId> GetMarkersOfType(QualaraDb db, List<NumId> markerIds, string markerType)
    {
      var list = new List<NumId>();
      // Unlike GetMarkersWithQualifiers, there is no empty-input check. Batching is left to
      // SplitInClause.
      foreach (var b in QueryUtils.SplitInClause(markerIds))
      {
        using (var rs = db.SelectB("select marker_id from marker where marker_type=:markerType and marker_id in (:markerIds<list(numid)>)",
                 "markerType", markerType, "markerIds", Qualara.Common.QualaraUtil.CastList<NumId>(b)))
        {
          while (rs.NextRow())
          {
            list.Add(rs.GetNumId(0));
          }
        }
      }

      return list;
    }

    public static NumId InsertMarker(QualaraDb db, MarkerDetailsDb marker)
    {
      // Every required field is checked before anything is written. A failure throws and lists all
      // missing fields, comma-separated.
      var missing = marker.GetMissingFields();
      if (missing.Count > 0)
      {
        throw new Qualara.Exceptions.QualaraException(
          $"Cannot save the marker; the following required fields are missing: [{Qualara.Common.QualaraUtil.JoinString(missing, ", ")}]");
      }

      // The first argument after the SQL names the out parameter, markerId. The other arguments
      // are name/value pairs, and the returned value becomes the new marker's id.
      var markerId = new NumId(db.InsertReturningB(
        @"insert into marker(marker_type,source_id, primary_name, run_id, source_organism_id, assay_type, description) 
               values(:markerType, :sourceId ,:markerName, :runId, :sourceOrganismId, :assayType, :description) 
               returning marker_id into :markerId<numid,out>", "markerId",
        "markerType", marker.MarkerType,
        "sourceId", marker.Source,
        "markerName", marker.PrimaryName,
        "runId", marker.RunId,
        "sourceOrganismId", marker.SourceOrganismId,
        "assayType", marker.AssayType,
        "description", marker.Description
      ));

      // Every name whose DisplayName exactly equals PrimaryName is stored as primary. If none
      // matches, a MARKER_NAME row is added for it. For example, PrimaryName "abc" with only the
      // alias "x" inserts "x" as not primary, then "abc" as primary.
      bool isPrimaryInserted = false;
      foreach (var name in marker.MarkerNames)
      {
        var isPrimary = false;
        if (string.Equals(name.DisplayName, marker.PrimaryName))
        {
          isPrimaryInserted = true;
          isPrimary = true;
        }

        InsertMarkerName(db, markerId, name, isPrimary);
      }

      if (!isPrimaryInserted)
      {
        InsertMarkerName(db, markerId,
          new CommonModels.MarkerName("MARKER_NAME", marker.PrimaryName), isPrimary: true);
      }

      // Each qualifier is written as its own row, with its id taken from id_seq.
      foreach (var qual in marker.MarkerQualifiers)
      {
        db.DmlB(
          @"insert into marker_qualifier (qualifier_id, marker_id, qual_name, qual_value)values (id_seq.nextval, :markerId, :qualName, :qualValue)",
          "markerId", markerId,
          "qualName", qual.Name,
          "qualValue", qual.Value
        );
      }

      foreach (var seq in marker.MarkerSequences)
      {
        // The sequence row is inserted with empty_clob(), and the CLOB returned through :seq is
        // then filled from the StringStream.
        db.InsertSingleClobB(
          "insert into marker_sequence (marker_sequence_id, marker_id, seq_type, seq)values (seq_id_seq.nextval, :markerId, :seqType, empty_clob()) returning seq into :seq<clob,out>",
          "seq", new Qualara.IO.StringStream(seq.Sequence),
          "markerId", markerId,
          "seqType", seq.Type);
      }
      // MarkerId is set on the input only after all inserts succeed. An exception anywhere earlier
      // leaves it unchanged.
      marker.MarkerId = markerId;
      return markerId;
    }

    private static void InsertMarkerName(QualaraDb db, NumId markerId, CommonModels.MarkerName markerName,
            bool isPrimary)
    {
      // isPrimary is bound directly as a bool, and the row id comes from id_seq.
      db.DmlB(@"insert into marker_name(marker_name_id, marker_id, name_type, display_name, is_primary)values (id_seq.nextval, :markerId, :nameType, :displayName, :isPrimary)",
        "markerId", markerId,
        "nameType", markerName.NameType,
        "displayName", markerName.DisplayName,
        "isPrimary", isPrimary);
    }

    public static NumId InsertMarkerMapping(QualaraDb db, NumId trackId, NumId markerId,
            string displayName, string analysis, Qualara.Common.Interval mapPosition, Qualara.Common.Interval markerPosition)
    {
      // Every position is stored one greater than the Interval value. For example, Interval 99–149
      // is stored as 100–150. A null markerPosition stores null for both marker columns.
      return new NumId(db.InsertReturningB(
          @"insert into mk_mapping(
                   mapping_id, 
                   marker_id, 
                   track_id, 
                   display_name, 
                   analysis,
                   map_start_pos, 
                   map_end_pos, 
                   marker_start_pos, 
                   marker_end_pos)
               values (
                   id_seq.nextval, 
                   :markerId, 
                   :trackId, 
                   :displayName, 
                   :analysis, 
                   :mapStart, 
                   :mapEnd, 
                   :markerStart, 
                   :markerEnd)
               returning mapping_id into :mappingId<numid,out>",
          "mappingId",
          "markerId", markerId,
          "trackId", trackId,
          "displayName", displayName,
          "analysis", analysis,
          "mapStart", mapPosition.Start + 1,
          "mapEnd", mapPosition.End + 1,
          "markerStart", markerPosition != null ? (int?)markerPosition.Start + 1 : null,
          "markerEnd", markerPosition != null ? (int?)markerPosition.End + 1 : null));
    }

    public static void InsertMappingQualifiers(QualaraDb db, NumId mappingId,
      IEnumerable<CommonModels.MappingQualifier> qualifiers)
    {
      // Writes one row per qualifier in enumeration order, each with a new id from id_seq.
      foreach (var qual in qualifiers)
      {
        db.DmlB(@"insert into mapping_qualifier(qualifier_id, mapping_id, qual_name, qual_value) values (id_seq.nextval, :mappingId, :qualName, :qualValue)",
          "mappingId", mappingId,
          "qualName", qual.Name,
          "qualValue", qual.Value);
      }
    }

    public static bool MarkerExists(QualaraDb db, MarkerDetailsDb marker)
    {
      NumId markerId = new NumId();
      // A marker counts as existing when primary name, source organism and source id all match. On
      // a match, its id is written back into the given marker.
      if (db.SelectScalarNumIdB(
              @"select marker_id from marker where primary_name = :markerName
                   and source_organism_id = :organismId
                   and source_id = :sourceId",
              out markerId,
              "markerName", marker.PrimaryName,
              "organismId", marker.SourceOrganismId,
              "sourceId", marker.Source))
      {
        marker.MarkerId = markerId;
        return true;
      }
      return false;
    }

    public static bool MappingExists(QualaraDb db, NumId trackId, NumId markerId,
        string analysis, Qualara.Common.Interval mapLocation, out NumId mappingId)
    {
      // analysis is compared through '--' on both sides (nvl in SQL, ?? here), so a null analysis
      // matches a stored null. The end is compared with nvl(end, start), and the +1 shift mirrors
      // InsertMarkerMapping.
      mappingId = new NumId();
      return db.SelectScalarNumIdB(
          @"select mapping_id from mk_mapping where 
                   track_id = :trackId
                   and marker_id = :markerId
                   and nvl(analysis, '--') = :analysis
                   and map_start_pos = :mapStart
                   and nvl(map_end_pos, map_start_pos) = :mapEnd ",
          out mappingId,
          "trackId", trackId,
          "markerId", markerId,
          "analysis", analysis ?? "--",
          "mapStart", mapLocation.Start + 1,
          "mapEnd", mapLocation.End + 1
      );
    }



    public static CommonModels.MarkerBasicDetails GetMarkerBasicDetails(QualaraDb db, NumId markerId)
    {
      using (var resultSet = db.SelectB(GET_MARKER_BASIC_DETAILS_QUERY, "markerId", markerId))
      {
        // Only the first row is used. No row returns null.
        if (resultSet.MoveNext())
          return PopulateMarkerBasicDetails(resultSet);
      }

      return null;
    }

    private static CommonModels.MarkerBasicDetails PopulateMarkerBasicDetails(QualaraResultSet resultSet)
    {
      // MarkerType and AssayType here hold display texts, because the query substitutes them, not
      // the raw type names.
      return new CommonModels.MarkerBasicDetails
      {
        AssayType = resultSet.GetString("assay_type"),
        MarkerId = resultSet.GetNumId("marker_id"),
        SourceOrganism = resultSet.GetString("source_organism"),
        Source = resultSet.GetString("source_id"),
        SourceOrganismId = resultSet.GetNumId("source_organism_id"),
        RunId = resultSet.GetNumId("run_id"),
        MarkerType = resultSet.GetString("marker_type"),
        Description = resultSet.GetString("description"),
        PrimaryName = resultSet.GetString("primary_name"),
      };
    }

    /// <summary>
    /// The inner join on marker_type means a marker whose type has no marker_type row returns
    /// nothing, so GetMarkerBasicDetails returns null for it. Trim removes the leading line break
    /// of the verbatim string.
    /// </summary>
    static readonly string GET_MARKER_BASIC_DETAILS_QUERY = @"
select marker_id, run_id, 
nvl(mt.display_text, mt.type_name) marker_type, 
o.name source_organism, source_id, m.description, m.primary_name, 
nvl(at.display_text, at.assay_type_name) as assay_type,
m.source_organism_id
from marker m 
left outer join organism o on m.source_organism_id = o.id 
left outer join assay_type at on at.assay_type_name = m.assay_type  
inner join marker_type mt on mt.type_name = m.marker_type 
where m.marker_id = :markerId".Trim();

    public static IDictionary<string, NumId> SelectMarkerIdsForMap(QualaraDb db, NumId mapId, IList<string> markerNames, bool searchAliases)
    {
      // With searchAliases, names are matched against any marker_name display name, otherwise
      // against primary_name. GROUP BY gives one row per name, so Add cannot clash. MAX picks the
      // highest id when several markers share a name, and names not found are simply absent.
      var result = new Dictionary<string, NumId>(markerNames.Count);
      var query = searchAliases
        ? @"SELECT MAX(M.MARKER_ID) AS M_ID, MN.DISPLAY_NAME AS M_NAME FROM MARKER M
  JOIN MARKER_NAME MN ON MN.MARKER_ID=M.MARKER_ID
  JOIN MK_MAPPING MM ON MM.MARKER_ID=M.MARKER_ID
  JOIN TRACK T ON T.TRACK_ID=MM.TRACK_ID
WHERE T.MAP_ID=:mapId AND MN.DISPLAY_NAME IN (:markerNames<list(varchar)>) GROUP BY MN.DISPLAY_NAME"
        : @"SELECT MAX(M.MARKER_ID) AS M_ID, M.PRIMARY_NAME AS M_NAME FROM MARKER M
  JOIN MK_MAPPING MM ON MM.MARKER_ID=M.MARKER_ID
  JOIN TRACK T ON T.TRACK_ID=MM.TRACK_ID
WHERE T.MAP_ID=:mapId AND M.PRIMARY_NAME IN (:markerNames<list(varchar)>) GROUP BY M.PRIMARY_NAME";
      // All names are bound as one list. SelectMarkerIds sends them in batches of the command
      // helper's MaxTermsCount.
      using (var rs = db.SelectB(query, "mapId", mapId, "markerNames", markerNames))
      {
        while (rs.Read())
        {
          var markerId = rs.GetNumId("M_ID");
          var markerName = rs.GetString("M_NAME");
          result.Add(markerName, markerId);
        }
      }

      return result;
    }

    public static IDictionary<string, NumId> SelectMarkerIdsForOrganism(QualaraDb db, NumId sourceOrganismId, IList<string> markerNames, bool searchAliases)
    {
      // Same matching rules as SelectMarkerIdsForMap, limited to the source organism instead of a
      // map.
      var result = new Dictionary<string, NumId>(markerNames.Count);
      var query = searchAliases
        ? @"SELECT MAX(MARKER_ID) AS M_ID, DISPLAY_NAME AS M_NAME FROM MARKER
  JOIN MARKER_NAME USING (MARKER_ID)
WHERE SOURCE_ORGANISM_ID=:sourceOrganismId AND DISPLAY_NAME IN (:markerNames<list(varchar)>) GROUP BY DISPLAY_NAME"
        : @"SELECT MAX(MARKER_ID) AS M_ID, PRIMARY_NAME AS M_NAME FROM MARKER
WHERE SOURCE_ORGANISM_ID=:sourceOrganismId AND PRIMARY_NAME IN (:markerNames<list(varchar)>) GROUP BY PRIMARY_NAME";
      using (var rs = db.SelectB(query, "sourceOrganismId", sourceOrganismId, "markerNames", markerNames))
      {
        while (rs.Read())
        {
          var markerId = rs.GetNumId("M_ID");
          var markerName = rs.GetString("M_NAME");
          result.Add(markerName, markerId);
        }
      }

      return result;
    }

    public static IDictionary<string, NumId> SelectMarkerIdsGlobally(QualaraDb db, IList<string> markerNames, bool searchAliases)
    {
      // Same matching rules with no map or organism limit. The highest marker id wins for each
      // name.
      var result = new Dictionary<string, NumId>(markerNames.Count);
      var query = searchAliases
        ? @"SELECT MAX(MARKER_ID) AS M_ID, DISPLAY_NAME AS M_NAME FROM MARKER
  JOIN MARKER_NAME USING (MARKER_ID)
WHERE DISPLAY_NAME IN (:markerNames<list(varchar)>) GROUP BY DISPLAY_NAME"
        : @"SELECT MAX(MARKER_ID) AS M_ID, PRIMARY_NAME AS M_NAME FROM MARKER
WHERE PRIMARY_NAME IN (:markerNames<list(varchar)>) GROUP BY PRIMARY_NAME";
      using (var rs = db.SelectB(query, "markerNames", markerNames))
      {
        while (rs.Read())
        {
          var markerId = rs.GetNumId("M_ID");
          var markerName = rs.GetString("M_NAME");
          result.Add(markerName, markerId);
        }
      }

      return result;
    }

    public static IDictionary<string, NumId> SelectMarkerIds(QualaraDb db, IEnumerable<string> markerNames, bool searchAliases, NumId? mapId, NumId? sourceOrganismId, bool lookThroughAllmarkers)
    {
      var result = new Dictionary<string, NumId>();
      // Names are processed in batches of MaxTermsCount so each IN list stays within the command
      // helper's limit.
      foreach (var batch in markerNames.SplitSequence(db.CommandHelper.MaxTermsCount))
      {
        var searchSet = new HashSet<string>(batch);
        if (mapId.HasValue)
        {
          // The map is searched first. Names found there are removed from searchSet so later
          // stages do not look them up again.
          var res = SelectMarkerIdsForMap(db, mapId.Value, batch.ToList(), searchAliases);
          result.AddRange(res);
          foreach (var s in res.Keys)
            searchSet.Remove(s);
        }

        // The organism stage runs only for names still unresolved. For example, for {a,b,c}, if
        // the map finds a and the organism finds b, only c goes on.
        if (sourceOrganismId.HasValue && searchSet.Any())
        {
          var res = SelectMarkerIdsForOrganism(db, sourceOrganismId.Value, searchSet.ToList(), searchAliases);
          result.AddRange(res);
          foreach (var s in res.Keys)
            searchSet.Remove(s);
        }

        // The global search runs only when lookThroughAllmarkers is set and names remain.
        // Otherwise those names are missing from the result.
        if (lookThroughAllmarkers && searchSet.Any())
        {
          var res = SelectMarkerIdsGlobally(db, searchSet.ToList(), searchAliases);
          result.AddRange(res);
        }
      }

      return result;
    }
  }
}
