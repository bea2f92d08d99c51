/*
 * Turns SearchQuery objects into Solr query strings, runs them through a SolrCoreClient and
 * converts the returned index items into typed search hits. ExecuteSearch picks a typed search by
 * subject. Each typed search calls a SearchDocuments overload, which goes through the inherited
 * Execute with a lambda; that lambda hands the supplied service client to the single shared
 * solrCoreClient before querying. The solrCoreClient is created once, when ConfigLoader is
 * assigned with a non-null ResourceConfig. Until then searches yield null and IsAvailable is
 * false. Queries naming a map set or organism first resolve map set ids with a facet request, and
 * that step changes the query object itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NorveRel;
using NorveRel.Config;
using NorveRel.Search;
using NorveRel.Search.SolrSearch;
using Qualara.Threading;
using NorveRel.Common;
using NorveRel.Session;
using JetBrains.Annotations;
using ServiceStack;
using ServiceStack.Logging;
using EvtaTo.Search.SolrSearch.SolrServices;

namespace EvtaTo.Search.SolrSearch
{
	/// <summary>SOLR search dao.</summary>
	public class SolrSearchDao : QualaraWebDao, ISearchDao
	{
		/// <summary>SOLR core client</summary>
		private SolrCoreClient solrCoreClient;

		/// <summary>
		/// Default cap on returned hits for every public search method and for
		/// SearchDocumentsWithSolrClient when maxHits is not passed.
		/// </summary>
		private const int MAX_SEARCH_HITS = 10000;

		#region Implementation of IDao

		/// <summary>Gets or sets a value indicating whether the DAO supports fast search.</summary>
		public bool IsFast => true;

		/// <summary>
		/// Assigning this through ConfigLoader is what creates solrCoreClient.
		/// </summary>
		private SolrSearchConfigLoader _configLoader;
		/// <summary>
		/// An explicit override. When it is null, Config falls back to the loader's ResourceConfig.
		/// </summary>
		private SolrSearchResourceConfig _config;

		/// <summary>Gets the logger.</summary>
		public ILog Logger { get; set; }

		/// <summary>
		/// Copied into solrCoreClient only at the moment the client is created in the ConfigLoader
		/// setter.
		/// </summary>
		public ISessionLogger SessionLogger { get; set; }

		/// <summary>Gets and sets the SOLR search configuration loader.</summary>
		public SolrSearchConfigLoader ConfigLoader
		{
			get { return _configLoader;}
			set
			{
				_configLoader = value;
				// The client is built only the first time a loader with a non-null ResourceConfig
				// arrives. Assigning a different loader later keeps the old client. Logger and
				// SessionLogger are copied now, so they must be set before ConfigLoader, or the
				// client keeps whatever they held at that time.
				if (solrCoreClient == null && _configLoader?.ResourceConfig != null)
				{
					solrCoreClient = new SolrCoreClient(_configLoader.ResourceConfig) { Logger = Logger, SessionLogger = SessionLogger };
				}
			}
		}

		/// <summary>Gets and sets the SOLR search configuration.</summary>
		public SolrSearchResourceConfig Config
		{
			// An explicitly assigned config wins. Otherwise the value is read live from the loader
			// on each access.
			get { return _config ?? ConfigLoader.ResourceConfig; }
			set { _config = value; }
		}

		/// <summary>Gets a value indicating whether this DAO instance is available.</summary>
		public override bool IsAvailable => solrCoreClient?.IsAvailable ?? false;

		/// <summary>Polls the SOLR server.</summary>
		/// <param name="cfg">The server configuration.</param>
		/// <returns></returns>
		[UsedImplicitly]
		public static ResourcePollResult Poll(SolrSearchResourceConfig cfg)
		{
			// Declared outside the try so that the finally block can dispose it even when building
			// the core client or fetching the schema throws.
			JsonServiceClient client = null;
			try
			{
				// Times the schema round trip. Only the Online result carries the elapsed
				// milliseconds.
				System.Diagnostics.Stopwatch stw = System.Diagnostics.Stopwatch.StartNew();
				client = new JsonServiceClient(cfg.ServerUrl);
				SolrCoreClient coreClient = new SolrCoreClient(cfg, client);
				// Fetching the schema serves as a reachability probe. A null response is reported
				// as an Error whose message names the server URL.
				var schemaResponse = coreClient.GetSchema();
				if (schemaResponse == null)
				{
					return new ResourcePollResult(ResourcePollResult.Status.Error,
					                              new Exception("Solr server " + cfg.ServerUrl + " is not reachable"));
				}
				stw.Stop();
				return new ResourcePollResult(ResourcePollResult.Status.Online, null, stw.ElapsedMilliseconds);
			}
			catch (Exception ex)
			{
				// Any failure, including a bad URL or a network error, becomes an Error status
				// instead of propagating to the poller.
				return new ResourcePollResult(ResourcePollResult.Status.Error, ex);
			}
			finally
			{
				client?.Dispose();
			}
		}

		#endregion

		#region QualaraWebDao implementation

		/// <summary>Fills in the online resource configuration.</summary>
		/// <param name="manager">The resource connection manager.</param>
		/// <returns>The online resource configuration or null.</returns>
		protected override IResourceConfig FindOnlineCredentials(ConnectionGroupManager manager)
		{
			// Prefers the online Solr credentials held by the connection manager and falls back to
			// Config when the manager is null or has none.
			return manager?.Get<SolrSearchResourceConfig>(true) ?? Config;
		}

		/// <summary>Creates the SOLR service client.</summary>
		/// <returns></returns>
		protected override ServiceClientBase CreateClient()
		{
			// Created without a base address. ConfigureClient supplies the URL and the timeout
			// from the credentials.
			return new JsonServiceClient();
		}

		/// <summary>Configures the SOLR service client.</summary>
		/// <param name="client">The client.</param>
		/// <param name="creds">The SOLR online resource connection configuration.</param>
		/// <returns></returns>
		protected override bool ConfigureClient(ServiceClientBase client, IResourceConfig creds)
		{
			// Credentials of any other type are rejected with false and leave the client
			// untouched.
			if (!(creds is SolrSearchResourceConfig solrCreds)) return false;
			client.BaseUri = solrCreds.ServerUrl;
			// A timeout of zero or less keeps the client's default timeout. For example, 5000
			// gives a 5 second timeout.
			if (solrCreds.TimeoutMillis > 0) client.Timeout = TimeSpan.FromMilliseconds(solrCreds.TimeoutMillis);
			return true;
		}

		#endregion

		#region SOLR Querying

		/// <summary>
		/// Backslash-escapes every Solr special character, including the space, so that a word is
		/// sent as one term. For example, foo-bar becomes foo\-bar and a b becomes a\ b. A keyword
		/// wrapped in double quotes has those outer quotes removed, its inner text escaped and the
		/// quotes put back. So "a b" becomes "a\ b" and Solr still reads it as a phrase.
		/// </summary>
		private string EscapeSolrKeyword(string str)
		{
			if (string.IsNullOrEmpty(str)) return "";

			// The space is in this set so that one keyword cannot split into several query terms.
			const string specialChars = "+-&|!(){}[]^\"~?:\\/ ";
			var sb = new StringBuilder();
			bool phraseSearch = false;

			// Both the first and the last character must be quotes for phrase handling. A keyword
			// quoted on only one side has its quote escaped like any other character.
			if (str[0] == '"' && str[str.Length - 1] == '"') { 
				str = str.Substring(1, str.Length - 2);
				phraseSearch = true;
			}
			foreach (var c in str) {
				if (specialChars.IndexOf(c) >= 0) sb.Append("\\");

				sb.Append(c);
			}
			if (phraseSearch) {
				sb.Insert(0, '\"');
				sb.Append('\"');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Uses the same escaping set as EscapeSolrKeyword but has no phrase handling. It serves as
		/// the filter value for map, track and marker types. Null or empty input gives an empty
		/// string.
		/// </summary>
		private static string EscapeSolrTerm(string str)
		{
			if (string.IsNullOrEmpty(str)) return "";
			const string specialChars = "+-&|!(){}[]^\"~?:\\/ ";
			var sb = new StringBuilder();
			foreach (var c in str) {
				if (specialChars.IndexOf(c) >= 0) sb.Append('\\');
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Prepares text for placement between double quotes, so only backslashes and quotes need
		/// escaping. Backslashes are doubled first so that the backslashes added before quotes are
		/// not doubled again. For example, a"b\c becomes a\"b\\c.
		/// </summary>
		private static string EscapeSolrPhrase(string str)
		{
			if (str == null) return "";
			return str.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		/// <summary>
		/// Each match is either a double-quoted run, taken lazily up to the next quote, or a run of
		/// non-space characters. For example, foo "bar baz" qux yields foo, "bar baz" and qux. An
		/// empty keyword yields nothing.
		/// </summary>
		private IEnumerable<string> SplitByKeywords(string keyword)
		{
			return Regex.Matches(keyword, @"[\""].+?[\""]|[^ ]+")
 				.Cast<Match>()
 				.Select(m => m.Value);
		}

		/// <summary>
		/// Builds the full Solr query for a SearchQuery, or returns null for a null query or an
		/// UNKNOWN subject. InQualsOnly switches from matching the items themselves to matching
		/// their qualifier documents. Keyword alternatives are ORed, then each is ANDed with an
		/// item-type clause. That part is ANDed with the map set, map type, track type, marker type
		/// and annotation-flag filters.
		/// </summary>
		private string SearchQueryToSolrQuery(SearchQuery query, bool InQualsOnly)
		{
			if (query == null || query.Subject == SearchSubject.UNKNOWN)
				return null;

			// Null for plain queries. Marker-specific options such as SearchQualifiers and
			// MarkerTypes are read only when it is set.
			var markerQuery = query as MarkerSearchQuery;

			var itemIdCluse = new List<string>();
			var idClauses = new List<string>();
			var filterClauses = new List<string>();
			var nameClauses = new List<string>();
			foreach (var fullKeyword in query.KeywordsArray) {
				// A bare * keyword drops the id and name clauses gathered so far and ignores later
				// keywords. Description clauses from earlier keywords are kept.
				if (fullKeyword == "*") {
					itemIdCluse.Clear();
					nameClauses.Clear();
					break;
				}
				foreach(var keyword in SplitByKeywords(fullKeyword)) {
					var key = EscapeSolrKeyword(keyword);
					// In item mode a keyword can match descriptions, names and item ids, depending
					// on the query's switches and topic.
					if (!InQualsOnly) {

						if (query.SearchDescriptions) {
							filterClauses.Add(BaseSolrItem.FIELD_NAME_DESCRIPTION + ":" +key);
						}
						if (query.Topic == SearchTopic.KEYWORD || query.Topic == SearchTopic.NAME) {
							// Annotation names are not matched here. They are reached through
							// qualifier documents in qualifier mode.
							if (query.Subject != SearchSubject.ANNOT && !InQualsOnly)
								nameClauses.Add(BaseSolrItem.FIELD_NAME_NAMES + ":" + key);
						}
						if (query.Topic == SearchTopic.ID || query.IdThenKeywords) {
							long id;
							// The escaped key is parsed, so only plain digit strings become id
							// clauses. For example, 42 gives an item id clause with 42. -5 is
							// escaped to \-5 and fails to parse, so it adds no id clause.
							if (long.TryParse(key, out id))
								itemIdCluse.Add(BaseSolrItem.FIELD_NAME_ITEM_ID + ":" + id);
						}
					}
					// In qualifier mode only qualifier values are matched, and only for annotation
					// name search, function or qualifier topics, or marker queries with
					// SearchQualifiers set.
					if (InQualsOnly) {
						if (query.Topic == SearchTopic.NAME && query.Subject == SearchSubject.ANNOT ||
							query.Topic == SearchTopic.FUNCTION || query.Topic == SearchTopic.QUALIFIER ||
							(markerQuery != null && markerQuery.SearchQualifiers)
							) {
							nameClauses.Add(QualifierSolrItem.FIELD_NAME_QUAL_VALUE + ":" + key);
						}
					}
				}
			}

			// Id matches are kept apart from the name and description matches so that each
			// alternative can be ANDed with the item type separately below.
			var q =  itemIdCluse.Count > 0 ? SolrCoreClient.CreateQueryFieldInList(null, itemIdCluse, false) : "";
			var clauses = new List < string > ();
			if (nameClauses.Count > 0)
				clauses.Add(SolrCoreClient.CreateQueryFieldInList(null, nameClauses, false));

			if (filterClauses.Count > 0)
				clauses.Add(SolrCoreClient.CreateQueryFieldInList(null, filterClauses, false));

			// Name and description alternatives form one ORed group, for example (N OR D).
			var keywordQuery = clauses.Count > 0 ? "(" +  String.Join(" OR ", clauses) + ")" : "";
			clauses.Clear();

			// Subjects outside these six leave itemType null. The query then falls through to *:*
			// below, and all other filters are dropped.
			int? itemType = null;
			if (query.Subject == SearchSubject.ANNOT) { itemType = (int) SolrItemType.ANNOTATION; }
			if (query.Subject == SearchSubject.MARKER) { itemType = (int) SolrItemType.MARKER; }
			if (query.Subject == SearchSubject.QTL) { itemType = (int) SolrItemType.QTL; }
			if (query.Subject == SearchSubject.MAPSET) { itemType = (int) SolrItemType.MAPSET; }
			if (query.Subject == SearchSubject.MAP) { itemType = (int) SolrItemType.MAP; }
			if (query.Subject == SearchSubject.TRACK) { itemType = (int) SolrItemType.TRACK; }

			if (itemType != null) {
				var itemTypeClause = $"{BaseSolrItem.FIELD_NAME_ITEM_TYPE}:{((int) itemType)}";
				// In qualifier mode the query targets qualifier documents whose parent has the
				// wanted type, instead of the items themselves.
				if (InQualsOnly) {
					itemTypeClause = $"{BaseSolrItem.FIELD_NAME_ITEM_TYPE}:{(int) SolrItemType.QUALIFIER} AND {QualifierSolrItem.FIELD_NAME_QUAL_PARENT_TYPE}:{((int) itemType)}";
				}
				// If there is neither a keyword nor an id alternative, the type clause alone
				// stands in. The query then matches every item of that type.
				if (!string.IsNullOrWhiteSpace(keywordQuery))
					clauses.Add(keywordQuery + " AND " + itemTypeClause);
				if  (!string.IsNullOrWhiteSpace(q))
					clauses.Add(q + " AND " + itemTypeClause);
				if (clauses.Count == 0)
					clauses.Add(itemTypeClause);
			}
			
			// Reached only when itemType is null, because the block above always adds at least one
			// clause.
			if (clauses.Count == 0)
				return "*:*";
			var qparts = new List < string > ();
			// For example, keyword group K, id group Q and type clause T give ((K AND T) OR (Q AND
			// T)).
			qparts.Add("((" + String.Join(") OR (", clauses) + "))");

			clauses.Clear();

			// Explicit map set ids take precedence. When any are present, the map set name,
			// accession and organism filters are skipped.
			if (query.MapSetIds != null && query.MapSetIds.Count > 0) {
				clauses.Clear();
				foreach (var mapSetId in query.MapSetIds) {
					clauses.Add(BaseSolrItem.FIELD_NAME_MAPSET_ID + ":" + mapSetId);
				}
				qparts.Add("(" + String.Join(" OR ", clauses) + ")");
			}
			else {
				if (query.MapSetAccession != null) {
					// The accession is matched against the map set name field, exactly as
					// MapSetName is.
					qparts.Add("(" + BaseSolrItem.FIELD_NAME_MAPSET_NAME + ":\"" + EscapeSolrPhrase(query.MapSetAccession) + "\")");
				}
				if (query.MapSetName != null) {
					qparts.Add("(" + BaseSolrItem.FIELD_NAME_MAPSET_NAME + ":\"" + EscapeSolrPhrase(query.MapSetName) + "\")");
				}
				if (query.OrganismName != null) {
					qparts.Add("(" + BaseSolrItem.FIELD_NAME_ORGANISM_NAME + ":\"" + EscapeSolrPhrase(query.OrganismName) + "\")");
				}
			}
			// Only the first entry is checked for being empty. Each "Any" entry is skipped, and if
			// every entry is "Any" no map type part is added.
			if (query.MapTypes != null && query.MapTypes.Count > 0 && query.MapTypes[0] != "") {
				clauses.Clear();
				foreach (var mapType in query.MapTypes) {
					if (mapType != "Any")
						clauses.Add(BaseSolrItem.FIELD_NAME_MAP_TYPE + ":" + EscapeSolrTerm(mapType));
				}
				if (clauses.Count > 0)
					qparts.Add("(" + String.Join(" OR ", clauses) + ")");
			}
			// Track type filtering applies only to TRACK searches. A single "Any" entry removes
			// the whole track type filter.
			if (query.TrackTypes != null && query.TrackTypes.Count > 0 && query.TrackTypes[0] != "" && query.Subject == SearchSubject.TRACK) {
				clauses.Clear();
				foreach (var trackType in query.TrackTypes) {
					if (trackType == "Any") {
						clauses.Clear();
						break;
					}
					clauses.Add(TrackSolrItem.FIELD_NAME_TRACK_TYPE + ":" + EscapeSolrTerm(trackType));
				}
				if (clauses.Count > 0)
					qparts.Add("(" + String.Join(" OR ", clauses) + ")");
			}
			// Marker types have no "Any" handling, so each listed value becomes a filter term.
			if (markerQuery != null && markerQuery.MarkerTypes != null && markerQuery.MarkerTypes.Count > 0 && markerQuery.MarkerTypes[0] != "") {
				clauses.Clear();
				foreach (var markerType in markerQuery.MarkerTypes) {
					clauses.Add(MarkerSolrItem.FIELD_NAME_MARKER_TYPE + ":" + EscapeSolrTerm(markerType));
				}
				if (clauses.Count > 0)
					qparts.Add("(" + String.Join(" OR ", clauses) + ")");
			}
			// Annotation name and function searches also require the matching flag field to be 1.
			// KEYWORD and other topics add no flag.
			if (query.Subject == SearchSubject.ANNOT && query.Topic != SearchTopic.KEYWORD) {
					if (query.Topic == SearchTopic.NAME) {
					qparts.Add("(" + QualifierSolrItem.FIELD_NAME_IS_NAME + ":" + 1 + ")");
				}
				else if (query.Topic == SearchTopic.FUNCTION) {
					qparts.Add("(" + QualifierSolrItem.FIELD_NAME_IS_FUNCTION + ":" + 1 + ")");
				}
			}

			// For example, ((K AND T)) with map set ids 1 and 2 gives ((K AND T)) AND (mapset:1 OR
			// mapset:2), with the real field name in place of mapset.
			return String.Join(" AND ", qparts);
		}

		/// <summary>
		/// Can a search query be executed without specifying a map set ?
		/// </summary>
		/// <param name="query">the search query</param>
		/// <returns>indicator</returns>
		public bool RequiresMapSetId(SearchQuery query)
		{
			// A map set is never required, so callers may search across every map set.
			return false;
		}

		/// <summary>
		/// General SOLR search method
		/// </summary>
		/// <param name="serviceClient">the service client, which will be configured accordingly</param>
		/// <param name="query">the query</param>
		/// <param name="totalHits">total number of hits matching the query which have been retrieved from the server, including ones which are not packaged into the result collection. The real total hits wuntity is available in the server reply.</param>
		/// <param name="coreName">Index name</param>
		/// <param name="maxHits">maximum number of hits to report</param>
		/// <param name="fieldsFilter">list of required fields to narrow down search, null returns everything</param>
		/// <param name="sortFields">SOLR result sorting by field specification, e.g. desc(score), name</param>
		/// <returns>solr index items</returns>
		private IEnumerable<BaseSolrItem> SearchDocumentsWithSolrClient(ServiceClientBase serviceClient, string query, ref int totalHits, string coreName = null,
			int maxHits = MAX_SEARCH_HITS, ICollection<string> fieldsFilter = null, ICollection<string> sortFields = null)
		{
			// With no core client, the hit count is set to 0 and null is returned. The typed
			// searches turn that null into UnsupportedArgumentException.
			if (solrCoreClient == null) {
				totalHits = 0;
				return null;
			}
			// Repoints the single shared core client at the client supplied by Execute. Whichever
			// client was set last is the one in use.
			solrCoreClient.SetServiceClient(serviceClient);
            return solrCoreClient.SearchDocuments(query, ref totalHits, coreName, maxHits, fieldsFilter, sortFields);
		}
				
		/// <summary>
		/// General SOLR search method
		/// </summary>
		/// <param name="serviceClient">the service client, which will be configured accordingly</param>
		/// <param name="query">the query</param>
		/// <param name="field">facet search field</param>
		/// <param name="coreName">Index name</param>
		/// <param name="fieldsFilter">list of required fields to narrow down search, null returns everything</param>
		/// <param name="sortFields">SOLR result sorting by field specification, e.g. desc(score), name</param>
		/// <returns>solr index items</returns>
		private IList<SolrFacetsBucketResponse> FacetFieldWithSolrClient(ServiceClientBase serviceClient, string query, String field, string coreName = null,
			ICollection<string> fieldsFilter = null, ICollection<string> sortFields = null)
		{
			if (solrCoreClient == null) return null;
			solrCoreClient.SetServiceClient(serviceClient);
            return solrCoreClient.GetFacetByField(query, field, coreName);
		}

		private IEnumerable<BaseSolrItem> SearchDocuments(SearchQuery query, ref int totalHits, string coreName, int maxHits, bool qualsOnly, ICollection<string> fields = null)
        {
			// A ref parameter cannot be captured by a lambda. The count goes into a local that the
			// lambda writes, then it is copied back to totalHits.
			int localHits = totalHits;
			// Map set name, accession and organism are first resolved to map set ids. A facet
			// request on the map set id field is made over documents that match all of the given
			// phrases, joined with AND.
			if (query.MapSetName != null || query.MapSetAccession != null || query.OrganismName != null) {
				var clauses = new List<string>();
				if (query.MapSetName != null)
				{
					clauses.Add(BaseSolrItem.FIELD_NAME_MAPSET_NAME + ":\"" + EscapeSolrPhrase(query.MapSetName) + "\"");
				}
				if (query.MapSetAccession != null)
				{
					clauses.Add(BaseSolrItem.FIELD_NAME_MAPSET_NAME + ":\"" + EscapeSolrPhrase(query.MapSetAccession) + "\"");
				}
				if (query.OrganismName != null)
				{
					clauses.Add(BaseSolrItem.FIELD_NAME_ORGANISM_NAME + ":\"" + EscapeSolrPhrase(query.OrganismName) + "\"");
				}
				var stmp = "(" + String.Join(" AND ", clauses) + ")";
				var facetResult = Execute((c, req) => FacetFieldWithSolrClient(c, req, BaseSolrItem.FIELD_NAME_MAPSET_ID, coreName), stmp);
				// These are cleared on the caller's query object so that SearchQueryToSolrQuery
				// filters by the resolved ids instead. This happens even when no ids are found.
				query.MapSetName = query.MapSetAccession = query.OrganismName = null;
				// With no facet buckets the search stops with an empty list. totalHits keeps the
				// value the caller passed in.
				if (facetResult == null || facetResult.Count == 0)
				{
					return new List<BaseSolrItem>();
				}
				foreach (var bucket in facetResult)
				{
					// Only buckets with documents count; the MapSetId setter adds each valid one to
					// the query's map set ids.
					if (bucket.Count != 0)
					{
						// Bucket values that do not form a valid NumId are skipped without error.
						var mapSetId = new Qualara.Db.NumId(bucket.Value);
						if (mapSetId.IsValid)
						{
							query.MapSetId = mapSetId;
						}
					}
				}
			}

			// This runs after resolution, so the query's MapSetIds now carry any ids found by the
			// facet request.
			var solrQuery = SearchQueryToSolrQuery(query, qualsOnly);

			var r = Execute((c, req) => SearchDocumentsWithSolrClient(c, req, ref localHits, coreName, maxHits, fields), solrQuery);
			totalHits = localHits;
			return r;
		}

		/// <summary>
		/// Runs a ready-made Solr query string, with the same ref-copy pattern as the overload
		/// above.
		/// </summary>
		private IEnumerable<BaseSolrItem> SearchDocuments(string query, ref int totalHits, string coreName, int maxHits, ICollection<string> fields = null)
		{
			int localHits = totalHits;
			var r = Execute((c, req) => SearchDocumentsWithSolrClient(c, req, ref localHits, coreName, maxHits, fields), query);
			totalHits = localHits;
			return r;
		}
		private IEnumerable<BaseSolrItem> SearchDocumentsByUniqueId(ICollection<string> uniqueIds, SolrItemType itemType, ref int totalHits, string coreName, int maxHits, ICollection<string> fields = null)
        {
            // An empty id set returns an empty list with 0 hits and makes no server request.
            if (!uniqueIds.Any())
            {
				totalHits = 0;
				return new List<BaseSolrItem>();
			}
            // Matches any of the given unique ids on the unique id field.
            var solrQuery = SolrCoreClient.CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_UNIQUE_ID, uniqueIds, true);
			int localHits = totalHits;
			var r = Execute((c, req) => SearchDocumentsWithSolrClient(c, req, ref localHits, coreName, maxHits, fields), solrQuery);
			totalHits = localHits;
            return r;
        }

		/// <summary>
		/// Performs a new search encapsulated in the object that can then be used to retrieve the search
		/// result metadata or the actual hits.
		/// </summary>
		/// <param name="query">the search query (must not be null)</param>
		/// <param name="status"></param>
		/// <param name="maxHits"></param>
		/// <param name="stopOnNoResults">raises exception or returns null if no search hits are found</param>
		/// <returns></returns>
		public SearchResult ExecuteSearch(SearchQuery query, ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS, bool stopOnNoResults = true)
        {
			// Timing starts before dispatch, so SearchTimeMillisec covers the whole typed search,
			// including any facet or qualifier round trips.
			var execStatus = new System.Diagnostics.Stopwatch();
			execStatus.Start();
			var report = new SearchResult {
				Success = false,
				Query = query,
			};
			try {
				int resultsCount = 0;
				// Dispatches by subject. Each branch runs the typed search and converts its hits
				// to the result's hit type. A null hit list leaves Hits unset.
				if (query.Subject == SearchSubject.ANNOT) {
					var hits = AnnotationSearch(query, ref resultsCount, null, status, maxHits);
					if (hits != null) {
						report.Hits = hits.Select(m => m.ToAnnotSearchHit()).ToList();
					}
				}
				else if (query.Subject == SearchSubject.MARKER) {
					var hits = MarkerSearch(query, ref resultsCount, null, status, maxHits);
					if (hits != null) {
						report.Hits = hits.Select(m => m.ToMarkerSearchHit()).ToList();
					}
				}
				else if (query.Subject == SearchSubject.QTL) {
					var hits = QtlSearch(query, ref resultsCount, null, status, maxHits);
					if (hits != null) {
						report.Hits = hits.Select(m => m.ToQtlSearchHit()).ToList();
					}
				}
				else if (query.Subject == SearchSubject.MAPSET) {
					var hits = MapSetSearch(query, ref resultsCount, null, status, maxHits);
					if (hits != null) {
						report.Hits = hits.Select(m => m.ToMapSetSearchHit()).ToList();
					}
				}
				else if (query.Subject == SearchSubject.MAP) {
					var hits = MapSearch(query, ref resultsCount, null, status, maxHits);
					if (hits != null) {
						report.Hits = hits.Select(m => m.ToMapSearchHit()).ToList();
					}
				}
				else if (query.Subject == SearchSubject.TRACK) {
					var hits = TrackSearch(query, ref resultsCount, null, status, maxHits);
					if (hits != null) {
						report.Hits = hits.Select(m => m.ToTrackSearchHit()).ToList();
					}
				}
				else {
					// An unsupported subject throws NoResultException. The catch below logs it as
					// a warning and rethrows it, so the caller gets the exception, not an error
					// result.
					report.Message = "Solr does not support search by " + query.Subject.ToString();
					report.Success = false;
					throw new NoResultException(report);
				}
				report.SearchTimeMillisec = execStatus.ElapsedMilliseconds;
				report.TotalHits = resultsCount;
				// Success depends only on whether the typed search returned a list. Failed
				// validation, or a non-marker query for MARKER or QTL, gives null and therefore
				// false.
				report.Success = report.Hits != null;
			}
			catch (NoResultException nr) {
				Logger ?.Warn("Solr search returned no results: ", nr);
				throw;
			}
			catch (Exception ex) {
				// Every other exception, including UnsupportedArgumentException from the typed
				// searches, is logged and turned into a failed SearchResult with ErrorDetails. It
				// is not rethrown.
				Logger ?.Error("Solr search error: ", ex);
				return new SearchResult {
					Success = false,
					ErrorDetails = new ErrorDetails(ex),
					Query = query,
					SearchTimeMillisec = execStatus.ElapsedMilliseconds,
					Message = "Search error.",
				};
			}

			// When stopOnNoResults is true, a successful search with zero hits raises
			// NoResultException rather than returning.
			if (stopOnNoResults && report.Success) {
				if ((report.Hits?.Count ?? 0) == 0) {
					Logger ?.Warn("Solr search returned no results; proceeding");
					throw new NoResultException(report);
				}
			}
			// A failed or unvalidated search is returned here even when stopOnNoResults is set,
			// because that check only applies to successful searches.
			return report;
        }

		/// <summary>
		/// Searches for annotation matching given search criteria
		/// </summary>
		/// <param name="query">search criteria</param>
		/// <param name="totalHits">the total number of hits in the server</param>
		/// <param name="coreName">SOLR search index name to query. If null, taken from the query object and, if still null, from configuration</param>
		/// <param name="status"></param>
		/// <param name="maxHits">the maximum number of search hits to return</param>
		/// <returns>A list of matching annotation items</returns>
		public List<SolrAnnotSearchHit> AnnotationSearch(SearchQuery query, ref int totalHits,
			String coreName = null, ICancellableTask status = null,
			int maxHits = MAX_SEARCH_HITS)
		{
			// Queries rejected by SearchUtils.Validate give null, not an empty list.
			if (!SearchUtils.Validate(query)) return null;

			var hitsList = new List<SolrAnnotSearchHit>();
			// Fields requested when annotations are fetched by unique id in the name, function and
			// qualifier branch.
			var return_fields = new [] {
				BaseSolrItem.FIELD_NAME_ITEM_TYPE,
				BaseSolrItem.FIELD_NAME_ITEM_ID,
				BaseSolrItem.FIELD_NAME_NAMES,
				BaseSolrItem.FIELD_NAME_MAP_NAME,
				AnnotSolrItem.FIELD_NAME_METHOD,
				AnnotSolrItem.FIELD_NAME_START,
				AnnotSolrItem.FIELD_NAME_END,
				BaseSolrItem.FIELD_NAME_MAP_ID,
				BaseSolrItem.FIELD_NAME_MAPSET_ID,
				BaseSolrItem.FIELD_NAME_MAPSET_NAME,
				BaseSolrItem.FIELD_NAME_TRACK_ID,
			};

			totalHits = 0;
			int coreTotalHits = 0;

			if (query.Topic == SearchTopic.QUALIFIER) {
				// when searching for exact matches, qualifiers are used as filters, so ID search is also required
				query.IdThenKeywords = true;
			}
			// ID topic: annotations are fetched first, then their qualifiers in a second request,
			// so that each hit can show its name qualifier.
			if (query.Topic == SearchTopic.ID)
			{
				query.IsValid = true;
				hitsList = new List<SolrAnnotSearchHit>();
				var searchResult = SearchDocuments(query, ref coreTotalHits, coreName, maxHits, false);
				if (searchResult == null)
				{
					throw new UnsupportedArgumentException("Annotation index search error");
				}

				totalHits += coreTotalHits;

				var qualsLookup = new Dictionary<string, KeyValuePair<string, string>>();
				if (searchResult.Any()) {
					int qualsTotalHits = 0;
					// For example, unique ids u1 and u2 give a query on the parent id field of the
					// form (u1 OR u2).
					var qualsQuery = QualifierSolrItem.FIELD_NAME_QUAL_PARENT_ID + ":(" + String.Join(" OR ", searchResult.Select(a => a.UniqueId)) + ")";
					var qualsSearchResult = SearchDocuments(qualsQuery, ref qualsTotalHits, coreName, maxHits);
					foreach (var item in qualsSearchResult) {
						var qual = item as QualifierSolrItem;
						if (qual != null) {
							// Only qualifiers flagged as names are used, with their first value.
							// If a parent has several, the last one read wins.
							if (qual.IsName.HasValue) {
								if (qual.IsName.Value) {
									if (qual.QualifierValues != null && qual.QualifierValues.Count > 0) {
										var value = qual.QualifierValues.First();
										qualsLookup[qual.ParentUniqueId] = new KeyValuePair<string, string>(qual.QualifierName, value);
									}
								}
							}
						}
					}
				}
				foreach (var item in searchResult) {
					var annotationItem = item as AnnotSolrItem;
					if (annotationItem != null) {
						var annotationHit = AnnotationSearchHitFromIndexItem(annotationItem);
						// Annotations without a name qualifier get empty strings, so the hit never
						// carries null qualifier text.
						if (qualsLookup.ContainsKey(item.UniqueId)) {
							annotationHit.QualifierName = qualsLookup[item.UniqueId].Key;
							annotationHit.QualifierValue = qualsLookup[item.UniqueId].Value;
						} else {
							annotationHit.QualifierName = "";
							annotationHit.QualifierValue = "";
						}
						hitsList.Add(annotationHit);
					}
				}
			}
			else if (query.Topic == SearchTopic.KEYWORD)
			{
				// Keyword topic: a single request. The qualifier name and value stay empty, as set
				// by AnnotationSearchHitFromIndexItem.
				query.IsValid = true;
				var searchResult = SearchDocuments(query, ref coreTotalHits, coreName, maxHits, false);
				if (searchResult == null)
				{
					throw new UnsupportedArgumentException("Annotation index search error");
				}

				totalHits += coreTotalHits;

				hitsList = new List<SolrAnnotSearchHit>();
				foreach (var item in searchResult) {
					var annotationItem = item as AnnotSolrItem;
					if (annotationItem != null) {
						var annotationHit = AnnotationSearchHitFromIndexItem(annotationItem);	
						hitsList.Add(annotationHit);
					}
				}
			}
			else if (query.Topic == SearchTopic.NAME || query.Topic == SearchTopic.FUNCTION || query.Topic == SearchTopic.QUALIFIER)
			{
				// The first request runs in qualifier mode and asks only for the fields needed to
				// find each qualifier's parent and show its value.
				var resultfields = new [] {
					BaseSolrItem.FIELD_NAME_ITEM_TYPE,
					QualifierSolrItem.FIELD_NAME_QUAL_PARENT_ID,
					QualifierSolrItem.FIELD_NAME_QUAL_NAME,
					QualifierSolrItem.FIELD_NAME_QUAL_VALUE,
					BaseSolrItem.FIELD_NAME_ITEM_ID,
                };

                var searchResult = SearchDocuments(query, ref coreTotalHits, coreName, maxHits, true, resultfields);
                totalHits += coreTotalHits;
                // Parent ids are collected from qualifier documents, and the unique ids of any
                // annotation documents are collected too. The set removes repeats, so each parent
                // is fetched once.
                var idSet = new HashSet<string>();
                     
                foreach (var result in searchResult) {
				    var markerItem = result as QualifierSolrItem;
				    if(markerItem != null) {
                        idSet.Add(markerItem.ParentUniqueId);
                    }
				    var qtlItem = result as AnnotSolrItem;
				    if(qtlItem != null) {
                        idSet.Add(qtlItem.UniqueId);
                    }

                }
				
                if (idSet.Count > 0) {
                    // This second request overwrites coreTotalHits without adding it to totalHits.
                    // totalHits therefore counts only the first request's hits.
                    var searchResultByQualifierIds = SearchDocumentsByUniqueId(idSet, SolrItemType.ANNOTATION, ref coreTotalHits, coreName, maxHits, return_fields);
                    var itemMap = new Dictionary<string, AnnotSolrItem>();
                    foreach (var item in searchResultByQualifierIds)
                    {
                        var a = item as AnnotSolrItem;
                        if (a != null)
                        {
                            itemMap[a.UniqueId] = a;
                        }
                    }
                    // Results are walked in the order of the first request, producing one hit per
                    // matching qualifier. An annotation matched by two qualifiers appears twice.
                    // Qualifiers without values, or whose parent was not fetched, are skipped.
                    foreach (var result in searchResult) {
                        AnnotSolrItem a;
                        var q = result as QualifierSolrItem;
                        if (q != null) {
                            if (!itemMap.TryGetValue(q.ParentUniqueId, out a) || q.QualifierValues == null ||  q.QualifierValues.Count == 0) continue;
                        } else {
                            var t = result as AnnotSolrItem;
                            if (t == null || !itemMap.TryGetValue(t.UniqueId, out a)) continue;
                        }
                        var hit = AnnotationSearchHitFromIndexItem(a);
                        if (q != null) {
                            hit.QualifierName = q.QualifierName;
                            var s = q.QualifierValues.First();
                            // Long values are cut to 100 characters plus "...". For example, a
                            // 150-character value becomes 103 characters.
                            if (s.Length > 100) s = s.Substring(0, 100) + "...";
                            hit.QualifierValue = s;
                        }
                        
                        hitsList.Add(hit);
                    }         
                }
			}
            
			// Topics other than ID, KEYWORD, NAME, FUNCTION and QUALIFIER fall through every
			// branch and return an empty list.
			return hitsList;
		}

		/// <summary>
		/// Searches for markers matching given search criteria
		/// </summary>
		/// <param name="query">search criteria</param>
		/// <param name="totalHits">the total number of hits in the server</param>
		/// <param name="coreName">SOLR search index name to query. If null, taken from the query object and, if still null, from configuration</param>
		/// <param name="status"></param>
		/// <param name="maxHits">the maximum number of search hits to return</param>
		/// <returns></returns>
		public List<SolrMarkerSearchHit> MarkerSearch(SearchQuery query, ref int totalHits, String coreName = null,
			ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS)
		{
			// Marker search through the shared marker and QTL routine, filling hits with
			// PopulateMarkerSearchHit.
			return MarkerQtlSearch<SolrMarkerSearchHit, MarkerSolrItem>(query, ref totalHits, status, coreName, SolrItemType.MARKER, PopulateMarkerSearchHit, maxHits);
		}

		/// <summary>
		/// Searches for QTLs matching given search criteria
		/// </summary>
		/// <param name="query">search criteria</param>
		/// <param name="totalHits">the total number of hits in the server</param>
		/// <param name="coreName">SOLR search index name to query. If null, taken from the query object and, if still null, from configuration</param>
		/// <param name="status"></param>
		/// <param name="maxHits">the maximum number of search hits to return</param>
		/// <returns></returns>
		public List<SolrQtlSearchHit> QtlSearch(SearchQuery query, ref int totalHits, String coreName = null,
			ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS)
		{
			// The same routine as MarkerSearch, with QTL documents and a hit filler that adds the
			// trait, study and description.
			return MarkerQtlSearch<SolrQtlSearchHit, QtlSolrItem>(query, ref totalHits, status, coreName, SolrItemType.QTL, PopulateQtlSearchHit, maxHits);
		}

		/// <summary>
		/// Makes a direct item search first. When SearchQualifiers is set, it also makes a
		/// qualifier-mode search. Parents found only through qualifiers are then fetched by unique
		/// id, within the hits still allowed under maxHits.
		/// </summary>
		private List<TSearchHit> MarkerQtlSearch<TSearchHit, TSolrItem>(SearchQuery query, ref int totalHits, ICancellableTask status, String coreName, SolrItemType itemType,
																		Action<TSearchHit, TSolrItem> PopulateSearchHit, int maxHits)
			where TSearchHit : SolrMarkerSearchHit, new()
			where TSolrItem : MarkerSolrItem
		{
			var markerQuery = query as MarkerSearchQuery;
			// Only MarkerSearchQuery instances are handled. Any other query gives null, which
			// ExecuteSearch reports as an unsuccessful result.
			if (markerQuery == null) return null;

			if (!SearchUtils.Validate(markerQuery)) return null;

			var hitsList = new List<TSearchHit>();
			markerQuery.IsValid = true;

			totalHits = 0;
			int coreTotalHits = 0;

			var searchResult = SearchDocuments(markerQuery, ref coreTotalHits, coreName, maxHits, false);
			totalHits += coreTotalHits;
			if (searchResult == null) {
				throw new UnsupportedArgumentException(itemType + " index search error");
			}
			var idSet = new HashSet<string>();
			foreach (var result in searchResult) {
				var markerItem = result as TSolrItem;
				if (markerItem == null) continue;
				var markerHit = new TSearchHit();
				PopulateSearchHit(markerHit, markerItem);
				hitsList.Add(markerHit);
				// Unique ids of the direct hits are kept so that the qualifier pass does not add
				// the same item again.
				idSet.Add(markerItem.UniqueId);
			}

			if (markerQuery.SearchQualifiers) {
				// The remaining budget. For example, maxHits 10000 with 9990 direct hits leaves
				// 10. Any count at or above maxHits leaves 0.
				var avail = Math.Max(maxHits - hitsList.Count, 0);
				var qualSearchResult = SearchDocuments(markerQuery, ref coreTotalHits, coreName, avail, true);
				// The qualifier hit count is added to totalHits. The count from the by-id fetch
				// below overwrites coreTotalHits and is not added.
				totalHits += coreTotalHits;
				if (qualSearchResult != null) {
					var idSet2 = new HashSet<string>();
					foreach (var item in qualSearchResult) {
						var qual = item as QualifierSolrItem;
						if (qual == null || qual.ParentUniqueId == null) continue;
						// Parents already returned directly are excluded. The HashSet also
						// collapses several qualifiers that share one parent.
						if (!idSet.Contains(qual.ParentUniqueId)) {
							idSet2.Add(qual.ParentUniqueId);
						}
					}
					searchResult = SearchDocumentsByUniqueId(idSet2, itemType, ref coreTotalHits, coreName, avail);
					if (searchResult != null)
					{
						foreach (var result in searchResult) {
							var markerItem = result as TSolrItem;
							if (markerItem == null) continue;
							var markerHit = new TSearchHit();
							PopulateSearchHit(markerHit, markerItem);
							hitsList.Add(markerHit);
						}
					}
				}
			}

			return hitsList;
		}

		/// <summary>
		/// Searches for map sets matching given search criteria
		/// </summary>
		/// <param name="query">search criteria</param>
		/// <param name="totalHits">the total number of hits in the server</param>
		/// <param name="coreName">SOLR search index name to query. If null, taken from the query object and, if still null, from configuration</param>
		/// <param name="status"></param>
		/// <param name="maxHits">the maximum number of search hits to return</param>
		/// <returns></returns>
		public List<SolrMapSetSearchHit> MapSetSearch(SearchQuery query, ref int totalHits, String coreName = null,
			ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS)
		{

			// The same pattern as MapSearch and TrackSearch: validate, run one item search, throw
			// on a null result, then convert the map set documents.
			if (!SearchUtils.Validate(query)) return null;
			totalHits = 0;
			int coreTotalHits = 0;

			var searchResult = SearchDocuments(query, ref coreTotalHits, coreName, maxHits, false);
			if (searchResult == null)
			{
				throw new UnsupportedArgumentException("MapSet index search error");
			}

			totalHits += coreTotalHits;

			var mapSetItemsList = new List<SolrMapSetSearchHit>();
			foreach (var item in searchResult) {
				var mapSetItem = item as MapSetSolrItem;
				if (mapSetItem != null) {
					var mapSetItemHit = MapSetSearchHitFromIndexItem(mapSetItem);
					mapSetItemsList.Add(mapSetItemHit);
				}
			}

			return mapSetItemsList;
		}

		/// <summary>
		/// Searches for maps matching given search criteria
		/// </summary>
		/// <param name="query">search criteria</param>
		/// <param name="totalHits">the total number of hits in the server</param>
		/// <param name="coreName">SOLR search index name to query. If null, taken from the query object and, if still null, from configuration</param>
		/// <param name="status"></param>
		/// <param name="maxHits">the maximum number of search hits to return</param>
		/// <returns></returns>
		public List<SolrMapSearchHit> MapSearch(SearchQuery query, ref int totalHits, String coreName = null,
			ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS)
		{

			if (!SearchUtils.Validate(query)) return null;
			totalHits = 0;
			int coreTotalHits = 0;

			// Map documents are selected by the MAP subject's item type clause built in
			// SearchQueryToSolrQuery.
			var searchResult = SearchDocuments(query, ref coreTotalHits, coreName, maxHits, false);
			if (searchResult == null)
			{
				throw new UnsupportedArgumentException("Map index search error");
			}

			totalHits += coreTotalHits;

			var mapItemsList = new List<SolrMapSearchHit>();
			foreach (var item in searchResult) {
				var mapItem = item as MapSolrItem;
				if (mapItem != null) {
					var mapItemHit = MapSearchHitFromIndexItem(mapItem);
					mapItemsList.Add(mapItemHit);
				}
			}

			return mapItemsList;
		}

		/// <summary>
		/// Searches for tracks matching given search criteria
		/// </summary>
		/// <param name="query">search criteria</param>
		/// <param name="totalHits">the total number of hits in the server</param>
		/// <param name="coreName">SOLR search index name to query. If null, taken from the query object and, if still null, from configuration</param>
		/// <param name="status"></param>
		/// <param name="maxHits">the maximum number of search hits to return</param>
		/// <returns></returns>
		public List<SolrTrackSearchHit> TrackSearch(SearchQuery query, ref int totalHits, String coreName = null,
			ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS)
		{
			if (!SearchUtils.Validate(query)) return null;
			totalHits = 0;
			int coreTotalHits = 0;

			// Track documents are selected by the TRACK item type clause, and any track type
			// filter applies.
			var searchResult = SearchDocuments(query, ref coreTotalHits, coreName, maxHits, false);
			if (searchResult == null)
			{
				throw new UnsupportedArgumentException("Map index search error");
			}

			totalHits += coreTotalHits;

			var mapItemsList = new List<SolrTrackSearchHit>();
			foreach (var item in searchResult) {
				var mapItem = item as TrackSolrItem;
				if (mapItem != null) {
					var mapItemHit = TrackSearchHitFromIndexItem(mapItem);
					mapItemsList.Add(mapItemHit);
				}
			}

			return mapItemsList;
		}

		/// <summary>
		/// Start and End are always shifted down by one, whatever the unit, unlike ToZeroBased.
		/// MapLength is taken from the unshifted values, counting both ends: start 100 and end 199
		/// give 100. Abs allows reversed coordinates. If the initializer throws, null is returned.
		/// </summary>
		private SolrAnnotSearchHit AnnotationSearchHitFromIndexItem(AnnotSolrItem annotationItem)
		{
			SolrAnnotSearchHit a = null;
			try
			{
				a = new SolrAnnotSearchHit
				{
					Id = annotationItem.ItemId,
					Name = annotationItem.Names?.FirstOrDefault(),
					ChromosomeName = annotationItem.MapName,
					Method = annotationItem.Method,
					Start = (annotationItem.Start == null) ? null :(annotationItem.Start.Value - 1),
					End = (annotationItem.End == null) ? null :(annotationItem.End.Value - 1),
					MapId = annotationItem.MapId,
					MapSetId = annotationItem.MapSetId,
					MapName = annotationItem.MapName,
					MapSetName = annotationItem.MapSetName,
					TrackId = annotationItem.TrackId,
					QualifierName = "",
                    QualifierValue = "",
				};
				if (annotationItem.End != null && annotationItem.Start != null) {
					// Computed only when both ends are present. Otherwise MapLength keeps its
					// default.
					a.MapLength = Math.Abs(annotationItem.End.Value - annotationItem.Start.Value) + 1;
				}
			}
			catch(Exception) {
			}
			return a;
		}

		/// <summary>
		/// Fills an existing hit so that the QTL filler can reuse it for the shared fields.
		/// </summary>
		private static void PopulateMarkerSearchHit(SolrMarkerSearchHit hit, MarkerSolrItem markerItem)
		{
			hit.Id = markerItem.ItemId;
			hit.MappingId = markerItem.MappingId;
			hit.Name = markerItem.Names?.First();
			hit.Type = markerItem.MarkerType;

			var distanceUnit = markerItem.DistanceUnit;
			var start = markerItem.Start;
			var end = markerItem.End;
			hit.OrganismName = markerItem.OrganismName;
			hit.MapSetName = markerItem.MapSetName;
			hit.MapName = markerItem.MapName;
			hit.MapId = markerItem.MapId;
			hit.MapSetId = markerItem.MapSetId;
			hit.Score = markerItem.Score;
			hit.TrackId = markerItem.TrackId;
			hit.TrackName = markerItem.TrackName;
			hit.TrackType = markerItem.TrackType;
			hit.MappingId = markerItem.MappingId;
			// Start and End use ToZeroBased, so only base-pair coordinates are shifted. Position
			// is built from the original start and end.
			hit.Start = ToZeroBased(start, distanceUnit);
			if (start != null) hit.Position = NorveRel.CommonModels.ModelUtils.GetLocationText(start.Value, end, distanceUnit);
			hit.End = ToZeroBased(end, distanceUnit);
			hit.DistanceUnit = distanceUnit;
		}

		private static void PopulateQtlSearchHit(SolrQtlSearchHit hit, QtlSolrItem qtlItem)
		{
			// Fills the shared marker fields first, then the QTL-specific ones.
			PopulateMarkerSearchHit(hit, qtlItem);

			var desc = qtlItem.Description;
			// Descriptions of 60 characters or more are cut to 60 plus "...". A description of
			// exactly 60 characters therefore becomes 63.
			if (desc != null && desc.Length >= 60) desc = desc.Substring(0, 60) + "...";

			hit.TraitName = qtlItem.TraitName;
			hit.StudyName = qtlItem.StudyName;
			hit.Description = desc;
		}

		/// <summary>
		/// Any exception while mapping is swallowed and gives null. The caller still adds that null
		/// to its list.
		/// </summary>
		private SolrMapSetSearchHit MapSetSearchHitFromIndexItem(MapSetSolrItem mapSetItem)
		{
			SolrMapSetSearchHit r = null;
			try
			{
				r = new SolrMapSetSearchHit() {
					OrganismName = mapSetItem.OrganismName,
					Id = mapSetItem.MapSetId,
					Name = mapSetItem.MapSetName,
					MapSetId = mapSetItem.MapSetId,
					MapSetName = mapSetItem.MapSetName,
					MapSetAccession = mapSetItem.MapSetAccession,
					MapsCount = (int)mapSetItem.MapsCount,
				};
				// Physical map sets are measured in bp and genetic ones in cM. Other map types
				// leave DistanceUnit unset.
				if (mapSetItem.MapType == NorveRel.CommonModels.Maps.MapType.Physical) r.DistanceUnit = "bp";
				else if (mapSetItem.MapType == NorveRel.CommonModels.Maps.MapType.Genetic) r.DistanceUnit = "cM";
			}
			catch(Exception) {
			}
			return r;
		}

		/// <summary>
		/// MapLength is cast to decimal. As with the other converters, a failure gives a null hit.
		/// </summary>
		private SolrMapSearchHit MapSearchHitFromIndexItem(MapSolrItem mapItem)
		{
			SolrMapSearchHit r = null;
			try
			{
				r = new SolrMapSearchHit() {
					OrganismName = mapItem.OrganismName,
					Id = mapItem.MapId,
					Name = mapItem.MapName,
					ChromosomeName = mapItem.MapName,
					MapId = mapItem.MapId,
					MapType = mapItem.MapType,
					MapSetId = mapItem.MapSetId,
					MapName = mapItem.MapName,
					MapSetName = mapItem.MapSetName,
					TrackId = mapItem.TrackId,
					MapLength = (decimal)mapItem.MapLength
				};
				// Sets the unit the same way as for map sets. Other map types leave it unset.
				if (mapItem.MapType == NorveRel.CommonModels.Maps.MapType.Physical) r.DistanceUnit = "bp";
				else if (mapItem.MapType == NorveRel.CommonModels.Maps.MapType.Genetic) r.DistanceUnit = "cM";
			}
			catch(Exception) {
			}
			return r;
		}


		/// <summary>
		/// Id and Name come from the map fields. The track's own identity is carried only in
		/// TrackId, TrackName and TrackType.
		/// </summary>
		private SolrTrackSearchHit TrackSearchHitFromIndexItem(TrackSolrItem mapItem)
		{
			SolrTrackSearchHit r = null;
			try
			{
				r = new SolrTrackSearchHit() {
					OrganismName = mapItem.OrganismName,
					Id = mapItem.MapId,
					Name = mapItem.MapName,
					ChromosomeName = mapItem.MapName,
					MapId = mapItem.MapId,
					MapType = mapItem.MapType,
					MapSetId = mapItem.MapSetId,
					MapName = mapItem.MapName,
					MapSetName = mapItem.MapSetName,
					TrackId = mapItem.TrackId,
					TrackName = mapItem.TrackName,
					TrackType =  mapItem.TrackType,
					MapLength = (decimal)mapItem.MapLength
				};
				if (mapItem.MapType == NorveRel.CommonModels.Maps.MapType.Physical) r.DistanceUnit = "bp";
				else if (mapItem.MapType == NorveRel.CommonModels.Maps.MapType.Genetic) r.DistanceUnit = "cM";
			}
			catch(Exception) {
			}
			return r;
		}

		#endregion

        #region Utils
        /// <summary>
        /// converted to zero-based coordinate
        /// </summary>
        /// <param name="coord"></param>
        /// <param name="distanceUnit"></param>
        /// <returns></returns>
        public static double? ToZeroBased(double? coord, string distanceUnit)
		{
			// A null coordinate stays null.
			if (coord == null) return null;
			// Only base-pair coordinates are one-based here, and the comparison is case-sensitive.
			// For example, 1 in bp becomes 0, while 12.5 in cM stays 12.5.
			if ("bp".Equals(distanceUnit)) {
				return coord - 1;	
			}
			return coord;
		}

		#endregion
	}
}
