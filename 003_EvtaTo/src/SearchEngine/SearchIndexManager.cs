using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Qualara.Common;
using Qualara.IO;
using NorveRel;
using NorveRel.Config;
using NorveRel.Search.SearchIndex;
using JetBrains.Annotations;

namespace EvtaTo.SearchEngine{
    /// <summary>
    /// Manages connections to searchable Indices.
    /// </summary>
    public class SearchIndexManager : ISearchIndexManager{

        /// <summary>
        /// Dictionary of indices the manager provides or manages.
        /// </summary>
        readonly Dictionary<SearchIndexType, SearchIndex> searchIndexDict;

        /// <summary>
        /// Remembers the last configuration of the index.
        /// </summary>
        SearchResourceConfig config;

        readonly string indexPathOverride;
        /// <summary>
        /// True if contacted DataResourceFactory at least once.
        /// </summary>
        bool _initialized;
        /// <summary>
        /// Cached value of the search index existence.
        /// </summary>
        bool _enabled;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="indexDataPath">Directory for Lucene index/search files, or null for the automatic temp dir.</param>
        public SearchIndexManager(string indexDataPath = null){
            searchIndexDict = new Dictionary<SearchIndexType, SearchIndex>();
            indexPathOverride = indexDataPath;
            _enabled = false;
            _initialized = false;
        }

        /// <inheritdoc/>
        public bool Enabled{
            get{
                // If we've never poked the cached status, then grab it now.
                if (!_initialized || !_enabled){
                    lock (this){
                        // Got to check this again just in case we was waiting for the lock and first time is solved
                        if (!_initialized || !_enabled) {
                            return DoRefreshEnabled(force: true);
                        }
                    }
                }
                return this._enabled;
            }
        }

        /// <inheritdoc/>
        public Qualara.IO.IErrorLogger Logger { get; set; }

        /// <summary>
        /// DataResourceFactory to use when looking up the search index status.
        /// </summary>
        public ConnectionGroupManager ConnectionGroupManager { get; set; }
        
        /// <returns>
        /// True if index is enabled(set in configuration)
        /// </returns>
        public bool RefreshEnabled(){
            lock (this){
                return DoRefreshEnabled(force: true);
            }
        }

        /// <summary>
        /// Get or refresh the cached status of the search resource, also refreshing
        /// the number of documents in each index.
        ///
        /// Assumes that there's a synchronization lock.
        /// </summary>
        /// <returns>Cached (or updated) status of search index enabledness</returns>
        bool DoRefreshEnabled(bool force){
            try {
                var oldPath = config?.IndexDirectory;

                // Update cached config, takes precedence over local settings
                if (ConnectionGroupManager != null) {
                    // Calling this replaces the previous config each time. A null result disables
                    // the search and lets the local file settings step in below.
                    config = ConnectionGroupManager.Get<SearchResourceConfig>(true);
                    _enabled = config != null;
                }

                // Get local config if no external
                if (config == null) {
                    var localIndexerConfig = new SearchIndexConfig(this.Logger);
                    _enabled = localIndexerConfig.Enabled;
                    config = new SearchResourceConfig {
                        Name = "SearchAppConfig",
                        IndexDirectory = localIndexerConfig.DataDirectory,
 
                        UpdateMode = localIndexerConfig.UpdateMode
                    };
                }

                // Override
                if (!string.IsNullOrEmpty(indexPathOverride)) {
                    // The constructor path overrides both the remote and the local directory.
                    config.IndexDirectory = indexPathOverride;
                }

                // If the provider for the search index resources changed.
                if (!Equals(oldPath, config.IndexDirectory)) {
                    // Cached indexes point at the old root, so they are dropped and rebuilt under
                    // the new directory.
                    searchIndexDict.Clear();
                    force = true;
                }

                // This only refreshes the per-index counts. The return value does not depend on
                // whether any documents were found.
                if (force && _enabled && Directory.Exists(config.IndexDirectory)) {
                    // Update each of the indices there are.
                    int totalItems = 0;
                    foreach (SearchIndexType type in Enum.GetValues(typeof(SearchIndexType))) {
                        var searchindex = (SearchIndex)GetOrCreateSearchIndex(type);

                        // Refresh the number of items.
                        searchindex.RefreshNumberOfDocuments();
                        totalItems += searchindex.NumberOfDocuments;

                        // If we found any items, no sense to look for more. Search Engine is available
                        if (totalItems > 0) {
                            // The scan stops at the first type that has documents, so the counts
                            // after it stay stale until they are next read.
                            break;
                        }
                    }
                }
                return _enabled;
            } finally {
                // This is set even if the refresh throws, so later calls do not retry just because
                // the object is uninitialized.
                _initialized = true;
            }
        }

        /// <summary>
        /// This method gets or creates SearchIndex item
        /// </summary>
        [CanBeNull]
        public ISearchIndex GetSearchIndex(SearchIndexType type){
            lock (this) {
                // Always update the object when we are getting ConnectionGroupManager 
                if (ConnectionGroupManager != null || !_initialized) {
                    if (!DoRefreshEnabled(force: false)) {
                        return null;
                    }
                }

                // If we have nothing from ConnectionGroupManager when it is defined and 
                if (config == null || !_enabled) {
                    return null;
                }
                return GetOrCreateSearchIndex(type);
            }
        }

        ISearchIndex GetOrCreateSearchIndex(SearchIndexType type){
            SearchIndex index;
            if (
                !searchIndexDict.TryGetValue(type, out index)
                ){
                // Callers hold the lock and config is non-null at this point. The path is fixed
                // when the index is created, and a root change is handled by the Clear in
                // DoRefreshEnabled.
                index = new SearchIndex(this.config.IndexDirectory, type);
                this.searchIndexDict.Add(type, index);
            }
            return index;
        }

        public bool IsAvailable{
            get { return Enabled; }
        }

        public bool Reconnect(){
            return RefreshEnabled();
        }

        /// <summary>
        /// This method is normally used on the server side to provide information to the client side about
        /// the health of the search index going on the server.
        /// 
        /// WARNING: the result of this method can only be correctly interpreted if the provider of the search index
        /// and the provider of FileResource are exactly the same. Otherwise the returned message can be misinterpreted by the client.
        /// </summary>
        /// <param name="config"></param>
        /// <returns>
        /// Dictionary providing messages and URLs to services
        /// </returns>
        [UsedImplicitly]
        public static ResourcePollResult Poll(SearchResourceConfig config){
            try{
                // Track how long it takes
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                // Keep part of data to hold here, otherwise if the second thread updates the configuration
                // and the first one can fail in any moment
                if (!Directory.Exists(config.IndexDirectory)){
                    return new ResourcePollResult(ResourcePollResult.Status.Offline);
                }

                // Compute all items available in search..
                int totalItems = 0;
                var rootPath = config.IndexDirectory;
                foreach (SearchIndexType type in Enum.GetValues(typeof(SearchIndexType))){
                    var dir = SearchIndexConfig.GetPathToIndexTypeData(rootPath, type);
                    totalItems += LuceneIndex.GetDocumentsCount(dir);

                    // If we found some items, no sense to look for more. Search Engine is available.
                    if (totalItems > 0){
                        // Stopping at the first non-empty index type keeps the poll short. Offline
                        // means the directory exists but every index is empty.
                        break;
                    }
                }
               
                // Message string doesn't include version
                stopwatch.Stop();
                return (totalItems == 0)? 
                        new ResourcePollResult(ResourcePollResult.Status.Offline, 
                                               latencyMillis: Math.Max(1, stopwatch.ElapsedMilliseconds)) 
                        : new ResourcePollResult(ResourcePollResult.Status.Online, 
                                                 latencyMillis: Math.Max(1, stopwatch.ElapsedMilliseconds));
            } catch (Exception e){
                return new ResourcePollResult(ResourcePollResult.Status.Error, e);
            }
        }
    }
}
