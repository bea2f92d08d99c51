/*
 * Reads and writes maps, map sets, tracks, track styles, marker mappings and related rows through
 * QualaraDb, using SQL with nvl, dual and "returning ... into". Overloads that take a QualaraDb
 * leave transactions to the caller, and the _NoCommit methods follow the same rule. Overloads
 * without one open their own connection from the static ConnectionString, and the _Commit and
 * _NewDbCommit methods commit before closing it. Map positions are stored one-based and held
 * zero-based in MapItem and in bp map properties, so reads subtract 1 and writes add 1. Map types
 * are cached per map id in a shared, locked cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using log4net;
using Qualara.Exceptions;
using Qualara.Db.Query;
using System.Drawing;
using System.Text;
using Qualara.Common;
using EvvoLia;
using EvvoLia.Sequence;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Cache;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;
using JetBrains.Annotations;
using static NorveRel.CommonModels.Maps;
using TrackType = NorveRel.CommonModels.Maps.TrackType;

namespace NorveRel
{
    public class MapDb
    {
        /// <summary>
        /// Every overload that opens its own QualaraDb reads this value at call time, so it must be
        /// assigned before any of them is called. Changing it affects only later calls.
        /// </summary>
        public static string ConnectionString;

        /// <summary>
        /// The left joins keep a track even when it has no description, style, method colour or map
        /// row. descr prefers the track's own description over the shared description row. The text
        /// ends with a space and has no where clause, so callers append " where ..." or go through
        /// SimpleQueryBuilder. CreateTrackInfo and PopulateTrackStyle read these column aliases by
        /// name, including Rgm/Ggm/Bgm for the method colour, so renaming an alias breaks those
        /// readers.
        /// </summary>
        public const string TRACK_QUERY_WITH_MAP =
              "select    t.map_id, mp.map_set_id, mp.map_name, " +
              "   t.order_no, t.track_type, t.track_name, t.method, t.track_id, t.parent_node_id, t.is_shown_first, " +
              "   ts.track_style_id, ts.show_label, ts.width, t.date_modified, element_color, alt_element_color, back_color, " +
              "   gam.R as Rgm, gam.G as Ggm, gam.B as Bgm, " +
              "   nvl(t.description,d.description) descr " +
              "from track t " +
              "left join description d on d.descr_id = t.descr_id " +
              "left join track_style ts " +
              "on ts.track_style_id = t.track_style_id " +
              "left join gdna_annot_method gam on gam.method=t.method " +
              "left join mk_map mp on mp.map_id = t.map_id ";

        /// <summary>
        /// MapSetQualifierTableExists checks for this table before any qualifier is read or
        /// written, so a schema without it yields null or false instead of a query error.
        /// </summary>
        public const string MAP_SET_QUALIFIER_TABLE = "map_set_qualifier";
        /// <summary>
        /// This qualifier name is looked up in map_qualifier (per map), not in the map set
        /// qualifier table named above.
        /// </summary>
        public const string TRANSLATION_CODE_QUAL_NAME = "translation_code";

        /// <summary>
        /// Holds map types keyed by map id, created through the cache manager with a size argument
        /// of 500. Only GetMapType(NumId) fills it, and that method locks on this object, so all
        /// access goes through that lock.
        /// </summary>
        private static readonly ObjectCache<NumId, MapType> mapTypeCache =
        ObjectCacheManager.Instance.GetCache<NumId, MapType>("MapDb.mapTypes", 500);
        /// <summary>
        /// A process-wide switch. When true, LoadMarkerIntervals adds a filter that drops mappings
        /// from one source id, and this applies to every call made after it is set.
        /// </summary>
        public static bool HideSensitiveData = false;

        /// <summary>
        /// First scan 'mapTypes' up to 'mapId'
        /// if not present scan database up to 'mapId'
        /// </summary>
        public static MapType GetMapType(NumId mapId)
        {
            // An invalid id returns Unknown without touching the cache or the database.
            if (!mapId.IsValid) return MapType.Unknown;
            // The lock covers the database query too. Concurrent misses for any id are serialized,
            // so a slow query blocks every other caller of this method.
            lock (mapTypeCache)
            {
                MapType mapType;
                if (mapTypeCache.TryGetValue(mapId, out mapType)) return mapType;
                using (var db = new QualaraDb(ConnectionString))
                {
                    mapType = GetMapType(db, mapId);
                    // The result is cached even when it is Unknown, so a map id with no row keeps
                    // returning Unknown from the cache afterwards.
                    mapTypeCache[mapId] = mapType;
                    return mapType;
                }
            }
        }

        /// <summary>
        /// Loads the whole track_tree table into a dictionary keyed by node_id, with a null parent
        /// marking a root node. Dictionary.Add throws ArgumentException if a node_id repeats. Rows
        /// are not sorted, and order_no is kept in GroupInfo for callers to sort on.
        /// </summary>
        public static IDictionary<NumId, GroupInfo> GetAllGroups(QualaraDb db)
        {
            var nodes = new Dictionary<NumId, GroupInfo>();
            using (var rs = db.SelectB("select node_id, parent_node_id, order_no, display_name from track_tree"))
            {
                while (rs.NextRow())
                {
                    var id = rs.GetNumId("node_id");
                    nodes.Add(id, new GroupInfo(rs.GetString("display_name"), id, rs.GetNumIdNullable("parent_node_id"), rs.GetInt32("order_no")));
                }
            }

            return nodes;
        }

        /// <summary>
        /// Joins map_set to mk_map on map_set_id and converts the map_type of the first row. A map
        /// id with no row gives Unknown. Unlike the NumId overload, this one never reads or fills
        /// the cache.
        /// </summary>
        public static MapType GetMapType(QualaraDb db, NumId mapId)
        {
            using (var rs = db.SelectB(@"select map_type from map_set ms
               join mk_map mp using(map_set_id)
               where mp.map_id=:mapId", "mapId", mapId))
            {
                while (rs.NextRow())
                    return MapTypeFromString(rs.GetString(0));
                return MapType.Unknown;
            }
        }

        /// <summary>
        /// Retrieves the translation code qualifier of a map
        /// </summary>
        /// <param name="db"></param>
        /// <param name="mapId"></param>
        /// <returns></returns>
        public static int GetMapTranslationCode(QualaraDb db, NumId mapId)
        {
            // The default 0 stays when there is no qualifier row or when qual_value is not an
            // integer. If several rows match, the last parsable value wins.
            var rv = 0;
            using (var rs = db.SelectB(
                @"
SELECT
   mq.qual_value
FROM map_qualifier mq
WHERE mq.map_id=:mapId
   AND mq.qual_name=:qualName", "qualName", TRANSLATION_CODE_QUAL_NAME, "mapId", mapId))
            {
                while (rs.NextRow())
                {
                    if (int.TryParse(rs.GetString("qual_value"), out int code))
                        rv = code;
                }
                // The value, including the default 0, always passes through
                // TranslationTable.UpdateTranslationCodeIfNeeded, so callers receive whatever that
                // method returns rather than the raw qualifier.
                rv = TranslationTable.UpdateTranslationCodeIfNeeded(rv);
                return rv;
            }
        }

        /// <summary>
        /// Builds query for selecting tracks from database
        /// </summary>
        internal protected static SimpleQueryBuilder GetBaseTrackQuery(NumId mapId)
        {
            // The base SQL has no where clause, so AddWhere supplies the first condition. Callers
            // can still set OrderBy or add more conditions before building.
            var builder = new SimpleQueryBuilder(TRACK_QUERY_WITH_MAP);
            builder.AddWhere("t.map_id = :mapId", "mapId", mapId);
            return builder;
        }

        /// <summary>
        /// Returns the tracks of one map ordered by order_no. The known mapId is passed on, so
        /// CreateTrackInfo does not overwrite MapId from the row.
        /// </summary>
        public static IList<TrackInfo> ListAllTracks(QualaraDb db, NumId mapId)
        {
            var tracks = new List<TrackInfo>();
            var queryBuilder = GetBaseTrackQuery(mapId);
            queryBuilder.OrderBy = "order_no";
            using (var rs = db.SelectB(queryBuilder.BuildSql(), queryBuilder.BuildBindVars()))
            {
                while (rs.NextRow())
                    tracks.Add(CreateTrackInfo(mapId, rs));
            }

            return tracks;
        }

        /// <summary>
        /// Appends a where clause to the shared query and passes an invalid map id, so
        /// CreateTrackInfo takes MapId from the row's map_id. Returns null when no track has that
        /// id.
        /// </summary>
        public static TrackInfo LoadTrackInfo(QualaraDb db, NumId trackId)
        {
            using (var rs = db.SelectB(TRACK_QUERY_WITH_MAP +
                                       @" where track_id = :trackId", "trackId", trackId))
            {
                if (rs.NextRow())
                    return CreateTrackInfo(NumId.INVALID_ID, rs);
            }
            return null;
        }

        public static IList<TrackInfo> LoadTrackInfos(QualaraDb db, ICollection<NumId> trackIds)
        {
            var tracks = new List<TrackInfo>();
            // QueryUtils.SplitInClause splits the ids into groups that are each queried on their
            // own. Results are concatenated group by group, and ids with no track row are skipped
            // without error.
            foreach (var inClause in QueryUtils.SplitInClause(trackIds))
            {
                using (var rs = db.SelectB(TRACK_QUERY_WITH_MAP +
                                           @" where track_id in (:trackIds<list(numid)>)", "trackIds", inClause))
                {
                    while (rs.NextRow())
                    {
                        var t = CreateTrackInfo(NumId.INVALID_ID, rs);
                        tracks.Add(t);
                    }
                }
            }
            return tracks;
        }

        /// <summary>
        /// Looks up the color row by exact R, G and B, so alpha is ignored. An empty Color means
        /// "no colour" and returns null without a query. When the color is found, the stored
        /// color_id is returned as it is.
        /// </summary>
        public static string GetColorId(QualaraDb db, Color color, bool insertIfMissing = false)
        {
            if (color.IsEmpty) return null;

            using (var colorRs = db.SelectB(
                @"select color_id from color where r=:rv and g=:gv and b=:bv",
                        "rv", color.R, "gv", color.G, "bv", color.B
                ))
            {
                if (colorRs.NextRow()) return colorRs.GetString(0);
            }

            if (!insertIfMissing) return null;
            // A missing colour is stored under an uppercase hex id. For example,
            // Color.FromArgb(255,128,0) becomes "#FF8000". No commit happens here.
            var hexColor = string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
            db.DmlB(@"insert into color (color_id, r, g, b) values (:colorId, :rv, :gv, :bv)",
                "colorId", hexColor,
                "rv", color.R, "gv", color.G, "bv", color.B);
            return hexColor;
        }

        public static NumId InsertTrackStyle(QualaraDb db, TrackStyle style)
        {
            NumId rv;
            // Colours are resolved without insertIfMissing, so a colour absent from the color
            // table becomes null and the style is matched or inserted with that colour column
            // null.
            var backColor = GetColorId(db, style.BackColor);
            var elementColor = GetColorId(db, style.ElementColor);
            var altElementColor = GetColorId(db, style.AltElementColor);

            var sql = new StringBuilder();
            sql.Append("SELECT TRACK_STYLE_ID FROM TRACK_STYLE ");
            // Null colours are compared with "is null", because "= :param" with a null value
            // matches no row in SQL. Only the three colours take part in the lookup, so an
            // existing style with the same colours is reused whatever its show_label and width
            // are.
            sql.AppendFormat("WHERE BACK_COLOR {0} ", backColor == null ? "is null" : "= :backColor");
            sql.AppendFormat("AND ELEMENT_COLOR {0} ", elementColor == null ? "is null" : "= :elementColor");
            sql.AppendFormat("AND ALT_ELEMENT_COLOR {0}", altElementColor == null ? "is null" : "= :altElementColor");

            if (!db.SelectScalarNumIdB(sql.ToString(), out rv,
                        "backColor", backColor,
                        "elementColor", elementColor,
                        "altElementColor", altElementColor))

                rv = new NumId(db.InsertReturningB(@"insert into track_style
  (back_color, element_color, alt_element_color, show_label, width)
values
  (:backColor, :elementColor, :altElementColor, :showLabels, :width)" +
                                "returning track_style_id into :trackStyleId<numid,out>", "trackStyleId",
                        "backColor", backColor,
                        "elementColor", elementColor,
                        "altElementColor", altElementColor,
                        "showLabels", style.ShowLabels,
                        "width", style.Width));
            return rv;
        }

        public static NumId InsertTrack(QualaraDb db, TrackInfo trackInfo, NumId? styleId)
        {
            // An explicit styleId wins. Without one, the track's Style is matched or inserted
            // through InsertTrackStyle. With neither, track_style_id is stored as null.
            if (!styleId.HasValue && trackInfo.Style != null)
                styleId = InsertTrackStyle(db, trackInfo.Style);

            return new NumId(db.InsertReturningB(
                @"insert into track
               (map_id,track_type,order_no,track_name,description,is_shown_first,method,descr_id,track_style_id)
             values
               (:mapId,:trackType,:orderNo,:trackName,:descr,:isShownFirst,:method,:descrId,:styleId) 
             returning track_id into :trackId<numid,out>", "trackId",
                        "mapId", trackInfo.MapId,
                        "trackType", trackInfo.TrackType,
                        "orderNo", trackInfo.OrderNo,
                        "trackName", trackInfo.Name,
                        "descr", trackInfo.Description,
                        "descrId", !NumId.IsNullOrInvalid(trackInfo.DescrId) ? trackInfo.DescrId : null,
                        "isShownFirst", trackInfo.IsShownFirst,
                        "method", trackInfo.Method,
                        "styleId", styleId));
        }

        /// <summary>
        /// Takes the highest order_no over all tracks of every map in the map set, plus one. For
        /// example, a highest value of 7 returns 8, so a new track sorts after every existing one
        /// in the set. The 0 return applies only when no row comes back.
        /// </summary>
        public static int GetNextTrackOrderNo(QualaraDb db, NumId mapSetId)
        {
            using (var rs = db.SelectB(
                @"select max(t.order_no)+1 
               from track t 
               join mk_map using(map_id) 
               where map_set_id=:mapSetId", "mapSetId", mapSetId))
            {
                if (rs.NextRow())
                    return rs.GetInt32(0);
            }
            return 0;
        }

        /// <summary>
        /// Opens its own connection from ConnectionString and delegates to the overload above.
        /// </summary>
        public static int GetNextTrackOrderNo(NumId mapSetId)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return GetNextTrackOrderNo(db, mapSetId);
            }
        }

        /// <summary>
        /// Expects the column aliases of TRACK_QUERY_WITH_MAP. A track is top level exactly when
        /// parent_node_id is null. Style is always a new, non-null TrackStyle even when the row has
        /// no style.
        /// </summary>
        public static TrackInfo CreateTrackInfo(NumId mapId, QualaraResultSet rs, NumId? mapSetId = null)
        {
            var parentNodeId = rs.GetNumIdNullable("parent_node_id");
            var trackInfo = new TrackInfo
            {
                MapId = mapId,
                Name = rs.GetString("track_name"),
                TrackType = rs.GetString("track_type"),
                OrderNo = rs.GetInt32("order_no"),
                TrackId = rs.GetNumId("track_id"),
                IsShownFirst = rs.GetBoolean("is_shown_first"),
                Method = rs.GetString("method"),
                Description = rs.GetString("descr"),
                IsTopLevelTrack = !parentNodeId.HasValue,
                DateUpdated = rs.GetDateTimeNullable("date_modified"),
                ParentNodeId = parentNodeId,
                Style = new TrackStyle(),
                MapName = rs.GetString("map_name"),
            };
            
            // The HasColumn check lets result sets without the style columns still produce a track
            // with a default style.
            if (rs.HasColumn("track_style_id"))
            {
                PopulateTrackStyle(rs, trackInfo.Style);
            }

            // For annotation tracks with no element colour from the style, the raw element_color
            // column is tried first. If that is also empty, the colour comes from the annotation
            // method's Rgm/Ggm/Bgm columns, joined through gdna_annot_method.
            if (trackInfo.TrackType == TrackType.ANNOT_TRACK.ToString())
            {
                if (trackInfo.Style.ElementColor.IsEmpty)
                {
                    var mapColor = rs.GetColorRGB("element_color");
                    var elementColor = mapColor.IsEmpty()
                        ? rs.GetColor("Rgm", "Ggm", "Bgm")
                        : Color.FromArgb(mapColor.ToArgb());

                    trackInfo.Style.ElementColor = elementColor;
                }
            }

            // With an invalid mapId, as passed by LoadTrackInfo and LoadTrackInfos, MapId is taken
            // from the row.
            if (!mapId.IsValid && rs.HasColumn("map_id"))
                trackInfo.MapId = rs.GetNumId("map_id");
            // When mapSetId is null or invalid and the row has a map_set_id column, MapSetId is
            // filled from that column.
            if (mapSetId == null || !mapSetId.Value.IsValid)
            {
                if(rs.HasColumn("map_set_id"))
                    trackInfo.MapSetId = rs.GetNumId("map_set_id");
            }
            return trackInfo;
        }

        /// <summary>
        /// Returns whether mk_map has the map. The map set id comes back through the out parameter,
        /// read over a new connection from ConnectionString.
        /// </summary>
        public static bool GetMapSetId(NumId mapId, out NumId mapSetId)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return GetMapSetId(db, mapId, out mapSetId);
            }
        }

        public static bool GetMapSetId(QualaraDb qualaraDb, NumId mapId, out NumId mapSetId)
        {
            // A null connection fails fast with ArgumentNullException instead of failing inside
            // the query.
            if (qualaraDb == null) throw new ArgumentNullException("qualaraDb");
            return qualaraDb.SelectScalarNumIdB("select map_set_id from mk_map where map_id = :mapId", out mapSetId, "mapId", mapId);
        }

        /// <summary>
        /// loads heat map track and marker positions
        /// </summary>
        /// <param name="scaffoldMapId"></param>
        /// <returns>marker intervals of the heat map track, or null if the map has no heat map track</returns>
        public static List<MarkerIntervalModel> LoadHeatMapIntervals(NumId scaffoldMapId)
        {
            // Only the first heat track of the map is used if there are several. A null result
            // means the map has no heat track, while an empty list means the heat track exists but
            // has no mappings.
            using (var db = new QualaraDb(ConnectionString))
            {
                // The enum name is concatenated into the SQL text, so the stored track_type must
                // equal TrackType.HEAT_TRACK's name exactly.
                var sql = @"select track_name, track_id, order_no from track 
               where map_id=:mapId and track_type='" + TrackType.HEAT_TRACK + "'";

                NumId heatTrackId;
                using (var rs = db.SelectB(sql, "mapId", scaffoldMapId))
                {
                    if (rs.NextRow())
                        heatTrackId = rs.GetNumId("track_id");
                    else return null;
                }
                var intervals = new List<MarkerIntervalModel>();
                LoadMarkerIntervals(db, heatTrackId, intervals);
                return intervals;
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Point mappings with no end use the
        /// start as end, so each interval has both ends.
        /// </summary>
        public static void LoadMarkerIntervals(QualaraDb db, NumId trackId, IList<MarkerIntervalModel> intervals, Interval span = null)
        {
            var spanClause = " ";
            // The span is zero-based while map positions are stored one-based, hence the +1. For
            // example, Left 99 and Right 199 become bounds 100 and 200. A mapping is kept when its
            // start or end lies inside the span, or when it encloses the span on both sides.
            if (span != null)
                spanClause = String.Format(" and (mm.map_start_pos between {0} and {1} \r\n                     or nvl(mm.map_end_pos, mm.map_start_pos) between {0} and {1}\r\n                     or ((least(mm.map_end_pos, mm.map_start_pos) < {0}) and (greatest(mm.map_end_pos, mm.map_start_pos) > {1}))) ", span.Left + 1, span.Right + 1);
            var sql =
              @"select /*+ rule */ mm.score, mm.map_start_pos st, nvl(mm.map_end_pos, mm.map_start_pos) en, 
               nvl(marker_id,0) marker_id, nvl(display_name, m.primary_name) mname, 
               mm.mapping_id 
               from mk_mapping mm 
               join marker m using(marker_id)
               where track_id=:trackId" + spanClause;
            // The leading and trailing spaces matter: each fragment, including the default " " for
            // spanClause, must end with a space before "order by" is appended.
            if (HideSensitiveData) 
                sql += " and source_id != 'Alneto' ";
            // Sorting by start plus end orders the intervals by their midpoint.
            sql += "order by mm.map_start_pos + en";
            using (var rs = db.SelectB(sql, "trackId", trackId))
            {
                while (rs.NextRow())
                {
                    var interval = new MarkerIntervalModel(rs.GetNumId("marker_id"), rs.GetDouble("st"), rs.GetDouble("en"), rs.GetDoubleNullable("score"))
                    {
                        Name = rs.GetString("mname"),
                        MappingId = rs.GetNumId("mapping_id"),
                    };
                    intervals.Add(interval);
                }
            }
        }

        /// <summary>
        /// Finds tracks with this exact name on any map of the map set, skipping tracks whose
        /// order_no is 0. Returns an empty list when none match, and throws when trackName is null.
        /// </summary>
        public static IList<NumId> GetTrackIds(QualaraDb db, NumId mapSetId, string trackName)
        {
            if (trackName == null) throw new ArgumentNullException("trackName");
            var trackIds = new List<NumId>();
            object[] pairs = { "mapSetId", mapSetId, "trackName", trackName };
            var sql = @"select t.track_id from track t inner join mk_map mm on t.map_id = mm.map_id where t.order_no != 0 "
            + "and mm.map_set_id = :mapSetId "
            + " and t.track_name = :trackName";
            using (var rs = db.SelectB(sql, pairs))
                trackIds.AddRange(rs.Cast<QualaraResultSet>().Select(row => row.GetNumId("track_id")));
            return trackIds;
        }

        public static IList<NumId> GetTrackIds(NumId mapSetId, string trackName)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return GetTrackIds(db, mapSetId, trackName);
            }
        }

        public static IList<PointF> GetLinkedCoords(NumId mapIdX, NumId mapIdY, string trackNameX, string trackNameY)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return GetLinkedCoords(db, mapIdX, mapIdY, trackNameX, trackNameY);
            }
        }

        /// <summary>
        /// Resolves each name on its own map and keeps the first matching track. A name with no
        /// match leaves that side's id invalid and its type null before the dispatching overload is
        /// called.
        /// </summary>
        public static IList<PointF> GetLinkedCoords(QualaraDb db, NumId mapIdX, NumId mapIdY, string trackNameX, string trackNameY)
        {
            const string trackQuerySql = @"select track_id, track_type
               from track t
               where track_name=:trackName
               and t.map_id=:mapId";
            NumId trackIdX = NumId.INVALID_ID, trackIdY = NumId.INVALID_ID;
            string typeX = null, typeY = null;
            using (var rs = db.SelectB(trackQuerySql, "trackName", trackNameX, "mapId", mapIdX))
            {
                if (rs.NextRow())
                {
                    trackIdX = rs.GetNumId(0);
                    typeX = rs.GetString(1);
                }
            }
            using (var rs = db.SelectB(trackQuerySql, "trackName", trackNameY, "mapId", mapIdY))
            {
                if (rs.NextRow())
                {
                    trackIdY = rs.GetNumId(0);
                    typeY = rs.GetString(1);
                }
            }
            return GetLinkedCoords(db, trackIdX, trackIdY,
                TrackTypeFromString(typeX), TrackTypeFromString(typeY));
        }

        /// <summary>
        /// Dispatch rules: annot×annot uses the annotation pairs. marker×annot and annot×marker use
        /// the marker/annotation query, swapped as needed so X stays horizontal.
        /// marker×(marker|heat) and heat×marker use shared markers. Every other combination returns
        /// null, so null means "unsupported pair" and an empty list means "supported but no links".
        /// </summary>
        public static IList<PointF> GetLinkedCoords(QualaraDb db, NumId trackIdX, NumId trackIdY,
            TrackType trackTypeX,
            TrackType trackTypeY)
        {
            if (trackTypeX == TrackType.ANNOT_TRACK && trackTypeY == TrackType.ANNOT_TRACK)
                return GetLinkedAnnotCoords(db, trackIdX, trackIdY);

            if (trackTypeX == TrackType.MARKER_TRACK)
            {
                if (trackTypeY == TrackType.ANNOT_TRACK) return GetLinkedMarkerAndAnnotCoords(db, trackIdY, trackIdX, true);
                if (trackTypeY == TrackType.HEAT_TRACK || trackTypeY == TrackType.MARKER_TRACK) return GetLinkedMarkerTracks(db, trackIdX, trackIdY, false);
            }
            else if (trackTypeY == TrackType.MARKER_TRACK)
            {
                if (trackTypeX == TrackType.ANNOT_TRACK) return GetLinkedMarkerAndAnnotCoords(db, trackIdX, trackIdY, false);
                if (trackTypeX == TrackType.HEAT_TRACK) return GetLinkedMarkerTracks(db, trackIdY, trackIdX, true);
            }
            return null;
        }

        /// <summary>
        /// Pairs each marker's start position on the first track with its start position on the
        /// second track. A marker mapped k times on one track and m times on the other yields k×m
        /// points.
        /// </summary>
        private static List<PointF> GetLinkedMarkerTracks(QualaraDb db, NumId trackId1, NumId trackId2, bool swapXY)
        {
            const string sql =
            @"select mk1.map_start_pos, MK2.MAP_START_POS from mk_mapping mk1
            join mk_mapping mk2 using(marker_id) 
            where mk1.track_id=:trackId1
            and MK2.TRACK_ID=:trackId2";
            var coords = new List<PointF>();
            using (var rs = db.SelectB(sql, "trackId1", trackId1, "trackId2", trackId2))
            {
                while (rs.NextRow())
                {
                    // Column 0 comes from trackId1. With swapXY set, the points are flipped, so
                    // heat×marker, which passes the marker track first, still puts the caller's X
                    // track on the horizontal axis.
                    coords.Add(swapXY
                        ? new PointF((float)rs.GetDouble(1), (float)rs.GetDouble(0))
                        : new PointF((float)rs.GetDouble(0), (float)rs.GetDouble(1)));
                }
            }
            return coords;
        }

        private static List<PointF> GetLinkedMarkerAndAnnotCoords(QualaraDb db, NumId trackIdAnnot, NumId trackIdMarker, bool swapXY)
        {
            var coords = new List<PointF>();
            // When AnnotDb.CanLoadByTrackId is true, annotations are filtered by their own
            // track_id. Otherwise they are reached through the track's map genome_dna_id and a
            // matching method. Either way the annotation midpoint is paired with the start
            // position of a marker related to it, and distinct drops repeated pairs.
            var sql = AnnotDb.CanLoadByTrackId(db) ?
                @"select distinct (GA.ANNOT_START+ga.annot_end)/2, MM.MAP_START_POS 
 from gdna_annot ga 
 join marker_relation mr on MR.TO_ANNOT_ID=GA.ANNOT_ID
 join mk_mapping mm on MM.MARKER_ID=MR.FROM_MARKER_ID
where ga.track_id=:trackIdX
  and mm.TRACK_ID=:trackIdY"
                : @"select distinct (GA.ANNOT_START+ga.annot_end)/2, MM.MAP_START_POS 
from track t 
join mk_map mp using(map_id)
join genome_dna_vw gdv on mp.genome_dna_id=gdv.genome_dna_id
join gdna_annot ga on GA.genome_dna_id=GDv.Genome_DNA_ID and T.METHOD=GA.METHOD
join marker_relation mr on MR.TO_ANNOT_ID=GA.ANNOT_ID
join mk_mapping mm on MM.MARKER_ID=MR.FROM_MARKER_ID
where t.track_id=:trackIdX
and mm.TRACK_ID=:trackIdY";
            using (var rs = db.SelectB(sql,
                "trackIdX", trackIdAnnot, "trackIdY", trackIdMarker))
            {
                while (rs.NextRow())
                {
                    coords.Add(swapXY
                        ? new PointF((float)rs.GetDouble(1), (float)rs.GetDouble(0))
                        : new PointF((float)rs.GetDouble(0), (float)rs.GetDouble(1)));
                }
            }
            return coords;
        }

        public static IList<PointF> GetLinkedAnnotCoords(QualaraDb db, NumId trackIdX, NumId trackIdY)
        {
            var coords = new List<PointF>();
            // Only relations with rank_no 1 in both directions are used, pairing the annotation
            // start positions on the two tracks. The second query reaches annotations through each
            // track's map genome_dna_id and method, and only uses relations with no source marker.
            var sql = AnnotDb.CanLoadByTrackId(db) ?
                @"select ga0.annot_start st1, ga1.annot_start st2
  from
       gdna_annot       ga0,
       marker_relation  mr,
       gdna_annot       ga1
where ga0.track_id=:trackIdX 
  and ga1.track_id=:trackIdY
  and ga0.annot_id=mr.from_annot_id
  and ga1.annot_id = mr.to_annot_id
  and mr.rank_no = 1
  and mr.rank_no_rev = 1"
                : @"select /*+ordered*/ga0.annot_start st1, ga1.annot_start st2
  from
       track            t0,
       track            t1,
       mk_map           mm0,
       mk_map           mm1,
       gdna_annot       ga0,
       marker_relation  mr,
       gdna_annot       ga1
where t0.track_id=:trackIdX and t1.track_id=:trackIdY
   and t0.method=GA0.METHOD
   and ga0.annot_id=mr.from_annot_id
   and mm0.genome_dna_id=ga0.genome_dna_id
   and mm0.map_id=t0.map_id
   and mr.From_Marker_id is null
   and mr.rank_no = 1
   and mr.rank_no_rev = 1
   and t1.method=ga1.method
   and ga1.annot_id=mr.to_annot_id
   and mm1.genome_dna_id=ga1.genome_dna_id
   and mm1.map_id=t1.map_id";
            using (var rs = db.SelectB(sql, "trackIdX", trackIdX, "trackIdY", trackIdY))
                while (rs.NextRow())
                    coords.Add(new Point(rs.GetInt32(0), rs.GetInt32(1)));
            // When nothing links X to Y in that direction, the query is rerun with the tracks
            // exchanged and each pair is swapped back, so X stays on the horizontal axis.
            if (coords.Count == 0)
            {
                using (var rs = db.SelectB(sql, "trackIdX", trackIdY, "trackIdY", trackIdX))
                    while (rs.NextRow())
                        coords.Add(new PointF((float)rs.GetDouble(1), (float)rs.GetDouble(0)));
            }
            return coords;
        }

        public static bool TrackHasQtls(QualaraDb db, NumId qtlTrackId, ICollection<NumId> qtls)
        {
            // A null or empty list returns false without a query, so the in-list is never empty.
            if (qtls == null || qtls.Count == 0) return false;
            // "exists" lets the database stop at the first matching mapping. HasRows then reports
            // whether it found one.
            const string sql = @"select 1 from dual where exists 
               (select 1 from mk_mapping where track_id=:trackId and qtl_id in (:qtlIds<list(numid)>))";
            using (var rs = db.SelectB(sql, "trackId", qtlTrackId, "qtlIds", qtls))
                return rs.HasRows;
        }

        public static bool TrackHasQtls(NumId qtlTrackId, ICollection<NumId> qtls)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return TrackHasQtls(db, qtlTrackId, qtls);
            }
        }

        /// <summary>
        /// Returns true when at least one mapping on the track refers to any of the given markers,
        /// over a new connection from ConnectionString.
        /// </summary>
        public static bool TrackHasMarkerIds(NumId markerTrackId, IList<NumId> markerList)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                const string sql = @"select 1 from mk_mapping where track_id=:trackId and marker_id in (:markerIds<list(numid)>)";
                const string key1 = "trackId";
                const string key2 = "markerIds";
                var pairs = new object[] { key1, markerTrackId, key2, markerList };
                using (var rs = db.SelectB(sql, pairs))
                    return rs.HasRows;
            }
        }

        /// <summary>
        /// count always yields one row, so the result of NextRow is not checked here.
        /// </summary>
        public static int GetMapCountForMapSet(QualaraDb db, NumId mapSetId)
        {
            using (var rs = db.SelectB(
            @"select count(0) from mk_Map where map_set_id=:mapSetId", "mapSetId", mapSetId))
            {
                rs.NextRow();
                return rs.GetInt32(0);
            }
        }

        /// <summary>
        /// Same count as GetMapCountForMapSet but over its own connection. It falls back to 0 only
        /// if no row is returned.
        /// </summary>
        public static int CountMapsInMapset(NumId mapSetId)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                using (var rs = db.SelectB(@"select count(0) from mk_map where map_set_id=:mapSetId", "mapSetId", mapSetId))
                    if (rs.NextRow())
                        return rs.GetInt32(0);
            }
            return 0;
        }

        /// <summary>
        /// Always returns a new TrackStyle. When the track has no style row its properties keep
        /// TrackStyle's defaults, which cannot be told apart from a stored default style; use the
        /// bool overload to tell.
        /// </summary>
        [CanBeNull]
        public static TrackStyle GetTrackStyle(QualaraDb db, NumId trackId)
        {
            var style = new TrackStyle();
            GetTrackStyle(db, trackId, style);
            return style;
        }

        /// <summary>
        /// The inner join means a track without a style row yields no row, so the method returns
        /// false and leaves style untouched.
        /// </summary>
        public static bool GetTrackStyle(QualaraDb db, NumId trackId, TrackStyle style)
        {
            using (var rs = db.SelectB(@"SELECT 
                ts.track_style_id,   
                show_label, width, element_color, alt_element_color, back_color
                from track t
                join track_style ts on t.track_style_id = ts.track_style_id
                WHERE t.track_id = :trackId",
                "trackId", trackId))
            {
                if (rs.NextRow())
                    return PopulateTrackStyle(rs, style);
                return false;
            }
        }

        /// <summary>
        /// A null track_style_id, as the left join in TRACK_QUERY_WITH_MAP produces, returns false
        /// without changing style. Otherwise the three colours are always overwritten, while a null
        /// show_label or width keeps the style's current value.
        /// </summary>
        public static bool PopulateTrackStyle(QualaraResultSet rs, TrackStyle style)
        {
            if (rs.IsDBNull("track_style_id"))
                return false;
            style.BackColor = GraphUtil.ToColor(rs.GetColorRGB("back_color"));
            style.ElementColor = GraphUtil.ToColor(rs.GetColorRGB("element_color"));
            style.AltElementColor = GraphUtil.ToColor(rs.GetColorRGB("alt_element_color"));
            var showLabel = rs.GetInt32Nullable("show_label");
            // Any positive show_label counts as true.
            if (showLabel.HasValue)
                style.ShowLabels = showLabel.Value > 0;
            var width = rs.GetInt32Nullable("width");
            if (width.HasValue)
                style.Width = width.Value;
            return true;
        }

        /// <summary>
        /// Opens a connection and passes the organism as the filter to GetMapSets.
        /// </summary>
        public static IList<MapSetItem> GetMapSetsForOrgansism(NumId orgId, IList<MapType> types = null)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return GetMapSets(db, types, orgId);
            }
        }

        /// <summary>
        /// An invalid orgId is treated like no organism filter, and a null or empty types list adds
        /// no type filter. For example, a valid orgId with types [A,B] builds " where
        /// organism_id=:orgId and map_type in (:typeList) order by display_name".
        /// </summary>
        public static IList<MapSetItem> GetMapSets(QualaraDb db, IList<MapType> types = null, NumId? orgId = null)
        {

            IList<object> pairs = new List<object>();
            string sql = @"select distinct display_name, map_set_id, distance_unit from map_set";

            var where = (string)null;
            if (orgId.HasValue)
            {
                if (orgId.Value.IsValid)
                {
                    where = " where organism_id=:orgId";
                    pairs.Add("orgId");
                    pairs.Add(orgId);
                }
            }


            if (types != null && types.Count > 0)
            {
                where = where != null ? where + " and" : " where";
                where += " map_type in (:typeList<list(varchar)>)";
                pairs.Add("typeList");
                // The type filter binds the enum names as strings, so they must match the map_type
                // values stored in map_set.
                pairs.Add(types.Select(t => t.ToString()).ToList());
            }
            sql += (where + " order by display_name");

            var mapSets = new List<MapSetItem>();
            using (var rs = db.SelectB(sql, pairs.ToArray()))
            {
                while (rs.NextRow())
                {
                    var item = new MapSetItem();
                    item.MapSetId = rs.GetNumId("map_set_id");
                    item.DisplayName = rs.GetString("display_name");
                    item.DistanceUnit = rs.GetString("distance_unit");
                    mapSets.Add(item);
                }
            }
            return mapSets;
        }

        /// <summary>
        /// Limited to map sets measured in bp that have at least one map carrying a track with this
        /// exact name. That is why DistanceUnit is set to "bp" without reading it.
        /// </summary>
        public static IList<MapSetItem> GetMapSetsWithTrack(QualaraDb db, string trackName)
        {
            var items = new List<MapSetItem>();
            using (var rs = db.SelectB(
                @"select distinct map_set_id,display_name from map_set ms where distance_unit='bp' and exists(select 1 from track t join mk_map mp using(map_id) where t.track_name=:trackName and mp.map_set_id=ms.map_set_id)",
                "trackName", trackName))
            {
                while (rs.NextResult())
                {
                    items.Add(new MapSetItem
                    {
                        MapSetId = rs.GetNumId("map_set_id"),
                        DisplayName = rs.GetString("display_name"),
                        DistanceUnit = "bp"
                    });
                }

            }
            return items;
        }

        /// <summary>
        /// The type filter is appended to the join's ON condition. With an inner join this drops
        /// organisms whose map sets all have other types. Results are distinct and ordered by
        /// organism name.
        /// </summary>
        public static IList<Organism> GetOrganismsWithMapSets(IList<MapType> types = null)
        {
            var list = new List<Organism>();
            string sql = @"select distinct o.name,o.id from organism o join map_set ms on ms.organism_id=o.id";
            IList<object> pairs = new List<object>();
            if (types != null)
            {
                sql += " and map_type in (:typeList<list(varchar)>)";
                pairs.Add("typeList");
                pairs.Add(types.Select(t => t.ToString()).ToList());
            }
            sql += " order by o.name";
            using (var db = new QualaraDb(ConnectionString))
            {
                using (var rs = db.SelectB(sql, pairs.ToArray()))
                {
                    while (rs.NextRow())
                    {
                        var item = new Organism(rs.GetNumId("id"), rs.GetString("name"));
                        list.Add(item);
                    }
                }
            }
            return list;
        }

        public static IList<IntervalF> GetMapSizesForMapSet(NumId mapSetId)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return GetMapSizesForMapSet(db, mapSetId);
            }
        }

        /// <summary>
        /// Returns the raw stored start_pos and end_pos as floats, ordered by order_no and named by
        /// map_name. Unlike CreateMapItemFromResultRow, no one is subtracted.
        /// </summary>
        public static IList<IntervalF> GetMapSizesForMapSet(QualaraDb db, NumId mapSetId)
        {
            var rv = new List<IntervalF>();
            using (var rs = db.SelectB(
                @"select map_name, start_pos, end_pos from mk_map where map_set_id=:mapSetId order by order_no", "mapSetId", mapSetId))
            {
                while (rs.NextRow())
                {
                    rv.Add(new IntervalF((float)rs.GetDouble("start_pos"), (float)rs.GetDouble("end_pos"))
                    {
                        Name = rs.GetString("map_name")
                    });
                }
            }
            return rv;
        }

        /// <summary>
        /// Maps come back in order_no order and are built by CreateMapItemFromResultRow.
        /// </summary>
        public static IList<MapItem> GetMapsForMapSet(QualaraDb db, NumId mapSetId)
        {
            var rv = new List<MapItem>();
            using (var rs = db.SelectB(
                @"select map_id,map_set_id,map_name,order_no,start_pos,end_pos,genome_dna_id from mk_map
         where map_set_id=:mapSetId order by order_no", "mapSetId", mapSetId))
            {
                while (rs.NextRow())
                {
                    rv.Add(CreateMapItemFromResultRow(rs));
                }
            }

            return rv;
        }

        /// <summary>
        /// Returns null when no map has this id.
        /// </summary>
        public static MapItem GetMap(QualaraDb db, NumId mapId)
        {
            using (var rs = db.SelectB(
                @"select map_id,map_set_id,map_name,order_no,start_pos,end_pos,genome_dna_id from mk_map
         where map_id=:mapId", "mapId", mapId))
            {
                if (rs.NextRow())
                {
                    return CreateMapItemFromResultRow(rs);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first matching map, or null when no map has this genome_dna_id.
        /// </summary>
        public static MapItem GetMapByGenomeDnaId(QualaraDb db, NumId gdnaId)
        {
            using (var rs = db.SelectB(
                @"select map_id,map_set_id,map_name,order_no,start_pos,end_pos,genome_dna_id from mk_map
         where genome_dna_id=:gdnaId", "gdnaId", gdnaId))
            {
                if (rs.NextRow())
                {
                    return CreateMapItemFromResultRow(rs);
                }
            }

            return null;
        }

        /// <summary>
        /// Stored positions are one-based and MapItem is zero-based, so both ends drop by one. For
        /// example, start_pos 1 and end_pos 1000 become Start 0 and End 999. CreateMap_NoCommit
        /// adds the one back.
        /// </summary>
        private static MapItem CreateMapItemFromResultRow(QualaraResultSet rs)
        {
            var mapItem = new MapItem
            {
                MapId = rs.GetNumId("map_id"),
                MapName = rs.GetString("map_name"),
                OrderNo = rs.GetInt32("order_no"),
                MapSetId = rs.GetNumId("map_set_id"),
                Start = rs.GetInt32("start_pos") - 1,
                End = rs.GetInt32("end_pos") - 1
            };
            // A null genome_dna_id becomes INVALID_ID, so callers test IsValid instead of null.
            mapItem.GenomeDnaId = rs.GetNumIdNullable("genome_dna_id") ?? NumId.INVALID_ID;
            return mapItem;
        }

        public static NumId GetMapSetByName(QualaraDb db, string mapSetName)
        {
            // Matches the display name exactly.
            return db.SelectScalarB<NumId>(@"SELECT MAP_SET_ID FROM MAP_SET WHERE DISPLAY_NAME=:msname", "msname", mapSetName);
        }

        public static NumId GetMapSetByAccession(QualaraDb db, string mapSetAccession)
        {
            // Matches the accession exactly. GetExistingMapSetIdByAccessionOrId uses this as its
            // fallback.
            return db.SelectScalarB<NumId>(@"SELECT MAP_SET_ID FROM MAP_SET WHERE ACCESSION_NO=:accession", "accession", mapSetAccession);
        }

        [CanBeNull]
        public static string GetMapSetAccessionById(QualaraDb db, NumId mapSetId)
        {
            using (var rs = db.SelectB(
                @"select accession_no from map_set where map_set_id=:mapSetId", "mapSetId", mapSetId))
            {
                if (rs.NextResult())
                {
                    return rs.GetString("accession_no");
                }
                else
                {
                    throw new QualaraException($"Cannot find map set by id '{mapSetId}'");
                }
            }
        }

        /// <summary>
        /// Reports whether a map_set row with this id exists.
        /// </summary>
        public static bool MapSetExists(QualaraDb db, NumId mapSetId)
        {
            return db.ExistsB(@"SELECT MAP_SET_ID FROM MAP_SET WHERE MAP_SET_ID = :mapSetId", "mapSetId", mapSetId);
        }

        public static IList<NumId> GetExistingMapSets(QualaraDb db, IEnumerable<NumId> mapSetIds)
        {
            List<NumId> ids = new List<NumId>();
            using (var rs = db.SelectB(
                @"select map_set_id from map_set where map_set_id in (:mapSets<list(numid)>)", "mapSets", mapSetIds))
            {
                while (rs.NextResult())
                    ids.Add(rs.GetNumId(0));
            }
            return ids;
        }

        /// <summary>
        /// A numeric string is first tried as an id. If it does not parse, or no map set has that
        /// id, it is looked up as an accession. For example, "123" with no map set 123 searches for
        /// accession "123".
        /// </summary>
        public static NumId GetExistingMapSetIdByAccessionOrId(QualaraDb db, string mapSetNameOrId)
        {
            NumId mapSetId;
            if (NumId.TryParse(mapSetNameOrId, out mapSetId))
            {
                if (!MapSetExists(db, mapSetId))
                    mapSetId = NumId.INVALID_ID;
            }
            if (!mapSetId.IsValid)
                mapSetId = GetMapSetByAccession(db, mapSetNameOrId);
            return mapSetId;
        }

        public static int GetGenomeDnaLength(NumId genomeDnaId)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return GetGenomeDnaLength(db, genomeDnaId);
            }
        }

        /// <summary>
        /// Returns end_pos of the first map with this genome_dna_id, unshifted. Throws
        /// QualaraException when no map has it.
        /// </summary>
        public static int GetGenomeDnaLength(QualaraDb db, NumId genomeDnaId)
        {
            using (var rs = db.SelectB(
                @"select end_pos from mk_map where genome_dna_id=:genomeDnaId", "genomeDnaId", genomeDnaId))
            {
                while (rs.NextRow()) return rs.GetInt32("end_pos");
            }
            throw new QualaraException("No map with such GENOME_DNA_ID=" + genomeDnaId);
        }

        /// <summary>
        /// Loads info about map set
        /// </summary>
        /// <param name="db"></param>
        /// <param name="mapId"></param>
        /// <returns>MapPropertiesInfo or null if info is missing</returns>
        public static MapPropertiesInfo LoadMapProperties(QualaraDb db, NumId mapId)
        {
            MapPropertiesInfo mapPropertiesInfo = null;
            // The first query takes the map description from mk_map. If it throws for any reason,
            // the catch-all runs a second query that takes the description from genome_dna through
            // an outer join.
            try
            {
                mapPropertiesInfo =
        GetMapProperties(db,
        @"select   m.accession_no, m.date_modified, m.map_name, m.start_pos, m.end_pos, m.genome_dna_id,   ms.display_name map_set_name, ms.distance_unit, ms.map_set_id,   m.description as map_description from mk_map m, map_set ms where ms.map_set_id = m.map_set_id   and m.map_id = :mapId", mapId);
            }
            catch
            {
                mapPropertiesInfo =
        GetMapProperties(db,
        @"select   m.accession_no, m.date_modified, m.map_name, m.start_pos, m.end_pos, m.genome_dna_id,   ms.display_name map_set_name, ms.distance_unit, ms.map_set_id,   g.description as map_description from mk_map m, map_set ms, genome_dna g where ms.map_set_id = m.map_set_id   and g.genome_dna_id(+) = m.genome_dna_id   and m.map_id = :mapId", mapId);
            }

            // Track descriptions prefer the track's own text over the shared description row.
            // Entries are keyed by track_id through the indexer, so a repeated key overwrites the
            // earlier entry.
            using (var rs = db.SelectB(@"select track_id, nvl(track.description, description.description) description, date_modified  from track left outer join description using (descr_id) where map_id = :mapId ",
                "mapId", mapId))
            {
                while (rs.NextRow())
                {
                    var descrId = rs.GetNumId("track_id");
                    var mapTrackInfo = new PlateTrackInfo()
                    {
                        TrackId = descrId,
                        Description = rs.GetString("description"),
                        DateUpdated = rs.GetDateTimeNullable("date_modified"),
                        MapSetId = mapPropertiesInfo.MapSetId,
                        MapId = mapPropertiesInfo.MapId
                    };
                    mapPropertiesInfo.TrackDescriptions[descrId] = mapTrackInfo;
                }
            }
            return mapPropertiesInfo;
        }

        /// <summary>
        /// Returns null when the map has no row, which is how LoadMapProperties receives null.
        /// </summary>
        private static MapPropertiesInfo GetMapProperties(QualaraDb db, string query, NumId mapId)
        {
            using (var rs = db.SelectB(query,
                "mapId", mapId))
            {
                if (!rs.NextRow())
                    return null;

                var distUnit = DistanceUnitFromDbString(rs.GetString("distance_unit"));
                var start = rs.GetDouble("start_pos");
                var end = rs.GetDoubleNullable("end_pos");
                // Only bp maps are shifted to zero-based. For example, bp 1..5000 becomes 0..4999,
                // while a cM map 0..120 stays as stored.
                if (distUnit == DistanceUnitTypes.BP_DU)
                {
                    start--;//Map model uses zero based map increment
                    if (end.HasValue) end--;
                }
                return new MapPropertiesInfo()
                {
                    MapId = mapId,
                    Accession = rs.GetString("accession_no"),
                    MapSetName = rs.GetString("map_set_name"),
                    MapSetId = rs.GetNumId("map_set_id"),
                    MapName = rs.GetString("map_name"),
                    GenomeDnaId = rs.GetNumIdNullable("genome_dna_id"),
                    DistanceUnit = distUnit,
                    MapStart = start,
                    MapEnd = end ?? start,
                    DateUpdated = rs.GetDateTimeNullable("date_modified"),
                    MapDescription = rs.GetString("map_description"),
                    TrackDescriptions = new Dictionary<NumId, PlateTrackInfo>()
                };
            }
        }

        /// <summary>
        /// Gets map details for specified map set
        /// </summary>
        /// <param name="db">database</param>
        /// <param name="mapSetId">map set</param>
        /// <returns>list of map details</returns>
        public static IList<MapDetails> GetMapDetails(QualaraDb db, NumId mapSetId)
        {
            // Both arguments are checked before the query, so a null db or an invalid set id
            // throws ArgumentNullException or ArgumentException.
            if (db == null) throw new ArgumentNullException("db");
            if (!mapSetId.IsValid) throw new ArgumentException("mapSetId is invalid");
            var result = new List<MapDetails>();
            using (var rs = db.SelectB(@"SELECT MAP_NAME, MAP_ID, GENOME_DNA_ID, ACCESSION_NO FROM MK_MAP WHERE MAP_SET_ID = :mapSetId", new object[] { "mapSetId", mapSetId }))
            {
                while (rs.Read())
                {
                    result.Add(new MapDetails() { Id=rs.GetNumId("MAP_ID") , Name = rs.GetString("MAP_NAME"), Accession = rs.GetString("ACCESSION_NO"), GenomeDnaId = rs.GetNumIdNullable("GENOME_DNA_ID") });
                }
            }
            return result;
        }


        /// <summary>
        /// Looks for maps in the set whose name equals another map's accession in the same set. The
        /// method returns false with a message naming them, and true with a null message otherwise.
        /// </summary>
        public static bool CheckNameAccessionIntersection(QualaraDb db, NumId mapSetId, out string errorMessage)
        {
            using (var rs = db.SelectB(
                @"select m1.map_name from mk_map m1, mk_map m2
         where m1.map_name = m2.accession_no
         and m1.map_id <> m2.map_id
            and m1.map_set_id =:mapSetId
            and m2.map_set_id = m1.map_set_id", "mapSetId", mapSetId))
            {
                var otherNames = new List<string>();
                while (rs.NextResult())
                    otherNames.Add(rs.GetString("map_name"));
                if (otherNames.Any())
                {
                    // The message lists at most ten names. For example, twelve clashes give the
                    // first ten joined by commas followed by "...".
                    string dots = otherNames.Count > 10 ? "..." : "";
                    errorMessage = @"Map names and accessions of other maps within map set in the database intersect: " + string.Join(",", otherNames.Take(10)) + dots;
                    return false;
                }
            }
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Inserts new map set in database
        /// </summary>
        /// <param name="mapSet">map set to insert</param>
        public static void CreateMapSet_Commit(MapSetTreeItem mapSet)
        {
            // Opens its own connection, inserts, and commits. MapSetId is set on the item as a
            // side effect.
            using (var db = new QualaraDb(ConnectionString))
            {
                CreateMapSet_NoCommit(db, mapSet);
                db.Commit();
            }
        }

        /// <summary>
        /// Inserts an active map set (is_active 1). A MapType of exactly "Genetic" stores distance
        /// unit cM, and any other type stores bp. The new id is written back to mapSet.MapSetId,
        /// and the caller must commit.
        /// </summary>
        public static void CreateMapSet_NoCommit(QualaraDb db, MapSetTreeItem mapSet)
        {
            var nodeId = db.InsertReturningB(@"insert into map_set(map_type,accession_no,source_id,display_name,organism_id,description, distance_unit,run_id,genome_dna_run_id, is_active,chrom_version)
               values(:mapType,:accessionNo,:sourceId,:displayName,:organismId,:description,:du,:runId,:genomeDnaRunId,1,:chromVersion) 
               returning map_set_id into :mapSetId<numid,out>", "mapSetId",
                "mapType", mapSet.MapType,
                "accessionNo", mapSet.AccessionNo,
                "sourceId", mapSet.SourceId,
                "displayName", mapSet.MapSetName,
                "organismId", mapSet.OrganismId,
                "description", mapSet.Description,
                "runId", mapSet.RunId,
                "genomeDnaRunId", mapSet.GenomeDnaRunId,
                "chromVersion", mapSet.GenomeVersion,
                "du", mapSet.MapType == "Genetic" ? "cM" : "bp");
            mapSet.MapSetId = new NumId(nodeId);
        }

        /// <summary>
        /// Creates new maps for a given map set
        /// </summary>
        /// <param name="maps">List of maps to insert</param>
        /// <param name="zeroBased"></param>
        /// <param name="worker"></param>
        public static bool CreateMaps_Commit(IList<MapItem> maps, bool zeroBased, BackgroundWorker worker = null)
        {
            // All maps go into one transaction. Cancellation returns false before Commit is
            // reached, so this method commits none of the maps inserted so far in the call.
            using (var db = new QualaraDb(ConnectionString))
            {
                int progress = 0;
                foreach (var map in maps)
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending) return false;
                        // Progress is reported before each insert using integer division. For
                        // example, three maps report 33, 66 and 100.
                        worker.ReportProgress((++progress * 100) / maps.Count);
                    }

                    CreateMap_NoCommit(db, map, zeroBased);
                }
                db.Commit();
            }
            return true;
        }

        /// <summary>
        /// Adds one ANNOT_TRACK per map with is_shown_first 1 and the same orderNo. Both the track
        /// name and the method are set to method. Each MapItem must already have its MapId, as
        /// CreateMap_NoCommit assigns it, and cancellation behaves as in CreateMaps_Commit.
        /// </summary>
        public static bool AddAnnotationTracks(List<MapItem> maps, string method, int orderNo = 0, BackgroundWorker worker = null)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                int progress = 0;
                foreach (var map in maps)
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending) return false;
                        worker.ReportProgress((++progress * 100) / maps.Count);
                    }
                    db.DmlB(
                        @"insert into track(map_id,track_type,order_no,track_name,is_shown_first,method)
                     values(:mapId,'ANNOT_TRACK',:orderNo,:method,1,:method)", "mapId",
                        map.MapId, "orderNo", orderNo, "method", method);
                }
                db.Commit();
            }
            return true;
        }

        /// <summary>
        /// The map set must already have a MapSetId, as CreateMapSet_NoCommit sets it. Returns the
        /// new tree node id, and the caller commits.
        /// </summary>
        public static NumId AddMapSetToTree_NoCommit(QualaraDb db, MapSetTreeItem mapSet, NumId parentNodeId)
        {
            return
                new NumId(db.InsertReturningB(
                    @"insert into map_set_tree(map_set_id,parent_id) values(:mapSetId,:parentId) RETURNING ID INTO :nodeId<numid,out>",
                    "nodeId", "mapSetId", mapSet.MapSetId, "parentId", parentNodeId));
        }

        /// <summary>
        /// Creates a named folder node with order_no 0 and no map set attached, and returns its id
        /// so map sets can be placed under it.
        /// </summary>
        public static NumId AddNewNode_NoCommit(QualaraDb db, NumId? parentId, string name)
        {
            return new NumId(db.InsertReturningB(
                @"insert into map_set_tree(display_name,parent_id,order_no) values(:name,:parentId,0) RETURNING ID INTO :nodeId<numid,out>",
        "nodeId", "name", name, "parentId", parentId));
        }

        /// <summary>
        /// Same insert as AddMapSetToTree_NoCommit, but on its own connection with an immediate
        /// commit and without returning the node id.
        /// </summary>
        public static void AddMapSetToTree_NewDbCommit(MapSetTreeItem mapSet, NumId nodeId)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                db.DmlB(
                    @"insert into map_set_tree(map_set_id,parent_id) values(:mapSetId,:parentId)", "mapSetId", mapSet.MapSetId, "parentId", nodeId);
                db.Commit();
            }
        }

        /// <summary>
        /// Same insert as AddNewNode_NoCommit, but committed on its own connection and without
        /// returning the id.
        /// </summary>
        public static void AddNewNode_NewDbCommit(NumId? parentId, string name)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                db.DmlB(
        @"insert into map_set_tree(display_name,parent_id,order_no) values(:name,:parentId,0) ",
         "name", name, "parentId", parentId);
                db.Commit();
            }
        }

        /// <summary>
        /// Matches the map name exactly within one map set.
        /// </summary>
        public static bool MapExists(QualaraDb db, NumId mapSetId, string mapName)
        {
            return db.ExistsB(
                @"
SELECT MAP_ID
FROM MK_MAP
WHERE MAP_SET_ID = :mapSetId
   AND MAP_NAME = :mapName",
                "mapSetId", mapSetId, "mapName", mapName);
        }
        /// <summary>
        /// The zero-based positions get one added to match the one-based storage. For example,
        /// 0..999 is stored as 1..1000. With isZeroBased false the values are stored unchanged. An
        /// invalid GenomeDnaId is stored as null, and the new id is written back to map.MapId.
        /// </summary>
        public static void CreateMap_NoCommit(QualaraDb db, MapItem map, bool isZeroBased)
        {
            var accNo = map.GenomeDnaId.IsValid ? (NumId?)map.GenomeDnaId : null;

            map.MapId = new NumId(db.InsertReturningB(
                @"insert into mk_map 
                    (accession_no, map_set_id, map_name, order_no, 
                     start_pos, end_pos, genome_dna_id,description) 
                  values
                    (:accNo, :mapSetId, :name, :orderNo,
                     :startPos, :endPos, :genomeDnaId,:description)
                  returning map_id into :mapId<numid,out>", "mapId",
                "accNo", map.MapAccession,
                "mapSetId", map.MapSetId,
                "name", map.MapName,
                "orderNo", map.OrderNo,
                "startPos", isZeroBased ? map.Start + 1 : map.Start,
                "endPos", isZeroBased ? map.End + 1 : map.End,
                "genomeDnaId", accNo,
                "description", map.MapDescription));
        }

        /// <summary>
        /// Inserts description to database and returns id
        /// </summary>
        /// <param name="db">database</param>
        /// <param name="text">text</param>
        /// <param name="dedup">if true and text duplicate, return exisitng descr</param>
        /// <returns></returns>
        public static NumId InsertDescription(QualaraDb db, string text, bool dedup = false)
        {
            // Null or empty text inserts nothing and returns INVALID_ID.
            if (string.IsNullOrEmpty(text))
                return NumId.INVALID_ID;
            // Truncation to 4000 characters happens before the dedup lookup, so dedup compares the
            // stored, truncated form.
            if (text.Length > 4000) text = text.Substring(0, 4000);

            // With dedup, the first existing row with exactly the same text is reused instead of
            // inserting a duplicate.
            if (dedup)
            {
                using (var rs = db.SelectB("select descr_id from description where description = :descr",
                            "descr", text))
                {
                    if (rs.NextRow())
                        return rs.GetNumId(0);
                }
            }

            return new NumId(db.InsertReturningB(@"insert into description (description) values (:descr) returning descr_id into :descrId<numid,out>", "descrId", "descr", text));
        }

        /// <summary>
        /// Deletes tracks in a transaction
        /// </summary>
        /// <param name="db">database</param>
        /// <param name="trackIds">list of track ids to delete</param>
        /// <param name="updateProgress">called after each track deletion</param>
        /// <returns>number of tracks deleted</returns>
        public static int DeleteTracks(QualaraDb db, IEnumerable<NumId> trackIds, Action<int> updateProgress = null)
        {
            // A read-only connection is rejected before anything is deleted.
            if (db.ReadOnly) throw new CrsDbException("Database connection cannot be read only for deleting tracks");
            int trackCounter = 0;
            foreach (var trackId in trackIds)
            {
                // Mappings go first so no mk_mapping row is left referring to a removed track.
                db.DmlB(@"delete from mk_mapping where track_id=:trackId", "trackId", trackId);
                db.DmlB(@"delete from track where track_id=:trackId", "trackId", trackId);
                // Each track is committed on its own, so tracks deleted before a later failure
                // stay deleted. BeginTransaction then opens the next transaction, and the final
                // Commit closes the last one. An empty input just commits and returns 0.
                db.Commit();
                if (updateProgress != null)
                    updateProgress(++trackCounter);

                db.BeginTransaction();
            }
            db.Commit();
            return trackCounter;
        }

        /// <summary>
        /// Returns true for marker, heat and generic bp tracks, and false for every other type,
        /// annotation tracks included.
        /// </summary>
        public static bool IsMarkerTrack(TrackType trackType)
        {
            return trackType == TrackType.MARKER_TRACK || trackType == TrackType.HEAT_TRACK ||
                   trackType == TrackType.GENERIC_BP_TRACK;
        }

        public static bool MapSetQualifierTableExists(QualaraDb db)
        {
            return db.TablesExist(MAP_SET_QUALIFIER_TABLE);
        }

        /// <summary>
        /// Returns null when the qualifier table is missing or the map set has no value for this
        /// qualifier name.
        /// </summary>
        public static string LoadMapSetQualifier(QualaraDb db, NumId mapSetId, string qualifier)
        {
            if (MapSetQualifierTableExists(db))
            {
                using (var rs = db.SelectB(@"select qual_value from map_set_qualifier where map_set_id=:mapSetId and qual_name=:qual",
                    "mapSetId", mapSetId, "qual", qualifier))
                {
                    if (rs.NextRow())
                        return rs.GetString("qual_value");
                }
            }
            return null;
        }

        /// <summary>
        /// Updates the value when the qualifier already exists and inserts it otherwise. Returns
        /// false when the table is missing or no row changed, and does not commit.
        /// </summary>
        public static bool SaveMapSetQualifier(QualaraDb db, NumId mapSetId, string qualifier, string value)
        {
            if (!MapSetQualifierTableExists(db))
                return false;
            int rowsAffected;

            if (db.ExistsB(@"select qual_value from map_set_qualifier where map_set_id=:mapSetId and qual_name=:qual", "mapSetId", mapSetId, "qual", qualifier))
            {
                rowsAffected = db.DmlB(@"UPDATE map_set_qualifier SET qual_value=:value WHERE map_set_id=:mapSetId AND qual_name=:qual",
                    "mapSetId", mapSetId, "qual", qualifier, "value", value);
            }
            else
            {
                rowsAffected = db.DmlB(@"INSERT INTO map_set_qualifier(map_set_id, qual_name, qual_value) VALUES (:mapSetId, :qual, :value)",
                    "mapSetId", mapSetId, "qual", qualifier, "value", value);
            }
            return rowsAffected > 0;
        }
    }
}
