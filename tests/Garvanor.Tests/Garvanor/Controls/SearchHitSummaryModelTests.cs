using System.Collections.Generic;
using global::Garvanor.Controls.SearchHitSummary;
using NorveRel.CommonModels;
using NorveRel.Search;
using NorveRel.Tree;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The hit summary groups hits by map set and map; once a map set's maps are loaded, its range
    /// runs from the smallest to the largest end of any map, whichever way each map runs.
    /// </summary>
    public class SearchHitSummaryModelTests
    {
        private static readonly NumId SET = new NumId(5L);

        private static SearchHit Hit(long id, NumId? mapSet, NumId? map) =>
            new SearchHit { Id = new NumId(id), MapSetId = mapSet, MapId = map, MapSetName = "set" };

        [Fact]
        public void HitsAreGroupedByMapAndTheLoadedMapsSetTheRange()
        {
            var model = new SearchHitSummaryModel
            {
                Hits = new List<SearchHit> { Hit(1, SET, new NumId(10L)), Hit(2, SET, new NumId(10L)), Hit(3, SET, null), Hit(4, null, null) }
            };
            var summary = model.GetMapSetInfo(SET);
            Assert.False(model.IsLoaded(SET));
            Assert.Equal(2, summary.GetHitsForMap(new NumId(10L)).Count);
            Assert.Equal(new NumId(3L), model.GetHitById(new NumId(3L)).Id);

            model.MapSetDetailsLoaded(new MapSetItem { MapSetId = SET, DisplayName = "set" }, new List<MapGridViewItem>
            {
                new MapGridViewItem(new NumId(10L), "chr1", SET, "set", "bp", 80m, 20m),
                new MapGridViewItem(new NumId(11L), "chr2", SET, "set", "bp", 30m, 150m),
                new MapGridViewItem(new NumId(12L), "chr3", SET, "set", "bp", 1m, null),
            });

            Assert.True(model.IsLoaded(SET));
            Assert.Equal(20, summary.MinPosition);
            Assert.Equal(150, summary.MaxPosition);
            Assert.Equal(3, summary.MapSummaries.Count);
            Assert.Null(summary.GetHitsForMap(new NumId(99L)));
        }
    }
}
