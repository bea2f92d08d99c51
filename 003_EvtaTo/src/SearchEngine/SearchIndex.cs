using System;
using System.Collections.Generic;
using System.Threading;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Search;
using NorveRel.Search.SearchIndex;
using JetBrains.Annotations;

namespace EvtaTo.SearchEngine{
    /// <summary>
    /// Represents a search index, which is used to store and 
    /// find information about mostly immutable objects.
    /// The index itself is allocated in a directory
    /// on a file system, which is accessed via Lucene search
    /// engine.
    /// </summary>
    public class SearchIndex : ISearchIndex{
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="path">Where the index data are stored</param>
        /// <param name="itemsType">Type of items the index works with.</param>
        public SearchIndex([NotNull] string path,SearchIndexType itemsType){
            // Every index type gets its own subdirectory under the root, for example
            // "search_index/" with Marker gives "search_index/Marker".
            DataPath = SearchIndexConfig.GetPathToIndexTypeData(path, itemsType);
            this.ItemsType = itemsType;
        }

        /// <summary>
        /// The path of data directory.
        /// </summary>
        public string  DataPath{
            get { return dataPath; }
            internal set { dataPath = value; }
        }
        
        /// <summary>
        /// Returns number of documents stored in the index.
        /// </summary>
        public int NumberOfDocuments{
            get{
                // -1 marks the count as not yet known. The first read loads it from disk and
                // caches it until something resets it to -1.
                if (numberOfDocumets < 0){
                    numberOfDocumets = LuceneIndex.GetDocumentsCount(DataPath);
                }
                return numberOfDocumets;
            }
        }

        /// <summary>
        /// Sets the number of documents to be retrieved again from the file.
        /// </summary>
        public void RefreshNumberOfDocuments(){
            numberOfDocumets = -1;
        }

        /// <summary>
        /// Add documents up to the index.
        /// </summary>
        /// <param name="items">Items to be added.</param>
        /// <param name="tokenSource">Optional token to cancel add operation</param>
        public int AddDocuments([NotNull] IEnumerable<BaseIndexItem> items, 
                                 [CanBeNull] CancellationTokenSource tokenSource = null){
            if (items == null){
                return 0;
            }
            var result = 0;
            lock (lockObject){
                // The count is cleared before the write, so the next read goes back to disk, even
                // if AddToIndex throws.
                this.numberOfDocumets = -1;
                // Full mode asks LuceneIndex to recreate the index, so only these items remain.
                // Append keeps the existing documents.
                result = LuceneIndex.AddToIndex(items, DataPath, UpdateMode == UpdateMode.OVERWRITE, tokenSource);
            }
            return result;
        }

        /// <summary>
        /// What is the type of update to be done.
        /// Full replaces all files from scratch, Append does not recreate the index and only adds new items.
        /// </summary>
        public UpdateMode UpdateMode{ get; set; }

        int updatedItems;
        /// <summary>
        /// Nothing in this class writes updatedItems, so this always returns 0.
        /// </summary>
        public int UpdatedItems	{
			get { return updatedItems; }
		}

        /// <summary>
        /// Remove all items from the index.
        /// </summary>
        public bool DeleteAll(){
            // Shares its lock with the add and delete methods, so a delete cannot interleave with
            // an add on the same index.
            lock (lockObject){
                this.numberOfDocumets = -1;
                return LuceneIndex.DeleteAll(this.DataPath);
            }
        }
      
        /// <summary>
        /// Delete mapsets from the index
        /// </summary>
        public bool DeleteMapSets(IList<string> mapSets){
            lock (lockObject){
                this.numberOfDocumets = -1;
                var res = LuceneIndex.DeleteMapSets(this.DataPath, mapSets);
                return res;
            }
        }
      
        /// <summary>
        /// Delete group key from the index
        /// </summary>
        public bool DeleteGroupKey(string groupKey){
            lock (lockObject){
                // The cached count is cleared because the delete changes how many documents the
                // index holds.
                this.numberOfDocumets = -1;
                var res = LuceneIndex.DeleteGroupKey(this.DataPath, groupKey);
                return res;
            }
        }
      
        /// <summary>
        /// Search all documents matching searchQuery criterion
        /// </summary>
        /// <param name="query">query represents a search query (documents filter)</param>
        /// <param name="totalHits">Number of total matching items</param>
        /// <param name="maxHits">Maximal nu,ber of products to return</param>
        /// <returns>Collection of stored objects matching the search criterion</returns>
        public IEnumerable<BaseIndexItem> SearchDocuments(SearchQuery query, 
                                                          ref int totalHits, int maxHits = 10000){
            // NumberOfDocuments returns -1 only when LuceneIndex.GetDocumentsCount returns -1, and
            // in that case the result is null rather than an empty list.
            if (this.NumberOfDocuments == -1){
                return null;
            }
            if (ItemsType == SearchIndexType.MARKER){
                return LuceneIndex.Search<MarkerIndexItem>(query, DataPath, ref totalHits, maxHits);
            }
            if (ItemsType == SearchIndexType.QTL_QUALIFIER){
                return LuceneIndex.Search<QualifierIndexItem>(query, DataPath,ref totalHits,maxHits);
            }
            if (ItemsType == SearchIndexType.QTL){
                return LuceneIndex.Search<QtlIndexItem>(query, DataPath, ref totalHits, maxHits);
            }
            // MarkerQualifier documents are read back as QualifierIndexItem, the same item type
            // used for Qualifier.
            if (ItemsType == SearchIndexType.MARKER_QUALIFIER){
                return LuceneIndex.Search<QualifierIndexItem>(query, DataPath, ref totalHits, maxHits);
            }
            if (ItemsType == SearchIndexType.ANNOTATION){
                return LuceneIndex.Search<AnnotIndexItem>(query, DataPath, ref totalHits, maxHits);
            }
            if (ItemsType == SearchIndexType.ANNOTATION_QUALIFIER){
                return LuceneIndex.Search<AnnotationQualifierIndexItem>(query, DataPath, ref totalHits, maxHits);
            }
            // An index type that has no branch above gives an empty list and leaves totalHits
            // unchanged.
            return new List<BaseIndexItem>();
        }
      
        /// <summary>
        /// Retrieve documents from the indext based on their Ids.
        /// </summary>
        /// <typeparam name="T">Data Type of the object stored in the index.</typeparam>
        /// <param name="IdList">Collection of Ids to retrieve</param>
        /// <returns>List of retrieved documents.</returns>
        public IEnumerable<T> GetDocumentsById<T>([NotNull] IEnumerable<NumId> IdList) 
            where T : BaseIndexItem, new(){
            // At most 10000 documents come back, however many ids are passed in.
            return LuceneIndex.GetByIds<T>(IdList, this.DataPath, 10000);
        }

        /// <summary>
        /// Type of object the index stores.
        /// </summary>
        SearchIndexType ItemsType;

        // path to the directory with the search index
        string  dataPath = "search_index";


        // protects index while it adds new items
        readonly object lockObject = new object();

        // keeps track of the number of items in the index
        int numberOfDocumets = -1;
    }
}
