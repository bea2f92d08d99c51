/*
 * Loads the details of one marker into a single object: the parameterised constructor opens one
 * connection and runs, in turn, the marker row query, the name list, a mapping count, the
 * sequences, the marker qualifiers, an optional map lookup and the mapping qualifiers, filling
 * properties as it goes. The static helpers take an already open QualaraDb and a marker id so they
 * can share that connection, and each disposes its result set before returning a list. The
 * parameterless constructor sets up empty name, sequence and qualifier lists, and GetMissingFields
 * reports which required values are still unset.
 */
using Qualara.Db;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace NorveRel
{
    public class MarkerDetailsDb
    {
        /// <summary>
        /// Marker type and assay type fall back to their internal names through nvl when no display
        /// text exists; organism and assay type are outer joins so a marker without them still
        /// yields a row with nulls, but the inner join on marker_type means a marker whose type has
        /// no marker_type row yields no row at all.
        /// </summary>
        const string selectMarker = @"select nvl(mt.display_text, mt.type_name) marker_type, o.name source_organism, source_id, m.description, nvl(at.display_text, at.assay_type_name) as assay_type
from marker m  left outer join organism o on m.source_organism_id = o.id left outer join assay_type at on at.assay_type_name= m.assay_type inner join marker_type mt on mt.type_name = m.marker_type where marker_id = :markerId";
        public NumId MarkerId { get; set; }
        public NumId RunId { get; set; }
        public string MarkerType { get; set; }
        public string Location { get; private set; }
        public string SourceOrganism { get; private set; }
        public string Names { get; private set; }
        public string Source { get; set; }
        public string Description { get; set; }
        public string PrimaryName { get; set; }
        public string AssayType { get; set; }


        const string selectMap = "select m.map_name, ms.display_name, o.name from mk_map m inner join map_set ms on ms.map_set_id = m.map_set_id inner join organism o on o.id = ms.organism_id where map_id = :mapId";
        public string MapOrganism { get; private set; }
        public string MapSetName { get; private set; }
        public string MapName { get; private set; }
        public double? Score { get; private set; }
        public NumId SourceOrganismId { get; set; }
        public int MarkerLocationCount { get; private set; }
        public IList<MarkerName> MarkerNames { get; private set; }
        public IList<MarkerSequence> MarkerSequences { get; private set; }
        public IList<QualifierContent> MarkerQualifiers { get; private set; }
        public ReadOnlyCollection<MappingQualifier> MarkerMappingQualifiers { get; private set; }

        /// <summary>
        /// Start, end and distance unit are used only to build the Location text; when mapId is
        /// null the map lookup is skipped and MapOrganism, MapSetName and MapName stay null.
        /// </summary>
        public MarkerDetailsDb(NumId markerId, float start, float? end, double? score, string displayName, string distanceUnit, NumId? mapId)
        {
            PrimaryName = displayName;
            Location = ModelUtils.GetLocationText(start, end, distanceUnit);
            MarkerId = markerId;
            Score = score;
            using (var crsDb = CreateCrsDb())
            {
                using (var rs = QualaraDbHelper.SelectB(crsDb, selectMarker, "markerId", MarkerId))
                {
                    // Only the first row is read; if the marker is not found, MarkerType, Source
                    // and the other fields stay null, and GetMissingFields will then list
                    // MarkerType and Source.
                    if (rs.NextRow())
                    {
                        MarkerType = rs.GetString("marker_type");
                        SourceOrganism = rs.GetString("source_organism");
                        Source = rs.GetString("source_id");
                        Description = rs.GetString("description");
                        AssayType = rs.GetString("assay_type");
                    }
                }

                MarkerNames = GetMarkerNames(crsDb, MarkerId);
                // Names is built from the list loaded just above, so this step must stay after
                // GetMarkerNames.
                Names = Qualara.Common.QualaraUtil.JoinString(MarkerNames, ", ");

                int scalarInt;
                // If the scalar query reports failure, MarkerLocationCount keeps its default of 0.
                if (QualaraDbHelper.SelectScalarIntB(crsDb, "select count(*) from mk_mapping where marker_id = :markerId", out scalarInt, "markerId", MarkerId))
                {
                    MarkerLocationCount = scalarInt;
                }
                MarkerSequences = GetMarkerSequences(crsDb, MarkerId);

                MarkerQualifiers = GetMarkerQualifiers(crsDb, MarkerId);
                if (mapId.HasValue)
                {
                    using (var rs = QualaraDbHelper.SelectB(crsDb, selectMap, "mapId", mapId))
                    {
                        if (rs.NextRow())
                        {
                            MapOrganism = rs.GetString("name");
                            MapSetName = rs.GetString("display_name");
                            MapName = rs.GetString("map_name");
                        }
                    }
                }
                // The list is wrapped read-only so callers cannot add or remove mapping qualifiers
                // after loading.
                MarkerMappingQualifiers = 
                    new ReadOnlyCollection<MappingQualifier>(GetMarkerMappingQualifiers(crsDb, markerId));
            }
        }

        /// <summary>
        /// Sorting on is_primary descending puts primary names first, so the joined Names text also
        /// starts with them; a marker with no names gives an empty list.
        /// </summary>
        public static IList<MarkerName> GetMarkerNames(QualaraDb crsDb, NumId markerId)
        {
            using (var rs = QualaraDbHelper.SelectB(crsDb, "select name_type, display_name from marker_name where marker_id = :markerId order by is_primary desc", "markerId", markerId))
            {
                return rs.Select(delegate(QualaraResultSet row)
                {
                    return new MarkerName(row.GetString("name_type"), row.GetString("display_name"));
                }).ToList();
            }
        }


        public static IList<QualifierContent> GetMarkerQualifiers(QualaraDb crsDb, NumId markerId)
        {
            // The join fragment supplies the qd alias with qualifier display names; display_text
            // falls back to the raw qual_name when none exists.
            string query = @"select nvl(qd.display_name,mq.qual_name) as display_text, mq.qual_value, mq.qual_name, qd.qual_table  from marker_qualifier mq " +
                QualifierDb.JoinQualifierDisplay(crsDb, "mq.qual_name", QualifierTables.MARKER_QUALIFIER, "qd") +
                " where marker_id = :markerId";
            using (var rs = QualaraDbHelper.SelectB(crsDb, query, "markerId", markerId))
            {
                return QualifierDb.GetQualifiersList(rs);
            }
        }

        public static IList<MarkerSequence> GetMarkerSequences(QualaraDb crsDb, NumId markerId)
        {
            // The comma join with marker_sequence_type drops any sequence whose seq_type has no
            // type row; results are ordered by seq_type.
            using (var rs = QualaraDbHelper.SelectB(crsDb, "select ms.seq_type, ms.seq, mst.display_text from marker_sequence ms, marker_sequence_type mst where ms.seq_type=mst.seq_type and marker_id = :markerId order by seq_type", "markerId", markerId))
            {
                return rs.Select(delegate(QualaraResultSet row)
                {
                    return new MarkerSequence()
                    {
                        DisplayText = row.GetString("display_text"),
                        Sequence = row.GetString("seq"),
                        Type = row.GetString("seq_type")
                    };
                }).ToList();
            }
        }

        public static IList<MappingQualifier> GetMarkerMappingQualifiers(QualaraDb crsDb, NumId markerId)
        {
            // The connection is needed to build the join fragment before any query runs, so a null
            // is rejected up front.
            if (crsDb == null)
            {
                throw new ArgumentNullException("crsDb");
            }
            // Rows cover every mapping of the marker, and mapping_id is selected so each qualifier
            // can be tied to its mapping.
            string query = 
@"select mq.qual_name, nvl(mqn.display_name, mq.qual_name) as display_text, mq.qual_value, mm.mapping_id, mqn.qual_table  from mk_mapping mm inner join mapping_qualifier mq on mm.mapping_id = mq.mapping_id " +
QualifierDb.JoinQualifierDisplay(crsDb, "mq.qual_name", QualifierTables.MAPPING_QUALIFIER, "mqn") +
                " where mm.marker_id = :markerId";
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(crsDb, query, "markerId", markerId))
            {
                return QualifierDb.GetMappingQualifiersList(rs);
            }
        }

        private static QualaraDb CreateCrsDb()
        {
            // Oracle data provider could get confused about how to load in sandboxed plugin.
            // We specify the provider name manually.
            return new QualaraDb(MapDb.ConnectionString, false, "Oracle.ManagedDataAccess.Client");
        }

        public MarkerDetailsDb()
        {
            MarkerNames = new List<MarkerName>();
            MarkerSequences = new List<MarkerSequence>();
            MarkerQualifiers = new List<QualifierContent>();

        }

        /// <summary>
        /// Returns the property names whose values are empty, for example an empty PrimaryName with
        /// the rest set gives a list holding only PrimaryName. Neither constructor assigns RunId,
        /// so whether it passes depends on the caller having set a valid id.
        /// </summary>
        public IList<string> GetMissingFields()
        {
            var missing = new List<string>();
            if (string.IsNullOrEmpty(PrimaryName))
                missing.Add(nameof(PrimaryName));
            if (string.IsNullOrEmpty(Source))
                missing.Add(nameof(Source));
            if (String.IsNullOrEmpty(MarkerType))
                missing.Add(nameof(MarkerType));
            if (!RunId.IsValid)
                missing.Add(nameof(RunId));
            return missing;
        }
    }
}
