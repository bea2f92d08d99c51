/*
 * Implements IQtlDao by handing each query to the inherited Execute of ChainedDao, together with
 * the IQtlDao instances the base class was built with. Each method wraps a call to the same-named
 * method, with the same arguments, in a lambda that takes one dao. Which dao runs that lambda, and
 * what happens to its result, is decided by Execute. Every method passes the same second argument,
 * 5.
 */
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using NorveRel.TO;
using NorveRel.QtlModels;

namespace NorveRel.Qtl {
    public class ChainedQtlDao : ChainedDao<IQtlDao>, IQtlDao {
        /// <summary>
        /// The params array goes to the base unchanged, so the order the daos are listed in here is
        /// the order the base receives.
        /// </summary>
        public ChainedQtlDao(params IQtlDao[] daos) : base(daos) {
        }

        public QtlDetails GetQtlDetails(NumId mappingId) {
            return Execute(d => d.GetQtlDetails(mappingId), 5);
        }

        public NumId GetQtlStudyId(NumId qtlId, NumId? mapSetId) {
            return Execute(d => d.GetQtlStudyId(qtlId, mapSetId), 5);
        }

        public IList<QualifierContent> GetQtlQualifiers(NumId qtlId, NumId? mapSetId) {
            return Execute(d => d.GetQtlQualifiers(qtlId, mapSetId), 5);
        }

        public IList<QualifierContent> GetStudyQualifiers(NumId studyId, NumId? mapSetId) {
            return Execute(d => d.GetStudyQualifiers(studyId, mapSetId), 5);
        }

        public QtlLocationInfo GetQtlLocationDetails(NumId qtlId, NumId? mapSetId) {
            return Execute(d => d.GetQtlLocationDetails(qtlId, mapSetId), 5);
        }

        /// <summary>
        /// The lambda captures the caller's collection reference rather than a copy, so each dao
        /// that Execute runs sees the same collection object.
        /// </summary>
        public IDictionary<NumId, IList<MapSetTreeItem>> GetStudyMapSets(ICollection<NumId> studyIds) {
            return Execute(d => d.GetStudyMapSets(studyIds), 5);
        }

        /// <summary>
        /// The optional status is captured and forwarded as given, including null, to each dao that
        /// Execute invokes.
        /// </summary>
        public IList<QtlMapModel> GetQtlMapsForMapSet(NumId mapSetId, ICancellableTask status = null) {
            return Execute(d => d.GetQtlMapsForMapSet(mapSetId, status), 5);
        }

        public ITraitOntologyModel GetTraitOntologyModel() {
            return Execute(d => d.GetTraitOntologyModel(), 5);
        }

        public ITraitOntologyModel GetParentSubTree(NumId traitId) {
            return Execute(d => d.GetParentSubTree(traitId), 5);
        }

        public IList<GenotypeModel> GetGenotypesFromStudies() {
            return Execute(d => d.GetGenotypesFromStudies(), 5);
        }

        public IEnumerable<StudyModel> GetAllStudies() {
            return Execute(d => d.GetAllStudies(), 5);
        }

        public IEnumerable<StudyTraitModel> GetAllStudyTraits() {
            return Execute(d => d.GetAllStudyTraits(), 5);
        }

        public IEnumerable<TreatmentModel> GetTreatmentsFromStudies() {
            return Execute(d => d.GetTreatmentsFromStudies(), 5);
        }

        public QtlTabDataModel GetInitialQtlTabData() {
            return Execute(d => d.GetInitialQtlTabData(), 5);
        }

        public IDictionary<NumId, ICollection<string>> GetQtlValuesByStudy(string qualName) {
            return Execute(d => d.GetQtlValuesByStudy(qualName), 5);
        }
    }
}
