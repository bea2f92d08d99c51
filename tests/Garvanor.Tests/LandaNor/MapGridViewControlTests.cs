using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LandaNor;
using NorveRel.Tree;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.LandaNor
{
    public class MapGridViewControlTests
    {
        /// <summary>A map list's model whose map set is loaded in its cache, as the program's models keep a loaded set.</summary>
        private class LoadedMaps : MapListModelImpl
        {
            public override MapItemList GetMapsForMapSet(NumId mapSetId) => GetCachedMapsForMapSet(mapSetId);
            public override MapItemList GetMapsForMapSet(NumId mapSetId, int maxMaps) => GetCachedMapsForMapSet(mapSetId);
            public override NumId GetMapSetForMap(NumId mapId) => new NumId(1L);
            public override MapGridViewItem GetMapItem(NumId mapId) => null;
            public override MapGridViewItem GetMapItemAsync(NumId mapId) => null;
        }

        /// <summary>The model with the map set's chr1 (6,000) and chr2 (4,000) loaded.</summary>
        private static LoadedMaps TwoMaps(NumId set)
        {
            var model = new LoadedMaps();
            model.UpdateMapCache(set, new MapItemList
            {
                Maps = new List<MapGridViewItem> { new MapGridViewItem(new NumId(1L), "chr1", set, "genome", "bp", 0, 6000), new MapGridViewItem(new NumId(2L), "chr2", set, "genome", "bp", 0, 4000) },
                TotalCount = 2,
            });
            return model;
        }

        /// <summary>A closed list (a form's, over the window's model) no longer answers the model's pins.</summary>
        [Fact]
        public void ADisposedListLeavesTheModelsPinsAlone()
        {
            var set = new NumId(1L);
            var model = TwoMaps(set);
            var list = new MapGridViewControl { Model = model };
            list.CreateControl();
            list.SelectMapSet(set);
            list.Dispose();

            model.SetMapPinned(new NumId(2L), true);
            Assert.True(model.IsMapPinned(new NumId(2L)));
        }
    
        /// <summary>A first click on the Length header lists the shortest map first, under an ascending glyph.</summary>
        [Fact]
        public void AFirstClickOnTheLengthHeaderListsTheShortestMapFirst()
        {
            var set = new NumId(1L);
            var model = TwoMaps(set);
            using (var list = new MapGridViewControl { Model = model })
            {
                list.CreateControl();
                list.SelectMapSet(set);
                var grid = (DataGridView)typeof(MapGridViewControl).GetField("dataGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
                typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(2, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });

                Assert.Equal(new[] { "chr2", "chr1" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].FormattedValue));
                Assert.Equal(SortOrder.Ascending, grid.Columns[2].HeaderCell.SortGlyphDirection);
            }
        }
    }
}
