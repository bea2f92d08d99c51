using Qualara.Db;
using System.Collections.Generic;

namespace NorveRel.Study {
    /// <summary>
    /// Provides <see cref="IStudyDao"/> read and write access to a <see cref="QualaraDb"/> database instance.
    /// </summary>
    public class QualaraDbStudyDao : IStudyDao {
        private readonly QualaraDb db;

        /// <summary>
        /// Constructs access using the given database instance.
        /// </summary>
        /// <param name="db">The database instance to access. If it is a write-able database then this dao will have write access too.</param>
        public QualaraDbStudyDao(QualaraDb db) {
            // Every call delegates to StudyDb with this instance; write access depends on how the
            // database was opened.
            this.db = db;
        }

        /// <summary>
        /// Deletes the specified studies, returning the number of study rows removed. If the study row still
        /// has non-empty data sets then it is not deleted. The mapping between studies and runs will continue
        /// if any of the studies fail to delete.
        /// </summary>
        /// <param name="studyIds">The study IDs to delete. If any are not valid (<see cref="NumId.INVALID_ID"/>), or a
        /// study ID does not exist in the database, then the method returns zero.</param>
        /// <returns>The number of rows removed from the study table.</returns>
        public int DeleteStudies(IList<NumId> studyIds) {
            return StudyDb.DeleteStudies(db, studyIds);
        }

        /// <summary>
        /// Deletes all studies related to the given run ID. The mapping between studies and runs will continue
        /// if any of the studies fail to delete. Has no effect if <see cref="IsStudyQualifiersSupported"/> does not return true.
        /// </summary>
        /// <param name="runId">The run whose study data to remove.</param>
        /// <returns>The number of rows removed from the study table.</returns>
        public int DeleteStudyByRunId(NumId runId) {
            return StudyDb.DeleteStudyByRunId(db, runId);
        }

        /// <summary>
        /// Gets the study ID (or <see cref="NumId.INVALID_ID"/> if the study does not exist) having
        /// the given case-insensitive name. Has no effect if <see cref="IsStudyQualifiersSupported"/> does not return true.
        /// </summary>
        /// <param name="studyName">The name of the study to query. May not be null or empty.</param>
        /// <returns><see cref="NumId.INVALID_ID"/> if the study name does not exist in the database, otherwise the ID.</returns>
        public NumId GetStudyIdByName(string studyName) {
            return StudyDb.GetStudyIdByName(db, studyName);
        }

        /// <summary>
        /// Inserts a study by the given name, description, and some other identifying context strings plus a genotype. Also relates the study to the given run ID.
        /// Has no effect if <see cref="IsStudyQualifiersSupported"/> does not return true.
        /// </summary>
        /// <param name="studyName"> The study name: must be non-empty.</param>
        /// <param name="studyDescription"> The study description: must be non-null, but may be empty.</param>
        /// <param name="treatmentName"> The name of the related treatment: must be non-null, but may be empty.</param>
        /// <param name="treatmentDescription"> The description of the related treatment: must be non-null, but may be empty.</param>
        /// <param name="sourceId"> The source id of the study: must be non-null, but may be empty.</param>
        /// <param name="genotype"> The genotype of the study: must be non-null, but may be empty.</param>
        /// <param name="mapSetId">The map set related to the study. May be invalid.</param>
        /// <param name="runId">The run related to the study. Ignored if invalid. This creates a mapping in the database
        /// between the given run and the study being added, so that the study, if the study is not modified after this
        /// method's completion, may be automatically deleted when the related run is deleted.</param>
        /// <returns>The study ID of the study inserted into the database.</returns>
        public NumId InsertStudy(string studyName, string studyDescription, string treatmentName, string treatmentDescription, string sourceId, string genotype, NumId mapSetId, NumId runId) {
            return StudyDb.InsertStudy(db, studyName, studyDescription, treatmentName, treatmentDescription, sourceId, genotype, mapSetId, runId);
        }

        /// <summary>
        /// Inserts study qualifiers for the given study. Has no effect if no elements are given.
        /// </summary>
        /// <param name="studyId">The study to insert qualifiers into.</param>
        /// <param name="qualifiers">The qualifiers to insert. Ignored if null or empty.</param>
        public void InsertStudyQualifiers(NumId studyId, IList<KeyValuePair<string, string>> qualifiers) {
            StudyDb.InsertStudyQualifiers(db, studyId, qualifiers);
        }

        /// <summary>
        /// Returns true if the database is a <see cref="QualaraDb"/> where <see cref="StudyDb.StudyTableName"/> exists and a column
        /// in <see cref="StudyDb.StudyQualifierTableName"/> exists.
        /// </summary>
        public bool IsStudyQualifiersSupported() {
            return StudyDb.IsStudyQualifiersSupported(db);
        }

        /// <summary>
        /// Gets all the study IDs assigned to a run as a list. Has no effect if <see cref="IsStudyQualifiersSupported"/> does not return true.
        /// </summary>
        /// <param name="runId">The run identifier to query.</param>
        /// <returns>The non-null possibly empty list of study IDs.</returns>
        public IList<NumId> SelectStudyIdsByRunId(NumId runId) {
            return StudyDb.SelectStudyIdsByRunId(db, runId);
        }

        /// <summary>
        /// Returns true if and only if the given study ID exists.
        /// </summary>
        /// <param name="studyId">The study identifier to query: may be invalid.</param>
        /// <returns>True iff the given study exists. Returns false if the study ID is invalid (<see cref="NumId.INVALID_ID"/>).</returns>
        public bool StudyExists(NumId studyId) {
            return StudyDb.StudyExists(db, studyId);
        }

        /// <summary>
        /// Returns true if and only if the given study's case-insensitive name exists.
        /// </summary>
        /// <param name="studyName">The study's case-insensitive name to query: must be non-null, but the default value will return false.</param>
        /// <returns>True iff the given study exists. Returns false if the study ID is empty (<see cref="string.Empty"/>).</returns>
        public bool StudyExists(string studyName) {
            return StudyDb.StudyExists(db, studyName);
        }
    }
}
