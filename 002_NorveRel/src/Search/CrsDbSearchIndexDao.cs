/*
 * Answers marker, QTL and annotation searches from prebuilt search indexes supplied by
 * SearchIndexManager, turning index items into search hit objects. ExecuteSearch sends the query
 * to one of three private searches according to its Subject. The marker and QTL searches first
 * query their main index. When the total is below maxHits and the query asks for qualifiers, they
 * also query a qualifier index, gather the parent ids it returns, load those parents from the main
 * index and append them as extra hits. The annotation search picks the annotation index or the
 * annotation qualifier index by the query's Topic, and joins each matching qualifier back to its
 * parent annotation. Base-pair coordinates are shifted from one based to zero based on the way
 * out.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Db.Query;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Search.SearchIndex;
using NorveRel.QtlModels;

namespace NorveRel.Search
{
    public class CrsDbSearchIndexDao : ISearchDao, IDao
    {
        /// <summary>
        /// Default cap on returned items passed to every index search when the caller gives no
        /// maxHits.
        /// </summary>
        private const int MAX_SEARCH_HITS = 10000;

        /// <summary>
        /// Source of every index used here; it must be assigned before IsAvailable, any search or
        /// Reconnect is called, since each of them dereferences it.
        /// </summary>
        public ISearchIndexManager SearchIndexManager { get; set; }

        /// <summary>
        /// Mirrors the index manager's Enabled flag, so its value can change after Reconnect
        /// refreshes that flag.
        /// </summary>
        public bool IsAvailable
        {
            get { return SearchIndexManager.Enabled; }
        }

        public bool IsFast
        {
            get { return false; }
        }

        /// <summary>
        /// A query has a single Subject, so at most one of the three branches runs. Any other
        /// subject, for example MAP, leaves results null and throws MethodDisabledException. A
        /// query that fails validation does not throw; its branch returns a non-null result with
        /// Success false.
        /// </summary>
        public SearchResult ExecuteSearch(SearchQuery query,
            ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS, bool stopOnNoResults = true)
        {
            SearchResult results = null;
            if (query.Subject == SearchSubject.MARKER)
            {
                results = MarkerIndexSearch(query, status, maxHits);
            }

            if (query.Subject == SearchSubject.QTL)
            {
                results = QTLIndexSearch(query, status, maxHits);
            }

            if (query.Subject == SearchSubject.ANNOT)
            {
                results = AnnotationIndexSearch(query, status, maxHits);
            }

            if (results == null)
            {
                throw new MethodDisabledException("ExecuteSearch");
            }

            return results;
        }

        /// <summary>
        /// Null stays null. For the unit "bp" one is subtracted, so 1500 becomes 1499; every other
        /// unit, including a null unit, is returned unchanged. The comparison is case sensitive, so
        /// "BP" is not shifted.
        /// </summary>
        public static double? ToZeroBased(double? coord, string distanceUnit)
        {
            if (coord == null)
            {
                return null;
            }

            if ("bp".Equals(distanceUnit))
            {
                //bp is one based, we're using zero based
                return coord - 1d;
            }

            //cM and others are floating point and 0 based
            return coord;
        }

        /// <summary>
        /// Copies the organism, map, track, score and location fields shared by marker and QTL
        /// hits; the caller sets the identity fields (Id, DisplayName, Type) before calling.
        /// </summary>
        internal static void PopulateMarkerSearchHit(MarkerSearchHit hit, MarkerIndexItem indexMarker)
        {
            string distanceUnit = indexMarker.DistanceUnit;
            double? start = indexMarker.Start;
            double? end = indexMarker.End;

            hit.Organism = indexMarker.OrganismName;
            hit.MapSetName = indexMarker.MapSetName;
            hit.MapName = indexMarker.MapName;
            hit.MapId = indexMarker.MapId;
            hit.MapSetId = indexMarker.MapSetId;
            hit.Score = indexMarker.Score;
            hit.TrackId = indexMarker.TrackId;
            hit.TrackName = indexMarker.TrackName;
            hit.TrackType = indexMarker.TrackType;

            hit.MappingId = indexMarker.MappingId;

            // Start and the Position text are set only when a start exists, so such a hit keeps
            // its default Start and Position, while End is always converted, null included.
            if (start != null)
            {
                hit.Start = ToZeroBased(start, distanceUnit);
                hit.Position = ModelUtils.GetLocationText(start, end, distanceUnit);
            }

            hit.End = ToZeroBased(end, distanceUnit);
            hit.DistanceUnit = distanceUnit;
        }

        /// <summary>
        /// Start and End are reduced by one without looking at any distance unit, so an item
        /// spanning 100 to 199 yields 99 and 198. The fixed qualifier strings are replaced by the
        /// annotation search when the hit comes from a qualifier match.
        /// </summary>
        internal static AnnotSearchHit AnnotationSearchHitFromIndexItem(AnnotIndexItem annotationItem)
        {
            var hit = new AnnotSearchHit
            {
                Id = annotationItem.ItemId,
                DisplayName = annotationItem.Name,
                ChromosomeName = annotationItem.MapName,
                Start = annotationItem.Start.HasValue ? (double) (annotationItem.Start.Value - 1) : null,
                End = annotationItem.End.HasValue ? (double) (annotationItem.End.Value - 1) : null,
                MapId = annotationItem.MapId,
                MapSetId = annotationItem.MapSetId,
                MapName = annotationItem.MapName,
                MapSetName = annotationItem.MapSetName,
                TrackId = annotationItem.TrackId,
                Method = annotationItem.Method,
                QualifierName = "QualifierName", //hack to make QUALIFIER search query work
                QualifierValue = "QualifierValue" //hack to make QUALIFIER search query work
            };
            // Length uses the unshifted values and counts both ends: 100 to 199 gives 100. Abs
            // keeps a reversed range positive, and MapLength is left unset when either end is
            // missing.
            if (annotationItem.End != null && annotationItem.Start != null)
            {
                hit.MapLength = System.Math.Abs(annotationItem.End.Value - annotationItem.Start.Value) + 1;
            }
            return hit;
        }

        /// <summary>
        /// Returns a result with Success false when the query is not a MarkerSearchQuery or fails
        /// validation. An empty marker index, or a null result from the index search, throws
        /// UnsupportedArgumentException instead.
        /// </summary>
        private SearchResult MarkerIndexSearch(SearchQuery query, ICancellableTask status, int maxHits)
        {
            var results = new SearchResult { Query = query, Success = false };
            var markerSearchQuery = query as MarkerSearchQuery;
            if (markerSearchQuery == null)
            {
                return results;
            }

            if (!SearchUtils.Validate(markerSearchQuery))
            {
                return results;
            }

            ISearchIndex markerIndex = SearchIndexManager.GetSearchIndex(SearchIndexType.MARKER);
            if (markerIndex.NumberOfDocuments == 0)
            {
                throw new UnsupportedArgumentException("Marker index directory is empty");
            }

            // Validation has already passed at this point, so the query is flagged valid before it
            // is handed to the index.
            markerSearchQuery.IsValid = true;
            int totalHits = 0;
            // The index writes its match count into totalHits by reference, and that count becomes
            // results.TotalHits; the items themselves arrive as the returned sequence.
            IEnumerable<BaseIndexItem> searchResults = markerIndex.SearchDocuments(markerSearchQuery, ref totalHits, maxHits);
            if (searchResults == null)
            {
                throw new UnsupportedArgumentException("Marker index search error");
            }

            results.Success = true;
            results.TotalHits = totalHits;
            results.Hits = new SearchResultBindingList();

            foreach (var item in searchResults)
            {
                // An item of any other type ends the loop: hits added so far are kept and the
                // remaining items are dropped.
                var indexMarker = item as MarkerIndexItem;
                if (indexMarker == null)
                {
                    //assertion error
                    break;
                }

                var hit = new MarkerSearchHit
                {
                    Id = indexMarker.ItemId,
                    MappingId = indexMarker.MappingId,
                    DisplayName = indexMarker.DisplayName,
                    Type = indexMarker.MarkerType
                };

                PopulateMarkerSearchHit(hit, indexMarker);
                results.Hits.Add(hit);
            }

            // The qualifier pass runs only while the first pass reported fewer than maxHits and
            // SearchQualifiers is set. With maxHits 10000, a first-pass total of 9500 allows it
            // and 10000 does not.
            if (results.TotalHits < maxHits && markerSearchQuery.SearchQualifiers)
            {
                ISearchIndex markerQualIndex = SearchIndexManager.GetSearchIndex(SearchIndexType.MARKER_QUALIFIER);
                // The flag is cleared on the caller's query object before the qualifier search,
                // and it stays cleared for any later use of that same query.
                markerSearchQuery.IdThenKeywords = false;
                IEnumerable<BaseIndexItem> qualResults = markerQualIndex.SearchDocuments(markerSearchQuery,
                    ref totalHits, maxHits);
                if (qualResults == null)
                {
                    return results;
                }

                // totalHits now holds the qualifier index's count, which is added to the
                // first-pass total.
                results.TotalHits += totalHits;

                //when we query the qualifier index we get back additional items not currently in the results
                var subset = new HashSet<Qualara.Db.NumId>();
                // The set collapses several matching qualifiers of one marker into a single parent
                // id, so each parent is requested once.
                foreach (var item in qualResults)
                {
                    var qualItem = item as QualifierIndexItem;
                    if (qualItem == null)
                    {
                        //assertion error
                        break;
                    }

                    subset.Add(qualItem.ParentId);
                }

                // Parents are loaded from the main marker index by id. A null return leaves only
                // the first-pass hits, with TotalHits already including the qualifier count.
                searchResults = markerIndex.GetDocumentsById<MarkerIndexItem>(subset);
                if (searchResults != null)
                {
                    foreach (var item in searchResults)
                    {
                        var indexMarker = item as MarkerIndexItem;
                        if (indexMarker == null)
                        {
                            //assertion error
                            break;
                        }

                        var hit = new MarkerSearchHit
                        {
                            Id = indexMarker.ItemId,
                            MappingId = indexMarker.MappingId,
                            DisplayName = indexMarker.DisplayName,
                            Type = indexMarker.MarkerType
                        };

                        PopulateMarkerSearchHit(hit, indexMarker);
                        results.Hits.Add(hit);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Follows the same two-pass flow as MarkerIndexSearch, but uses the QTL and QTL qualifier
        /// indexes. It accepts the query only as a MarkerSearchQuery and builds QtlSearchHit
        /// objects carrying the trait, the study and a shortened description.
        /// </summary>
        private SearchResult QTLIndexSearch(SearchQuery query, ICancellableTask status, int maxHits)
        {
            var results = new SearchResult { Query = query, Success = false };
            MarkerSearchQuery qtlSearchQuery = query as MarkerSearchQuery;
            if (qtlSearchQuery == null)
            {
                return results;
            }

            if (!SearchUtils.Validate(qtlSearchQuery))
            {
                return results;
            }

            ISearchIndex qtlIndex = SearchIndexManager.GetSearchIndex(SearchIndexType.QTL);
            if (qtlIndex.NumberOfDocuments == 0)
            {
                throw new UnsupportedArgumentException("QTL index directory is empty");
            }

            qtlSearchQuery.IsValid = true;
            int totalHits = 0;
            IEnumerable<BaseIndexItem> searchResults = qtlIndex.SearchDocuments(qtlSearchQuery, ref totalHits, maxHits);
            if (searchResults == null)
            {
                throw new UnsupportedArgumentException("QTL index search error");
            }

            results.TotalHits = totalHits;
            results.Success = true;
            results.Hits = new List<QtlSearchHit>();

            foreach (var item in searchResults)
            {
                var indexMarker = item as QtlIndexItem;
                if (indexMarker == null)
                {
                    //assertion error
                    break;
                }

                var hit = new QtlSearchHit
                {
                    Id = indexMarker.ItemId,
                    MappingId = indexMarker.MappingId,
                    DisplayName = indexMarker.DisplayName,
                    Type = indexMarker.MarkerType,
                    TraitName = indexMarker.TraitName,
                    StudyName = indexMarker.StudyName
                };
                PopulateMarkerSearchHit(hit, indexMarker);

                var desc = indexMarker.Description;
                // A description of MAX_DESCRIPTION_LENGTH (60) characters or more is cut to 60
                // characters plus "...", so one of exactly 60 characters also gains the ellipsis.
                // Shorter and null descriptions pass through unchanged.
                if (desc != null && desc.Length >= QtlSearchDb.MAX_DESCRIPTION_LENGTH)
                {
                    desc = desc.Substring(0, QtlSearchDb.MAX_DESCRIPTION_LENGTH) + "...";
                }

                hit.Description = desc;
                results.Hits.Add(hit);
            }

            // The conditions match the marker qualifier pass: the total must be below maxHits and
            // SearchQualifiers must be set.
            if (results.TotalHits < maxHits && qtlSearchQuery.SearchQualifiers)
            {
                ISearchIndex qtlQualIndex = SearchIndexManager.GetSearchIndex(SearchIndexType.QTL_QUALIFIER);
                qtlSearchQuery.IdThenKeywords = false;
                IEnumerable<BaseIndexItem> qualResults = qtlQualIndex.SearchDocuments(qtlSearchQuery, ref totalHits,
                    maxHits);
                if (qualResults == null)
                {
                    return results;
                }

                results.TotalHits += totalHits;

                var subset = new HashSet<Qualara.Db.NumId>();
                foreach (var item in qualResults)
                {
                    var qualItem = item as QualifierIndexItem;
                    if (qualItem == null)
                    {
                        //assertion error
                        break;
                    }

                    subset.Add(qualItem.ParentId);
                }

                // Parent QTLs are loaded by id from the main QTL index. A null return leaves the
                // first-pass hits only.
                searchResults = qtlIndex.GetDocumentsById<QtlIndexItem>(subset);
                if (searchResults != null)
                {
                    foreach (var item in searchResults)
                    {
                        var qtlItem = item as QtlIndexItem;
                        if (qtlItem == null)
                        {
                            //assertion error
                            break;
                        }

                        var hit = new QtlSearchHit
                        {
                            Id = qtlItem.ItemId,
                            MappingId = qtlItem.MappingId,
                            DisplayName = qtlItem.DisplayName,
                            Type = qtlItem.MarkerType,
                            TraitName = qtlItem.TraitName,
                            StudyName = qtlItem.StudyName
                        };
                        PopulateMarkerSearchHit(hit, qtlItem);

                        var desc = qtlItem.Description;
                        if (desc != null && desc.Length >= QtlSearchDb.MAX_DESCRIPTION_LENGTH)
                        {
                            desc = desc.Substring(0, QtlSearchDb.MAX_DESCRIPTION_LENGTH) + "...";
                        }

                        hit.Description = desc;
                        results.Hits.Add(hit);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// The query is validated as a base SearchQuery, with no cast. KEYWORD and ID topics search
        /// the annotation index directly; NAME, FUNCTION and QUALIFIER go through the qualifier
        /// index. Any other topic builds no hit list, yet it still returns Success true with
        /// TotalHits 0.
        /// </summary>
        private SearchResult AnnotationIndexSearch(SearchQuery query, ICancellableTask status, int maxHits)
        {
            var results = new SearchResult
            {
                Query = query,
                Success = false
            };

            if (!SearchUtils.Validate(query))
            {
                return results;
            }

            int totalHits = 0;

            if (query.Topic == SearchTopic.KEYWORD || query.Topic == SearchTopic.ID)
            {
                ISearchIndex annotationIndex = SearchIndexManager.GetSearchIndex(SearchIndexType.ANNOTATION);
                if (annotationIndex.NumberOfDocuments == 0)
                {
                    throw new UnsupportedArgumentException("Annotation index directory is empty");
                }

                query.IsValid = true;

                // ToList runs the index search at once and copies the items before they are
                // converted.
                List<BaseIndexItem> searchResults =
                    annotationIndex.SearchDocuments(query, ref totalHits, maxHits).ToList();

                if (searchResults == null)
                {
                    throw new UnsupportedArgumentException("Annotation index search error");
                }

                results.Hits = new List<AnnotSearchHit>();

                foreach (var item in searchResults)
                {
                    var annotationItem = item as AnnotIndexItem;
                    if (annotationItem == null)
                    {
                        //assertion error
                        break;
                    }

                    AnnotSearchHit hit = AnnotationSearchHitFromIndexItem(annotationItem);
                    results.Hits.Add(hit);
                }
            }
            else
            {
                if (query.Topic == SearchTopic.NAME || query.Topic == SearchTopic.FUNCTION ||
                    query.Topic == SearchTopic.QUALIFIER)
                {
                    ISearchIndex annotationQualIndex =
                        SearchIndexManager.GetSearchIndex(SearchIndexType.ANNOTATION_QUALIFIER);
                    query.IsValid = true;

                    var searchResultsList =
                        annotationQualIndex.SearchDocuments(query, ref totalHits, maxHits).ToList();

                    // A sorted copy serves only to collect the parent ids. Hits are later built
                    // from the unsorted searchResultsList, so the output follows the qualifier
                    // index's order.
                    var searchResults = new List<BaseIndexItem>(searchResultsList);

                    // Orders the copy by ascending ItemId, using the difference of the two ids
                    // cast to int.
                    searchResults.Sort((x, y) =>{ return (int)(x.ItemId.Value - y.ItemId.Value);});

                    var subset = new HashSet<Qualara.Db.NumId>();
                    foreach (var item in searchResults)
                    {
                        var qualItem = item as AnnotationQualifierIndexItem;
                        if (qualItem == null)
                        {
                            //assertion error
                            break;
                        }

                        subset.Add(qualItem.ParentId);
                    }

                    // Parents are fetched by the collected ids from the main annotation index, not
                    // from the qualifier index.
                    ISearchIndex annotationQualIndex2 =
                        SearchIndexManager.GetSearchIndex(SearchIndexType.ANNOTATION);

                    var searchResultsParents = annotationQualIndex2.GetDocumentsById<AnnotIndexItem>(subset);

                    var subsetItems = new Dictionary<Qualara.Db.NumId, AnnotIndexItem>();
                    foreach (var item in searchResultsParents)
                    {
                        var annotation = item as AnnotIndexItem;
                        if (annotation == null)
                        {
                            //assertion error
                            break;
                        }

                        // Indexer assignment means a repeated id replaces the earlier entry
                        // instead of throwing.
                        subsetItems[annotation.ItemId] = annotation;
                    }

                    results.Hits = new List<AnnotSearchHit>();

                    // Each matching qualifier yields its own hit. An annotation with three
                    // matching qualifiers appears three times, each copy carrying that qualifier's
                    // name and value.
                    foreach (var item in searchResultsList)
                    {
                        var annotationItem = item as AnnotationQualifierIndexItem;
                        if (annotationItem == null)
                        {
                            //assertion error
                            break;
                        }

                        AnnotIndexItem parentItem;
                        // The lookup uses the qualifier item's ParentId against parent ids;
                        // qualifiers with no match produce no hit.
                        if (subsetItems.TryGetValue(annotationItem.ParentId, out parentItem))
                        {
                            AnnotSearchHit hit = AnnotationSearchHitFromIndexItem(parentItem);
                            hit.QualifierName = annotationItem.Name;
                            // A value longer than 100 characters is cut to 100 plus "..."; one of
                            // exactly 100 characters stays whole, unlike the 60-character
                            // description rule.
                            if (annotationItem.Value.Length > 100)
                            {
                                hit.QualifierValue = annotationItem.Value.Substring(0, 100) + "...";
                            }
                            else
                            {
                                hit.QualifierValue = annotationItem.Value;
                            }
                            results.Hits.Add(hit);
                        }
                    }
                }
            }

            // TotalHits is the count reported by whichever index was searched, not the number of
            // hits built, which can be smaller when qualifiers have no parent.
            results.TotalHits = totalHits;

            results.Success = true;
            return results;
        }

        /// <summary>
        /// Re-reads the manager's enabled state, which IsAvailable then reports, and always returns
        /// true.
        /// </summary>
        public bool Reconnect()
        {
            SearchIndexManager.RefreshEnabled();
            return true;
        }

        /// <summary>
        /// Always false, so SearchManager resolves an accession through its DataStore rather than
        /// TreeStore when this DAO is in use.
        /// </summary>
        public bool RequiresMapSetId(SearchQuery query)
        {
            return false;
        }
    }
}
