using System;
using System.IO;
using System.Linq;
using NorveRel.CommonModels;
using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.Marker;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// Markers looked up by name through the marker DAO on the seeded MariaDB (db/seed.sql): a
    /// marker found by an alias comes back with its qualifiers, sequences and all its names,
    /// the primary name first. Markers compressed into a block come back at their coordinates.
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

        [Fact]
        public void DeltaBlockKeepsTheLengthOfAMarkerAsLongAsTheOneBefore()
        {
            // most markers are points; the last two are 5 bp long each
            var markers = Enumerable.Range(0, 10).Select(i => new MarkerIntervalModel(new NumId(i + 1), 100 * i, 100 * i + (i < 8 ? 0 : 5))
                { MappingId = new NumId(i + 1), Name = "m" + i }).ToList();
            var stream = new MemoryStream();
            MarkerCompressor.CompressBpMappings(stream, markers, MarkerCompressor.CompressionMethod.BP_DELTA_BLOCK_WITH_MARKER_ID);
            stream.Position = 0;

            var read = MarkerCompressor.DecompressBpMappings(stream, out _);

            Assert.Equal(markers.Select(m => m.BpRight), read.Select(m => m.BpRight));
        }

        [Fact]
        public void AMarkerWithoutANameIsWrittenInPlainGzip()
        {
            var markers = new[] { new MarkerIntervalModel(new NumId(1L), 100, 100) { MappingId = new NumId(1L) } };
            var stream = new MemoryStream();

            MarkerCompressor.CompressBpMappings(stream, markers, MarkerCompressor.CompressionMethod.PLAIN_GZ_WITH_MARKER_ID);
            stream.Position = 0;

            Assert.Equal(100, Assert.Single(MarkerCompressor.DecompressBpMappings(stream)).BpLeft);
        }
    }
}
