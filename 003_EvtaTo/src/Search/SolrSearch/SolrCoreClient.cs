/*
 * Wraps calls to a Solr server for indexing, committing, deleting by filter, counting, searching,
 * reading facets, and managing cores and schema. Every public operation builds a request object
 * and passes it through postRequestToSolrServer. That method either reuses the client given to the
 * constructor or SetServiceClient, or creates a JsonServiceClient and disposes it after the call.
 * It applies the connection settings from config, fills in the configured core name and records
 * the server's query time. A server error status comes back as a null response, which each caller
 * turns into 0, false, null, an empty list or an exception; filter queries are built by
 * QueryFromFiler and CreateQueryFieldInList.
 */
using Qualara.Common;
using Qualara.Exceptions;
using NorveRel.Search.SolrSearch;
using NorveRel.Session;
using EvtaTo.Search.SolrSearch.SolrServices;
using EvtaTo.Util;
using ServiceStack;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;

namespace EvtaTo.Search.SolrSearch
{
    /// <summary>
    /// Instances keep the optional service client and LastRequestTime between calls, and every
    /// request overwrites LastRequestTime.
    /// </summary>
    public class SolrCoreClient : ISolrCoreClient
    {
        /// <summary>
        /// Sent as the config set of every core made by CreateCore, so new cores take their
        /// configuration from that server-side set.
        /// </summary>
        private const string NEW_CORE_CONFIGSET_NAME = "garvanor";
        /// <summary>
        /// Applied as the client timeout in ConfigureServiceClient, so one request may wait up to
        /// 50 minutes before a TimeoutException.
        /// </summary>
        private const int SOLR_REQUEST_TIMOUT_MINS = 50;
        private readonly ISolrSearchCoreConfig config;
        /// <summary>
        /// When set, this client is reused for every request and this class never disposes it; when
        /// null, each request makes and disposes its own JsonServiceClient.
        /// </summary>
        private ServiceClientBase serviceClient;

        public ILog Logger { get; set; }
        public ISessionLogger SessionLogger { get; set; }

        /// <summary>
        /// The same serializer instance is attached to every update and select request this client
        /// builds.
        /// </summary>
        private readonly SolrItemJsonSerializer JsonIndexSerializer = new SolrItemJsonSerializer();

        public SolrCoreClient(ISolrSearchCoreConfig cfg, ServiceClientBase sClient = null)
        {
            // A null config is rejected at once because every request reads its URL, core name and
            // credentials from it.
            config = cfg ?? throw new ArgumentNullException(
                         "You must provide valid config for SolrCoreClient", nameof(cfg));
            SetServiceClient(sClient);
        }

        /// <summary>
        /// Only checks that a URL is configured; no request is sent to the server.
        /// </summary>
        public bool IsAvailable => config.Url != null;

        /// <summary>
        /// Either logger may be unset and is then skipped.
        /// </summary>
        private void LogError(string msg, Exception ex)
        {
            Logger?.Error(msg, ex);
            SessionLogger?.LogExceptionAsync(ex, msg);
        }

        /// <summary>
        /// Passing null makes later requests fall back to a new JsonServiceClient per call.
        /// </summary>
        public void SetServiceClient(ServiceClientBase sClient)
        {
            serviceClient = sClient;
        }

        /// <summary>
        /// Runs before every request, so a shared client is reset to the current config each time.
        /// Credentials are set only when a username is present, so a client that already carries
        /// credentials keeps them when the username is empty.
        /// </summary>
        private void ConfigureServiceClient(ServiceClientBase client)
        {
            client.BaseUri = config.Url;
            client.SetWindowsAuthentication(config.UseWindowsAuthentication);
            if (!string.IsNullOrEmpty(config.Username))
            {
                client.SetCredentials(config.Username, config.Password);
            }
            client.Timeout = new TimeSpan(0, SOLR_REQUEST_TIMOUT_MINS, 0);
            // A WebProxy with no address replaces whatever proxy the client would otherwise use.
            client.Proxy = new WebProxy();
        }

        public UpdateMode UpdateMode { get; set; }

        /// <summary>
        /// Solr's QTime for the most recent request, taken from the response header; it is reset to
        /// 0 at the start of each request and stays 0 when the request fails or the header is
        /// missing.
        /// </summary>
        public int LastRequestTime { get; private set; }

        /// <summary>
        /// Sends one request, as POST by default or as GET when asPost is false. A
        /// WebServiceException, meaning the server answered with an error status, is logged and
        /// yields default(TResponse), which is null because TResponse derives from SolrResponse. A
        /// TimeoutException is logged and rethrown as is, and any other exception is wrapped in
        /// SolrCoreRequestException without being logged.
        /// </summary>
        private TResponse postRequestToSolrServer<TResponse, TRequest>(TRequest request, bool asPost = true)
            where TResponse : SolrResponse
        {
            ServiceClientBase client = serviceClient;
            // Marks a client created here, so the finally block disposes only that client and
            // never the shared one.
            bool dispose = false;
            if (client == null)
            {
                client = new JsonServiceClient(config.Url);
                dispose = true;
            }
            Stopwatch timer = new Stopwatch();
            timer.Start();
            try
            {
                LastRequestTime = 0;
                ConfigureServiceClient(client);
                // Time spent configuring the client, logged as conf; the restart makes exec
                // measure only the HTTP call.
                long setupTime = timer.ElapsedMilliseconds;
                timer.Restart();
                // Requests derived from SolrCoreNameRequest get the configured core name when the
                // caller left it null or empty; the caller's request object is changed in place.
                SolrCoreNameRequest coreNameRequest = request as SolrCoreNameRequest;
                if (coreNameRequest != null && string.IsNullOrEmpty(coreNameRequest.CoreName))
                {
                    coreNameRequest.CoreName = config.CoreName;
                }
                TResponse response = asPost ? client.Post<TResponse>(request) :
                    client.Get<TResponse>(request);
                long executeTime = timer.ElapsedMilliseconds;
                timer.Restart();
                LastRequestTime = response?.ResponseHeader?.QTime ?? 0;
                // Only select requests carry a query to log; a longer query is cut to 100
                // characters plus "...", so a 250-character query is logged as 103 characters.
                string query = (request as SolrSelectRequest)?.SearchQuery ?? "";
                if (query.Length > 100)
                {
                    query = query.Substring(0, 100) + "...";
                }
                // Produces a line such as "SolrSelectRequest core:items q:'*:*' conf:2 exec:35",
                // with both times in milliseconds.
                string logMessage = string.Format("{0} core:{1} q:'{2}' conf:{3:N0} exec:{4:N0}",
                    typeof(TRequest).Name, coreNameRequest?.CoreName ?? "null", query, setupTime, executeTime);
                Logger?.Debug(logMessage);
                return response;
            }
            catch (WebServiceException webException)
            {
                LogError("Solr error: q:'" + (request as SolrSelectRequest)?.SearchQuery + "' result:" +
                         webException.ResponseBody, webException);
                // Callers test for this null to detect a server error status.
                return default(TResponse);
            }
            catch (TimeoutException timeoutException)
            {
                LogError("Solr TimeoutException: q:'" + (request as SolrSelectRequest)?.SearchQuery + "'", timeoutException);
                throw;
            }
            catch (Exception ex)
            {
                // The original exception becomes the inner exception, so SolrCoreRequestException
                // can still find a WebServiceException nested one level deeper.
                throw new SolrCoreRequestException(ex);
            }
            finally
            {
                if (dispose)
                {
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the number of items sent when the server answers, or 0 on a server error status.
        /// Count() runs over the items after they were sent, so a deferred sequence is evaluated
        /// again.
        /// </summary>
        public int AddDocuments(IEnumerable<BaseSolrItem> items, string coreName = null, bool commit = false, 
            bool softCommit = true, bool useMultipleThreads = true)
        {
            var addRequest = new SolrUpdateIndexRequest
            {
                JsonIndexSerializer = JsonIndexSerializer,
                Commit = commit,
                SoftCommit = softCommit,
                CoreName = coreName,
                AddDocumentList = items,
                UseMultipleThreading = useMultipleThreads
            };
            var response = postRequestToSolrServer<SolrUpdateResponse, SolrUpdateIndexRequest>(addRequest);

            if (response == null)
            {
                return 0;
            }

            return addRequest.AddDocumentList.Count();
        }

        /// <summary>
        /// Sends an update with no documents and Commit set; returns false only when the server
        /// answered with an error status.
        /// </summary>
        public bool Commit(string coreName = null)
        {
            var addRequest = new SolrUpdateIndexRequest
            {
                CoreName = coreName,
                Commit = true
            };
            var response = postRequestToSolrServer<SolrUpdateResponse, SolrUpdateIndexRequest>(addRequest);

            if (response == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a query that ANDs one parenthesized OR-group for each non-empty list, then the
        /// item type filter; null and empty lists are both ignored. For example, mapIds {"a","b"}
        /// with an item type of value 3 gives (FIELD_NAME_MAP_ID:("a" OR "b")) AND
        /// (FIELD_NAME_ITEM_TYPE:3 OR FIELD_NAME_QUAL_PARENT_TYPE:3), using the constants' values.
        /// </summary>
        private string QueryFromFiler(SolrItemType? itemType, string coreName = null,
            ICollection<string> mapSetIds = null, ICollection<string> mapIds = null, ICollection<string> trackIds = null,
            ICollection<string> trackNames = null)
        {
            var query = new StringBuilder();
            if (mapSetIds != null && mapSetIds.Any())
            {
                query.Append("(" + CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_MAPSET_ID, mapSetIds, true, "OR") + ")");
            }
            if (mapIds != null && mapIds.Any())
            {
                if (query.Length > 0)
                {
                    query.Append(" AND ");
                }
                query.Append("(" + CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_MAP_ID, mapIds, true, "OR") + ")");
            }
            if (trackIds != null && trackIds.Any())
            {
                if (query.Length > 0)
                {
                    query.Append(" AND ");
                }
                query.Append("(" + CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_TRACK_ID, trackIds, true, "OR") + ")");
            }
            if (trackNames != null && trackNames.Any())
            {
                if (query.Length > 0)
                {
                    query.Append(" AND ");
                }
                query.Append("(" + CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_TRACK_NAME, trackNames, true, "OR") + ")");
            }
            // Matches items of the type itself and qualifier items whose parent has that type,
            // using the enum's integer value.
            if (itemType != null)
            {
                if (query.Length > 0)
                {
                    query.Append(" AND ");
                }
                query.Append("(" + BaseSolrItem.FIELD_NAME_ITEM_TYPE + ":" + ((int)itemType.Value) +
                             " OR " + QualifierSolrItem.FIELD_NAME_QUAL_PARENT_TYPE + ":" +
                             ((int)itemType.Value) + ")");
            }
            if (query.Length == 0) //query for all items
            {
                query.Append("*:*");
            }
            return query.ToString();
        }

        /// <summary>
        /// Counts with the same filter that DeleteItems uses; only NumFound is read. A server error
        /// status or a missing result section throws instead of returning 0.
        /// </summary>
        public int GetItemsCount(SolrItemType? itemType, string coreName = null, ICollection<string> mapSetIds = null, 
            ICollection<string> mapIds = null, ICollection<string> trackIds = null, ICollection<string> trackNames = null)
        {
            var request = new SolrSelectRequest
            {
                JsonIndexSerializer = JsonIndexSerializer,
                CoreName = coreName,
                SearchQuery = QueryFromFiler(itemType, coreName, mapSetIds, mapIds, trackIds, trackNames),
                MaxRows = 1
            };

            var response = postRequestToSolrServer<SolrSelectResponse, SolrSelectRequest>(request);
            if (response == null || response.Response == null)
            {
                throw new Exception("Solr items count request failed.");
            }

            return response.Response.NumFound;
        }

        /// <summary>
        /// Deletes by the filter query and commits in the same request. When every filter is null
        /// or empty the query is *:*, so every document in the core is deleted. Returns false only
        /// on a server error status.
        /// </summary>
        public bool DeleteItems(SolrItemType? itemType, string coreName = null, ICollection<string> mapSetIds = null, 
            ICollection<string> mapIds = null, ICollection<string> trackIds = null, ICollection<string> trackNames = null)
        {
            var request = new SolrUpdateIndexRequest
            {
                JsonIndexSerializer = JsonIndexSerializer,
                CoreName = coreName,
                Commit = true,
                DeleteQuery = QueryFromFiler(itemType, coreName, mapSetIds, mapIds, trackIds, trackNames)
            };
            var response = postRequestToSolrServer<SolrUpdateResponse, SolrUpdateIndexRequest>(request);

            if (response == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sent as GET; returns null on a server error status.
        /// </summary>
        public SolrSystemResponse GetSystemInfo()
        {
            var statusRequest = new SolrSystemRequest();
            var response = postRequestToSolrServer<SolrSystemResponse, SolrSystemRequest>(statusRequest, false);
            return response;
        }

        /// <summary>
        /// Requests the status of all cores and returns the entry whose key equals coreName
        /// ignoring case, or null when none matches. A failed request or a missing status map
        /// throws, and a null coreName throws NullReferenceException once the map has a key.
        /// </summary>
        public SolrCoreStatus GetCoreStatus(string coreName)
        {
            SolrCoreStatusRequest statusRequest = new SolrCoreStatusRequest { Action = SolrCoreRequestAction.STATUS };
            var response = postRequestToSolrServer<SolrCoreResponse, SolrCoreStatusRequest>(statusRequest, false);
            if (response == null || response.Status == null)
            {
                throw new Exception();
            }
            foreach (var key in response.Status.Keys)
            {
                if (key.ToLower() == coreName.ToLower())
                {
                    return response.Status[key];
                }
            }
            return null;
        }

        /// <summary>
        /// Sent as GET; returns true when the server answered without an error status.
        /// </summary>
        public bool ReloadCore(string coreName)
        {
            var request = new SolrCoreReloadRequest
            {
                Action = SolrCoreRequestAction.RELOAD,  //"http://localhost:8080/solr/admin/cores?action=RELOAD&core=plugins"
                Core = coreName
            };
            var response = postRequestToSolrServer<SolrCoreResponse, SolrCoreStatusRequest>(request, false);
            return response != null;
        }

        /// <summary>
        /// Creates the core from the fixed config set, then reads its status. The response must
        /// name exactly the requested core, case-sensitively, to count as created. Every exception,
        /// including one from the status lookup, is logged and returned through Error with Success
        /// false instead of being thrown.
        /// </summary>
        public CoreCreatingResult CreateCore(string coreName)
        {
            Logger?.Debug($"Create solr core {coreName}");
            var result = new CoreCreatingResult { Success = false };
            try
            {
                var request = new SolrCoreCreateRequest
                {
                    Action = SolrCoreRequestAction.CREATE,
                    ConfigSet = NEW_CORE_CONFIGSET_NAME,
                    Name = coreName
                };
                var response = postRequestToSolrServer<SolrCoreResponse, SolrCoreCreateRequest>(request, false);
                if (response == null || response.Core == null || response.Core != coreName)
                {
                    result.Error = "Core \"" + coreName + "\" can not be created.";
                    return result;
                }

                // GetCoreStatus returns null when the new core is not listed, and Success is still
                // set to true in that case.
                result.CoreStatus = GetCoreStatus(coreName);

                result.Success = true;
            }
            catch (Exception ex)
            {
                LogError($"Can not create solr core {coreName}, {ex.FullMessage()}", ex);
                result.Error = ex.Message;
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Outcome of CreateCore: Error is set only on failure, and CoreStatus only after the core
        /// was created.
        /// </summary>
        public class CoreCreatingResult
        {
            public SolrCoreStatus CoreStatus { get; set; }
            public bool Success { get; set; }
            public string Error { get; set; }
        }

        /// <summary>
        /// Returns one status per core from the status map, and throws when the request fails or
        /// the map is missing.
        /// </summary>
        public ICollection<SolrCoreStatus> GetAllCoresStatus()
        {
            var statusRequest = new SolrCoreStatusRequest { Action = SolrCoreRequestAction.STATUS };
            var response = postRequestToSolrServer<SolrCoreResponse, SolrCoreStatusRequest>(statusRequest, false);
            if (response == null || response.Status == null)
            {
                throw new Exception();
            }
            return response.Status.Values;
        }

        /// <summary>
        /// Sent as GET; null when the request fails or the response has no config.
        /// </summary>
        public SolrConfig GetConfig(string coreName = null)
        {
            var configRequest = new SolrConfigRequest { CoreName = coreName };
            var response = postRequestToSolrServer<SolrConfigResponse, SolrConfigRequest>(configRequest, false);
            return response?.Config;
        }

        /// <summary>
        /// Sent as GET; null when the request fails or the response has no schema.
        /// </summary>
        public SolrSchema GetSchema(string coreName = null)
        {
            var schemaRequest = new SolrSchemaRequest { CoreName = coreName };
            var response = postRequestToSolrServer<SolrSchemaResponse, SolrSchemaRequest>(schemaRequest, false);
            return response?.Schema;
        }

        /// <summary>
        /// isDynamicFields chooses whether the fields go to the dynamic-field or plain-field add
        /// list. The response is not returned, so a server error status shows only in the logs.
        /// </summary>
        public void AddSchemaFields(IList<SolrField> fields, bool isDynamicFields = false, string coreName = null)
        {
            var addSchemaFields = new SolrSchemaRequest { CoreName = coreName };
            if (isDynamicFields)
            {
                addSchemaFields.AddDynamicFieldList = fields;
            }
            else
            {
                addSchemaFields.AddFieldList = fields;
            }
            var response = postRequestToSolrServer<SolrSchemaResponse, SolrSchemaRequest>(addSchemaFields);
        }

        /// <summary>
        /// Same request shape as AddSchemaFields, but the fields go to the delete lists; a server
        /// error status shows only in the logs.
        /// </summary>
        public void DeleteSchemaFields(IList<SolrField> fields, bool isDynamicFields = false, string coreName = null)
        {
            var addSchemaFields = new SolrSchemaRequest { CoreName = coreName };
            if (isDynamicFields)
            {
                addSchemaFields.DeleteDynamicFieldList = fields;
            }
            else
            {
                addSchemaFields.DeleteFieldList = fields;
            }
            var response = postRequestToSolrServer<SolrSchemaResponse, SolrSchemaRequest>(addSchemaFields);
        }

        /// <summary>
        /// Posts the field types as additions to the schema; a server error status shows only in
        /// the logs.
        /// </summary>
        public void AddSchemaFieldTypes(IList<SolrFieldType> fieldTypes, string coreName = null)
        {
            var addSchemaFieldTypes = new SolrSchemaRequest
            {
                AddFieldTypeList = fieldTypes,
                CoreName = coreName
            };
            var response = postRequestToSolrServer<SolrSchemaResponse, SolrSchemaRequest>(addSchemaFieldTypes);
        }

        /// <summary>
        /// Posts the field types as deletions from the schema; a server error status shows only in
        /// the logs.
        /// </summary>
        public void DeleteSchemaFieldTypes(IList<SolrFieldType> fieldTypes, string coreName = null)
        {
            var addSchemaFieldTypes = new SolrSchemaRequest
            {
                DeleteFieldTypeList = fieldTypes,
                CoreName = coreName
            };
            var response = postRequestToSolrServer<SolrSchemaResponse, SolrSchemaRequest>(addSchemaFieldTypes);
        }

        /// <summary>
        /// With zero rows, the response carries only the facet buckets for facetField over the
        /// documents matching query; maxCount is passed through as the facet limit, null included.
        /// </summary>
        public IList<SolrFacetsBucketResponse> GetFacetByField(string query, string facetField, string coreName = null, long? maxCount = null)
        {
            var request = new SolrSelectRequest
            {
                JsonIndexSerializer = JsonIndexSerializer,
                CoreName = coreName,
                SearchQuery = query,
                MaxRows = 0,
                FacetField = facetField,
                FacetLimit = maxCount
            };

            var response = postRequestToSolrServer<SolrSelectResponse, SolrSelectRequest>(request);
            // A null response from a server error or a response with no facet section gives an
            // empty list.
            if (response?.Facets == null)
            {
                return new List<SolrFacetsBucketResponse>();
            }
            // A missing categories section or bucket list also gives an empty list, so callers
            // never receive null from this method.
            if (response.Facets.Categories == null)
            {
                return new List<SolrFacetsBucketResponse>();
            }
            if (response.Facets.Categories.Buckets == null)
            {
                return new List<SolrFacetsBucketResponse>();
            }
            return response.Facets.Categories.Buckets;
        }
        
        /// <summary>
        /// Returns one page of up to maxHits documents (10000 by default) starting at start, and
        /// sets totalHits to the full match count. On a server error status it returns null and
        /// leaves totalHits unchanged.
        /// </summary>
        public IEnumerable<BaseSolrItem> SearchDocuments(string query, ref int totalHits, string coreName = null,
            int maxHits = 10000, ICollection<string> fieldsFilter = null, ICollection<string> sortFields = null, int start = 0)
        {
                var request = new SolrSelectRequest
                {
                    JsonIndexSerializer = JsonIndexSerializer,
                    CoreName = coreName,
                    SearchQuery = query,
                    MaxRows = maxHits,
                    StartRow = start,
                    FieldsFilter = fieldsFilter,
                    SortFields = sortFields
                };

                var response = postRequestToSolrServer<SolrSelectResponse, SolrSelectRequest>(request);
                if (response == null)
                {
                    return null;
                }

                totalHits = response.Response.NumFound;
                return response.Response.Docs;
       }

        /// <summary>
        /// Same paging as SearchDocuments, but only document ids come back; null on a server error
        /// status.
        /// </summary>
        public IEnumerable<string> SearchIds(string query, string coreName = null,
            int maxHits = 10000, ICollection<string> sortFields = null, int start = 0)
        {
            var request = new SolrSelectIdsRequest
            {
                JsonIndexSerializer = JsonIndexSerializer,
                CoreName = coreName,
                SearchQuery = query,
                MaxRows = maxHits,
                StartRow = start,
                SortFields = sortFields
            };

            var response = postRequestToSolrServer<SolrSelectIdsResponse, SolrSelectIdsRequest>(request);
            if (response == null)
            {
                return null;
            }
            return response.Ids;
        }

        /// <summary>
        /// Counts every document in the core with the *:* query and zero rows.
        /// </summary>
        public int GetDocumentsCount(string coreName = null)
        {
            var request = new SolrSelectRequest
            {
                JsonIndexSerializer = JsonIndexSerializer,
                CoreName = coreName,
                SearchQuery = "*:*",
                MaxRows = 0,
            };
            var response = postRequestToSolrServer<SolrSelectResponse, SolrSelectRequest>(request);
            // A null response from a server error throws an exception.
            if (response == null || response.Response == null)
            {
                throw new Exception("Solr documents count request failed.");
            }
            return response.Response.NumFound;
        }

        /// <summary>
        /// Distinct values are read from the facet buckets, so maxCount limits how many come back;
        /// the result is empty when the facet request fails.
        /// </summary>
        public IEnumerable<string> GetDistinctByField(string query, string distinctField, string coreName = null, long? maxCount = null)
        {
            return GetFacetByField(query, distinctField, coreName, maxCount)
                .Select(d => d.Value);
        }

        /// <summary>
        /// Builds fieldName:("a" OR "b") from the values, or fieldName:(a OR b) without quotes; a
        /// null fieldName leaves out the prefix. An empty list gives ("") with quotes or ()
        /// without. A list longer than DEFAULT_MAX_BOOLEAN_CLAUSES is split into several such
        /// groups joined by the operator, and the whole is wrapped in parentheses.
        /// </summary>
        public static string CreateQueryFieldInList(string fieldName, ICollection<string> idList, bool addQuotes = true, string boolOperator = "OR")
        {
            if (idList.Count > DEFAULT_MAX_BOOLEAN_CLAUSES)   //We must split it to several parenthesized parts
            {
                StringBuilder bld = new StringBuilder();
                var list = idList.ToList();
                // Each pass takes the next slice of the list, and the last slice may be shorter:
                // with 2500 ids the slices hold 1023, 1023 and min(1023, 2500 - 2046) = 454
                // values.
                for (int i = 0; i < list.Count; i += DEFAULT_MAX_BOOLEAN_CLAUSES)
                {
                    if (i > 0)
                    {
                        bld.Append(" " + boolOperator + " ");
                    }
                    var count = Math.Min(DEFAULT_MAX_BOOLEAN_CLAUSES, list.Count - i);
                    if (fieldName != null)
                    {
                        bld.Append(fieldName + ":");
                    }
                    if (addQuotes)
                    {
                        bld.Append("(\"" + string.Join("\" " + boolOperator + " \"", list.GetRange(i, count)) + "\")");
                    }
                    else
                    {
                        bld.Append("(" + string.Join(" " + boolOperator + " ", list.GetRange(i, count)) + ")");
                    }
                }
                return "(" + bld.ToString() + ")";
            }

            var query = addQuotes
                ? "(\"" + string.Join("\" " + boolOperator + " \"", idList) + "\")"
                : "(" + string.Join(" " + boolOperator + " ", idList) + ")";
            return (fieldName != null ? (fieldName + ":") : "") + query;
        }

        /// <summary>
        /// Largest number of values placed in one parenthesized group; a list of exactly this many
        /// still takes the single-group path.
        /// </summary>
        private const int DEFAULT_MAX_BOOLEAN_CLAUSES = 1023;
    }
}
