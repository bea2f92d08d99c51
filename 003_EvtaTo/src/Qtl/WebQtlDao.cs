/*
 * Implements IQtlDao by building a request object, passing it to the inherited Send method, and
 * unwrapping the response. Most methods replace a null Results with a new empty object or
 * collection, so callers get a usable value. GetQtlStudyId and GetQtlValuesByStudy return the
 * response value as it arrives. The trait ontology methods build an in-memory model from fetched
 * terms and parents, and GetParentSubTree uses that model.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel;
using NorveRel.Qtl;
using NorveRel.Qualifier;
using NorveRel.TO;
 using NorveRel.QtlModels;
 using NorveRel.CommonModels;

namespace EvtaTo.Qtl {
    // ReSharper disable once UnusedMember.Global
    public class WebQtlDao : QualaraWebDao, IQtlDao {
        /// <summary>
        /// When Results is null, the caller gets a fresh default QtlDetails instance rather than
        /// null.
        /// </summary>
        public QtlDetails GetQtlDetails(NumId mappingId) {
            var response = Send<FetchQtlDetailsResponse, FetchQtlDetails>(new FetchQtlDetails { MappingId = mappingId });
            return response.Results ?? new QtlDetails();
        }

        /// <summary>
        /// The nullable mapSetId is passed through unchanged, and StudyId is returned with no
        /// fallback value.
        /// </summary>
        public NumId GetQtlStudyId(NumId qtlId, NumId? mapSetId) {
            var response = Send<FetchQtlStudyIdResponse, FetchQtlStudyId>(new FetchQtlStudyId { QtlId = qtlId, MapSetId = mapSetId });
            return response.StudyId;
        }

        /// <summary>
        /// mapSetId may be null. A null Results becomes a new empty list.
        /// </summary>
        public IList<QualifierContent> GetQtlQualifiers(NumId qtlId, NumId? mapSetId) {
            var response = Send<FetchQtlQualifiersResponse, FetchQtlQualifiers>(new FetchQtlQualifiers {
                QtlId = qtlId,
                MapSetId = mapSetId
            });
            return response.Results ?? new List<QualifierContent>();
        }

        public IList<QualifierContent> GetStudyQualifiers(NumId studyId, NumId? mapSetId) {
            var response = Send<FetchStudyQualifiersResponse, FetchStudyQualifiers>(new FetchStudyQualifiers {
                StudyId = studyId,
                MapSetId = mapSetId
            });
            return response.Results ?? new List<QualifierContent>();
        }

        /// <summary>
        /// When the service sends no location data, the caller gets an empty QtlLocationInfo built
        /// with its default constructor.
        /// </summary>
        public QtlLocationInfo GetQtlLocationDetails(NumId qtlId, NumId? mapSetId) {
            var response = Send<FetchQtlLocationDetailsResponse, FetchQtlLocationDetails>(new FetchQtlLocationDetails {
                QtlId = qtlId,
                MapSetId = mapSetId
            });
            return response.Results ?? new QtlLocationInfo();
        }

        /// <summary>
        /// All study IDs go out in one request. A null Results becomes an empty dictionary.
        /// </summary>
        public IDictionary<NumId, IList<MapSetTreeItem>> GetStudyMapSets(ICollection<NumId> studyIds) {
            var response = Send<FetchStudyMapSetsResponse, FetchStudyMapSets>(new FetchStudyMapSets {StudyIds = studyIds});
            return response.Results ?? new Dictionary<NumId, IList<MapSetTreeItem>>();
        }

        public IList<QtlMapModel> GetQtlMapsForMapSet(NumId mapSetId, Qualara.Threading.ICancellableTask status = null) {
            var response = Send<FetchQtlMapsForMapSetResponse, FetchQtlMapsForMapSet>(new FetchQtlMapsForMapSet {MapSetId = mapSetId});
            return response.Results ?? new List<QtlMapModel>();
        }

        /// <summary>
        /// GetInstance receives a factory rather than a model. The fetch and construction inside
        /// the lambda run only if GetInstance calls the lambda.
        /// </summary>
        public ITraitOntologyModel GetTraitOntologyModel() {
            return MemoryTraitOntologyModel.GetInstance(
                () => {
                    var resp = Send<FetchTraitOntologyModelResponse, FetchTraitOntologyModel>(new FetchTraitOntologyModel());
                    return new MemoryTraitOntologyModel(resp.Terms, resp.TermParents);
                }
            );
        }

        /// <summary>
        /// Each call first goes through GetTraitOntologyModel and GetInstance, then TOUtils takes
        /// the subtree for traitId from that model.
        /// </summary>
        public ITraitOntologyModel GetParentSubTree(NumId traitId) {
            return TOUtils.GetParentSubTree(GetTraitOntologyModel(), traitId);
        }

        public IList<GenotypeModel> GetGenotypesFromStudies() {
            var response = Send<FetchGenotypesFromStudiesResponse, FetchGenotypesFromStudies>(new FetchGenotypesFromStudies());
            return response.Results ?? new List<GenotypeModel>();
        }

        /// <summary>
        /// The declared return type is IEnumerable, but the fallback is a List, so an empty result
        /// can still be enumerated.
        /// </summary>
        public IEnumerable<StudyModel> GetAllStudies() {
            var response = Send<FetchAllStudiesResponse, FetchAllStudies>(new FetchAllStudies());
            return response.Results ?? new List<StudyModel>();
        }

        public IEnumerable<StudyTraitModel> GetAllStudyTraits() {
            var response = Send<FetchAllStudyTraitsResponse, FetchAllStudyTraits>(new FetchAllStudyTraits());
            return response.Results ?? new List<StudyTraitModel>();
        }

        public IEnumerable<TreatmentModel> GetTreatmentsFromStudies() {
            var response = Send<FetchTreatmentsFromStudiesResponse, FetchTreatmentsFromStudies>(new FetchTreatmentsFromStudies());
            return response.Results ?? new List<TreatmentModel>();
        }

        public QtlTabDataModel GetInitialQtlTabData() {
            var response = Send<FetchInitialQtlTabDataResponse, FetchInitialQtlTabData>(new FetchInitialQtlTabData());
            return response.Results ?? new QtlTabDataModel();
        }

        /// <summary>
        /// qualName is sent as the QualifierName of the request.
        /// </summary>
        public IDictionary<NumId, ICollection<string>> GetQtlValuesByStudy(string qualName) {
            var response = Send<LoadStudyQualifierValuesResponse, LoadStudyQualifierValues>(new LoadStudyQualifierValues {
                QualifierName = qualName
            });
            // There is no fallback here, so a null Results from the service reaches the caller
            // unchanged.
            return response.Results;
        }
    }
}
