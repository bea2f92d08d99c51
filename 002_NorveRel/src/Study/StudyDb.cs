using System.Collections.Generic;
using System.Linq;
using Qualara;
using Qualara.Db;
using Qualara.Exceptions;

namespace NorveRel.Study
{
    /// <summary>
    /// Static data access for the STUDY table and its STUDY_QUALIFIER rows. Every method runs on
    /// the QualaraDb passed in, and none of them opens or commits a transaction.
    /// </summary>
    public static class StudyDb
    {
        #region Public methods

        /// <summary>
        /// Determines whether the specified study exists by its ID.
        /// </summary>
        /// <param name="db">The database object.</param>
        /// <param name="studyId">The study ID.</param>
        /// <returns></returns>
        public static bool StudyExists(QualaraDb db, NumId studyId)
        {
            // Named parameters are passed as pairs of name and value after the SQL text. The same
            // pattern is used throughout this class.
            return db.ExistsB("SELECT STUDY_ID FROM STUDY WHERE STUDY_ID = :studyId", "studyId", studyId);
        }

        /// <summary>
        /// Determines whether the specified study exists by its name.
        /// </summary>
        /// <param name="db">The database object.</param>
        /// <param name="studyName">Name of the study.</param>
        /// <returns></returns>
        public static bool StudyExists(QualaraDb db, string studyName)
        {
            // Study names are matched exactly as stored. Whether the match ignores case is up to
            // the database collation.
            return db.ExistsB("SELECT STUDY_ID FROM STUDY WHERE STUDY_NAME = :studyName", "studyName", studyName);
        }

        /// <summary>
        /// Older data files may not have the STUDY_QUALIFIER table yet. Callers should check this
        /// before calling InsertStudyQualifiers.
        /// </summary>
        public static bool IsStudyQualifiersSupported(QualaraDb db)
        {
            return QualaraDbHelper.TablesExist(db, "STUDY_QUALIFIER");
        }

        /// <summary>
        /// Returns NumId.INVALID_ID when no study has this name. If several studies share the name,
        /// the first row the reader returns wins.
        /// </summary>
        public static NumId GetStudyIdByName(QualaraDb db, string studyName)
        {
            using (var reader = db.SelectB("SELECT STUDY_ID FROM STUDY WHERE STUDY_NAME = :studyName", "studyName", studyName))
            {
                // Only the first row is read. The reader is disposed before the fallback return
                // below.
                if (reader.Read())
                    return reader.GetNumId("STUDY_ID");
            }
            return NumId.INVALID_ID;
        }

        /// <summary>
        /// Returns all the study IDs of the supplied run ID
        /// </summary>
        /// <param name="db">The database object.</param>
        /// <param name="runId">The run ID.</param>
        /// <returns>A list of study IDs.</returns>
        public static IList<NumId> SelectStudyIdsByRunId(QualaraDb db, NumId runId)
        {
            // Returns an empty list, never null, when the run has no studies.
            var studyIds = new List<NumId>();

            using (var reader = db.SelectB("SELECT STUDY_ID FROM STUDY WHERE RUN_ID=:runId", "runId", runId))
            {
                while (reader.Read())
                {
                    var studyId = reader.GetNumId("STUDY_ID");
                    studyIds.Add(studyId);
                }
            }
            return studyIds;
        }

        /// <summary>
        /// Flat view of a study joined with its optional treatment. The nullable ids stay null when
        /// the LEFT JOIN finds no match.
        /// </summary>
        public class StudyWithTreatment
        {
            public NumId Id { get; set; }
            public string Name { get; set; }
            public string SourceId { get; set; }
            public NumId? GenotypeId { get; set; }
            public NumId? TreatmentId { get; set; }
            public string TreatmentName { get; set; }
            public string TreatmentDescription { get; set; }
            public NumId? RunId { get; set; }
            public string Description { get; set; }
        }
        #endregion Public methods

        #region Insert study operations
        /// <summary>
        /// Inserts a study (and create a general genotype as well)
        /// </summary>
        /// <param name="db">The database object.</param>
        /// <param name="studyName">Name of study.</param>
        /// <param name="studyDescription">Study description.</param>
        /// <param name="treatmentName"> </param>
        /// <param name="treatmentDescription"> </param>
        /// <param name="sourceId">Study source ID</param>
        /// <param name="genotype">Genotype related to this study.</param>
        /// <param name="mapSetId">Map set ID.</param>
        /// <param name="runId">The run ID.</param>
        /// <returns></returns>
        public static NumId InsertStudy(QualaraDb db, string studyName, string studyDescription,
            string treatmentName, string treatmentDescription, string sourceId, string genotype,
            NumId mapSetId, NumId runId)
        {
            // The organism is looked up through the map set in both branches. If the map set has
            // no organism, organismId stays invalid and the method throws below.
            NumId organismId = NumId.INVALID_ID;
            // With no genotype given, a "general" genotype name is built from the organism name.
            // For example, an organism named Wheat gives "Wheat (general)".
            if (string.IsNullOrEmpty(genotype))
            {
                using (var reader = db.SelectB("SELECT NAME || ' (general)' AS GENERAL_GENOTYPE, ID " +
                                        "FROM ORGANISM JOIN MAP_SET ON ID=ORGANISM_ID WHERE MAP_SET_ID=:mapSetId", "mapSetId", mapSetId))
                {
                    if (reader.Read())
                    {
                        genotype = reader.GetString("GENERAL_GENOTYPE");
                        organismId = reader.GetNumId("ID");
                    }
                }
            }
            else
            {
                // In this branch the caller's genotype name is kept, and only the organism id is
                // looked up.
                organismId = db.SelectScalarB<NumId>("SELECT ID FROM ORGANISM JOIN MAP_SET ON ID=ORGANISM_ID WHERE MAP_SET_ID=:mapSetId", "mapSetId", mapSetId);
            }

            // A study is only inserted once it has both a genotype name and an organism. Otherwise
            // nothing is written and the method throws.
            if (!string.IsNullOrEmpty(genotype) && organismId != NumId.INVALID_ID)
            {
                // InsertOrSelect checks GENOTYPE_NAME first. An existing genotype with the same
                // name is reused instead of duplicated.
                var genotypeId = db.InsertOrSelectScalarB<NumId>(
                    "INSERT INTO GENOTYPE (GENOTYPE_NAME, ORGANISM_ID) VALUES (:genotype, :organismId) RETURNING GENOTYPE_ID INTO :genotypeId<numid,out>",
                    "GENOTYPE_NAME", // Check to see this genotype already exists by name
                    "genotype", genotype, "organismId", organismId);

                // Returns the new STUDY_ID through the RETURNING ... INTO out parameter.
                return db.InsertScalarB<NumId>(
                    "INSERT INTO STUDY (STUDY_NAME, DESCRIPTION, SOURCE_ID, GENOTYPE_ID, PHYSICAL_MAP_SET_ID, RUN_ID) " +
                    "VALUES (:studyName, :studyDescription, :sourceId, :genotypeId, :mapSetId, :runId) " +
                    "RETURNING STUDY_ID INTO :studyId<numid,out>",
                    "studyName", studyName, "studyDescription", studyDescription,
                    "sourceId", sourceId, "genotypeId", genotypeId, "mapSetId", mapSetId, "runId", runId
                    );
            }

            // Reached when the map set has no organism row, or when the general genotype name came
            // back empty.
            throw new QualaraException(string.Format("Cannot create a general genotype for the map set (id={0})", mapSetId));
        }
        #endregion

        #region Insert qualifiers related

        /// <summary>
        /// Inserts one row per pair, in list order. Duplicate names are inserted as separate rows,
        /// and an empty list writes nothing. The caller must make sure the STUDY_QUALIFIER table
        /// exists.
        /// </summary>
        public static void InsertStudyQualifiers(QualaraDb db, NumId studyId,
            IList<KeyValuePair<string, string>> qualifiers)
        {
            foreach (var qualifier in qualifiers)
                db.DmlB("INSERT INTO STUDY_QUALIFIER(STUDY_ID, QUAL_NAME, QUAL_VALUE) " +
                                          "VALUES(:studyId, :qualName, :qualValue)",
                                          "studyId", studyId, "qualName", qualifier.Key, "qualValue", qualifier.Value);
        }
        #endregion Insert qualifiers related

        #region Delete studies operations

        /// <summary>
        /// Deletes the studies from the specified study IDs list. Delete any study qualifier related to the
        /// study if the STUDY_QUALIFIER table is present.
        /// </summary>
        /// <param name="db">The database object.</param>
        /// <param name="studyIds">The study IDs to be deleted.</param>
        /// <returns>Number of study records deleted</returns>
        public static int DeleteStudies(QualaraDb db, IList<NumId> studyIds)
        {
            // Check to see if table STUDY_QUALIFIER exists, if not then skip it (can happen at times such as before migration of an existing data file).
            if (QualaraDbHelper.TablesExist(db, "STUDY_QUALIFIER"))
                db.DmlB("DELETE FROM STUDY_QUALIFIER WHERE STUDY_ID IN (:studyIds<list(numid)>)", "studyIds", studyIds);

            // Qualifiers are deleted before their studies, so no qualifier row is left pointing at
            // a deleted study.
            return db.DmlB("DELETE FROM STUDY WHERE STUDY_ID IN (:studyIds<list(numid)>)", "studyIds", studyIds);
        }

        /// <summary>
        /// Deletes the study by the specified run ID.
        /// </summary>
        /// <param name="db">The database object.</param>
        /// <param name="runId">The run ID.</param>
        /// <returns>Number of study records deleted</returns>
        public static int DeleteStudyByRunId(QualaraDb db, NumId runId)
        {
            // STUDY_QUALIFIER rows for these studies are deleted first, when that table exists.
            if (QualaraDbHelper.TablesExist(db, "STUDY_QUALIFIER"))
                db.DmlB("DELETE FROM STUDY_QUALIFIER WHERE STUDY_ID IN (SELECT STUDY_ID FROM STUDY WHERE RUN_ID=:runId)", "runId", runId);
            return db.DmlB("DELETE FROM STUDY WHERE RUN_ID=:runId", "runId", runId);
        }
        #endregion Delete studies operations

        #region Update studies operations

        /// <summary>
        /// Updates only the name and description. The other StudyWithTreatment fields are ignored.
        /// Returns the number of rows changed, which is 0 if the id is unknown.
        /// </summary>
        public static int Update(QualaraDb db, StudyWithTreatment study)
        {
            return db.DmlB("UPDATE STUDY SET STUDY_NAME=:studyName, DESCRIPTION=:description WHERE STUDY_ID=:studyId",
                "studyName", study.Name, "description", study.Description, "studyId", study.Id);
        }
        #endregion

        /// <summary>
        /// Collects every non-null map set id from the three columns. The result can hold
        /// duplicates, and holds up to three entries per study.
        /// </summary>
        public static IList<NumId> SelectMapSetIdsByStudyIds(QualaraDb db, IList<NumId> studyIds)
        {
            var list = new List<NumId>();

            const string sql = "\r\nSELECT physical_map_set_id\r\n   , consensus_map_set_id\r\n   , original_map_set_id\r\nFROM study\r\nWHERE study_id IN (:studyIds<list(numid)>)";
            using (var reader = db.SelectB(sql, "studyIds", studyIds))
            {
                while (reader.Read())
                {
                    var physicalId = reader.GetNumIdNullable("physical_map_set_id");
                    // A NULL column becomes INVALID_ID, so the IsValid checks below drop it.
                    var physicalMapSetId = physicalId != null ? physicalId.GetValueOrDefault() : NumId.INVALID_ID;
                    var consensusId = reader.GetNumIdNullable("consensus_map_set_id");
                    var consensusMapSetId = consensusId != null ? consensusId.GetValueOrDefault() : NumId.INVALID_ID;
                    var originalId = reader.GetNumIdNullable("original_map_set_id");
                    var originalMapSetId = originalId != null ? originalId.GetValueOrDefault() : NumId.INVALID_ID;

                    if (physicalMapSetId.IsValid)
                        list.Add(physicalMapSetId);

                    if (consensusMapSetId.IsValid)
                        list.Add(consensusMapSetId);

                    if (originalMapSetId.IsValid)
                        list.Add(originalMapSetId);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns null when no study has this id. The loop returns on the first row it reads.
        /// </summary>
        public static StudyWithTreatment FromId(QualaraDb db, NumId id)
        {
            // The study and treatment tables both have a DESCRIPTION column. The treatment one is
            // aliased so the two can be read apart.
            const string sql = "SELECT STUDY_NAME, S.DESCRIPTION, SOURCE_ID, GENOTYPE_ID, TREATMENT_ID, " +
            "TREATMENT_NAME, T.DESCRIPTION AS TREATMENT_DESCRIPTION, RUN_ID " +
            "FROM STUDY S LEFT JOIN TREATMENT T USING (TREATMENT_ID) WHERE STUDY_ID=:id";
            using (var reader = db.SelectB(sql, "id", id))
            {
                while (reader.Read())
                {
                    return new StudyWithTreatment
                    {
                        Id = id,
                        Name = reader.GetString("STUDY_NAME"),
                        SourceId = reader.GetString("SOURCE_ID"),
                        GenotypeId = reader.GetNumIdNullable("GENOTYPE_ID"),
                        TreatmentId = reader.GetNumIdNullable("TREATMENT_ID"),
                        TreatmentName = reader.GetString("TREATMENT_NAME"),
                        TreatmentDescription = reader.GetString("TREATMENT_DESCRIPTION"),
                        RunId = reader.GetNumIdNullable("RUN_ID"),
                        Description = reader.GetString("DESCRIPTION")
                    };
                }
            }
            return null;
        }
    }
}
