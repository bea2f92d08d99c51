/*
 * Sorts a grid of rows by Name in both directions and checks that rows the pin handler reports as
 * pinned come first in each order, with the remaining rows following in sorted order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara.GUI.QuickSearchGrid;
using TorleNex.Grid;
using Xunit;

namespace Garvanor.Tests.TorleNex
{
    public class QuickSearchGridSortTests
    {
        public class Row
        {
            public string Name { get; set; }
            public bool Pinned { get; set; }
        }

        [Fact]
        public void PinnedRowsStayOnTopWhicheverWayTheGridSorts()
        {
            using (var grid = new QuickSearchGridEx())
            {
                // Name is the only field, so Pinned reaches the grid only through RowPinHandler.
                grid.Fields = new FieldList { new FieldInfo("Name", "Name", typeof(string), true) };
                grid.RowPinHandler = item => ((Row) item).Pinned;
                grid.Items = new List<Row>
                {
                    new Row { Name = "b" }, new Row { Name = "m", Pinned = true }, new Row { Name = "a" }, new Row { Name = "z" }
                };

                grid.SortBy("Name", ListSortDirection.Ascending);
                // m is pinned, so it leads even though by name it would fall between b and z.
                Assert.Equal(new[] { "m", "a", "b", "z" }, grid.GetDisplayedItems<Row>().Select(r => r.Name).ToArray());

                grid.SortBy("Name", ListSortDirection.Descending);
                // Descending reverses only the unpinned rows; m still leads.
                Assert.Equal(new[] { "m", "z", "b", "a" }, grid.GetDisplayedItems<Row>().Select(r => r.Name).ToArray());
            }
        }
    }
}
