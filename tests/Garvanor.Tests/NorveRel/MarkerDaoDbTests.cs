using System;
using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.Marker;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// Markers looked up by name through the marker DAO on the seeded MariaDB (db/seed.sql): a
    /// marker found by an alias comes back with its qualifiers, sequences and all its names,
    /// the primary name first.
    /// </summary>
    public class MarkerDaoDbTests
    {
        [Fact]
        public void MarkerFoundByAliasCarriesItsRowsAndAllNames()
        {
            var connectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                   ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";
            using (var db = new QualaraDb(connectionString, readOnly: true, providerName: QualaraDb.PROV_NAME_MYSQL))
            {
                var dao = new CrsDbMarkerDao { QualaraDbFactory = new PassthroughDbFactory(db) };

                var row = Assert.Single(dao.GetMarkerDetailsRow(new[] { "AT-SNP-101", "no such marker" }));

                Assert.Equal(new NumId(1L), row.MarkerId);
                Assert.Equal("SNP", row.MarkerType);
                Assert.Equal("A/G", row.Qualifiers["Allele"]);
                Assert.StartsWith("GCCGAATT", row.Sequences["FLANKING"]);
                Assert.Equal("At_snp_101, AT-SNP-101", row.Names);
            }
        }
    }
}
