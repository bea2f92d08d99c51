using System;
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
        private readonly string root = Path.Combine(Path.GetTempPath(), "searchindex-" + Guid.NewGuid().ToString("N"));

        private static MarkerIndexItem Marker(long id, string name)
        {
            return new MarkerIndexItem { ItemId = new NumId(id), MapSetId = new NumId(3), MappingId = new NumId(id * 10), Name = name };
        }

        private static int Hits(SearchIndex index, string keyword)
        {
            int hits = 0;
            var query = new MarkerSearchQuery { Subject = SearchSubject.MARKER, Topic = SearchTopic.KEYWORD, KeywordsArray = new[] { keyword } };
            Assert.NotNull(index.SearchDocuments(query, ref hits));
            return hits;
        }

        [Fact]
        public void MarkersAddedToTheLocalIndexAreFoundByAWordOfTheirNameAndAnAddOfTheSameMarkerReplacesIt()
        {
            var index = new SearchIndex(root, SearchIndexType.MARKER) { UpdateMode = UpdateMode.APPEND };
            Assert.Equal(2, index.AddDocuments(new BaseIndexItem[] { Marker(1, "Sucrose Synthase 1"), Marker(2, "Waxy") }));

            Assert.Equal(1, Hits(index, "synthase"));
            Assert.Equal(1, Hits(index, "wax*"));
            Assert.Equal(0, Hits(index, "amylase"));

            index.AddDocuments(new BaseIndexItem[] { Marker(2, "Waxy amylose") });
            Assert.Equal(2, index.NumberOfDocuments);
            Assert.Equal(1, Hits(index, "amylose"));
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }
    }
}
