/*
 * Declares the ServiceStack request and response contracts for synteny lookup, target organism
 * listing and ortholog export. Most requests pair with a response class that carries a
 * ResponseStatus plus results. GetQualifierSampleValuesForList and GetOrthologRows have no
 * response class: WebSyntenyDao asks for their answers as raw bytes and decompresses them into a
 * row block. PartialGeneCoords is the transport form of a gene's coordinates. It is converted from
 * GeneCoords and back again, so only the annot id, the DNA id, the CDS span and the exon spans
 * cross the wire.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.Synteny;
using EvtaTo.Rest;
using JetBrains.Annotations;
using ServiceStack;

namespace EvtaTo.Synteny
{
  /// <summary>
  /// Both ids are path segments on the second route; the bare route takes them from the query
  /// string or the body.
  /// </summary>
  [Api( "Fetches synteny for the target organism." )]
  [Route( "/syn" )]
  [Route( "/syn/{GenomeDnaId}/{TargetOrganismId}" )]
  [DataContract]
  public class FetchSynteny
  {
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" ), DataMember( Order = 1 )]
    public NumId GenomeDnaId { get; set; }

    [DataMember( Order = 2 )]
    public NumId TargetOrganismId { get; set; }
  }

  [DataContract]
  public class FetchSyntenyResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" ), DataMember( Order = 2 )]
    public IList<SyntenyMapItem> Results { get; set; }
  }

  [Api( "Fetches organisms to populate find synteny form list." )]
  [Route( "/syn/orgs" )]
  [Route( "/syn/orgs/{MapId}" )]
  [DataContract]
  public class FetchTargetOrganisms
  {
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" ), DataMember( Order = 1 )]
    public NumId MapId { get; set; }
  }

  [DataContract]
  public class FetchTargetOrganismsResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    /// <summary>
    /// Each pair holds an organism id and a string. WebSyntenyDao substitutes an empty BindingList
    /// when this arrives null.
    /// </summary>
    [DataMember( Order = 2 )]
    public IEnumerable<KeyValuePair<NumId,string>> Results { get; set; }
  }

  [Api( "Loads distinct qualifiers for a track in map set." )]
  [Route( "/orth/export/qualifiers" )]
  [Route( "/orth/export/qualifiers/{MapSetId}/{TrackName}" )]
  [DataContract]
  public class GetDistinctQualifiers
  {
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" ), DataMember( Order = 1 )]
    public NumId MapSetId { get; set; }

    [DataMember( Order = 2 )]
    public string TrackName { get; set; }
  }

  [DataContract]
  public class GetDistinctQualifiersResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [DataMember( Order = 2 )]
    public IList<string> Qualifiers { get; set; }
  }


  /// <summary>
  /// No response class pairs with this request. The answer is read as a compressed byte block whose
  /// rows hold an annot id in column 0 and a value in column 1.
  /// </summary>
  [Api( "Loads compressed qualifier values for the given list of annots" )]
  [Route( "/orth/export/qualifiers/values" )]
  [Route( "/orth/export/qualifiers/values/{QualifierName}" )]
  [DataContract]
  public class GetQualifierSampleValuesForList
  {
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" ),DataMember( Order = 1 )]
    public ICollection<NumId> AnnotIds { get; set; }

    [DataMember( Order = 2 )]
    public string QualifierName { get; set; }
  }

  [Api( "Loads just enough information about each annot to export its orthologs" )]
  [Route( "/orth/export/annot" )]
  [DataContract]
  public class LoadPartialGeneCoords
  {
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" ),DataMember( Order = 1 )]
    public ICollection<NumId> AnnotIds { get; set; }
  }

  [DataContract]
  public class LoadPartialGeneCoordsResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [DataMember( Order = 2 )]
    public ICollection<PartialGeneCoords> Results { get; set; }
  }


  [DataContract]
  public class PartialGeneCoords
  {
    /// <summary>
    /// just enough to be useful for ortholog export and no more than that.
    /// </summary>
    [DataMember(Order = 1)]
    public NumId AnnotId { get; set; }

    [DataMember( Order = 2 )]
    public NumId GenomeDnaId { get; set; }

    // The optional Cds
    [DataMember(Order = 3)]
    public Qualara.Common.IntLightInterval Cds { get; set; }

    // The optional Exons
    [DataMember( Order = 4 )]
    public IList<Qualara.Common.IntLightInterval> Exons { get; set; }

    /// <summary>
    /// Parameterless constructor kept for serializers that create the object before filling its
    /// members.
    /// </summary>
    [UsedImplicitly]
    public PartialGeneCoords() { }

    /// <summary>
    /// Copies the fields from a GeneCoords and stores GeneNo as AnnotId. A null or invalid CdsSpan
    /// becomes IntLightInterval.EMPTY. A null Exons list stays null, and each present exon is
    /// copied as a start and end pair.
    /// </summary>
    public PartialGeneCoords( EvvoLia.Annotation.GeneCoords gc )
    {
      AnnotId = gc.GeneNo;
      GenomeDnaId = gc.GenomeDnaId;
      Cds = gc.CdsSpan != null && gc.CdsSpan.IsValid
        ? new Qualara.Common.IntLightInterval( gc.CdsSpan.Start, gc.CdsSpan.End )
        : Qualara.Common.IntLightInterval.EMPTY;
      Exons = gc.Exons?.Select( ex => new Qualara.Common.IntLightInterval( ex.Start, ex.End ) ).ToList();
    }

    /// <summary>
    /// Builds a GeneCoords with a null third argument. It then sets CdsSpan only when Cds is not
    /// empty and assigns exons only when the list is present, so nothing is assigned for the empty
    /// and null markers written by the copy constructor.
    /// </summary>
    public EvvoLia.Annotation.GeneCoords ToGeneCoords()
    {
      var result = new EvvoLia.Annotation.GeneCoords( AnnotId, GenomeDnaId, null );
      if ( !Cds.IsEmpty )
      {
        result.CdsSpan = new Qualara.Common.Interval( Cds.Start, Cds.End );
      }

      if ( Exons != null )
      {
        result.AssignExons( Exons.Select( ex => new Qualara.Common.Interval( ex.Start, ex.End ) ).ToList() );
      }

      return result;
    }
  }

  [Api( "Returns ANNOT_IDs of those annots whose entire method is CDS; this is a workaround for legacy DBs" )]
  [Route( "/orth/export/annot/cds" )]
  [DataContract]
  public class FilterCdsAnnots
  {
    [SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" ), DataMember( Order = 1 )]
    public ICollection<NumId> AnnotIds { get; set; }
  }

  [DataContract]
  public class FilterCdsAnnotsResponse : IApiResponse
  {
    [DataMember( Order = 1 )]
    public ResponseStatus ResponseStatus { get; set; }

    [DataMember( Order = 2 )]
    public ICollection<NumId> CdsAnnotIds { get; set; }
  }

  /// <summary>
  /// Also answered as a compressed byte block rather than a response class. Each row holds four
  /// columns per side, read by WebSyntenyDao.ReadOrthologSubRow, and RowCount is passed through
  /// exactly as the caller gives it.
  /// </summary>
  [Api( "Returns compressed rows for the given map set/track combination" )]
  [Route( "/orth/export/rows" )]
  [DataContract]
  public class GetOrthologRows
  {
    [DataMember( Order = 1 )]
    public NumId MapSetId1 { get; set; }
    [DataMember( Order = 2 )]
    public string TrackName1 { get; set; }
    [DataMember( Order = 3 )]
    public NumId MapSetId2 { get; set; }
    [DataMember( Order = 4 )]
    public string TrackName2 { get; set; }
    [DataMember( Order = 5 )]
    public int RowCount { get; set; }
  }

}
