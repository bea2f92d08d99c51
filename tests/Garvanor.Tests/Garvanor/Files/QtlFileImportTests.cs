using System;
using System.IO;
using System.Linq;
using NorveRel.CommonModels;
using global::Garvanor.Controls;
using global::Garvanor.Files;
using global::Garvanor.IoC;
using Xunit;

namespace Garvanor.Tests.Garvanor.Files
{
    /// <summary>
    /// A CSV of QTLs opened as an external file (the Excel importer wired by Hades, as
    /// ExternalFileLauncher has it) is read by the QTL parser, through the control file that ships
    /// beside the program, onto the maps of the map set it names, with no error.
    /// </summary>
    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class QtlFileImportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "qtl-" + Guid.NewGuid().ToString("N"));

        public QtlFileImportTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void AQtlFileOpensOnTheMapsItNamesWithNoError()
        {
            MainWindowFixture.BehindTheChecks();
            string path = Path.Combine(dir, "qtls.csv");
            File.WriteAllLines(path, new[] { "[Study]", "MapSet,AT-SEED-1", "Study,Height QTLs", "Origin,test", "[QTL]",
                "Name,Map,Start,End,Trait", "qH1,chr1,1000,2500,TO:0000207", "qH2,chr2,500,1800,TO:0000207" });
            var importer = new ExcelFileImporter();
            Hades.AutoWire(importer);
            var manager = new ExternalFileManager();
            manager.RegisterImporter(importer);

            Assert.True(manager.ParseAsync(path));
            ParsedMapFileResult result = manager.GetFileRecord(path).ParseResult;
            Assert.Empty(result.Messages);
            Assert.Equal(new[] { "chr1", "chr2" }, result.ExternalMaps.OfType<ExternalQtlMapInfo>().Select(m => m.MapName));
        }
    }
}
