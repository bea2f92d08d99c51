/*
 * Implements ITrackDao over HTTP, sending each request through the inherited Send and unwrapping
 * its result. Methods that return lists replace a null result with an empty list.
 * GetTrackTypeDescriptions and LoadTrackMapInfo return the response value as it is. Both qualifier
 * lookups share GetGenericList and differ only in the GenericListType they send.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;

namespace EvtaTo.Tracks
{
  public class WebTrackDao : QualaraWebDao, ITrackDao
  {
    public IList<TrackOptions> LoadTrackOptions()
    {
      return Send<FetchTrackOptionsResponse, FetchTrackOptions>( new FetchTrackOptions() ).Results ?? new List<TrackOptions>();
    }

    public IList<SearchOptions> LoadSearchOptions()
    {
      return Send<FetchTrackSearchOptionsResponse, FetchTrackSearchOptions>( new FetchTrackSearchOptions() )
               .Results ?? new List<SearchOptions>();
    }

    /// <summary>
    /// One GenericInfo request serves several kinds of list: the type picks the list, and the
    /// qualifier name given by the public callers travels in the Search field.
    /// </summary>
    private IList<string> GetGenericList( GenericListType type, NumId trackId, string search )
    {
      return Send<GenericInfoResponse, GenericInfo>(
               new GenericInfo { RequestType = type, TrackId = trackId, Search = search } ).Results ?? new List<string>();
    }

    public IList<string> GetMarkerQualifierValues( NumId trackId, string qualifier )
    {
      return GetGenericList( GenericListType.MarkerQualifiersValues, trackId, qualifier );
    }

    public IList<string> GetMappingQualifierValues( NumId trackId, string qualifier )
    {
      return GetGenericList( GenericListType.LocationQualifiersValues, trackId, qualifier );
    }

    /// <summary>
    /// All filters are copied unchanged into one QueryMarkers request. The DAO applies no defaults
    /// of its own, so null filters reach the server as null.
    /// </summary>
    public IList<NumId> QueryMarkers( NumId trackId, ICollection<string> markerNames, IEnumerable<string> markerTypes,
                                      IEnumerable<NumId> sourceOrganism,
                                      IEnumerable<KeyValuePair<string, List<string>>> qualifiers,
                                      IEnumerable<KeyValuePair<string, List<string>>> mappingQualifiers,
                                      IList<string> markerSources, bool isBp )
    {
      return Send<QueryMarkersResponse, QueryMarkers>(
               new QueryMarkers
               {
                 TrackId = trackId, MarkerNames = markerNames, MarkerTypes = markerTypes, SourceOrganism = sourceOrganism, Qualifiers = qualifiers, MappingQualifiers = mappingQualifiers, MarkerSources = markerSources, IsBp = isBp
               } ).Results ?? new List<NumId>();
    }

    public IDictionary<TrackType, string> GetTrackTypeDescriptions()
    {
      // No empty fallback here: a null Results is returned as null.
      return Send<FetchTrackTypeDescriptionsResponse,FetchTrackTypeDescriptions>(new FetchTrackTypeDescriptions()).Results;
    }

    public TrackMapInfo LoadTrackMapInfo( NumId trackId )
    {
      return Send<LoadTrackMapInfoResponse, LoadTrackMapInfo>( new LoadTrackMapInfo { TrackId = trackId } ).Result;
    }
  }
}
