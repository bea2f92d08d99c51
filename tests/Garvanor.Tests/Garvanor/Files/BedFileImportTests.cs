using System;
using System.IO;
using System.Linq;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.Match;
using NorveRel.Tree;
using Qualara.Db;
using global::Garvanor.Controls;
using global::Garvanor.Files;
using global::Garvanor.Tracks.Annot;
using Xunit;

namespace Garvanor.Tests.Garvanor.Files
{
    /// <summary>
    /// A BED file opened as an external file (the program's BED importer) and drawn, as the
    /// external file form draws it, on the maps of a map set.
    /// </summary>
    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class BedFileImportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "bed-" + Guid.NewGuid().ToString("N"));

        public BedFileImportTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// With All maps ticked, the form also draws the set's maps that the file names no feature
        /// on: each gets an empty column, beside the matched map's features.
        /// </summary>
        [Fact]
        public void AllTheMapSetsMapsAreDrawnAndThoseTheFileMissesHaveNoFeatures()
        {
            MainWindowFixture.BehindTheChecks();
            string path = Path.Combine(dir, "features.bed");
            File.WriteAllLines(path, new[] { "chr1\t100\t900\tfeatA\t0\t+", "chr1\t2000\t2600\tfeatB\t0\t-" });
            var importer = new BedFileImporter(null);
            var manager = new ExternalFileManager();
            manager.RegisterImporter(importer);
            Assert.True(manager.ParseAsync(path, true));
            var features = (ExternalBedMapInfo)manager.GetFileRecord(path).ParseResult.ExternalMaps.Single();
            var chr1 = new MapGridViewItem(new NumId(1L), "chr1", new NumId(1L), "Arabidopsis genome", "bp", 0, 5999);
            var chr2 = new MapGridViewItem(new NumId(2L), "chr2", new NumId(1L), "Arabidopsis genome", "bp", 0, 4999);

            var chromosomes = importer.CreateChromosomes(new[] { new MapMatch(new MatchGridCell(chr1), features) }, new IMapItem[] { chr1, chr2 });

            Assert.Equal(new[] { "chr1", "chr2" }, chromosomes.Select(c => c.Map.MapName));
            Assert.Equal(new[] { 2, 0 }, chromosomes.Select(c => ((AnnotTrackModel)c.CreateTrackModels().Single()).Genes.Count));
        }
    }
}
