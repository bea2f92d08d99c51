/*
 * Reads QTL details and QTL map locations from the database with QualaraDbHelper.SelectB queries,
 * and copies the result columns into QtlDetails, QtlLocation and QtlLocationInfo objects.
 * GetQtlDetails first asks QtlDb whether the optional peak-marker and open-ended columns exist,
 * and builds its SQL to match. It then fills one QtlDetails from the first row and passes it
 * through RearrangePositionsDependingOnOpenEndType. GetQtlLocations turns every mapping of the QTL
 * on an active map set into a QtlLocation through CreateQtlLocation. GetQtlLocationDetails opens
 * its own connection and runs that query together with the mapping-qualifier lookup.
 */
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Mappings;
using NorveRel.QtlModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorveRel.Qtl
{
    public class QtlDetailsDb
    {
        /// <summary>
        /// Opens a new connection from MapDb.ConnectionString on each call; the caller owns it and
        /// must dispose it, as GetQtlLocationDetails does with a using block.
        /// </summary>
        private static QualaraDb CreateCrsDb()
        {
            return new QualaraDb(MapDb.ConnectionString);
        }

        /// <summary>
        /// Wraps the qualifier list in a read-only view, so callers cannot add or remove entries.
        /// </summary>
        public static ReadOnlyCollection<MappingQualifier> GetQtlMappingQualifiers(QualaraDb crsDb, NumId qtlId)
        {
            return new ReadOnlyCollection<MappingQualifier>(MappingsQualifierDb.GetQtlMappingQualifiers(crsDb, qtlId));
        }

        /// <summary>
        /// Copies map name, map set display name, organism, start, end and distance unit from one
        /// mapping row into qtlDetails; if no mapping matches, qtlDetails is left unchanged.
        /// </summary>
        private static void PopulateMapInformation(QualaraDb crsDb, QtlDetails qtlDetails, NumId mappingId)
        {
            if (crsDb == null)
            {
                throw new ArgumentNullException("crsDb");
            }

            string sql = @"select m.map_name, ms.display_name, o.name,
  mm.map_start_pos, mm.map_end_pos, ms.distance_unit
  from mk_mapping mm inner join track t on mm.track_id = t.track_id 
  inner join mk_map m on t.map_id = m.map_id
  inner join map_set ms on ms.map_set_id = m.map_set_id 
  inner join organism o on o.id = ms.organism_id
  where mm.mapping_id = :mappingId";

            // The mapping id is bound as the named parameter :mappingId and is not pasted into the
            // SQL text.
            using (var crs = QualaraDbHelper.SelectB(crsDb, sql, "mappingId", mappingId))
            {
                if (!crs.NextRow())
                {
                    return;
                }
                qtlDetails.MapName = crs.GetString("map_name");
                qtlDetails.MapSetName = crs.GetString("display_name");
                qtlDetails.MapOrganism = crs.GetString("name");
                // Start is read with the non-nullable getter and end with the nullable one, so a
                // missing end position becomes null rather than a number.
                qtlDetails.StartPos = crs.GetDouble("map_start_pos");
                qtlDetails.EndPos = crs.GetDoubleNullable("map_end_pos");
                qtlDetails.DistanceUnit = crs.GetString("distance_unit");

            }
        }

        /// <summary>
        ///     Get QTL details
        /// </summary>
        public static QtlDetails GetQtlDetails(QualaraDb crsDb, NumId qtlId)
        {
            // Both checks must run before the SQL is built, because selecting or joining on a
            // column the table lacks would make the whole query fail.
            bool isPeakMarkerColumnExists = QtlDb.QtlPeakMarkerColumnExists(crsDb);
            bool isOpenEndColumnExists = QtlDb.QtlOpenEndedColumnExists(crsDb);

            // The inner joins to study and genotype mean a QTL without a matching study or
            // genotype yields no row, and therefore a null result. The left joins keep the row
            // when treatment, parents or markers are missing, and those fields then read as null.
            // LOD is rounded in SQL to three decimals, so 3.14159 comes back as 3.142.
            string sql = "select "
                         + "  round(avg_lod,3) as lod, q.qtl_name, q.description as qtl_desc, "
                         + "  s.study_name, s.description as study_desc, s.source_id, "
                         + "  t.treatment_name as treatment, "
                         + "  g.genotype_name, mp.genotype_name as male_parent, fp.genotype_name as female_parent, "
                         + "  lm.primary_name as left_marker, lm.marker_id as left_marker_id, "
                         + "  rm.primary_name as right_marker, rm.marker_id as right_marker_id, "
                         + "  trait_id, term_id, peak_pos, study_id"
                         + (isPeakMarkerColumnExists ? ",   pm.primary_name as peak_marker, pm.marker_id as peak_marker_id" : "")
                         + (isOpenEndColumnExists ? ", open_ended" : "")
                         + " from "
                         + "   qtl q "
                         + "   inner join study s using (study_id) "
                         + "   left join treatment t using(treatment_id) "
                         + "   inner join genotype g using(genotype_id) "
                         + "   left join genotype mp on g.male_parent = mp.genotype_id "
                         + "   left join genotype fp on g.female_parent = fp.genotype_id "
                         + "   left join marker lm on q.left_marker_id = lm.marker_id "
                         + "   left join marker rm on q.right_marker_id = rm.marker_id "
                         + (isPeakMarkerColumnExists ? "  left join marker pm on q.peak_marker_id = pm.marker_id " : "")
                         + " where q.qtl_id = :qtlId";
            // QtlId is set from the argument rather than read from the row, because the query does
            // not select qtl_id.
            var qtlDetails = new QtlDetails();
            qtlDetails.QtlId = qtlId;
            // note: if the QTL does not have some of the data specified in the SQL statement
            // the corresponding fields won't be populated
            using (var crs = QualaraDbHelper.SelectB(crsDb, sql, "qtlId", qtlId))
            {
                // An unknown QTL gives null, not an empty QtlDetails.
                if (!crs.NextRow())
                {
                    return null;
                }
                qtlDetails.QtlName = crs.GetString("qtl_name");
                qtlDetails.StudyName = crs.GetString("study_name");
                qtlDetails.LeftMarker = crs.GetString("left_marker");
                qtlDetails.LeftMarkerId = crs.GetNumIdNullable("left_marker_id");
                qtlDetails.RightMarker = crs.GetString("right_marker");
                qtlDetails.RightMarkerId = crs.GetNumIdNullable("right_marker_id");
                qtlDetails.QtlDescription = crs.GetString("qtl_desc");
                qtlDetails.StudyDescription = crs.GetString("study_desc");
                qtlDetails.Source = crs.GetString("source_id");
                qtlDetails.Treatment = crs.GetString("treatment");
                qtlDetails.Genotype = crs.GetString("genotype_name");
                qtlDetails.MaleParent = crs.GetString("male_parent");
                qtlDetails.FemaleParent = crs.GetString("female_parent");
                // The rounded LOD is narrowed from double to float, and a null LOD stays null.
                qtlDetails.Lod = (float?)crs.GetDoubleNullable("lod");
                var termId = crs.GetNumIdNullable("term_id");
                // term_id wins over trait_id, with INVALID_ID as the last fallback. For example,
                // term_id 42 and trait_id 7 give 42; term_id null and trait_id 7 give 7; both null
                // give INVALID_ID.
                qtlDetails.TraitId = termId != null ? (NumId)termId : crs.GetNumIdNullable("trait_id") ?? NumId.INVALID_ID;
                qtlDetails.PeakPos = crs.GetDoubleNullable("peak_pos");
                qtlDetails.StudyId = crs.GetNumIdNullable("study_id");
                // These columns exist in the result only when they were added to the SELECT above;
                // reading them otherwise would fail, so PeakMarker and PeakMarkerId stay null.
                if (isPeakMarkerColumnExists)
                {
                    qtlDetails.PeakMarker = crs.GetString("peak_marker");
                    qtlDetails.PeakMarkerId = crs.GetNumIdNullable("peak_marker_id");
                }
                // When the column is absent, every QTL is treated as closed (None).
                QtlModel.OpenEndType openEndType = QtlModel.OpenEndType.None;
                if (isOpenEndColumnExists)
                {
                    openEndType = QtlDb.ConvertFromDbOpenEndValue(crs.GetString("open_ended"));
                }
                qtlDetails.OpenEnd = openEndType;
                // Must run last, after OpenEnd and the position fields are set, because it
                // rewrites StartPos, EndPos and PrecisePeakPos according to OpenEnd.
                qtlDetails.RearrangePositionsDependingOnOpenEndType();
                return qtlDetails;
            }
        }

        /// <summary>
        /// Maps one row of the GetQtlLocations query; the column names read here are that query's
        /// aliases, so renaming an alias there breaks this method.
        /// </summary>
        private static QtlLocation CreateQtlLocation(QualaraResultSet rs)
        {
            if (rs == null)
            {
                throw new ArgumentNullException("rs");
            }
            var startPos = rs.GetDouble("map_start_pos");
            var endPos = rs.GetDoubleNullable("map_end_pos");
            var distanceUnit = rs.GetString("distance_unit");
            return new QtlLocation
            {
                Organism = rs.GetString("organism_name"),
                MapSetName = rs.GetString("map_set_name"),
                MapName = rs.GetString("map_name"),
                StartPos = startPos,
                EndPos = endPos,
                DistanceUnit = distanceUnit,
                MapId = rs.GetNumId("map_id"),
                MapSetId = rs.GetNumId("map_set_id"),
                MapLength = rs.GetInt32("map_length"),
                MappingId = rs.GetNumId("mapping_id")
            };
        }

        public static ReadOnlyCollection<QtlLocation> GetQtlLocations(QualaraDb crsDb, NumId qtlId)
        {
            if (crsDb == null)
            {
                throw new ArgumentNullException("crsDb");
            }
            // Only mappings on active map sets are returned, sorted by organism, map set and map
            // name. map_length counts both endpoints: a map from 1 to 100 gives abs(100 - 1 + 1) =
            // 100.
            string sql = @"select o.name as organism_name, ms.display_name as map_set_name, 
                t.map_id, ms.map_set_id, m.map_name, mm.map_start_pos, mm.map_end_pos, mm.mapping_id,
                ms.distance_unit, mm.score, abs(m.end_pos - m.start_pos + 1) as map_length 
                from mk_mapping mm inner join track t on mm.track_id = t.track_id 
                inner join mk_map m on m.map_id = t.map_id inner join map_set ms on ms.map_set_id = m.map_set_id 
                inner join organism o on o.id = ms.organism_id
                where ms.is_active = 1 and mm.qtl_id = :qtlId order by organism_name, map_set_name, map_name";
            using (var crs = QualaraDbHelper.SelectB(crsDb, sql, "qtlId", qtlId))
            {
                // ToList reads every row while the cursor is still open inside the using block; a
                // lazy query returned from here would be enumerated after the cursor was disposed.
                return new ReadOnlyCollection<QtlLocation>((from rs in crs
                                                            select CreateQtlLocation(rs)).ToList());
            }
        }

        /// <summary>
        /// Both lookups share one connection, which is disposed once the QtlLocationInfo has been
        /// built.
        /// </summary>
        public static QtlLocationInfo GetQtlLocationDetails(NumId qtlId)
        {
            using (var db = CreateCrsDb())
            {
                return new QtlLocationInfo
                {
                    Locations = QtlDetailsDb.GetQtlLocations(db, qtlId),
                    MappingQualifiers = QtlDetailsDb.GetQtlMappingQualifiers(db, qtlId)
                };
            }
        }

    }
}
