/*
 * Exposes ITraitTermDao over several DAOs by routing both calls through the inherited Execute,
 * with loadXRefs passed along unchanged.
 */
using Qualara.Db;
using NorveRel.TO;

namespace NorveRel.Term {
    public class ChainedTraitTermDao : ChainedDao<ITraitTermDao>, ITraitTermDao {

        public ChainedTraitTermDao(params ITraitTermDao[] daos) : base(daos) {}

        public TraitTermDetails GetTraitTermDetails(NumId traitTermId, bool loadXRefs = false) {
            return Execute(d => d.GetTraitTermDetails(traitTermId, loadXRefs));
        }

        public bool SupportsTermXRefs() {
            return Execute(d => d.SupportsTermXRefs());
        }
    }

}
