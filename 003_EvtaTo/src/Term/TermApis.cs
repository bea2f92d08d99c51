/*
 * Declares the ServiceStack contracts for fetching one trait term's details and for asking whether
 * the server supports term cross-references. TermId is bound from the path on its only route.
 * LoadXRefs is not in the route, so it comes from the query string or the body and defaults to
 * false.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.TO;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Term
{
  [Api( "Retrieves details for the given term" )]
  [Route( "/term/detail/{TermId}" )]
  [DataContract]
  public class RetrieveTermDetails
  {
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" ),DataMember( Order = 1 )]
    public NumId TermId { get; set; }


    [DataMember( Order = 2 )]
    public bool LoadXRefs { get; set; }
  }

  [DataContract]
  public class RetrieveTermDetailsResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus{get; set; }

    [DataMember( Order = 2 )]
    public TraitTermDetails TraitTermDetails { get; set; }
  }

  /// <summary>
  /// Has no members; the route alone identifies the request.
  /// </summary>
  [Api( "Determines whether or not the API server supports term xrefs" )]
  [Route( "/term/supportstermxrefs" )]
  [DataContract]
  public class SupportsTermXRefs
  {
  }

  [DataContract]
  public class SupportsTermXRefsResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [DataMember( Order = 2 )]
    public bool SupportsTermXRefs { get; set; }
  }
}
