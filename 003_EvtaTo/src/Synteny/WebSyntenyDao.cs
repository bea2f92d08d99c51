/*
 * Implements ISyntenyDao over HTTP by sending the SyntenyApis requests through the inherited Send.
 * Simple calls unwrap one response field and replace a null result with an empty collection.
 * Ortholog rows and qualifier values come back as bytes instead. LoadCompressedBlock decompresses
 * those bytes into a RowColumnBlock, and then each method expands the block's rows into its own
 * result type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using EvvoLia.Annotation;
using Qualara.Db;
using NorveRel;
using NorveRel.Common;
using NorveRel.Synteny;
using JetBrains.Annotations;

namespace EvtaTo.Synteny
{
  [UsedImplicitly]
  public class WebSyntenyDao : QualaraWebDao, ISyntenyDao
  {
    public IList<SyntenyMapItem> GetSynteny( NumId genomeDnaId, NumId targetOrganismId )
    {
      return Send<FetchSyntenyResponse, FetchSynteny>(
               new FetchSynteny { GenomeDnaId = genomeDnaId, TargetOrganismId = targetOrganismId } ).Results
             ?? new List<SyntenyMapItem>();
    }

    public IEnumerable<KeyValuePair<NumId, string>> GetTargetOrganisms( NumId mapId )
    {
      return Send<FetchTargetOrganismsResponse, FetchTargetOrganisms>( new FetchTargetOrganisms { MapId = mapId } )
               .Results ?? new BindingList<KeyValuePair<NumId, string>>();
    }

    public IList<string> GetDistinctQualifiers( NumId mapSetId, string trackName )
    {
      return Send<GetDistinctQualifiersResponse, GetDistinctQualifiers>(
               new GetDistinctQualifiers { MapSetId = mapSetId, TrackName = trackName } ).Qualifiers ?? new List<string>();
    }

    public IList<OrthologRow> GetOrthologRows( NumId mapSetId1, string trackName1, NumId mapSetId2, string trackName2, int rowCount )
    {
      var compressedBlock = LoadCompressedBlock( new GetOrthologRows
      {
        MapSetId1 = mapSetId1,
        TrackName1 = trackName1,
        MapSetId2 = mapSetId2,
        TrackName2 = trackName2,
        RowCount = rowCount
      } );

      // expand the subrows into a list of OrthologRows
      var result = new List<OrthologRow>();
      // Each row yields one OrthologRow built from two sub-rows: axis 0 reads the first four
      // columns and axis 1 the next four.
      if ( compressedBlock.RowCount > 0 )
      {
        foreach ( IList<object> rowBlockRow in compressedBlock.Rows )
        {
          result.Add( new OrthologRow( ReadOrthologSubRow( rowBlockRow, 0 ), ReadOrthologSubRow( rowBlockRow, 1 ) ) );
        }
      }

      return result;
    }

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    private static OrthologSubRow ReadOrthologSubRow( IList<object> row, int axisIndex )
    {
      // Each axis spans four columns: ids at idx and idx+1, start at idx+2 and stop at idx+3. If
      // the stop column is past the end, stop equals start. For a seven-column row, axis 1 has idx
      // 4, and idx+3 is 7, which is not below 7, so stop takes the value of row[6].
      int idx = axisIndex * 4;
      // The cast unboxes, so the cell must hold a boxed int.
      int srcGeneStart = (int) row[idx + 2];
      int srcGeneStop = idx + 3 < row.Count ? (int) row[idx + 3] : srcGeneStart;
      return new OrthologSubRow( (NumId) row[idx], (NumId) row[idx + 1], srcGeneStart, srcGeneStop );
    }

    public IDictionary<NumId, string> GetQualifierSampleValuesForList( ICollection<NumId> annotIds,
                                                                       string qualifierName )
    {
      var compressedBlock = LoadCompressedBlock( new GetQualifierSampleValuesForList
      {
        QualifierName = qualifierName,
        AnnotIds = annotIds
      } );

      // expand into dictionary
      var result = new Dictionary<NumId, string>();
      if ( compressedBlock.RowCount > 0 )
      {
        foreach ( IList<object> rowBlockRow in compressedBlock.Rows )
        {
          // Indexer assignment means a repeated annot id keeps the value from its last row instead
          // of throwing, and a null cell yields a null string.
          result[ (NumId) rowBlockRow[ 0 ] ] = rowBlockRow[ 1 ]?.ToString();
        }
      }

      return result;
    }

    private RowColumnBlock LoadCompressedBlock<T>(T request)
    {
      var blockBytes = Send<byte[], T>( request );
      // A null byte array is replaced by a new RowColumnBlock, so callers always receive a block.
      return blockBytes == null ? new RowColumnBlock() : ColumnCompressor.Decompress( blockBytes );
    }

    public ICollection<GeneCoords> LoadPartialGeneCoords( ICollection<NumId> annotIds )
    {
      // Converts each PartialGeneCoords back with ToGeneCoords; a null Results gives an empty
      // list.
      return Send<LoadPartialGeneCoordsResponse,LoadPartialGeneCoords>(new LoadPartialGeneCoords { AnnotIds = annotIds }).Results?.Select(gc => gc.ToGeneCoords()).ToList()
             ?? new List<GeneCoords>();
    }

    public ICollection<NumId> FilterCdsAnnots( ICollection<NumId> annotIds )
    {
      return Send<FilterCdsAnnotsResponse, FilterCdsAnnots>( new FilterCdsAnnots() { AnnotIds = annotIds } )
               .CdsAnnotIds ?? new List<NumId>();
    }
  }
}
