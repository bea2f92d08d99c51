using System;
using System.Linq;
using NorveRel.Tree;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// The map set tree as the program reads it from the seeded MariaDB (db/seed.sql): tree rows
    /// under their parent, each map set node carrying its map set.
    /// </summary>
    public class MapSetTreeDbTests
    {
        [Fact]
        public void SeededMapSetsAreReadUnderTheirTreeNode()
        {
            var connectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                   ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";
            using (var db = new QualaraDb(connectionString, readOnly: true, providerName: QualaraDb.PROV_NAME_MYSQL))
            {
                var nodes = MapSetTreeDb.GetMapSetTreeHierarchy(db);

                // A flat list in display order: the group first, then its map sets pointing at it.
                Assert.Equal(new[] { "Genomes", "Arabidopsis genome", "Brassica genome" }, nodes.Select(n => n.DisplayName).ToArray());
                var root = nodes[0];
                Assert.Null(root.ParentId);
                Assert.Null(root.MapSet);
                var mapSets = nodes.Skip(1).ToList();
                Assert.All(mapSets, n => Assert.Equal(root.NodeId, n.ParentId));
                Assert.Equal(new[] { new NumId(1L), new NumId(2L) }, mapSets.Select(n => n.MapSet.MapSetId).ToArray());
                Assert.All(mapSets, n => Assert.Equal("Physical", n.MapSet.MapType));
            }
        }
    }
}
