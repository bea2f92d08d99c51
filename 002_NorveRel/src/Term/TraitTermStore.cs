/*
 * Caches trait reference data through the inherited LoadIfNeeded. Each getter passes a cache key,
 * a loader that calls TraitTermDao or QtlDao on a miss, and an indexer that hands the loaded value
 * to IndexTraitData. Both DAO properties are plain setters with no default, so they must be
 * assigned before the first cache miss.
 */
using Qualara.Db;
using NorveRel.DataStore;
using NorveRel.Qtl;
using NorveRel.TO;

namespace NorveRel.Term {

    public class TraitTermStore : CacheBackedStore {
        #region Model keys

        private const string TRAIT_ONTOLOGY_MODEL_KEY = "TraitOntology";
        private const string SUPPORTS_TERM_XREFS_KEY = "SupportsTermXRefs";
        /// <summary>
        /// The term id is appended to this prefix, which keeps cross-reference entries apart from
        /// entries keyed by id alone.
        /// </summary>
        private const string TRAIT_TERM_XREFS_KEY_PREFIX = "TraitTermWithXRefs:";

        #endregion

        public IQtlDao QtlDao { get; set; }
        public ITraitTermDao TraitTermDao { get; set; }

        #region Reference data

        public TraitTermDetails GetTraitTermDetails(NumId traitTermId, bool loadXRefs) {
            // Details with cross-references are cached under their own key, separate from the
            // details cached by term id alone without cross-references.
            if (loadXRefs) {
                return LoadIfNeeded(TRAIT_TERM_XREFS_KEY_PREFIX + traitTermId,
                    key => TraitTermDao.GetTraitTermDetails(traitTermId, true),
                    (key, value) => IndexTraitData(key, value));
            }
            // In this branch loadXRefs is always false, so the bare term id keys details without
            // cross-references.
            return LoadIfNeeded(traitTermId,
                tti => TraitTermDao.GetTraitTermDetails(tti, loadXRefs),
                (key, value) => IndexTraitData(key, value));
        }

        public bool SupportsTermXRefs() {
            // A fixed key means the table check reaches the database only on a cache miss for that
            // key.
            return LoadIfNeeded(SUPPORTS_TERM_XREFS_KEY, s => TraitTermDao.SupportsTermXRefs(), (key, value) => IndexTraitData(key, value));
        }

        public ITraitOntologyModel GetTraitOntologyModel() {
            return LoadIfNeeded(TRAIT_ONTOLOGY_MODEL_KEY, key => QtlDao.GetTraitOntologyModel(), (key, value) => IndexTraitData(key, value));
        }

        #endregion

    }
}
