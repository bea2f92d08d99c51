/*
 * Implements the map data access interface as a thin client over remote service calls. Each
 * instance method builds one request object, passes it to the inherited Send, and returns the
 * response payload. Some methods swap a null collection for an empty one so callers can iterate
 * without checks. The class declares no fields, so its instance methods need no particular call
 * order. PollCerberus stands apart: it is static, builds its own ProtoBuf client from a resource
 * config, times a tree request and a version request, and folds the outcome into a
 * ResourcePollResult.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Collections.Generic;
using NorveRel;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tree;
using Qualara.Db;
using NorveRel.Match;
using NorveRel.Plate;
using NorveRel.Search;
using NorveRel.Tracks;
using EvtaTo.Auth;
using Qualara.Common;
using NorveRel.Common;
using EvtaTo.Common;
using EvtaTo.Rest;
using EvtaTo.Util;
using JetBrains.Annotations;
using Qualara.Exceptions;
using System.Diagnostics;
using ServiceStack;
using ServiceStack.ProtoBuf;
using NorveRel.Config;

namespace EvtaTo.Tree
{
    // implements IMapDao

    [UsedImplicitly]
    public class WebMapDao : QualaraWebDao, IMapDao
    {
        public IList<GroupInfo> GetTrackIds(NumId mapSetId)
        {
            var req = new FetchTrackIds { MapSetId = mapSetId };
            var res = Send<FetchTrackIdsResponse, FetchTrackIds>(req);
            // A null result list becomes an empty list, so callers never get null from this
            // method.
            var result = res.Results ?? new List<GroupInfo>();

            // This loop changes the returned GroupInfo objects in place. Any null TrackMapPairs is
            // replaced with an empty list, so callers can enumerate pairs on every group.
            foreach (var item in result)
            {
                if (item.TrackMapPairs == null)
                {
                    item.TrackMapPairs = new List<TrackMapPair>();
                }
            }

            return result;
        }

        public MapItemList GetGridViewItems(NumId mapSetId, int? maxMaps = null)
        {
            // When maxMaps is null, the request sends -1 in its place.
            var req = new ListMaps { MapSetId = mapSetId, MaxMaps = maxMaps ?? -1 };
            var res = Send<ListMapsResponse, ListMaps>(req);
            // Results is passed through unchanged, with no null substitution.
            var result = res.Results;
            return result;
        }

        public MapItemList GetChromosomeMaps(NumId mapSetId)
        {
            var req = new ChromosomeMaps { MapSetId = mapSetId };
            var res = Send<ChromosomeMapsResponse, ChromosomeMaps>(req);
            var result = res.Results;
            return result;
        }

        public IList<MapSetTreeNode> GetTreeHierarchy(ICollection<MapType> includedMapTypes = null, ICollection<MapType> excludedMapTypes = null, string qualityQualifier = null)
        {
            IEnumerable<KeyValuePair<NumId, MapItemList>> mapsByMapSet;
            // This overload runs the full tree request, cached map lists included, and then
            // discards those lists.
            return GetTreeHierarchy(includedMapTypes, excludedMapTypes, out mapsByMapSet, qualityQualifier);
        }

        public IList<MapSetTreeNode> GetTreeHierarchy(ICollection<MapType> includedMapTypes, ICollection<MapType> excludedMapTypes, out IEnumerable<KeyValuePair<NumId, MapItemList>> mapsByMapSet, string qualityQualifier = null)
        {
            var req = new GetMapSetTree
            {
                IncludedMapTypes = includedMapTypes,
                ExcludedMapTypes = excludedMapTypes,
                RetrieveCachedMapLists = true,
                QualityQualifier = qualityQualifier
            };
            GetMapSetTreeResponse res = Send<GetMapSetTreeResponse, GetMapSetTree>(req);

            // GetTreeHierarchy is the only method here that checks the response itself for null.
            // It raises DaoNotAvailableException instead of returning nothing.
            if (res == null)
            {
                throw new DaoNotAvailableException("Received null response for GetMapSetTree request");
            }

            // Select is deferred, so each KeyValuePair is built only when mapsByMapSet is
            // enumerated. Each value is unwrapped to its Results. The out value is null when the
            // server sent no cached lists.
            mapsByMapSet = res.CachedMapLists == null ? null : res.CachedMapLists.Select(kvp => new KeyValuePair<NumId, MapItemList>(kvp.Key, kvp.Value.Results));

            return res.TreeNodes;
        }

        public IDictionary<MapIdentifier, MapItem> MatchMaps(IList<MapIdentifier> mapIndentifiers)
        {
            var req = new MatchMaps { MapIdentifiers = mapIndentifiers };
            var res = Send<MatchMapsResponse, MatchMaps>(req);
            // Each value is cast to MapItem while being copied into a new dictionary. ToDictionary
            // throws if the response repeats a key. A null Results gives an empty dictionary.
            var result = res.Results?.ToDictionary(mapItem => mapItem.Key, mapItem => (MapItem)mapItem.Value) ?? new Dictionary<MapIdentifier, MapItem>();
            return result;
        }

        public MapGridViewItem GetMapItem(NumId mapId)
        {
            var req = new FetchMapItem { MapId = mapId };
            var res = Send<FetchMapItemResponse, FetchMapItem>(req);
            return res.Results;
        }

        public IList<MapGridViewItem> GetMapsById(ICollection<NumId> mapIds)
        {
            var req = new GetMapsById { MapIds = mapIds };
            var res = Send<GetMapsByIdResponse, GetMapsById>(req);
            var result = res.Results;
            return result;
        }

        public IList<MapGridViewItem> GetMapsByGenomeDnaId(ICollection<NumId> genomeDnaIds)
        {
            var req = new GetMapsByGenomeDnaId { GenomeDnaIds = genomeDnaIds };
            var res = Send<GetMapsByGenomeDnaIdResponse, GetMapsByGenomeDnaId>(req);
            // The maps are returned as sent, with no null check on Results.
            return res.Results;
        }

        public IEnumerable<MapSetItem> LoadMapSetsById(ICollection<NumId> mapSetIds)
        {
            var req = new LoadMapSetsById { MapSetIds = mapSetIds };
            var res = Send<LoadMapSetsByIdResponse, LoadMapSetsById>(req);
            var result = res.Results;
            return result;
        }

        public IList<string> GetDistinctTrackNames(NumId mapSetId, params TrackType[] trackTypes)
        {
            var req = new GetDistinctTrackNames { MapSetId = mapSetId, TrackTypes = trackTypes };
            var res = Send<GetDistinctTrackNamesResponse, GetDistinctTrackNames>(req);

            // The type filter goes as an array. Calling with no trackTypes sends an empty array,
            // not null.
            return res.TrackNames;
        }

        public MapSetPropertiesDb GetMapSetProperties(NumId mapSetId)
        {
            var req = new GetMapSetDetails { MapSetId = mapSetId };
            var res = Send<GetMapSetDetailsResponse, GetMapSetDetails>(req);
            return res.Result;
        }

        public IDictionary<NumId, MapGridViewItem> FindMatchingMaps(NumId selectedMapSetId, IList<ExternalMapInfo> externalMaps, IList<MatchCriteria> criteria)
        {
            // This overload matches external map descriptions against one selected map set and
            // returns the hits keyed by id.
            var req = new FetchMatchingMaps()
            {
                SelectedMapSetId = selectedMapSetId,
                ExternalMaps = externalMaps,
                Criteria = criteria
            };
            var res = Send<FetchMatchingMapsResponse, FetchMatchingMaps>(req);

            return res.Results;
        }

        /// <summary>
        /// This overload uses a criteria request and builds a two-level MatchTable instead of a
        /// flat dictionary.
        /// </summary>
        public MatchTable FindMatchingMaps(CriteriaMapMatchRequest request)
        {
            var req = new FindMatchingMapsByCriteria { Request = request };
            var res = Send<FindMatchingMapsByCriteriaResponse, FindMatchingMapsByCriteria>(req);

            var result = new MatchTable();
            if (res.Results != null)
            {
                // Each match is stored under its criterion first and its contig name second. For
                // example, two matches with criterion A and contigs c1 and c2 fill A→c1 and A→c2.
                // A repeat of A→c1 replaces the earlier entry.
                foreach (var mapMatch in res.Results)
                {
                    result[mapMatch.Criterion][mapMatch.ContigName] = mapMatch.MapItem;
                }
            }

            return result;
        }

        public ICollection<MapGridViewItem> FindExactMatchingMaps(NumId mapSetId, ICollection<string> mapNames, bool byAccession, bool byName)
        {
            var req = new FindExactMatchingMaps
            {
                MapSetId = mapSetId,
                MapNames = mapNames,
                ByAccession = byAccession,
                ByName = byName
            };
            var res = Send<FindExactMatchingMapsResponse, FindExactMatchingMaps>(req);
            return res.Results;
        }

        public IDictionary<NumId, GroupInfo> GetAllGroups()
        {
            var req = new FetchGroups();
            var res = Send<FetchGroupsResponse, FetchGroups>(req);
            // A null group map becomes an empty dictionary.
            var result = res.Results ?? new Dictionary<NumId, GroupInfo>();
            return result;
        }

        public IList<ChromosomeInfo> GetChromosomes(NumId organismId)
        {
            var req = new GetChromosomes { OrganismId = organismId };
            var res = Send<GetChromosomesResponse, GetChromosomes>(req);
            var result = res.Results ?? new List<ChromosomeInfo>();
            return result;
        }

        public IList<ChromosomeInfo> GetChromosomes(NumId organismId, NumId genomeDnaRunId)
        {
            // This overload narrows the chromosome list to one genome DNA run and uses its own
            // request type.
            var req = new GetChromosomesByDnaRunId { OrganismId = organismId, GenomeDnaRunId = genomeDnaRunId };
            var res = Send<GetChromosomesByDnaRunIdResponse, GetChromosomesByDnaRunId>(req);
            var result = res.Results ?? new List<ChromosomeInfo>();
            return result;
        }

        public IList<IntervalF> GetMapSizesForMapSet(NumId mapSetId)
        {
            var req = new GetMapSizesForMapSet { MapSetId = mapSetId };
            var res = Send<GetMapSizesForMapSetResponse, GetMapSizesForMapSet>(req);
            var result = res.Results ?? new List<IntervalF>();
            return result;
        }

        public IList<PointF> GetLinkedCoords(NumId mapIdX, NumId mapIdY, string trackNameX, string trackNameY)
        {
            // This overload fills only the map-id and track-name fields of GetLinkedCoords.
            var req = new GetLinkedCoords { MapIdX = mapIdX, MapIdY = mapIdY, TrackNameX = trackNameX, TrackNameY = trackNameY };
            var res = Send<GetLinkedCoordsResponse, GetLinkedCoords>(req);
            var result = res.Results ?? new List<PointF>();
            return result;
        }

        public IList<PointF> GetLinkedCoords(NumId trackIdX, NumId trackIdY, TrackType? trackTypeX, TrackType? trackTypeY)
        {
            // This overload reuses the same request type but fills the track-id and track-type
            // fields instead. A caller picks one overload per lookup.
            var req = new GetLinkedCoords { TrackIdX = trackIdX, TrackIdY = trackIdY, TrackTypeX = trackTypeX, TrackTypeY = trackTypeY };
            var res = Send<GetLinkedCoordsResponse, GetLinkedCoords>(req);
            var result = res.Results ?? new List<PointF>();
            return result;
        }

        /// <summary>
        /// The server reports 0 for an unknown genome DNA id. A length of 0 is therefore treated as
        /// "not found" and raises QualaraException, so this method never returns 0.
        /// </summary>
        public int GetGenomeDnaLength(NumId genomeDnaId)
        {
            var req = new GetGenomeDnaLength { GenomeDnaId = genomeDnaId };
            var res = Send<GetGenomeDnaLengthResponse, GetGenomeDnaLength>(req);
            var result = res.Results;
            if (result == 0)
            {
                throw new QualaraException("No map with such GENOME_DNA_ID=" + genomeDnaId);
            }
            return result;
        }

        public IList<TrackInfo> GetDistinctTrackInfos(NumId mapSetId)
        {
            var req = new GetDistinctTrackInfos { MapSetId = mapSetId };
            var res = Send<GetDistinctTrackInfosResponse, GetDistinctTrackInfos>(req);
            var result = res.Results ?? new List<TrackInfo>();
            return result;
        }

        /// <summary>
        /// The three LoadMapSet methods share one request type, and each sets a single selector:
        /// set id, map id or accession number.
        /// </summary>
        public MapSetItem LoadMapSet(NumId mapSetId)
        {
            var req = new LoadMapSet { MapSetId = mapSetId };
            var res = Send<LoadMapSetResponse, LoadMapSet>(req);
            return res.MapSet;
        }

        public MapSetItem LoadMapSetForMap(NumId mapId)
        {
            var req = new LoadMapSet { MapId = mapId };
            var res = Send<LoadMapSetResponse, LoadMapSet>(req);
            return res.MapSet;
        }

        public MapSetItem LoadMapSet(string accessionNo)
        {
            var req = new LoadMapSet { AccessionNo = accessionNo };
            var res = Send<LoadMapSetResponse, LoadMapSet>(req);
            return res.MapSet;
        }

        public string LoadMapSetQualifier(NumId mapSetId, string qualifier)
        {
            var req = new GetMapSetQualifier { MapSetId = mapSetId, Qualifier = qualifier };
            var res = Send<GetMapSetQualifierResponse, GetMapSetQualifier>(req);
            return res.Result;
        }

        public string GetOrganismsLink()
        {
            var req = new OrganismsLink();
            var res = Send<OrganismsLinkResponse, OrganismsLink>(req);
            return res.OrganismsLink;
        }

        public TrackInfo LoadTrackInfo(NumId trackId)
        {
            var req = new LoadTrackInfo { TrackId = trackId };
            var res = Send<LoadTrackInfoResponse, LoadTrackInfo>(req);
            // A null response gives null through the null-conditional operator. An empty
            // TrackInfos list also gives null through FirstOrDefault.
            return res?.TrackInfos.FirstOrDefault();
        }

        public IList<TrackInfo> LoadTrackInfos(ICollection<NumId> trackIds)
        {
            // This uses the same request type as LoadTrackInfo, but with the plural TrackIds
            // field.
            var req = new LoadTrackInfo { TrackIds = trackIds };
            var res = Send<LoadTrackInfoResponse, LoadTrackInfo>(req);
            return res.TrackInfos;
        }

        public MapPropertiesInfo LoadMapProperties(NumId mapId)
        {
            var req = new LoadMapProperties { MapId = mapId };
            var res = Send<LoadMapPropertiesResponse, LoadMapProperties>(req);
            return res.MapProperties;
        }

        /// <summary>
        /// Probes a server without an existing client and reports one of several states: Online,
        /// Offline, InvalidLogin, Error or Timeout. A failed probe reports long.MaxValue
        /// as its elapsed time, which makes it rank last when results are compared by latency.
        /// </summary>
        public static ResourcePollResult PollCerberus(ApiResourceConfig cfg, IUserResolver resolver)
        {
            // Only the tree request and the version request are timed; setting up the client comes
            // before them.
            var sw = new Stopwatch();
            string serverProblem = null;

            try
            {
                sw.Start();
                // Each probe builds a fresh client, so no connection state or credentials carry
                // over from the inherited client.
                var client = new ProtoBufServiceClient("dummy")
                {
                    DisableAutoCompression = false
                };
                client.SetBaseUri(cfg.Url);
                client.SetWindowsAuthentication(cfg.UseWindowsAuthentication);

                // Requests are signed only when both a resolver and a non-empty username are
                // present. Otherwise only the Windows authentication setting applies.
                if (resolver != null && !string.IsNullOrEmpty(cfg.Username))
                {
                    SignRequestsWith(client, resolver, cfg);
                }

                // The probe asks for the tree without cached map lists, so the reply carries less
                // data than a normal tree call.
                var res = client.Send<GetMapSetTreeResponse>(new GetMapSetTree { RetrieveCachedMapLists = false });

                if (res == null)
                {
                    // A null reply counts as Offline, not Error, and gets the worst possible
                    // latency.
                    return new ResourcePollResult(ResourcePollResult.Status.Offline, null, long.MaxValue, null);
                }

                sw.Stop();

                long elapsed = sw.ElapsedMilliseconds;

                // The version check gets its own try block. A failure there is reported as a
                // server problem while the status stays Online, because the server has already
                // answered.
                try
                {
                    sw.Restart();
                    var versionRes = client.Send<GetServerVersionResponse>(new GetServerVersion { });
                    sw.Stop();
                    var elapsed2 = sw.ElapsedMilliseconds;
                    // The reported latency is the average of the two timed calls. For example, 120
                    // ms for the tree and 40 ms for the version give (120 + 40) / 2 = 80.
                    elapsed = (elapsed + elapsed2) / 2;

                    var serverVersion = versionRes?.Version;
                    var clientVersion = QualaraUtil.GetAppVersion()?.ToString();
                    // The version check is skipped when the client's own version is unknown. When
                    // it runs, the versions must match as exact strings.
                    if (!string.IsNullOrEmpty(clientVersion))
                    {
                        if (string.IsNullOrEmpty(serverVersion))
                        {
                            serverProblem = "Missing server version";
                        }
                        else if (!Equals(serverVersion, clientVersion))
                        {
                            serverProblem = "Server version mismatch: " + serverVersion;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Only the innermost exception's message is kept, and it is attached as a note
                    // to an Online result.
                    serverProblem = "Could not check server version: " + ex.GetInnerMostException().FullMessage();
                }

                return new ResourcePollResult(ResourcePollResult.Status.Online, null, elapsed, serverProblem);
            }
            catch (WebServiceException wse)
            {
                // Preserves the server-side stack trace. An HTTP 401 is reported as InvalidLogin,
                // and any other service error as Error.
                var exception = new QualaraExceptionWithStackTrace(wse.GetType().Name + ": " + wse.ErrorMessage, wse, wse.ServerStackTrace);
                return new ResourcePollResult(wse.StatusCode == 401 ? ResourcePollResult.Status.InvalidLogin : ResourcePollResult.Status.Error, exception, long.MaxValue, null);
            }
            catch (System.TimeoutException te)
            {
                // This must come before the general Exception catch, or timeouts would be reported
                // as Error.
                return new ResourcePollResult(ResourcePollResult.Status.Timeout, te, long.MaxValue, null);
            }
            catch (System.Exception ex)
            {
                // Could not connect to server
                return new ResourcePollResult(ResourcePollResult.Status.Error, ex, long.MaxValue, null);
            }
        }

        public int GetMapTranslationCode(NumId mapId)
        {
            var req = new FetchMapTranslationCode { MapId = mapId };
            var res = Send<FetchMapTranslationCodeResponse, FetchMapTranslationCode>(req);
            // Unlike GetGenomeDnaLength, a 0 from the server is returned as is, with no check.
            var result = res.Results;
            return result;
        }
    }
}
