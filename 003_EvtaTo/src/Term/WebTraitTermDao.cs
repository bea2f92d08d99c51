/*
 * Answers trait term queries by sending the TermApis requests through the inherited Send and
 * returning one field of each response as is, with no fallback value.
 */
using Qualara.Db;
using NorveRel.Term;
using NorveRel.TO;

namespace EvtaTo.Term
{
  public class WebTraitTermDao : QualaraWebDao, ITraitTermDao
  {
    public TraitTermDetails GetTraitTermDetails( NumId traitTermId, bool loadXRefs = false)
    {
      return Send<RetrieveTermDetailsResponse, RetrieveTermDetails>( new RetrieveTermDetails() { TermId = traitTermId,LoadXRefs = loadXRefs}).TraitTermDetails;
    }

    public bool SupportsTermXRefs()
    {
      return Send<SupportsTermXRefsResponse, SupportsTermXRefs>( new SupportsTermXRefs() ).SupportsTermXRefs;
    }
  }
}
