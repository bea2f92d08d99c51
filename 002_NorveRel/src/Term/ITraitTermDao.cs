using Qualara.Db;
using NorveRel.TO;

namespace NorveRel.Term
{
    /// <summary>
    /// The calls that ChainedTraitTermDao hands on along its chain.
    /// </summary>
    public interface ITraitTermDao : IDao
    {
        TraitTermDetails GetTraitTermDetails(NumId traitTermId, bool loadXRefs = false);
        bool SupportsTermXRefs();
    }
}
