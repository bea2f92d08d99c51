/*
 * Implements ISyntenyDao by wrapping each call in a lambda and passing it to the inherited
 * ChainedDao Execute, together with the DAOs given to the constructor. No method adds logic of its
 * own, so Execute alone decides which wrapped DAOs are called and how their results become the
 * return value.
 */
using System.Collections.Generic;
using EvvoLia.Annotation;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Synteny {

    [UsedImplicitly]
    public class ChainedSyntenyDao : ChainedDao<ISyntenyDao>, ISyntenyDao {

        #region Constructors

        /// <summary>
        /// With params, callers can list the DAOs inline or pass an array. The base class receives
        /// them unchanged.
        /// </summary>
        public ChainedSyntenyDao(params ISyntenyDao[] daos) : base(daos) {
        }

        #endregion

        #region Implementation of ISyntenyDao

        /// <inheritdoc />
        public IList<SyntenyMapItem> GetSynteny(NumId genomeDnaId, NumId targetOrganismId) {
            // The lambda captures the arguments, so every DAO that Execute invokes gets the same
            // genome and organism ids.
            return Execute(d => d.GetSynteny(genomeDnaId, targetOrganismId));
        }

        public IEnumerable<KeyValuePair<NumId, string>> GetTargetOrganisms(NumId mapId) {
            return Execute(d => d.GetTargetOrganisms(mapId));
        }

        public IList<string> GetDistinctQualifiers(NumId mapSetId, string trackName) {
            return Execute(d => d.GetDistinctQualifiers(mapSetId, trackName));
        }

        /// <summary>
        /// rowCount is passed through untouched, so any limit it sets is applied by the wrapped
        /// DAOs.
        /// </summary>
        public IList<OrthologRow> GetOrthologRows(NumId mapSetId1, string trackName1, NumId mapSetId2, string trackName2, int rowCount) {
            return Execute(d => d.GetOrthologRows(mapSetId1, trackName1, mapSetId2, trackName2, rowCount));
        }

        /// <summary>
        /// The same annotIds collection instance is handed to each wrapped DAO that Execute calls.
        /// </summary>
        public IDictionary<NumId, string> GetQualifierSampleValuesForList(ICollection<NumId> annotIds, string qualifierName) {
            return Execute(d => d.GetQualifierSampleValuesForList(annotIds, qualifierName));
        }

        public ICollection<GeneCoords> LoadPartialGeneCoords(ICollection<NumId> annotIds) {
            return Execute(d => d.LoadPartialGeneCoords(annotIds));
        }

        public ICollection<NumId> FilterCdsAnnots(ICollection<NumId> annotIds) {
            return Execute(d => d.FilterCdsAnnots(annotIds));
        }

        #endregion
    }
}
