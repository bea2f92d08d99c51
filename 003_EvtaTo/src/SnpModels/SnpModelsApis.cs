/*
 * Declares the ServiceStack request and response contracts for SNP counting, genotype fetching,
 * chromosome lookup and genotype qualifier listing. Each request class carries Route attributes
 * that map URL paths onto it. Each request is answered by a matching response class that
 * implements IApiResponse and pairs a ResponseStatus with a payload. Every member has a DataMember
 * Order, and those values fix the serialized layout that client and server must share, so
 * renumbering one changes the contract.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.SnpModels;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.SnpModels
{
  /// <summary>
  /// The second route binds a path segment to DnaLibraryIds by name. MapSetId has no placeholder on
  /// either route, so it always comes from the query string or the body.
  /// </summary>
  [Api( "Fetches SNP counts for genotypes." )]
  [Route( "/countsnps" )]
  [Route( "/countsnps/{DnaLibraryIds}" )]
  [DataContract]
  public class CountSnps
  {
    [DataMember( Order = 1 )]
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" )]
    public IList<NumId> DnaLibraryIds { get; set; }

    [DataMember( Order = 2 )]
    public NumId MapSetId { get; set; }

    /// <summary>
    /// Only MapSetId goes into the text; the DnaLibraryIds list is left out.
    /// </summary>
    public override string ToString()
    {
      return GetType().Name + ":MapSetId=" + MapSetId;
    }
  }

  /// <summary>
  /// One entry of CountSnpsResponse.Result, pairing a genotype id with its SNP count.
  /// </summary>
  [DataContract]
  public class GenotypeSnpCount
  {
    [DataMember( Order = 1 )]
    public NumId GenotypeId { get; set; }

    [DataMember( Order = 2 )]
    public int SnpCount { get; set; }
  }

  [DataContract]
  public class CountSnpsResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [DataMember( Order = 2 )]
    public IList<GenotypeSnpCount> Result { get; set; }

    /// <summary>
    /// Result is formatted with its own ToString, not item by item.
    /// </summary>
    public override string ToString()
    {
      return $"{ResponseStatus}:\n{Result}";
    }
  }

  [Api( "Fetches genotypes and chromosomes for a single map set, as selected on the SNP tab." )]
  [Route( "/genotypes" )]
  [Route( "/genotypes/{MapSetId}" )]
  [DataContract]
  public class FetchGenotypes
  {
    [DataMember( Order = 1 )]
    public NumId MapSetId { get; set; }

    public override string ToString()
    {
      return GetType().Name + ":MapSetId=" + MapSetId;
    }
  }

  [DataContract]
  public class FetchGenotypesResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [DataMember( Order = 2 )]
    public FetchGenotypesResult Result { get; set; }

    public override string ToString()
    {
      return $"{ResponseStatus}:\n{Result}";
    }
  }


  [Api( "Retrieves chromosome metadata for the given map set. If DnaLibIds is not null, selects only those chromosomes who have SNPs for the given genotypes" )]
  [Route( "/ngs/chroms" )]
  [Route( "/ngs/chroms/{MapSetId}" )]
  [DataContract]
  public class GetChromosomesForMapSet
  {
    [DataMember( Order = 1 )]
    public NumId MapSetId { get; set; }

    [DataMember( Order = 2 )]
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" )]
    public ICollection<NumId> DnaLibIds { get; set; }
  }

  [DataContract]
  public class GetChromosomesForMapSetResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [DataMember( Order = 2 )]
    public IList<NgsBaseChromModel> Results { get; set; }
  }

  /// <summary>
  /// Has no members, so the route alone identifies the request.
  /// </summary>
  [Api( "Retrieves the list of all known genotype qualifiers." )]
  [Route( "/ngs/qualifiers" )]
  [DataContract]
  public class GetGenotypeQualifiers
  {
  }

  [DataContract]
  public class GetGenotypeQualifiersResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [DataMember( Order = 2 )]
    public IList<QualifierInfo> Results { get; set; }
  }
}
