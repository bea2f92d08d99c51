/*
 * Builds map items with a small helper and checks the map model's rules: a map's length by
 * distance unit, the display-order comparer, how unit and track type texts are read, and a
 * scaffold's direction.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// The map model's coordinate rules: a map's length by its unit, the order maps are shown in,
    /// how the database's unit and track type texts are read, and a scaffold's orientation.
    /// </summary>
    public class MapModelTests
    {
        /// <summary>
        /// The helper sets the map set's unit and type on the new map. It attaches a Chromosome
        /// item, named as the map, only when asked; the display order test expects those maps
        /// first.
        /// </summary>
        private static MapItem Map(long id, string name, double? start, double? end, string unit = "bp",
            Maps.MapType type = Maps.MapType.Physical, bool chromosome = false, int orderNo = 0)
        {
            var map = new MapItem(new NumId(id), name) { Start = start, End = end, OrderNo = orderNo };
            map.MapSet.DistanceUnit = unit;
            map.MapSet.MapType = type;
            if (chromosome)
                map.Chromosome = new ChromosomeItem { Name = name };
            return map;
        }

        [Fact]
        public void Length_CountsBothEndsInBp_IsTheDifferenceInCm_AndOneWithoutBounds()
        {
            // In bp both ends count, so 1..100 gives 100 - 1 + 1 = 100. In cM, 0..10 gives 10 - 0
            // = 10. A missing start gives 1.
            Assert.Equal(100, Map(1, "a", 1, 100).GetLength());
            Assert.Equal(10, Map(2, "b", 0, 10, "cM", Maps.MapType.Genetic).GetLength());
            Assert.Equal(1, Map(3, "c", null, 100).GetLength());
        }

        [Fact]
        public void DisplayOrder_ChromosomesThenGeneticThenLongestFirst_ThenOrderNoThenNaturalName()
        {
            var maps = new List<IMapSortable>
            {
                Map(1, "short", 1, 10),
                Map(2, "genetic", 0, 5, "cM", Maps.MapType.Genetic),
                Map(3, "chr10", 1, 50, chromosome: true),
                Map(4, "long", 1, 1000),
                Map(5, "chr2", 1, 50, chromosome: true),
                Map(6, "chr1", 1, 50, chromosome: true, orderNo: 1),
            };

            // Traced order: the three chromosomes come first. Among them, chr2 and chr10 have
            // order number 0 and sort by natural name (2 before 10), and chr1 comes last for its
            // order number 1. The genetic map follows, then the physical maps longest first (1000
            // before 10).
            maps.Sort(Maps.MAP_DISPLAY_ORDER_COMPARER);

            Assert.Equal(new[] { "chr2", "chr10", "chr1", "genetic", "long", "short" }, maps.Select(m => m.MapName).ToArray());
        }

        [Fact]
        public void DatabaseTexts_UnitIgnoresCase_UnknownTrackTypeIsUnknown()
        {
            // Unit texts match in any case. Track type texts match only in exact case, so a
            // lower-case name and null both give Unknown.
            Assert.Equal(Maps.DistanceUnitTypes.CM_DU, Maps.DistanceUnitFromDbString("CM"));
            Assert.Equal(Maps.DistanceUnitTypes.BP_DU, Maps.DistanceUnitFromDbString("Bp"));
            Assert.Equal(Maps.DistanceUnitTypes.UNKNOWN_DU, Maps.DistanceUnitFromDbString(null));
            Assert.Equal(Maps.TrackType.ANNOT_TRACK, Maps.TrackTypeFromString("ANNOT_TRACK"));
            Assert.Equal(Maps.TrackType.Unknown, Maps.TrackTypeFromString("annot_track"));
            Assert.Equal(Maps.TrackType.Unknown, Maps.TrackTypeFromString(null));
        }

        [Fact]
        public void AScaffoldAroundItsAnchorRunsForwardAsABpScaffoldFromStartToEnd()
        {
            // The anchor lies 250000 from each end, and the test expects such a scaffold to run
            // forward.
            var scaffold = new ScaffoldMapping { GenAnchor = 10, DistToStart = 250000, DistToEnd = 250000 };

            Assert.True(scaffold.IsDir);
            Assert.True(new ScaffoldBpMapping { Start = 100, End = 200 }.IsDir);
        }
    }
}
