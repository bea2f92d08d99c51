/*
 * Checks the order in which maps are sorted: chromosomes before other maps, then longer bp maps
 * first, then lower OrderNo, then names with their numbers compared by value.
 */
using System.Linq;
using WwwShared.Dao;
using WwwShared.Map;
using Xunit;

namespace Garvanor.Tests.WwwShared
{
    public class MapDaoSortTests
    {
        private static WwwMapItem Map(string name, bool chromosome, int length, int orderNo)
        {
            return new WwwMapItem { MapName = name, IsChromosome = chromosome, Length = length, OrderNo = orderNo, DistanceUnit = "bp" };
        }

        [Fact]
        public void ChromosomesFirstThenLongerBpMapsThenOrderAndNaturalName()
        {
            // chr2 and chr10 tie on length and OrderNo, so chr2 comes first only because 2 is
            // compared below 10 as a number. The two 500 bp scaffolds tie on length, so OrderNo 0
            // puts scaffold_mid before scaffold_short.
            var sorted = WwwCrsDbMapDao.SortMapItems(new[]
            {
                Map("scaffold_short", false, 500, 1),
                Map("chr10", true, 100, 2),
                Map("scaffold_long", false, 2000, 3),
                Map("chr2", true, 100, 2),
                Map("scaffold_mid", false, 500, 0),
            }).Select(m => m.MapName).ToArray();

            Assert.Equal(new[] { "chr2", "chr10", "scaffold_long", "scaffold_mid", "scaffold_short" }, sorted);
        }
    }
}
