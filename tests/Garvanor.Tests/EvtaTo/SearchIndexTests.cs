/*
 * Tests a file-backed SearchIndex, with each test-class instance working in its own temporary
 * directory that Dispose deletes. Marker builds marker items, and Hits runs a keyword query and
 * returns the count that comes back through ref. The tests check keyword and wildcard matching,
 * replacement of a re-added marker, and keys that keep apart ids that run together. One test
 * searches annotations through CrsDbSearchIndexDao, using a stub ISearchIndexManager that hands
 * out two local indexes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvtaTo.SearchEngine;
using NorveRel.Search;
using NorveRel.Search.SearchIndex;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class SearchIndexTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory. The "N"
        /// format gives a Guid as 32 hex digits with no dashes.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "searchindex-" + Guid.NewGuid().ToString("N"));

        private static MarkerIndexItem Marker(long id, string name)
        {
            // MappingId is derived from the id, so marker 2 gets mapping 20. Every marker shares
            // map set 3.
            return new MarkerIndexItem { ItemId = new NumId(id), MapSetId = new NumId(3), MappingId = new NumId(id * 10), Name = name };
        }

        private static int Hits(SearchIndex index, string keyword)
        {
            int hits = 0;
            // The count arrives through the ref argument, while NotNull checks that a result list
            // comes back even when it is 0.
            var query = new MarkerSearchQuery { Subject = SearchSubject.MARKER, Topic = SearchTopic.KEYWORD, KeywordsArray = new[] { keyword } };
            Assert.NotNull(index.SearchDocuments(query, ref hits));
            return hits;
        }

        [Fact]
        public void MarkersAddedToTheLocalIndexAreFoundByAWordOfTheirNameAndAnAddOfTheSameMarkerReplacesIt()
        {
            var index = new SearchIndex(root, SearchIndexType.MARKER) { UpdateMode = UpdateMode.APPEND };
            // AddDocuments returns how many items it indexed, here both.
            Assert.Equal(2, index.AddDocuments(new BaseIndexItem[] { Marker(1, "Sucrose Synthase 1"), Marker(2, "Waxy") }));

            Assert.Equal(1, Hits(index, "synthase"));
            // The lowercase "synthase" matching "Sucrose Synthase 1" shows that matching ignores
            // case, and "wax*" matches "Waxy" as a trailing wildcard.
            Assert.Equal(1, Hits(index, "wax*"));
            Assert.Equal(0, Hits(index, "amylase"));

            // Re-adding marker 2 under a new name leaves the count at 2, so the new item replaced
            // the old one, and its new word is found once.
            index.AddDocuments(new BaseIndexItem[] { Marker(2, "Waxy amylose") });
            Assert.Equal(2, index.NumberOfDocuments);
            Assert.Equal(1, Hits(index, "amylose"));
        }

        [Fact]
        public void MarkersWhoseIdAndMapSetRunTogetherAlikeAreTwoDocuments()
        {
            var index = new SearchIndex(root, SearchIndexType.MARKER) { UpdateMode = UpdateMode.APPEND };

            // Ids 12 with map set 3 and 1 with map set 23 both read "123" when run together. Two
            // documents mean the key keeps the ids apart.
            index.AddDocuments(new BaseIndexItem[]
            {
                new MarkerIndexItem { ItemId = new NumId(12), MapSetId = new NumId(3), Name = "Waxy" },
                new MarkerIndexItem { ItemId = new NumId(1), MapSetId = new NumId(23), Name = "Waxy" },
            });

            Assert.Equal(2, index.NumberOfDocuments);
        }

        /// <summary>
        /// The stub looks indexes up in the dictionary, so asking for a type that was never added
        /// throws KeyNotFoundException. It always reports itself enabled.
        /// </summary>
        private sealed class Indexes : ISearchIndexManager
        {
            public readonly Dictionary<SearchIndexType, ISearchIndex> All = new Dictionary<SearchIndexType, ISearchIndex>();
            public ISearchIndex GetSearchIndex(SearchIndexType type) => All[type];
            public bool Enabled => true;
            public bool RefreshEnabled() => true;
        }

        /// <summary>
        /// A gene-name search in the local index finds the qualifier and reports its annotation,
        /// looked up by the qualifier's parent id.
        /// </summary>
        [Fact]
        public void AnAnnotationFoundByItsGeneNameInTheLocalIndexIsReportedWithThatName()
        {
            // Queries are validated against the pairs that the first database search DAO registers;
            // they are put back afterwards so that a later test's DAO registers its own.
            var handlers = CrsDbSearchDao.SearchHandlers;
            try
            {
                if (handlers == null)
                    new CrsDbSearchDao();
                var indexes = new Indexes();
                // Each index gets its own subdirectory so the two do not share files. Both are
                // deleted with root.
                var annots = new SearchIndex(Path.Combine(root, "annot"), SearchIndexType.ANNOTATION) { UpdateMode = UpdateMode.APPEND };
                var quals = new SearchIndex(Path.Combine(root, "qual"), SearchIndexType.ANNOTATION_QUALIFIER) { UpdateMode = UpdateMode.APPEND };
                indexes.All[SearchIndexType.ANNOTATION] = annots;
                indexes.All[SearchIndexType.ANNOTATION_QUALIFIER] = quals;
                annots.AddDocuments(new BaseIndexItem[] { new AnnotIndexItem { ItemId = new NumId(5), MapSetId = new NumId(1), Name = "AT1G65480", MapName = "chr1" } });
                // ParentId 5 ties this qualifier to annotation 5, which is the id the hit is
                // expected to carry.
                quals.AddDocuments(new BaseIndexItem[] { new AnnotationQualifierIndexItem { ItemId = new NumId(50), ParentId = new NumId(5), MapSetId = new NumId(1), Name = "gene", Value = "FT", IsName = true } });

                // The keyword "FT" matches only the qualifier's value, not the annotation's name
                // "AT1G65480", so the hit can only come through the qualifier index.
                var result = new CrsDbSearchIndexDao { SearchIndexManager = indexes }.ExecuteSearch(
                    new SearchQuery { Subject = SearchSubject.ANNOT, Topic = SearchTopic.NAME, KeywordsArray = new[] { "FT" } });

                var hit = Assert.IsType<AnnotSearchHit>(Assert.Single(result.Hits));
                Assert.Equal(new NumId(5), hit.Id);
                Assert.Equal("FT", hit.QualifierValue);
            }
            finally
            {
                CrsDbSearchDao.SearchHandlers = handlers;
            }
        }

        [Fact]
        public void AMarkerFoundInTheLocalIndexComesBackWithItsIdAndItsNameAsGiven()
        {
            var index = new SearchIndex(root, SearchIndexType.MARKER) { UpdateMode = UpdateMode.APPEND };
            index.AddDocuments(new BaseIndexItem[] { Marker(2, "Waxy") });

            int hits = 0;
            var query = new MarkerSearchQuery { Subject = SearchSubject.MARKER, Topic = SearchTopic.KEYWORD, KeywordsArray = new[] { "waxy" } };
            // Single requires exactly one item. The name comes back as "Waxy" even though the
            // query was lowercase.
            var marker = Assert.IsType<MarkerIndexItem>(Assert.Single(index.SearchDocuments(query, ref hits)));
            Assert.Equal(new NumId(2), marker.ItemId);
            Assert.Equal("Waxy", marker.Name);
        }

        public void Dispose()
        {
            // The Exists check keeps Dispose from throwing when no test wrote into root. Recursive
            // delete removes the subdirectories as well.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }
    }
}
