/*
 * Loads QTL data from the database into map, mapping, study, treatment and trait-ontology models,
 * all through static methods on a shared connection string or a caller-supplied QualaraDb. A map
 * load takes two steps: QTL map rows are read by track or map set, then each map's QTL mappings
 * are read through LoadQtlMappingsOntology, which builds a version-tolerant query with
 * FormatQtlPeakQuery and attaches trait terms from the cached ontology. The trait-term readers
 * build the ontology tree and the per-term child, parent, other-relation, cross-reference and
 * synonym lists. Optional columns and tables are probed at run time so that older schemas still
 * load.
 */
using Qualara.Db;
using Qualara.Db.Query;

using Qualara.Common;
using Qualara.Cache;
using NorveRel.QtlModels;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Common;
using System.Collections.Generic;
using NorveRel.TO;
using Qualara.Obo;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;

namespace NorveRel.Qtl
{
    public class QtlDb : MapDb
    {
        /// <summary>
        /// Column name shared by the existence probe, the select list built in FormatQtlPeakQuery
        /// and the reader in PopulateQtlModel, so all three stay in step.
        /// </summary>
        public const string QTL_OPENENDED_COL = "open_ended";

        /// <summary>
        /// The {0} slot takes an optional extra where clause (empty, or the track_name filter added
        /// by GetQtlMapModelsForMapSet) before the ordering; only tracks of the QTL track type are
        /// returned, ordered by map order number.
        /// </summary>
        private static readonly string QTL_MAP_SET_QUERY_BASE = @"select 
            START_POS,
            END_POS,
            MAP_NAME,
            MAP_ID,
            MAP_SET_ID,
            mp.ORDER_NO, MAP_TYPE, track_id,
            distance_unit
            from 
            MK_MAP mp
            join map_set ms using(map_set_id) 
            join track t using(map_id)
            where map_set_id=:mapSetId
            and track_type='" + TrackType.QTL_TRACK + @"' {0} order by mp.order_no";


        public static IList<GeneralTraitModel> GetAllGeneralTraits()
        {
            // With no connection string configured this returns an empty list rather than trying
            // to open a connection.
            if (ConnectionString == null)
            {
                return new List<GeneralTraitModel>();
            }

            // The connection is opened only for the read and disposed before the list is handed
            // back.
            using (QualaraDb qualaraDb = new QualaraDb(ConnectionString))
            {
                GeneralTraitModel m = new GeneralTraitModel();
                return m.ReadAll(qualaraDb);
            }
        }

        public static IEnumerable<StudyModel> GetAllStudies()
        {
            // Opens and disposes its own connection; the result is fully materialised by the
            // overload, so it stays usable after disposal.
            using (QualaraDb qualaraDb = new QualaraDb(ConnectionString))
            {
                return GetAllStudies(qualaraDb);
            }
        }

        public static IEnumerable<StudyModel> GetAllStudies(QualaraDb db)
        {
            // Only studies that own at least one QTL row are listed.
            String query = "select " + StudyModel.GetAllColumns()
                + " from study s where exists (select 1 from qtl q where q.study_id = s.study_id)";

            // When sensitive data is hidden, studies from one fixed source id are left out by
            // adding an extra predicate to the where clause.
            if (HideSensitiveData)
            {
                query += " and s.source_id != 'Alneto'";
            }

            List<StudyModel> list = new List<StudyModel>();
            using (QualaraResultSet rs = db.SelectB(query))
            {
                while (rs.NextRow())
                {
                    StudyModel m = new StudyModel();
                    m.ReadRow(rs);
                    // Each row is read into a fresh model and then closed before the next row is
                    // fetched.
                    m.CloseRow();
                    list.Add(m);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns one entry per study and trait pair with the number of QTLs for it; QTLs whose
        /// term is missing from trait_term are dropped by the inner join.
        /// </summary>
        public static IList<StudyTraitModel> GetStudyTraitModels(QualaraDb db)
        {
            List<StudyTraitModel> studyTraits = new List<StudyTraitModel>();

            // Any failure is traced and whatever rows were read before it are still returned, so
            // callers can get a partial or empty list but no exception.
            try
            {
                using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, "select s.study_id, q.term_id as trait_id, count(1) as count from qtl q inner join study s on q.study_id = s.study_id inner join trait_term tt on q.term_id = tt.term_id group by s.study_id, q.term_id"))
                {
                    while (rs.NextRow())
                    {
                        studyTraits.Add(new StudyTraitModel(rs));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error loading new-style study traits: " + ex);
            }

            return studyTraits;
        }

        /// <summary>
        /// Reads the single map row for one track, or returns null when the track has no matching
        /// map.
        /// </summary>
        public static QtlMapModel GetQtlMapModel(NumId trackId)
        {
            using (QualaraDb qualaraDb = new QualaraDb(ConnectionString))
            {
                using (QualaraResultSet rs = QualaraDbHelper.SelectB(qualaraDb,
                                                             @"select start_pos, end_pos, map_name, map_id, mp.order_no, map_set_id, track_id from MK_MAP mp join track using(map_id) where track_id=:trackId",
                                                             "trackId", trackId))
                {
                    // Only the first row is used; further rows for the same track are ignored.
                    if (rs.NextRow())
                    {
                        return CreateQtlMapModel(rs);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Reads every QTL map of a map set, optionally limited to one track name, then loads each
        /// map's QTL mappings one map at a time while reporting progress through status.
        /// </summary>
        public static List<QtlMapModel> GetQtlMapModelsForMapSet(QualaraDb db, NumId mapSetId, string trackName = null, ICancellableTask status = null)
        {
            // Parameters are passed as a flat name, value, name, value list, which is why the
            // track name is appended as two items.
            List<object> paramlist = new List<object>() { "mapSetId", mapSetId };
            string qtlMapSetQuery;
            // A null or empty track name means no track filter, so the format slot is filled with
            // an empty string.
            if (string.IsNullOrEmpty(trackName))
            {
                qtlMapSetQuery =
                    string.Format(QTL_MAP_SET_QUERY_BASE, "");
            }
            else
            {
                qtlMapSetQuery =
                    string.Format(QTL_MAP_SET_QUERY_BASE, "and track_name = :trackName");
                paramlist.Add("trackName");
                paramlist.Add(trackName);
            }

            List<QtlMapModel> maps = new List<QtlMapModel>();
            // All map rows are read and the result set closed before any mapping query runs, so
            // only one result set is open on db at a time.
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, qtlMapSetQuery, paramlist.ToArray()))
            {
                while (rs.NextRow())
                {
                    var qmap = CreateQtlMapModel(rs);
                    // The distance unit is set here because LoadQtlMappingsOntology reads it to
                    // choose the coordinate bias; maps built by GetQtlMapModel leave it unset and
                    // so get a bias of 0.
                    qmap.DistanceUnit = rs.GetString("distance_unit");
                    maps.Add(qmap);
                }
            }

            // Counting starts at 1 so the progress shown for the first map is 1 of N, e.g. 1/3,
            // 2/3, 3/3 for three maps.
            int processedMaps = 1;
            List<QtlMapModel> resultQtls = new List<QtlMapModel>(maps.Count);
            foreach (var map in maps)
            {
                if (status != null)
                {
                    // Cancellation is checked before each map's mappings are read, so a cancel
                    // stops the loop between maps, never in the middle of one.
                    if (status.IsCancelled())
                    {
                        return maps;
                    }

                    status.Progress = new ProgressInfo(processedMaps, maps.Count) {UserObject = $"Reading map {processedMaps}..."};
                }

                // Adds the QTL mappings of this map into map.Qtls.
                LoadQtlMapMappings(db, map);
                resultQtls.Add(map);
                processedMaps++;
            }

            return resultQtls;
        }

        /// <summary>
        /// Reads qtl mapping and calculates position in map
        /// </summary>
        public static void LoadQtlMapMappings(QualaraDb db, QtlMapModel map)
        {
            // The result of the ontology load, false when nothing was read or no trait terms
            // exist, is dropped here.
            LoadQtlMappingsOntology(db, map);
        }

        /// <summary>
        /// Determines if the 'mapping_peak_pos' column exists in the qtl_confidence_interval table.
        /// </summary>
        /// <param name="db">database call will be made on</param>
        public static bool MappingPeakPosExists(QualaraDb db)
        {
            // Queried on each call; nothing is cached.
            return QualaraDbHelper.ColumnsExist(db, "qtl_confidence_interval", "mapping_peak_pos");
        }

        /// <summary>
        /// Determines if the 'peak_marker_id' column exists in the qtl table.
        /// </summary>
        /// <param name="db">database call will be made on</param>
        public static bool QtlPeakMarkerColumnExists(QualaraDb db)
        {
            return QualaraDbHelper.ColumnsExist(db, "qtl", "peak_marker_id");
        }

        /// <summary>
        /// Determines whether the qtl table has the open-ended column named by QTL_OPENENDED_COL;
        /// queried on each call.
        /// </summary>
        public static bool QtlOpenEndedColumnExists(QualaraDb db)
        {
            return QualaraDbHelper.ColumnsExist(db, "qtl", QTL_OPENENDED_COL);
        }

        /// <summary>
        /// Helps to format queries the handle the peak position information for QTLs.
        /// 
        /// This method determines if the 'mapping_peak_pos' column exists in the qtl_confidence_interval table and alters the query as necessary.
        /// This method determines if the 'peak_marker_id' column exists in the qtl table and alters the query as necessary.
        /// </summary>
        /// <param name="db">database call will be made on</param>
        /// <param name="format">the format of the query; must specify up to two parameters for the optional mapping_peak_pos and peak_marker_id columns to be included</param>
        /// <param name="peakPosColumnExists">out - determines if the mapping_peak_pos column exists</param>
        /// <param name="qtlConfidenceIntervalTableAlias">qtl_confidence_interval table alias name that will preceed the 'mapping_peak_pos' column; null if no prefix should be used</param>
        /// <param name="qtlTableAlias">qtl table alias name that will preceed the 'peak_marker_id' column; null if no prefix should be used</param>
        /// <returns>the formatted query</returns>
        public static string FormatQtlPeakQuery(QualaraDb db, string format, out bool peakPosColumnExists, out bool peakMarkerColumnExists, out bool openEndedColumnExists, string qtlConfidenceIntervalTableAlias = "qtli", string qtlTableAlias = "q")
        {
            // Three schema probes run on every call, and their results go back through the out
            // parameters so the row reader knows which optional columns to read.
            peakPosColumnExists = MappingPeakPosExists(db);
            peakMarkerColumnExists = QtlPeakMarkerColumnExists(db);
            openEndedColumnExists = QtlOpenEndedColumnExists(db);
            // An empty or null alias gives no prefix, e.g. "q" becomes "q.peak_marker_id" while ""
            // gives plain "peak_marker_id".
            var qtlTableAliasDot = string.IsNullOrEmpty(qtlTableAlias) ? "" : qtlTableAlias + ".";
            var qtlconfidenceIntTableAliasDot = string.IsNullOrEmpty(qtlConfidenceIntervalTableAlias) ? "" : qtlConfidenceIntervalTableAlias + ".";
            // Each optional fragment starts with a comma so it can be appended straight after the
            // last fixed column in the format string.
            string peakPosColumn = peakPosColumnExists ? ", " + qtlconfidenceIntTableAliasDot + "mapping_peak_pos" : "";
            // The peak marker name and id come from a separate marker alias pm, so the join added
            // in slot {1} is needed whenever this column fragment is used.
            string peakMarkerColumn = peakMarkerColumnExists ? ", pm.primary_name AS peak_marker, pm.marker_id AS peak_marker_id" : "";
            // A left join keeps QTLs that have no peak marker, whose peak marker columns then read
            // as null.
            string peakMarkerTable = peakMarkerColumnExists ? " LEFT JOIN marker pm ON " + qtlTableAliasDot + "peak_marker_id = pm.marker_id" : "";
            string openEndedColumn = openEndedColumnExists ? $", {qtlTableAliasDot}{QTL_OPENENDED_COL}" : "";
            // All column fragments go into {0} and the join into {1}; with none of the optional
            // columns present both slots are filled with empty strings and the query keeps its
            // base shape.
            return string.Format(format, peakPosColumn + peakMarkerColumn + openEndedColumn, peakMarkerTable);
        }

        /// <summary>
        /// Load mappings information for a given qtl map
        /// </summary>
        public static bool LoadQtlMappingsOntology(QualaraDb db, QtlMapModel map, IntervalD mapRange = null)
        {
            bool peakPosColumnExists;
            bool peakMarkerColumnExists;
            bool openEndedColumnExists;
            // The qtl table alias is passed as "" because this query names the qtl table directly,
            // so the peak marker join and open-ended column come out unprefixed; the
            // confidence-interval table is aliased qtli in the text.
            var query = FormatQtlPeakQuery(db, @"select 
               qtl_id, qtl_name, qtl.description, 
               study_id, 
               qtl.term_id as trait_id, 
               left_marker_id, 
               right_marker_id, 
               m1.primary_name left_name, 
               m2.primary_name right_name, 
               peak_pos, 
               avg_lod, 
               mk.map_start_pos, mk.map_end_pos, mk.mapping_id,
               mk.lod_score, mk.lod_code,
               qtli.ext_start_pos, qtli.ext_end_pos {0}
            from QTL
               left join marker m1 on m1.marker_id=left_marker_id 
               left join marker m2 on m2.marker_id=right_marker_id
               left join trait_term tt on tt.term_id=qtl.term_id
               join mk_mapping mk using(qtl_id)           
               join track t using(track_id)
               inner join study using (study_id)
               left join qtl_confidence_interval qtli on qtli.mapping_id = mk.mapping_id {1}
            where track_id = :trackId", 
                out peakPosColumnExists, out peakMarkerColumnExists, out openEndedColumnExists, "qtli", "");
            // Mappings are selected by the map's track id, so TrackId has to be set on the map
            // before this is called.
            List<object> paramlist = new List<object>() {"trackId", map.TrackId};

            // A map measured in "bp" shifts every position down by one and any other unit, such as
            // cM, is kept as it is; e.g. a bp mapping stored at 101 to 200 becomes 100 to 199.
            int coordBias = Equals("bp", map.DistanceUnit) ? -1 : 0;

            // the range selection is 1bp based
            if (mapRange != null && mapRange.IsValid)
            {
                // The range filter compares the raw stored positions without the bias, and the
                // intersection clause is built by SqlUtils from the two column names and two
                // parameter names.
                query += " and " + SqlUtils.BuildIntervalIntersectionClause("mk.map_start_pos", "mk.map_end_pos", ":rangeStart", ":rangeEnd");
                paramlist.Add("rangeStart");
                paramlist.Add(mapRange.Start);
                paramlist.Add("rangeEnd");
                paramlist.Add(mapRange.End);
            }

            // The ontology is fetched before the mapping query; with no trait terms at all the
            // method gives up before reading any mappings and leaves the map untouched.
            var traitTermModel = GetTraitOntologyModel(db);
            if (traitTermModel == null)
            {
                return false;
            }

            // The map's description is overwritten with the ontology's description on every
            // successful call.
            map.Description = traitTermModel.Description;

            bool result = false;

            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, query, paramlist.ToArray()))
            {
                while (rs.NextRow())
                {
                    // The existence flags from FormatQtlPeakQuery tell the reader which optional
                    // columns the query actually contains.
                    var mm = PopulateQtlModel(rs, map, coordBias, peakPosColumnExists, peakMarkerColumnExists, openEndedColumnExists);
                    NumId? traitId = rs.GetNumIdNullable("trait_id");
                    if (traitId != null)
                    {
                        // A null trait id leaves Trait unset; otherwise the term is looked up in
                        // the ontology.
                        mm.Qtl.Trait = traitTermModel.GetTerm(traitId.Value);
                    }
                    map.Qtls.Add(mm);
                    // The return value reports whether at least one mapping row was read and added
                    // to map.Qtls.
                    result = true;
                }
            }

            // Rows are appended to map.Qtls without clearing it first, so loading the same map
            // twice adds the mappings twice.
            return result;
        }

        public static TraitTerm PopulateTraitTerm(QualaraResultSet rs)
        {
            // The display colour is read from the three r, g, b columns of the row.
            var color = rs.GetColor("r", "g", "b");
            var definition = rs.GetString("definition");
            var comment = rs.GetString("comment_text");
            // When only a comment exists it becomes the description; when both exist they are
            // joined under labelled sections separated by a blank line; when neither exists the
            // description stays null.
            if (definition == null)
            {
                definition = comment;
            }
            else
            {
                if (comment != null)
                {
                    definition =
                        $"DESCRIPTION: {definition}{Environment.NewLine}{Environment.NewLine}COMMENT: {comment}";
                }
            }

            // Column names here are unprefixed, so every query whose rows reach this method,
            // including the relation queries, must return term_id, accession_no, display_name,
            // definition, comment_text and r, g, b.
            return new TraitTerm()
            {
                TraitId = rs.GetNumId("term_id"),
                AccessionNo = rs.GetString("accession_no"),
                Name = rs.GetString("display_name"),
                Description = definition,
                Color = color
            };
        }


        public static TermSynonym PopulateTermSynonym(QualaraResultSet rs)
        {
            // The synonym text is read from display_name, which in TRAIT_SYNONYM_QUERY is the
            // synonym table's column.
            return new TermSynonym()
            {
                Name = rs.GetString("display_name"),
                Scope = rs.GetString("synonym_scope"),
                Type = rs.GetString("synonym_type")
            };
        }


        /// <summary>
        /// reads the qtl model 
        /// </summary>
        /// <param name="map">the qtl map containing the mapping</param>
        /// <param name="coordBias">-1 if the map distance unit is 'bp' and calculation of 1-based position is required (another possiblity is 'cM')</param>
        /// <param name="loadMappingPeak">include peak position if true (the mapping_peak_pos information will only be included if true)</param>
        /// <param name="loadPeakMarker">include peak marker if true (the peak_marker_id information will only be included if true)</param>
        /// <param name="loadOpenEnd">include open range information if true</param>
        private static QtlMappingModel PopulateQtlModel(QualaraResultSet rs, QtlMapModel map, int coordBias, bool loadMappingPeak, bool loadPeakMarker, bool loadOpenEnd)
        {
            // The precise peak stays null unless the column exists and holds a value; when present
            // it gets the same bias as the span.
            double? preciseQtlPeakPos = null;
            if (loadMappingPeak)
            {
                preciseQtlPeakPos = rs.GetDoubleNullable("mapping_peak_pos");
                // the spartan software uses 0 based position on the maps
                // in case of select map report 1bp base position on map is required
                if (preciseQtlPeakPos != null)
                {
                    // Adding to a nullable keeps it null when there is no value, and the null
                    // check around it makes that explicit.
                    preciseQtlPeakPos += coordBias;
                }
            }

            // The start is required, while a missing end makes a single-point span; e.g. start 50
            // with a null end in a bp map gives Span 49 to 49.
            var mapStart = rs.GetDouble("map_start_pos");
            double? mapEnd = rs.GetDoubleNullable("map_end_pos");
            QtlModel.OpenEndType openEndVal = QtlModel.OpenEndType.None;
            if (loadOpenEnd)
            {
                // The stored open-ended code is translated by ConvertFromDbOpenEndValue; when the
                // column is absent the QTL is taken as not open-ended.
                openEndVal = ConvertFromDbOpenEndValue(rs.GetString(QTL_OPENENDED_COL));
            }

            QtlModel qtlModel = new QtlModel
            {
                LeftMarkerId = rs.GetNumIdNullable("left_marker_id"),
                RightMarkerId = rs.GetNumIdNullable("right_marker_id"),
                LeftMarkerName = rs.GetString("left_name"),
                RightMarkerName = rs.GetString("right_name"),
                AvgLod = rs.GetDoubleNullable("avg_lod"),
                PeakPos = rs.GetDoubleNullable("peak_pos"),
                QtlId = rs.GetNumId("qtl_id"),
                QtlName = rs.GetString("qtl_name"),
                StudyId = rs.GetNumId("study_id"),
                Description = rs.GetString("description"),
                OpenEnded = openEndVal
            };

            // The span and extension span are both shifted by coordBias, but AvgLod and the
            // QTL-level PeakPos are stored without any shift.
            var mapping = new QtlMappingModel
            {
                MappingId = rs.GetNumId("mapping_id"),
                Span = new IntervalD(mapStart + coordBias, (mapEnd ?? mapStart) + coordBias),
                ExtensionSpan = CalculateExtensionSpan(mapStart, mapEnd, rs.GetDoubleNullable("EXT_START_POS"), rs.GetDoubleNullable("EXT_END_POS"), coordBias),
                PrecisePeakPos = preciseQtlPeakPos,
                Lod = rs.GetDoubleNullable("lod_score"),
                LodCode = rs.GetString("lod_code"),
                Qtl = qtlModel
            };

            // Peak marker fields are left unset when the schema has no peak_marker_id column,
            // because then the query has no peak_marker columns to read.
            if (loadPeakMarker)
            {
                qtlModel.PeakMarkerName = rs.GetString("peak_marker");
                qtlModel.PeakMarkerId = rs.GetNumIdNullable("peak_marker_id");
            }
            return mapping;
        }

        private static IntervalD CalculateExtensionSpan(double start, double? end, double? extensionStart, double? extensionEnd, int coordBias)
        {
            // With no extension values at all there is no extension span, and null is returned
            // rather than a copy of the main span.
            if (extensionStart == null && extensionEnd == null)
            {
                return null;
            }

            // A missing end falls back to the start, matching how the main span is built.
            if (end == null)
            {
                end = start;
            }

            // Each missing extension bound takes the matching main bound; e.g. start 10, end 20,
            // extension start null, extension end 25 gives 10 to 25 in cM and 9 to 24 in bp.
            if (extensionStart == null)
            {
                extensionStart = start;
            }


            if (extensionEnd == null)
            {
                extensionEnd = end;
            }

            // The bias is applied only after the fallbacks, so every bound is shifted exactly
            // once.
            var start2 = extensionStart.Value + coordBias;
            var end2 = extensionEnd.Value + coordBias;
            return new IntervalD(start2, end2);
        }


        /// <summary>
        /// For performance reasons use memory cached version.
        /// </summary>
        public static ITraitOntologyModel GetTraitOntologyModel(QualaraDb db)
        {
            // The factory passed in builds the full tree from db through
            // GetTraitOntologyModelTree; MemoryTraitOntologyModel.GetInstance decides when that
            // factory runs.
            return MemoryTraitOntologyModel.GetInstance(() => { return GetTraitOntologyModelTree(db); });
        }


        /// <summary>
        /// Builds the in-memory ontology from every non-obsolete trait term plus the parent links
        /// between terms, then computes trait colours over it.
        /// </summary>
        public static ITraitOntologyModel GetTraitOntologyModelTree(QualaraDb db)
        {
            List<TraitTerm> traitTerms = new List<TraitTerm>();

            using (var qualaraResultSet = QualaraDbHelper.SelectB(db, @"select   term_id, accession_no, display_name, definition, comment_text,   r, g, b from trait_term where is_obsolete = 0"))
            {
                while (qualaraResultSet.NextRow())
                {
                    traitTerms.Add(PopulateTraitTerm(qualaraResultSet));
                }
            }

            // An empty term table gives null instead of an empty model, and callers such as
            // LoadQtlMappingsOntology treat that null as nothing to load.
            if (traitTerms.Count == 0)
            {
                return null;
            }

            // Keys are child term ids and each value is the set of that term's parent ids, read
            // only from relations flagged is_parent = 1.
            Dictionary<NumId, ICollection<NumId>> termRelations = new Dictionary<NumId, ICollection<NumId>>();

            using (var qualaraResultSet = QualaraDbHelper.SelectB(db, @"select   term_id, related_term_id from term_relation where is_parent = 1"))
            {
                while (qualaraResultSet.NextRow())
                {
                    var termId = qualaraResultSet.GetNumId("term_id");
                    var relTid = qualaraResultSet.GetNumId("related_term_id");
                    ICollection<NumId> rels;
                    // The set for a child is created the first time the child appears, so every
                    // key holds at least one parent.
                    if (!termRelations.TryGetValue(termId, out rels))
                    {
                        rels = new HashSet<NumId>();
                        termRelations[termId] = rels;
                    }

                    // Using a HashSet means a parent listed twice for the same child is stored
                    // once.
                    rels.Add(relTid);
                }
            }

            // Colours are computed after the model holds both the terms and the relations.
            MemoryTraitOntologyModel traitTermModel = new MemoryTraitOntologyModel(traitTerms, termRelations);
            traitTermModel.CalculateTraitColors();
            return traitTermModel;
        }


        /// <summary>
        /// Lists the non-obsolete children of one non-obsolete parent; related_term_id in each row
        /// is the parent id that was passed in.
        /// </summary>
        private static readonly string SELECT_CHILD_TERM_RELATIONS_QUERY = @"
select child_term.term_id, child_term.accession_no, child_term.display_name, child_term.definition, child_term.comment_text, child_term.r, child_term.g, child_term.b,
       tr.related_term_id, tr.relation_type
from   trait_term parent_term
inner  join term_relation tr on tr.related_term_id = parent_term.term_id and tr.is_parent = 1
inner  join trait_term child_term on child_term.term_id = tr.term_id and child_term.is_obsolete = 0
where  tr.related_term_id = :TermId and parent_term.is_obsolete = 0".Trim();

        /// <summary>
        /// Lists the non-obsolete parents of one non-obsolete child through is_parent = 1
        /// relations; related_term_id in each row is that parent's own id.
        /// </summary>
        private static readonly string SELECT_PARENT_TERM_RELATIONS_QUERY = @"
select parent_term.term_id, parent_term.accession_no, parent_term.display_name, parent_term.definition, parent_term.comment_text, parent_term.r, parent_term.g, parent_term.b,
       tr.related_term_id, tr.relation_type
from   trait_term child_term
inner  join term_relation tr on tr.term_id = child_term.term_id and tr.is_parent = 1
inner  join trait_term parent_term on parent_term.term_id = tr.related_term_id and parent_term.is_obsolete = 0
where  tr.term_id = :TermId and child_term.is_obsolete = 0".Trim();

        /// <summary>
        /// Same shape as the parent query but over relations with is_parent = 0, so it returns the
        /// related terms of a child that are not its parents.
        /// </summary>
        private static readonly string SELECT_OTHER_TERM_RELATIONS_QUERY = @"
select parent_term.term_id, parent_term.accession_no, parent_term.display_name, parent_term.definition, parent_term.comment_text, parent_term.r, parent_term.g, parent_term.b,
       tr.related_term_id, tr.relation_type
from   trait_term child_term
inner  join term_relation tr on tr.term_id = child_term.term_id and tr.is_parent = 0
inner  join trait_term parent_term on parent_term.term_id = tr.related_term_id and parent_term.is_obsolete = 0
where  tr.term_id = :TermId and child_term.is_obsolete = 0".Trim();

        /// <summary>
        /// Each row becomes a trait term paired with its relation, so the relation queries select
        /// the trait-term columns that PopulateTraitTerm reads.
        /// </summary>
        public static IList<TraitTermRelation> GetChildTermRelation(QualaraDb db, NumId parentTermId)
        {
            List<TraitTermRelation> result = new List<TraitTermRelation>();

            using (QualaraResultSet resultSet = db.SelectB(SELECT_CHILD_TERM_RELATIONS_QUERY, "TermId", parentTermId))
            {
                // The relation readers advance with MoveNext while the other readers here use
                // NextRow.
                while (resultSet.MoveNext())
                {
                    result.Add(PopulateTraitTermRelation(resultSet));
                }
            }

            return result;
        }

        public static IList<TraitTermRelation> GetParentTermRelation(QualaraDb db, NumId childTermId)
        {
            List<TraitTermRelation> result = new List<TraitTermRelation>();

            using (QualaraResultSet resultSet = db.SelectB(SELECT_PARENT_TERM_RELATIONS_QUERY, "TermId", childTermId))
            {
                while (resultSet.MoveNext())
                {
                    result.Add(PopulateTraitTermRelation(resultSet));
                }
            }

            return result;
        }

        public static IList<TraitTermRelation> GetOtherTermRelation(QualaraDb db, NumId childTermId)
        {
            List<TraitTermRelation> result = new List<TraitTermRelation>();

            using (QualaraResultSet resultSet = db.SelectB(SELECT_OTHER_TERM_RELATIONS_QUERY, "TermId", childTermId))
            {
                while (resultSet.MoveNext())
                {
                    result.Add(PopulateTraitTermRelation(resultSet));
                }
            }

            return result;
        }

        /// <summary>
        /// Null until the first cross-reference lookup, then true or false for the rest of the
        /// process; PopulateDbXRef reads it with .Value and so relies on that first lookup having
        /// set it.
        /// </summary>
        private static bool? DbXrefExists;

        public static List<TraitTermXRef> GetTraitTermDbXRefs(QualaraDb db, NumId traitTermId)
        {
            // Whether XREF_DB exists is decided on the first call and kept in a static for the
            // life of the process, for every connection. A later schema change on another database
            // is not seen.
            if (DbXrefExists == null)
            {
                DbXrefExists = HasDbXrefTable(db);
            }
            List<TraitTermXRef> result = new List<TraitTermXRef>();

            // The query matching the schema is chosen, and PopulateDbXRef reads the same flag so
            // it only asks for columns that the chosen query returns.
            using (QualaraResultSet resultSet = db.SelectB(DbXrefExists.Value ? SELECT_DB_XREFS_FOR_TRAIT_QUERY_XREF_DB_EXISTS : SELECT_DB_XREFS_FOR_TRAIT_QUERY_XREF_DB_DOES_NOT_EXIST, "TermId", traitTermId))
            {
                while (resultSet.MoveNext())
                {
                    result.Add(PopulateTermXRef(resultSet));
                }
            }

            return result;
        }

        private const string TERM_XREF_ID_COLUMN_NAME = "TERM_XREF_ID";
        private const string TERM_ID_COLUMN_NAME = "TERM_ID";
        private const string XREF_DB_KEY_COLUMN_NAME = "XREF_DB_KEY";
        private const string XREF_TERM_ID_COLUMN_NAME = "XREF_TERM_ID";

        /// <summary>
        /// Checks for the table first, then for each of its four key columns, so a table that
        /// exists but lacks any of them counts as absent.
        /// </summary>
        public static bool HasTermXrefTable(QualaraDb db)
        {
            if (!QualaraDbHelper.TablesExist(db, "TERM_XREF"))
            {
                return false;
            }

            return QualaraDbHelper.ColumnsExist(db, "TERM_XREF", TERM_XREF_ID_COLUMN_NAME, TERM_ID_COLUMN_NAME,
                XREF_DB_KEY_COLUMN_NAME, XREF_TERM_ID_COLUMN_NAME);
        }

        /// <summary>
        /// Unlike HasTermXrefTable this checks only that the table exists, not its columns.
        /// </summary>
        public static bool HasDbXrefTable(QualaraDb db)
        {
            return QualaraDbHelper.TablesExist(db, "XREF_DB");
        }

        /// <summary>
        /// The cross-reference term id is kept as a string, while the owning term id is read as a
        /// NumId.
        /// </summary>
        private static TraitTermXRef PopulateTermXRef(QualaraResultSet resultSet)
        {
            return new TraitTermXRef()
            {
                DbXRef = PopulateDbXRef(resultSet),
                TraitTermId = resultSet.GetNumId("term_id"),
                XRefTermId = resultSet.GetString("xref_term_id")
            };
        }

        private static DbXref PopulateDbXRef(QualaraResultSet resultSet)
        {
            // Without the xref_db table only the database key is known, so the description and
            // modifiers stay unset.
            if (!DbXrefExists.Value)
            {
                return new DbXref()
                {
                    Name = resultSet.GetString("xref_db_key")
                };
            }

            // The three link values are stored as key-value pairs under fixed DbXref key names and
            // can be null when the left join finds no matching xref_db row.
            return new DbXref()
            {
                Name = resultSet.GetString("xref_db_key"),
                Description = resultSet.GetString("xref_db_name"),
                Modifiers = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(DbXref.HOME_URL_DB_KEY_NAME,
                        resultSet.GetString("home_url")),
                    new KeyValuePair<string, string>(DbXref.LINK_URL_PATTERN_DB_KEY_NAME,
                        resultSet.GetString("link_url_pattern")),
                    new KeyValuePair<string, string>(DbXref.LINK_URL_SAMPLE_DB_KEY_NAME,
                        resultSet.GetString("link_url_sample"))
                }
            };
        }

        /// <summary>
        /// The left join keeps cross-references whose database key has no row in xref_db; their
        /// xref_db columns then read as null.
        /// </summary>
        private static readonly string SELECT_DB_XREFS_FOR_TRAIT_QUERY_XREF_DB_EXISTS = @"
select xref_db_key,xref_db_name,home_url,link_url_pattern,link_url_sample,
       term_id, xref_term_id
from   term_xref 
left join xref_db using (xref_db_key)
where term_id = :TermId".Trim();

        private static readonly string SELECT_DB_XREFS_FOR_TRAIT_QUERY_XREF_DB_DOES_NOT_EXIST = @"
select xref_db_key,term_id,xref_term_id
from   term_xref 
where term_id = :TermId".Trim();

        private static TraitTermRelation PopulateTraitTermRelation(QualaraResultSet resultSet)
        {
            // The related term id is turned into its decimal string form; .Value assumes
            // related_term_id is never null, which holds for rows from the relation queries' inner
            // joins.
            return new TraitTermRelation()
            {
                TraitTerm = PopulateTraitTerm(resultSet),
                TermRelation = new TermRelation()
                {
                    OtherTermId = resultSet.GetNumId("related_term_id").Value.ToString(),
                    Type = resultSet.GetString("relation_type")
                }
            };
        }

        /// <summary>
        /// The inner join on trait_term returns synonyms only for a term id that exists in
        /// trait_term.
        /// </summary>
        private static readonly string TRAIT_SYNONYM_QUERY = @"
select term_synonym_id, ts.term_id, ts.display_name, synonym_scope, synonym_type
from term_synonym ts
inner join trait_term tt on tt.term_id = ts.term_id
where tt.term_id = :termId".Trim();

        /// <summary>
        /// Returns an empty list when the term has no synonyms or does not exist.
        /// </summary>
        public static IList<TermSynonym> GetTermSynonyms(QualaraDb db, NumId traitId)
        {
            List<TermSynonym> result = new List<TermSynonym>();

            using (var rs = QualaraDbHelper.SelectB(db, TRAIT_SYNONYM_QUERY, "termId", traitId))
            {
                while (rs.NextRow())
                {
                    result.Add(PopulateTermSynonym(rs));
                }
            }

            return result;
        }

        /// <summary>
        /// Reads mapping (QTL and QTL_CONFIDENCE_INTERVAL) information for a given qtl map
        /// </summary>
        public static void ReadQtlMapMappingAll(QtlMapModel map)
        {
            // Opens a connection just for this map; the map's TrackId must already be set and
            // DistanceUnit decides the bias.
            using (QualaraDb qualaraDb = new QualaraDb(ConnectionString))
            {
                LoadQtlMapMappings(qualaraDb, map);
            }
        }

        /// <summary>
        /// A null database is rejected up front, unlike the methods that open their own connection.
        /// </summary>
        public static IList<TreatmentModel> GetTreatmentsFromStudies(QualaraDb qualaraDb)
        {
            if (qualaraDb == null)
            {
                throw new ArgumentNullException(nameof(qualaraDb));
            }

            // One row per distinct treatment id on studies; studies without a treatment give a row
            // with a null id and null name.
            var query = "select distinct(s.treatment_id), t.description, t.treatment_name from study s left join treatment t on t.treatment_id = s.treatment_id ";
            if (HideSensitiveData)
            {
                query += " where s.source_id != 'Alneto'";
            }
            query += "order by treatment_name";

            List<TreatmentModel> treatments;
            using (var rs = QualaraDbHelper.SelectB(qualaraDb, query))
            {
                // Rows are turned into a list while the result set is still open.
                treatments = rs.Select(rs1 => new TreatmentModel(rs1)).ToList();
            }

            // The treatment entry with no id is renamed to "No Treatment" and moved to the front,
            // so it comes first whatever the name ordering gave; with no such entry the order is
            // left as returned.
            var nullTreatment = treatments.Find(t => !t.TreatmentId.HasValue);
            if (nullTreatment != null)
            {
                nullTreatment.TreatmentName = "No Treatment";
                treatments.Remove(nullTreatment);
                treatments.Insert(0, nullTreatment);
            }

            return treatments;
        }

        /// <summary>
        /// Finds all distinct qualifier names ordered by alphabetical ordering of qual_name
        /// </summary>
        /// <param name="db">database call will be made on</param>
        private static IList<QualifierInfo> GetStudyQualifierNames(QualaraDb db)
        {
            // Added this for backwards compatibility for QTL databases that have not been updated with the Unified
            // (New Unified Schema) which added the 'qual_table'.
            var unifiedViewColumnExists = QualifierDb.QualifierDisplayQualTableExists(db);

            // The qual_table filter is added only when that column exists, letting the same query
            // run on both old and new schemas; the left outer join keeps qualifiers without
            // display settings.
            var query = $@"select distinct qual_name, display_name, is_shown_first, data_type, value_format
            from qtl_qualifier qq
            left outer join qualifier_display using(qual_name)
            where {(unifiedViewColumnExists ? "(qual_table is null or qual_table = '" + QualifierTables.QTL_QUALIFIER + "') and " : "")} exists (
              select 1 from qtl
              join study using (study_id)
              where qq.qtl_id = qq.qtl_id)";

            using (var rs = db.SelectB(query))
            {
                // The result set is consumed by CollectQualifierInfos before the using block
                // disposes it.
                return QualifierDb.CollectQualifierInfos(rs, false);
            }
        }

        /// <summary>
        /// Initial data used on UI
        /// </summary>
        public static QtlTabDataModel GetInitialQtlTabData(QualaraDb db)
        {
            // Each loader runs in turn on the same db, so the five queries share one connection
            // and its state.
            return new QtlTabDataModel
            {
                GenotypesFromStudies = GenotypeModel.GetGenotypesFromStudies(db),
                AllStudies = GetAllStudies(db),
                AllStudyTraits = GetStudyTraitModels(db),
                TreatmentsFromStudies = GetTreatmentsFromStudies(db),
                AllQualifierNames = GetStudyQualifierNames(db)
            };
        }

        public static QtlModel.OpenEndType ConvertFromDbOpenEndValue(string openEndValue)
        {
            // Matching is exact and case-sensitive: "S", "E" and "B" map to open start, open end
            // and open at both ends, and null, empty or any other text becomes None.
            switch (openEndValue)
            {
                case "S":
                    return QtlModel.OpenEndType.OpenStart;
                case "E":
                    return QtlModel.OpenEndType.OpenEnd;
                case "B":
                    return QtlModel.OpenEndType.OpenBoth;
                default:
                    return QtlModel.OpenEndType.None;
            }
        }

        /// <summary>
        /// Inverse of ConvertFromDbOpenEndValue; None and any other value give null, so a closed
        /// QTL is stored without a code.
        /// </summary>
        public static string ConvertToDbOpenEndValue(QtlModel.OpenEndType openEndValue)
        {
            switch (openEndValue)
            {
                case QtlModel.OpenEndType.OpenStart:
                    return "S";
                case QtlModel.OpenEndType.OpenEnd:
                    return "E";
                case QtlModel.OpenEndType.OpenBoth:
                    return "B";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a map from the common map columns only; DistanceUnit and the QTL list are filled
        /// in later by the callers and by LoadQtlMappingsOntology.
        /// </summary>
        private static QtlMapModel CreateQtlMapModel(QualaraResultSet rs)
        {
            return new QtlMapModel
            {
                Start = rs.GetDouble("START_POS"),
                End = rs.GetDouble("END_POS"),
                MapName = rs.GetString("MAP_NAME"),
                MapId = rs.GetNumId("MAP_ID"),
                OrderNo = rs.GetInt32("ORDER_NO"),
                MapSetId = rs.GetNumId("MAP_SET_ID"),
                TrackId = rs.GetNumId("TRACK_ID")
            };
        }
    }
}
