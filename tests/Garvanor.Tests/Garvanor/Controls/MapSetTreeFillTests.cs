using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LandaNor;
using NorveRel.CommonModels;
using NorveRel.Tree;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Db;
using Qualara.Db.Factory;
using TorleNex.Tree;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The map set tree control (the LandaNor base of GarvanorMapSetTreeControl, which needs Hades) filled from
    /// a map set tree model whose hierarchy comes, as GarvanorMapSetTreeModel's does, from the program's
    /// QualaraDbMapDao over the seeded MariaDB (db/seed.sql).
    /// </summary>
    public class MapSetTreeFillTests : IDisposable
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        readonly ThreadLocalDbFactory factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL);

        public void Dispose() => factory.Dispose();

        /// <summary>The seeded tree through the DAO; map set 2 (Brassica) was used recently.</summary>
        class SeededTreeModel : MapSetTreeModel
        {
            public IMapDao MapDao;
            public override IList<MapSetTreeNode> GetTreeHierarchy(bool filterOutEmptyNodes = true) =>
                MapDao.GetTreeHierarchy(IncludedMapTypes, ExcludedMapTypes, MapSetQualityQualifier);
            public override IEnumerable<NumId> GetRecentlyUsedMapSets() => new[] { new NumId(2L) };
        }

        [Fact]
        public void SeededMapSetsFillTheTreeUnderTheirGroupAndTheRecentlyUsedOneIsCopiedUnderItsNode()
        {
            using (var form = new Form())
            {
                var control = new MapSetTreeWithQualityControl { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                form.Show();
                bool populated = false;
                control.Populated += (s, e) => populated = true;

                control.Model = new SeededTreeModel { MapDao = new QualaraDbMapDao { QualaraDbFactory = factory } };
                for (var until = DateTime.Now.AddSeconds(30); !populated && DateTime.Now < until;)
                {
                    Application.DoEvents();
                }
                Assert.True(populated);

                var tree = control.Controls.OfType<QuickSearchTreeEx>().Single();
                var nodes = ((IEnumerable<MapSetTreeNode>) tree.Items).ToList();
                // roots: the computed "Recently Used" group, then the seeded group
                var roots = nodes.Where(n => n.ParentId == null).ToList();
                Assert.Equal(new[] { "Recently Used", "Genomes" }, roots.Select(n => n.DisplayName).ToArray());

                string[] Children(MapSetTreeNode parent) =>
                    tree.GetChildNodes(parent.NodeId).Cast<MapSetTreeNode>().Select(n => n.DisplayName).OrderBy(n => n).ToArray();

                Assert.Equal(new[] { "Arabidopsis genome", "Brassica genome" }, Children(roots[1]));
                var recent = Assert.Single(tree.GetChildNodes(roots[0].NodeId).Cast<MapSetTreeNode>());
                Assert.Equal("Brassica genome", recent.DisplayName);
                Assert.Equal(new NumId(2L), recent.MapSet.MapSetId);
                // the copy has its own key, so the map set's own node stays under its group
                Assert.NotEqual(nodes.Single(n => n.DisplayName == "Brassica genome" && n.ParentId == roots[1].NodeId).NodeId, recent.NodeId);
            }
        }

        public class Row
        {
            public int NodeId { get; set; }
            public int ParentId { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// A weighted tree's columns auto-fitted (the simple way, as the map set tree fits its
        /// columns) keep their best-fit shares when the tree is widened: the column with the long
        /// caption stays the wider.
        /// </summary>
        [Fact]
        public void AutoFittedColumnsKeepTheirBestFitSharesWhenTheTreeIsWidened()
        {
            using (var form = new Form { Width = 500 })
            {
                var tree = new QuickSearchTreeEx { Dock = DockStyle.Fill, KeyFieldName = "NodeId", ParentFieldName = "ParentId" };
                form.Controls.Add(tree);
                tree.Fields = new FieldList
                {
                    new FieldInfo("Name", "Id", typeof(string), true, new FieldWeight()),
                    new FieldInfo("Description", "A long description of the row", typeof(string), true, new FieldWeight())
                };
                tree.Items = new List<Row> { new Row { NodeId = 1, Name = "a", Description = "b" } };
                form.Show();
                Application.DoEvents();

                tree.AutoFitColumns();
                form.Width = 700;
                Application.DoEvents();

                var columns = tree.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<DevExpress.XtraTreeList.TreeList>()).Single().Columns;
                Assert.True(columns["Description"].Width > 2 * columns["Name"].Width);
            }
        }
    }
}
