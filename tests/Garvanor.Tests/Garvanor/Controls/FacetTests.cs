using System.Collections.Generic;
using System.Linq;
using global::Garvanor.Controls.QTL;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// A QTL facet list filters items by the values read at its property path: an item passes when
    /// any of its values is chosen, and the shown facets are the chosen ones.
    /// </summary>
    public class FacetTests
    {
        public class Study
        {
            public string Name { get; set; }
            public List<string> Traits { get; set; }
            public string Species { get; set; }
        }

        private static readonly Study[] STUDIES =
        {
            new Study { Name = "a", Traits = new List<string> { "height", "yield" }, Species = "wheat" },
            new Study { Name = "b", Traits = new List<string> { "rust" }, Species = "barley" },
            new Study { Name = "c", Traits = new List<string>(), Species = "wheat" },
        };

        [Fact]
        public void ItemsPassWhenAnyOfTheirValuesIsChosen()
        {
            using (var traits = CheckedListBoxFacet.Create<Study, string>("Traits", true))
            using (var species = CheckedListBoxFacet.Create<Study, string>("Species", false))
            {
                var byTrait = traits.Facet.FilterItems(STUDIES, new[] { "yield", "rust" }).Cast<Study>().Select(s => s.Name);
                Assert.Equal(new[] { "a", "b" }, byTrait);

                var bySpecies = species.Facet.FilterItems(STUDIES, new[] { "wheat" }).Cast<Study>().Select(s => s.Name);
                Assert.Equal(new[] { "a", "c" }, bySpecies);

                Assert.Empty(species.Facet.FilterItems(STUDIES, new string[0]).Cast<Study>());
                Assert.Equal(new[] { "rust" }, traits.Facet.FilterFacets(new[] { "height", "rust" }, new[] { "rust" }).Cast<string>());
            }
        }
    }
}
