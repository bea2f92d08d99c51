/*
 * Read-side data access for QTLs and their studies, qualifiers, locations, trait ontology,
 * genotypes, treatments and map sets. Most per-QTL and per-study lookups take a nullable map-set
 * id next to the QTL or study id. GetStudyMapSets looks up map sets for many studies in one call
 * and returns them in a dictionary keyed by id.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using NorveRel.QtlModels;
using Qualara.Threading;
using NorveRel.TO;

namespace NorveRel.Qtl
{
    public interface IQtlDao : IDao
    {
        QtlDetails GetQtlDetails(NumId mappingId);
        NumId GetQtlStudyId(NumId qtlId, NumId? mapSetId);
        IList<QualifierContent> GetQtlQualifiers(NumId qtlId, NumId? mapSetId);
        IList<QualifierContent> GetStudyQualifiers(NumId studyId, NumId? mapSetId);
        QtlLocationInfo GetQtlLocationDetails(NumId qtlId, NumId? mapSetId);
        IDictionary<NumId, IList<MapSetTreeItem>> GetStudyMapSets(ICollection<NumId> studyIds);
        /// <summary>
        /// The optional status gives the caller a cancellable task handle for a long map-set load.
        /// </summary>
        IList<QtlMapModel> GetQtlMapsForMapSet(NumId mapSetId, ICancellableTask status = null);
        ITraitOntologyModel GetTraitOntologyModel();
        ITraitOntologyModel GetParentSubTree(NumId traitId);
        IList<GenotypeModel> GetGenotypesFromStudies();
        IEnumerable<StudyModel> GetAllStudies();
        IEnumerable<StudyTraitModel> GetAllStudyTraits();
        IEnumerable<TreatmentModel> GetTreatmentsFromStudies();
        QtlTabDataModel GetInitialQtlTabData();
        /// <summary>
        /// Gathers the values of the named qualifier into one string collection per id.
        /// </summary>
        IDictionary<NumId, ICollection<string>> GetQtlValuesByStudy(string qualName);
        
    }
}
