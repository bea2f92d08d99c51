/*
 * Reads map sets, maps, tracks, markers, QTLs, genome annotations and their qualifiers from the
 * database and turns each row, or each run of related rows, into Solr items. Every filtered query
 * goes through GetRecordsFromDb. It splits the map set, map, track id and track name filters into
 * chunks, runs one statement per combination of chunks with matching "and ... in" conditions
 * spliced into the {0} placeholder, and streams the cursor back. Several readers rely on ORDER BY
 * so that rows of one item or one qualifier arrive next to each other and can be merged while
 * streaming. The readers that return IEnumerable are iterators, so a connection stays open until
 * enumeration finishes or is disposed.
 */
using System;
using System.Collections.Generic;
using static NorveRel.CommonModels.Maps;
using Qualara.Exceptions;
using Qualara.Db;
using System.Linq;
using System.Text;

namespace NorveRel.Search.SolrSearch
{
    /// <summary>
    /// Every reader calls OpenConnection itself, so two enumerations running at the same time hold
    /// two separate connections.
    /// </summary>
    public class CrsDbSolrItemDao : CrsDbDao, IQualaraDbSolrItemDao
    {
        /// <summary>
        /// 4 * 1024 * 1024 = 4,194,304. DoGetItems passes it as the fetch size to
        /// SelectWithFetchSizeB; the other readers use SelectB without it.
        /// </summary>
        private const int FETCH_SIZE_BY_UPDATE = 4 * 1024 * 1024;

        /// <summary>
        /// sqlString must contain {0} where extra conditions go, and no other braces, because it is
        /// passed through String.Format. Different filters are ANDed together, and the values
        /// within one filter are matched with IN. The same cursor object is yielded for every row,
        /// so callers must read its columns before asking for the next row.
        /// </summary>
        private IEnumerable<QualaraResultSet> GetRecordsFromDb(string sqlString, ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames)
        {
            // A null or empty filter becomes a one-element list holding a sentinel, so its
            // SplitInClause loop still runs once. The sentinel is recognised below and adds no
            // condition, which means no restriction on that column.
            if (mapSetIds == null || mapSetIds.Count == 0)
            {
                mapSetIds = new List<NumId>() { NumId.INVALID_ID };
            }

            if (mapIds == null || mapIds.Count == 0)
            {
                mapIds = new List<NumId>() { NumId.INVALID_ID };
            }

            if (trackIds == null || trackIds.Count == 0)
            {
                trackIds = new List<NumId>() { NumId.INVALID_ID };
            }

            if (trackNames == null || trackNames.Count == 0)
            {
                trackNames = new List<string>() { null };
            }

            using (var conn = OpenConnection())
            {
                // The statement runs once per combination of chunks. For example, if map set ids
                // split into 3 chunks, track ids into 2 chunks and the other filters are empty,
                // then 3 × 2 × 1 × 1 = 6 statements run. A caller's ORDER BY therefore sorts rows
                // only within each statement, and the statements' results follow one another.
                foreach (var mapSets in QueryUtils.SplitInClause(mapSetIds))
                {
                    foreach (var maps in QueryUtils.SplitInClause(mapIds))
                    {
                        foreach (var trIds in QueryUtils.SplitInClause(trackIds))
                        {
                            foreach (var trNames in QueryUtils.SplitInClause(trackNames))
                            {
                                StringBuilder sb = new StringBuilder();
                                List<object> parameters = new List<object>();

                                List<NumId> mapSetList = mapSets.ToList();
                                if (mapSetList.Count > 0)
                                {
                                    // A chunk is skipped only when it is exactly the single
                                    // sentinel. A sentinel mixed into a longer list is sent to the
                                    // database like any other id.
                                    if (mapSetList.Count != 1 || mapSetList[0] != NumId.INVALID_ID)
                                    {
                                        sb.Append(" and (ms.map_set_id in (:mapSetList<list(numid)>)) ");
                                        // Parameters form a flat name, value, name, value sequence
                                        // that matches the :name<type> markers in the appended
                                        // text.
                                        parameters.Add("mapSetList");
                                        parameters.Add(mapSetList);
                                    }
                                }

                                List<NumId> mapList = maps.ToList();
                                if (mapList.Count > 0)
                                {
                                    if (mapList.Count != 1 || mapList[0] != NumId.INVALID_ID)
                                    {
                                        sb.Append(" and (m.map_id in (:mapList<list(numid)>)) ");
                                        parameters.Add("mapList");
                                        parameters.Add(mapList);
                                    }
                                }

                                List<NumId> trackIdList = trIds.ToList();
                                if (trackIdList.Count > 0)
                                {
                                    if (trackIdList.Count != 1 || trackIdList[0] != NumId.INVALID_ID)
                                    {
                                        sb.Append(" and (t.track_id in (:trIdList<list(numid)>)) ");
                                        parameters.Add("trIdList");
                                        parameters.Add(trackIdList);
                                    }
                                }

                                List<string> trackNameList = trNames.ToList();
                                if (trackNameList.Count > 0)
                                {
                                    // For track names the sentinel is a single null element,
                                    // because names have no invalid id.
                                    if (trackNameList.Count != 1 || trackNameList[0] != null)
                                    {
                                        sb.Append(" and (t.track_name in (:trackList<list(varchar)>)) ");
                                        parameters.Add("trackList");
                                        parameters.Add(trackNameList);
                                    }
                                }

                                // This check runs before each statement, after the connection is
                                // open. A query without the placeholder, including the empty query
                                // GetItemsCount is left with for an unlisted type, throws here.
                                if (!sqlString.Contains("{0}"))
                                {
                                    throw new QualaraProgrammerException("Use query that contains placeholder {0} for the additional 'where' clause");
                                }

                                // An empty builder formats to nothing, so the query's own WHERE
                                // clause is used unchanged.
                                var sql = String.Format(sqlString, sb);

                                // If the caller stops enumerating early, disposing the iterator
                                // closes this cursor and then the connection.
                                using (var cursor = conn.Db.SelectB(sql, parameters.ToArray()))
                                {
                                    while (cursor.MoveNext())
                                    {
                                        yield return cursor;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums one count per chunk statement; for example, statements returning 40 and 15 give 55.
        /// The queries count joined rows, not distinct items, so a marker with three mappings
        /// counts three times through the left join to mk_mapping.
        /// </summary>
        public int GetItemsCount(SolrItemType indexType, ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames)
        {
            string query = "";
            // An indexType with no case leaves query empty. GetRecordsFromDb then throws because
            // the placeholder is missing.
            switch (indexType)
            {
                case SolrItemType.ANNOTATION:
                    // Uses the same tables and conditions as GetAnnotSolrItems: maps are reached
                    // through genome_dna_id, and annotations without a track or marked inactive
                    // are excluded.
                    query = @"
select count(*) as num
from 
   gdna_annot ga
   left join mk_map m  on (m.genome_dna_id = ga.genome_dna_id)
   left join track t on (t.track_id = ga.track_id)
   left join map_set ms on (ms.map_set_id = m.map_set_id)
where 
   (ms.is_active is null or ms.is_active = 1)
   and ga.track_id is not null
   and (ga.is_active is null or ga.is_active = 1)
   {0}";
                    break;
                case SolrItemType.MARKER:
                    query = @"
select count(*) as num
from 
   marker mr
      left join mk_mapping mm on (mr.marker_id = mm.marker_id)
      left join track t on (t.track_id = mm.track_id)
      left join mk_map m on (m.map_id = t.map_id)
      left join map_set ms on (ms.map_set_id = m.map_set_id)
where
   (ms.is_active is null or ms.is_active = 1) 
   {0}";
                    break;
                case SolrItemType.QTL:
                    query = @"
select count(1) as num
from 
   qtl q
      left join mk_mapping mm on (q.qtl_id = mm.qtl_id)
      left join track t on (t.track_id = mm.track_id)
      left join mk_map m on (m.map_id = t.map_id)
      left join map_set ms on (ms.map_set_id = m.map_set_id)
where
   (ms.is_active is null or ms.is_active = 1)
   {0}";
                    break;
                case SolrItemType.TRACK:
                    query = @"
select count(1) as num
from 
   track t
   left join mk_map m  on t.map_id = m.map_id
   left join map_set ms on ms.map_set_id = m.map_set_id
where
   (ms.is_active is null or ms.is_active = 1)
   {0}";
                    break;
                case SolrItemType.MAP:
                    // This query has no t alias, so the track id and track name filters must be
                    // empty for MAP; otherwise the appended conditions name an undefined alias.
                    query = @"
select count(1) as num
from 
   mk_map m
   left join map_set ms on ms.map_set_id = m.map_set_id
where
   (ms.is_active is null or ms.is_active = 1)
   {0}";
                    break;
                case SolrItemType.MAPSET:
                    // Only the ms alias exists here, so the map, track id and track name filters
                    // must all be empty for MAPSET.
                    query = @"
select count(1) as num
from 
   map_set ms
where
   (ms.is_active is null or ms.is_active = 1)
   {0}";
                    break;
            }

            int number = 0;
            foreach (var result in GetRecordsFromDb(query, mapSetIds, mapIds, trackIds, trackNames))
            {
                // A null count from a statement is skipped rather than added as zero.
                if (!result.IsDBNull("num")) number += result.GetInt32("num");
            }

            return number;
        }

        /// <summary>
        /// A null name is never valid. A null or empty set accepts every non-null name; otherwise
        /// the name must be in the set. For example, with the set {"color"}, "color" passes and
        /// "size" fails.
        /// </summary>
        private static bool IsValidQualifierName(string qualName, HashSet<string> validQualifierNames)
        {
            if (qualName == null) return false;
            if (validQualifierNames != null && validQualifierNames.Count > 0 && !validQualifierNames.Contains(qualName))
                return false;

            return true;
        }

        /// <summary>
        /// Builds items of type T from a query and yields them interleaved with their
        /// QualifierSolrItem groups in one BaseSolrItem stream. A held item is yielded when a row
        /// with a different UniqueId arrives. A held qualifier group is yielded when a qualifier
        /// with a different UniqueId arrives. The query is expected to be ordered so that equal
        /// UniqueIds are adjacent.
        /// </summary>
        private IEnumerable<BaseSolrItem> DoGetItems<T>(
            string query,
            object[] parameters,
            HashSet<string> validQualifiers,
            Func<BaseSolrItem, QualaraResultSet, bool> FillCustomProperties = null
        ) where T : BaseSolrItem, new()
        {
            using (var conn = OpenConnection())
            {
                using (var cursor = conn.Db.SelectWithFetchSizeB(query, FETCH_SIZE_BY_UPDATE, parameters))
                {
                    T lastItem = null;
                    QualifierSolrItem lastQual = null;
                    while (cursor.MoveNext())
                    {
                        T indexItem = new T();
                        // A row without item_id is skipped, and so is a row that
                        // FillCustomProperties rejects. Neither touches the held item or
                        // qualifier.
                        if (!FillBaseProperties(indexItem, cursor)) continue;
                        if (FillCustomProperties != null && !FillCustomProperties(indexItem, cursor)) continue;

                        var qualName = cursor.GetString("qual_name");
                        var qualValue = cursor.GetString("qual_value");
                        // The qualifier's parent is this row's new item, so its map set, organism
                        // and track values come from this row.
                        var qual = CreateQualifierItem(indexItem, qualName, qualValue, validQualifiers);

                        if (qual != null)
                        {
                            if (lastQual != null)
                            {
                                if (lastQual.UniqueId == qual.UniqueId)
                                {
                                    // CreateQualifierItem always builds a one-value list, so
                                    // First() is the row's value, appended to the held group.
                                    lastQual.QualifierValues.Add(qual.QualifierValues.First());
                                }
                                else
                                {
                                    yield return lastQual;
                                    lastQual = qual;
                                }
                            }
                            else
                            {
                                lastQual = qual;
                            }
                        }

                        if (lastItem != null)
                        {
                            if (indexItem.UniqueId != lastItem.UniqueId)
                            {
                                yield return lastItem;
                                lastItem = indexItem;
                            }
                            else
                            {
                                if (FillCustomProperties != null && !FillCustomProperties(lastItem, cursor)) continue;
                            }
                        }

                        lastItem = indexItem;
                    }

                    // At the end the held qualifier group is yielded before the held item, so the
                    // last item's qualifiers come before it in the stream.
                    if (lastQual != null) yield return lastQual;
                    if (lastItem != null) yield return lastItem;
                }
            }
        }

        /// <summary>
        /// FillBaseProperties treats a null result for item_id as a row without an item.
        /// </summary>
        string ReadNumIdAsString(QualaraResultSet cursor, string fieldName)
        {
            return cursor.GetStringUnsafe(fieldName);
        }

        /// <summary>
        /// Bit flags for FillBaseProperties. MAPSET | MAP = 3 fills map set and map data but not
        /// track data. ALL = 255 sets every bit, so all three groups are filled.
        /// </summary>
        enum FillProperties
        {
            MAPSET = 1,
            MAP = 2,
            TRACK = 4,
            ALL = 255,
        };

        void FillMapSet(BaseSolrItem indexItem, QualaraResultSet cursor)
        {
            indexItem.MapSetId = ReadNumIdAsString(cursor, "map_set_id");
            indexItem.MapSetName = cursor.GetStringUnsafe("map_set_name");
            indexItem.OrganismId = ReadNumIdAsString(cursor, "organism_id");
            indexItem.OrganismName = cursor.GetString("organism_name");
        }

        void FillMap(BaseSolrItem indexItem, QualaraResultSet cursor)
        {
            // When map_type is null or does not parse as a MapType name or number, MapType keeps
            // its previous value.
            if (Enum.TryParse(cursor.GetString("map_type"), out MapType mapType)) indexItem.MapType = mapType;
            indexItem.MapId = ReadNumIdAsString(cursor, "map_id");
            indexItem.MapName = cursor.GetString("map_name");
        }

        void FillTrack(BaseSolrItem indexItem, QualaraResultSet cursor)
        {
            indexItem.TrackName = cursor.GetString("track_name");
            indexItem.TrackId = ReadNumIdAsString(cursor, "track_id");
        }

        /// <summary>
        /// Returns false only when item_id is null, and callers then skip the row. Otherwise
        /// description is always read, and the fill flags choose which other column groups are
        /// read, so the query must select those columns.
        /// </summary>
        bool FillBaseProperties(BaseSolrItem indexItem, QualaraResultSet cursor, FillProperties fill = FillProperties.ALL)
        {
            var properlyInitialized = true;
            indexItem.ItemId = ReadNumIdAsString(cursor, "item_id");
            if (indexItem.ItemId == null) return false;

            indexItem.Description = cursor.GetString("description");

            // For example, with fill = MAPSET | MAP (3): 3 & 1 and 3 & 2 are non-zero, but 3 & 4
            // is 0, so FillTrack is not called.
            if ((fill & FillProperties.MAPSET) > 0) FillMapSet(indexItem, cursor);
            if ((fill & FillProperties.MAP) > 0) FillMap(indexItem, cursor);
            if ((fill & FillProperties.TRACK) > 0) FillTrack(indexItem, cursor);

            return properlyInitialized;
        }

        /// <summary>
        /// Used for both markers and QTLs; QtlSolrItem is passed here, so it is a MarkerSolrItem.
        /// Position, score and length stay nullable.
        /// </summary>
        void FillMarkerProperties(MarkerSolrItem indexItem, QualaraResultSet cursor)
        {
            indexItem.Start = cursor.GetDoubleNullable("map_start_pos");
            indexItem.End = cursor.GetDoubleNullable("map_end_pos");
            indexItem.DistanceUnit = cursor.GetStringUnsafe("distance_unit");
            indexItem.MapLength = cursor.GetInt32Nullable("map_length");
            indexItem.Score = cursor.GetDoubleNullable("score");
            indexItem.TrackType = cursor.GetString("track_type");
            indexItem.MappingId = ReadNumIdAsString(cursor, "mapping_id");
        }

        /// <summary>
        /// Returns null when the name or value is null or empty, or when a non-empty valid-name set
        /// does not contain the name. A null set and an empty set both accept any name.
        /// </summary>
        public static QualifierSolrItem CreateQualifierItem(ISolrQualifierParent parent, string qualName, string qualValue, HashSet<string> validQualifierNames)
        {
            if (!string.IsNullOrEmpty(qualName) && !string.IsNullOrEmpty(qualValue)
                && (validQualifierNames == null || IsValidQualifierName(qualName, validQualifierNames)))
            {
                return CreateQualifierItem(
                    parent,
                    new SimpleSolrQualifier()
                    {
                        Name = qualName,
                        Values = new List<string>() { qualValue }
                    }
                );
            }

            return null;
        }

        /// <summary>
        /// Copies the parent's identity, map set, organism, map type and track values.
        /// QualifierValues references simpleQual.Values itself, so later additions to one list
        /// appear in the other.
        /// </summary>
        public static QualifierSolrItem CreateQualifierItem(ISolrQualifierParent parent, SimpleSolrQualifier simpleQual)
        {
            return new QualifierSolrItem()
            {
                ParentUniqueId = parent.UniqueId,
                ParentType = parent.ItemType,
                MapSetId = parent.MapSetId,
                OrganismId = parent.OrganismId,
                MapType = parent.MapType,
                TrackName = parent.TrackName,
                TrackId = parent.TrackId,
                QualifierName = simpleQual.Name,
                QualifierValues = simpleQual.Values
            };
        }

        /// <summary>
        /// Groups consecutive rows with the same item id and qualifier name into one
        /// SimpleSolrQualifier. For example, rows (5,color,red), (5,color,blue), (5,size,L),
        /// (7,color,green) yield (5,color,[red,blue]), (5,size,[L]) and (7,color,[green]). The
        /// query must order by item id and then name.
        /// </summary>
        IEnumerable<SimpleSolrQualifier> GetQualsOfItemsSolrItems(string sqlString, ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames)
        {
            var validQualifierNameList = validQualifierNames ?? new List<string>();
            var qualifierHashSet = new HashSet<string>(validQualifierNameList);
            // SimpleSolrQualifier is a struct, used here through Nullable. Value returns a copy,
            // but the copy shares the Values list reference, so the Add below updates the held
            // group.
            var lastSimpleQual = default(SimpleSolrQualifier?);

            foreach (var cursor in GetRecordsFromDb(sqlString, mapSetIds, mapIds, trackIds, trackNames))
            {
                var itemId = cursor.GetNumIdNullable("item_id");
                if (itemId == null) continue;

                var qualName = cursor.GetString("qual_name");
                // Rows with a null qual_name are dropped here; this includes annotations that a
                // left join gives no qualifier. A null or empty name list allows every other name.
                if (!IsValidQualifierName(qualName, qualifierHashSet)) continue;
                var qualValue = cursor.GetString("qual_value");

                // A group ends when the item id changes or the name changes under case-sensitive
                // ordinal comparison. The finished group is yielded and a new one starts.
                if (lastSimpleQual != null && (lastSimpleQual.Value.ParentId != itemId.Value || !string.Equals(lastSimpleQual.Value.Name, qualName)))
                {
                    yield return lastSimpleQual.Value;
                    lastSimpleQual = null;
                }

                if (lastSimpleQual == null)
                {
                    lastSimpleQual = new SimpleSolrQualifier()
                    {
                        ParentId = itemId.Value,
                        Name = qualName,
                        Values = new List<string>()
                    };
                }

                lastSimpleQual.Value.Values.Add(qualValue);
            }

            // Yields the last open group, because no following row closes it.
            if (lastSimpleQual != null) yield return lastSimpleQual.Value;
        }

        /// <summary>
        /// Rows are ordered by marker and mapping, so the rows of one marker are merged as they
        /// arrive one after another; markers that end up with no names are never yielded.
        /// </summary>
        public IEnumerable<MarkerSolrItem> GetMarkerSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames)
        {
            var query = @"
select
   mr.marker_id as item_id
   , NVL(mm.display_name, mr.primary_name) as display_name
   , mr.description
   , mr.marker_type
   , mn.display_name as allias_name
   , ms.map_type
   , m.map_id
   , t.track_id
   , t.track_name
   , t.track_type
   , m.map_name
   , mm.map_start_pos
   , mm.map_end_pos
   , ms.distance_unit
   , mm.score
   , ms.display_name as map_set_name
   , ms.map_set_id
   , o.name as organism_name
   , ms.organism_id
   , abs(m.start_pos - m.end_pos + 1) as map_length
   , mm.mapping_id
   , m.order_no as m_order_no
--   , NVL(qd.display_name, mq.qual_name) as qual_name
--   , mq.qual_value
from
   marker mr
      left join mk_mapping mm on (mm.marker_id = mr.marker_id)
      left join track t on (t.track_id = mm.track_id)
      left join mk_map m on (m.map_id = t.map_id)
      left join map_set ms on (ms.map_set_id = m.map_set_id)
      left join organism o on (o.id = ms.organism_id)
      left join marker_name mn on (mn.marker_id = mr.marker_id)
--      left join marker_qualifier mq on (mq.marker_id = mr.marker_id)
--      left join qualifier_display qd on (qd.qual_name = mq.qual_name and(qd.qual_table is null or qd.qual_table = 'MARKER_QUALIFIER'))      
where
   (ms.is_active is null or ms.is_active = 1)
   {0}
order
   by mr.marker_id, mm.mapping_id
";
            var lastMarkerItem = default(MarkerSolrItem);
            foreach (var cursor in GetRecordsFromDb(query, mapSetIds, mapIds, trackIds, trackNames))
            {
                // Each row builds a fresh item, but when its UniqueId matches the held item the
                // row is merged into the held one. Base and marker properties therefore come from
                // the group's first row, while later rows only add names and may overwrite
                // MarkerType.
                var markerItem = new MarkerSolrItem();
                if (!FillBaseProperties(markerItem, cursor)) continue;
                FillMarkerProperties(markerItem, cursor);

                if (lastMarkerItem != null)
                {
                    if (lastMarkerItem.UniqueId != markerItem.UniqueId)
                    {
                        // The held item is yielded only if it collected at least one name;
                        // otherwise it is discarded when the next item starts.
                        if (lastMarkerItem.Names.Count != 0)
                        {
                            yield return lastMarkerItem;
                        }
                    }
                    else
                    {
                        //to avoid 'checking below Count != 0'
                        markerItem = lastMarkerItem;
                    }
                }

                if (!cursor.IsDBNull("marker_type")) markerItem.MarkerType = cursor.GetString("marker_type");

                if (markerItem.Names == null) markerItem.Names = new HashSet<string>();
                // The marker_name join repeats each row once per alias. The HashSet keeps each
                // name once: for example, display names "P", "P" and aliases "Q", null give {P,
                // Q}.
                if (!cursor.IsDBNull("display_name")) markerItem.Names.Add(cursor.GetString("display_name"));
                if (!cursor.IsDBNull("allias_name")) markerItem.Names.Add(cursor.GetString("allias_name"));

                lastMarkerItem = markerItem;
            }

            // The final held marker follows the same rule as above and is yielded only if it has
            // names.
            if (lastMarkerItem != null && lastMarkerItem.Names != null && lastMarkerItem.Names.Count != 0)
            {
                yield return lastMarkerItem;
            }
        }

        public IEnumerable<SimpleSolrQualifier> GetQualsOfMarkerSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames)
        {
            // DISTINCT with ORDER BY item_id, qual_name places each marker's rows for one
            // qualifier next to each other for grouping. Inner joins keep only markers with a
            // mapping on a track of a map in a map set. Raw qualifier names are used, with no
            // display-name lookup.
            var query = @"
select distinct 
   mk.marker_id as item_id,
   mq.qual_name, 
   mq.qual_value
from
   mk_mapping mk
   join marker_qualifier mq on mk.marker_id = mq.marker_id
   join track t on t.track_id = mk.track_id
   join mk_map m on m.map_id = t.map_id
   join map_set ms on ms.map_set_id = m.map_set_id
where 
   (ms.is_active is null or ms.is_active = 1)
   {0}
order 
   by item_id, qual_name
";

            foreach (var s in GetQualsOfItemsSolrItems(query, mapSetIds, mapIds, trackIds, trackNames, validQualifierNames))
            {
                yield return s;
            }
        }

        public IEnumerable<SimpleSolrQualifier> GetQualsOfMappingSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames)
        {
            // Same shape as the marker qualifier query, but keyed by mapping_id and reading
            // mapping_qualifier.
            var query = @"
select distinct 
   mk.mapping_id as item_id,
   mq.qual_name, 
   mq.qual_value
from
   mk_mapping mk
   join mapping_qualifier mq on mk.mapping_id = mq.mapping_id
   join track t on t.track_id = mk.track_id
   join mk_map m on m.map_id = t.map_id
   join map_set ms on ms.map_set_id = m.map_set_id
where 
   (ms.is_active is null or ms.is_active = 1)
   {0}
order by 
   item_id, qual_name
";

            foreach (var s in GetQualsOfItemsSolrItems(query, mapSetIds, mapIds, trackIds, trackNames, validQualifierNames))
            {
                yield return s;
            }
        }

        public IEnumerable<AnnotSolrItem> GetAnnotSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames)
        {
            // Each row becomes one item with no merging. description is selected as null, so
            // FillBaseProperties stores a null Description.
            var query = @"
select 
   ga.annot_id as item_id
   , ga.method
   , ga.annot_start as start_pos
   , ga.annot_end as end_pos
   , ms.organism_id
   , ms.map_set_id
   , ms.map_type
   , ms.display_name as map_set_name
   , m.map_id
   , m.map_name
   , null as description
   , t.track_id
   , t.track_name
   , o.name as organism_name
from 
   gdna_annot ga
   left join track t on t.track_id = ga.track_id
   left join mk_map m  on m.genome_dna_id = ga.genome_dna_id
   left join map_set ms on ms.map_set_id = m.map_set_id
   left join organism o on (o.id = ms.organism_id)
where 
   (ms.is_active is null or ms.is_active = 1)
   and ga.track_id is not null
   and (ga.is_active is null or ga.is_active = 1)
{0} 
";

            foreach (var cursor in GetRecordsFromDb(query, mapSetIds, mapIds, trackIds, trackNames))
            {
                var annotItem = new AnnotSolrItem();
                if (!FillBaseProperties(annotItem, cursor)) continue;
                annotItem.Method = cursor.GetString("method");
                annotItem.Start = cursor.GetInt32Nullable("start_pos");
                annotItem.End = cursor.GetInt32Nullable("end_pos");
                yield return annotItem;
            }
        }

        public IEnumerable<SimpleSolrQualifier> GetQualsOfAnnotSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames)
        {
            // The left join to genbank_annot_qualifier gives annotations without qualifiers a row
            // with a null qual_name, which the grouping step drops.
            var query = @"
select 
   ga.annot_id as item_id
   , gaq.qualifier as qual_name
   , gaq.value as qual_value
from 
   gdna_annot ga
   left join track t on t.track_id = ga.track_id
   left join mk_map m  on m.genome_dna_id = ga.genome_dna_id
   left join map_set ms on ms.map_set_id = m.map_set_id
   left join genbank_annot_qualifier gaq on gaq.annot_id = ga.annot_id
where 
   (ms.is_active is null or ms.is_active = 1)
   and ga.track_id is not null
   and (ga.is_active is null or ga.is_active = 1)
   {0}
order by 
   item_id, qual_name
";

            foreach (var s in GetQualsOfItemsSolrItems(query, mapSetIds, mapIds, trackIds, trackNames, validQualifierNames))
            {
                yield return s;
            }
        }

        /// <summary>
        /// Yields QtlSolrItem and QualifierSolrItem objects in one stream. Rows are ordered by QTL,
        /// mapping and qualifier name; a held QTL is yielded when the UniqueId changes, and names
        /// from every row of the group are added to it.
        /// </summary>
        public IEnumerable<BaseSolrItem> GetQTLWithQualSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames)
        {
            // A null list becomes an empty set, and IsValidQualifierName then accepts every
            // non-null name.
            var validQualifierList = validQualifierNames ?? new List<string>();
            var qualifierHashSet = new HashSet<string>(validQualifierList);

            QualifierSolrItem lastQual = null;
            QtlSolrItem lastQtlItem = null;

            var query = @"
select   
   o.name as organism_name
   , ms.organism_id
   , ms.map_set_id
   , ms.display_name as map_set_name
   , ms.map_type
   , t.map_id
   , m.map_name
   , t.track_id
   , t.track_name
   , t.track_type
   , mm.map_start_pos
   , mm.map_end_pos
   , ms.distance_unit
   , q.qtl_id as item_id
   , q.description
   , q.accession_no
   , mm.mapping_id
   , mm.score
   , q.qtl_name as display_name
   , trt.display_name as trait_term_name
   , ts.display_name as trait_term_synonym
   , s.study_name
   , abs(m.start_pos - m.end_pos + 1) as map_length
   , NVL(qd.display_name, qq.qual_name) as qual_name
   , qq.qual_value
from 
   qtl q
      left join mk_mapping mm on q.qtl_id = mm.qtl_id
      left join track t on mm.track_id = t.track_id
      left join mk_map m on t.map_id = m.map_id
      left join map_set ms on ms.map_set_id = m.map_set_id
      left join organism o on o.id = ms.organism_id
      left join trait_term trt on q.term_id = trt.term_id
      left join term_synonym ts on ts.term_id = trt.term_id
      left join study s on q.study_id = s.study_id
      left join qtl_qualifier qq on (qq.qtl_id = q.qtl_id)
      left join qualifier_display qd on (qd.qual_name = qq.qual_name and(qd.qual_table is null or qd.qual_table = 'QTL_QUALIFIER'))
where 
   (ms.is_active is null or ms.is_active = 1)
   {0}
order 
   by q.qtl_id, mm.mapping_id, qual_name
";
            foreach (var cursor in GetRecordsFromDb(query, mapSetIds, mapIds, trackIds, trackNames))
            {
                var qtlItem = new QtlSolrItem();
                if (!FillBaseProperties(qtlItem, cursor))
                {
                    continue;
                }

                FillMarkerProperties(qtlItem, cursor);
                qtlItem.StudyName = cursor.GetString("study_name");
                qtlItem.TraitName = cursor.GetString("trait_term_name");

                // When the UniqueId is unchanged, the new item is discarded after supplying names
                // and a qualifier parent; the held item keeps its first row's properties.
                if (lastQtlItem != null)
                {
                    if (qtlItem.UniqueId != lastQtlItem.UniqueId)
                    {
                        yield return lastQtlItem;
                        lastQtlItem = qtlItem;
                    }
                }
                else
                {
                    lastQtlItem = qtlItem;
                }

                // The term_synonym and qualifier joins repeat rows, and the HashSet keeps each
                // name once.
                if (lastQtlItem.Names == null) lastQtlItem.Names = new HashSet<string>();
                if (!cursor.IsDBNull("display_name")) lastQtlItem.Names.Add(cursor.GetString("display_name"));
                if (!cursor.IsDBNull("accession_no")) lastQtlItem.Names.Add(cursor.GetString("accession_no"));
                if (!cursor.IsDBNull("trait_term_name")) lastQtlItem.Names.Add(cursor.GetString("trait_term_name"));
                if (!cursor.IsDBNull("trait_term_synonym")) lastQtlItem.Names.Add(cursor.GetString("trait_term_synonym"));


                var qualName = cursor.GetString("qual_name");
                var qualValue = cursor.GetString("qual_value");
                // The parent is this row's qtlItem, not the held one, so parent fields come from
                // the current row.
                var qual = CreateQualifierItem(qtlItem, qualName, qualValue, qualifierHashSet);

                if (qual != null)
                {
                    if (lastQual != null)
                    {
                        if (lastQual.UniqueId == qual.UniqueId)
                        {
                            // Joins repeat each qualifier value once per synonym, so a value is
                            // appended only if the group does not already hold it. For example,
                            // two synonyms with the value "high" add "high" once.
                            if (!lastQual.QualifierValues.Contains(qual.QualifierValues.First())) lastQual.QualifierValues.Add(qual.QualifierValues.First());
                        }
                        else
                        {
                            yield return lastQual;
                            lastQual = qual;
                        }
                    }
                    else
                    {
                        lastQual = qual;
                    }
                }
            }

            // After the last row, the held qualifier group is yielded first and then the held QTL.
            if (lastQual != null)
            {
                yield return lastQual;
            }

            if (lastQtlItem != null)
            {
                yield return lastQtlItem;
            }
        }

        /// <summary>
        /// Maps each qualifier display name to a value type: "double" becomes DOUBLE, "int" becomes
        /// LONG, and any other value, including null, becomes STRING. The comparisons are
        /// case-sensitive, rows with a null display name are skipped, and no filters apply.
        /// </summary>
        public IEnumerable<KeyValuePair<string, QualifierValueType>> GetQualifiersType()
        {
            var query = "SELECT display_name as qual_name, data_type FROM qualifier_display";
            using (var conn = OpenConnection())
            {
                using (var cursor = conn.Db.SelectB(query))
                {
                    while (cursor.MoveNext())
                    {
                        var dataType = cursor.GetString("data_type");
                        var qualName = cursor.GetString("qual_name");
                        if (qualName != null)
                        {
                            var qual = QualifierValueType.STRING;
                            if (dataType == "double")
                            {
                                qual = QualifierValueType.DOUBLE;
                            }
                            else if (dataType == "int")
                            {
                                qual = QualifierValueType.LONG;
                            }

                            yield return new KeyValuePair<string, QualifierValueType>(qualName, qual);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the map set filter is used, because the query has only the ms alias.
        /// </summary>
        public IEnumerable<MapSetSolrItem> GetMapSets(
           ICollection<NumId> mapSetIds
        )
        {
            var query = @"
select 
   ms.map_set_id as item_id
   , ms.map_type
   , ms.map_set_id
   , ms.accession_no
   , ms.display_name as map_set_name
   , ms.description as description
   , ms.organism_id
   , o.name as organism_name
from 
   map_set ms
   left join organism o on (o.id = ms.organism_id)
where 
   (ms.is_active is null or ms.is_active = 1)
{0} 
";

            foreach (var cursor in GetRecordsFromDb(query, mapSetIds, null, null, null))
            {
                var mapSetItem = new MapSetSolrItem();
                // Only map set columns are filled, so map_type is parsed here, since FillMap does
                // not run.
                if (!FillBaseProperties(mapSetItem, cursor, FillProperties.MAPSET)) continue;
                if (Enum.TryParse(cursor.GetString("map_type"), out MapType mapType)) mapSetItem.MapType = mapType;
                mapSetItem.MapsCount = 0;
                mapSetItem.Names = new List<string>() { mapSetItem.MapSetName };
                var accession = cursor.GetString("accession_no");
                mapSetItem.MapSetAccession = accession;
                // The accession is added as a second name only when it is non-blank and differs
                // from the name. For example, name N with accession N gives [N], and name N with
                // accession A gives [N, A].
                if (!string.IsNullOrWhiteSpace(accession) && !accession.Equals(mapSetItem.MapSetName)) mapSetItem.Names.Add(accession);

                yield return mapSetItem;
            }
        }

        /// <summary>
        /// Track filters are passed as null because the query has no t alias.
        /// </summary>
        public IEnumerable<MapSolrItem> GetMaps(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds)
        {
            var query = @"
select 
   m.map_id as item_id
   , ms.map_set_id
   , ms.map_type
   , ms.display_name as map_set_name
   , m.map_id
   , m.map_name
   , m.description as description
   , ms.organism_id
   , o.name as organism_name
   , abs(m.start_pos - m.end_pos) as map_length
from 
   mk_map m
   left join map_set ms on ms.map_set_id = m.map_set_id
   left join organism o on (o.id = ms.organism_id)
where 
   (ms.is_active is null or ms.is_active = 1)
{0} 
";

            foreach (var cursor in GetRecordsFromDb(query, mapSetIds, mapIds, null, null))
            {
                var mapItem = new MapSolrItem();
                if (!FillBaseProperties(mapItem, cursor, FillProperties.MAPSET | FillProperties.MAP)) continue;
                // For example, start_pos 1 and end_pos 100 give abs(1 - 100) = 99. A genetic map
                // keeps 99; any other map type gets 100.
                mapItem.MapLength = cursor.GetDouble("map_length");
                if (mapItem.MapType != MapType.Genetic) mapItem.MapLength += 1; // To avoid 0 values with Physical maps
                mapItem.Names = new List<string>() { mapItem.MapName };

                yield return mapItem;
            }
        }

        public IEnumerable<TrackSolrItem> GetTracks(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds,
            ICollection<NumId> trackIds, ICollection<string> trackNames)
        {
            // The description comes from the track and falls back to the description table through
            // descr_id.
            var query = @"
select 
   t.track_id as item_id
   , t.track_id
   , t.track_name
   , t.track_type
   , nvl(t.description, d.description) description
   , ms.map_set_id
   , ms.map_type
   , ms.display_name as map_set_name
   , m.map_id
   , m.map_name
   , ms.organism_id
   , o.name as organism_name
   , abs(m.start_pos - m.end_pos) as map_length
from 
   track t
   left join mk_map m  on t.map_id = m.map_id
   left join map_set ms on ms.map_set_id = m.map_set_id
   left join organism o on (o.id = ms.organism_id)
   left join description d on t.descr_id = d.descr_id
where 
   (ms.is_active is null or ms.is_active = 1)
{0} 
";

            foreach (var cursor in GetRecordsFromDb(query, mapSetIds, mapIds, trackIds, trackNames))
            {
                var trackItem = new TrackSolrItem();
                if (!FillBaseProperties(trackItem, cursor)) continue;
                // Length is computed the same way as in GetMaps; for start 1 and end 100, the
                // result is 99 for genetic maps and 100 otherwise.
                trackItem.MapLength = cursor.GetDouble("map_length");
                if (trackItem.MapType != MapType.Genetic) trackItem.MapLength += 1; // To avoid 0 values with Physical maps
                trackItem.TrackType = cursor.GetString("track_type");
                trackItem.Names = new List<string>() { trackItem.TrackName };

                yield return trackItem;
            }
        }
    }
}
