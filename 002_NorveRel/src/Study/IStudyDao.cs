/*
 * Study data access. It checks whether a study exists by id or name and looks up ids by name or by
 * run id. It inserts a study with its treatment, source, genotype, map set and run, and adds
 * qualifier pairs. It deletes studies by id list or by run id. IsStudyQualifiersSupported reports
 * whether study qualifiers are supported.
 */
using Qualara.Db;
using System.Collections.Generic;

namespace NorveRel.Study
{
    public interface IStudyDao
    {
        bool StudyExists(NumId studyId);
        bool StudyExists(string studyName);

        bool IsStudyQualifiersSupported();

        NumId GetStudyIdByName(string studyName);
        IList<NumId> SelectStudyIdsByRunId(NumId runId);

        NumId InsertStudy(string studyName,
                          string studyDescription,
                          string treatmentName,
                          string treatmentDescription,
                          string sourceId,
                          string genotype,
                          NumId mapSetId,
                          NumId runId);
        /// <summary>
        /// qualifiers is a list of name and value pairs, so the list itself can hold the same name
        /// more than once.
        /// </summary>
        void InsertStudyQualifiers(NumId studyId,
                                   IList<KeyValuePair<string, string>> qualifiers);

        int DeleteStudies(IList<NumId> studyIds);

        int DeleteStudyByRunId(NumId runId);
    }
}
