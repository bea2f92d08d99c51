/*
 * Tests drive an ExternalFileManager with a small importer registered for ".lines" files, whose
 * Parse reads the whole file, reports one progress step and returns one warning per empty line.
 * Each test then reads back what the manager recorded through GetFileRecords or GetFileRecord,
 * which update flags reached the importer's UpdateProgress, and which events subscribers were
 * sent. Two tests place the manager in an ExternalFileManagerControl and read its private path box
 * by reflection. Each test instance works in its own temporary folder, created in the constructor
 * and deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Files;
using global::Garvanor.Files;
using Xunit;

namespace Garvanor.Tests.Garvanor.Files
{
    /// <summary>
    /// An opened file goes to the importer of its extension, is parsed, shown in the importer's
    /// view and listed with its state; subscribers hear of each step, and a removed file leaves
    /// the list.
    /// </summary>
    public class ExternalFileManagerTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits with no hyphens, so every test instance gets
        /// a folder of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "efm-" + Guid.NewGuid().ToString("N"));

        public ExternalFileManagerTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Labelled "Lines" for the ".lines" extension; it builds no view and only logs the flags
        /// of each view update.
        /// </summary>
        private class LineCountImporter : SimpleFileImporter
        {
            /// <summary>
            /// Flags in the order UpdateProgress received them, so the last entry is the final
            /// state the view was told of.
            /// </summary>
            public readonly List<FileRecordEventArgs.EventType> ViewUpdates = new List<FileRecordEventArgs.EventType>();

            public LineCountImporter() : base("Lines", ".lines") { }

            public override Control DisplayUserInterface(IExternalFileRecord record, ParsedMapFileResult parseResult = null) => null;

            public override void UpdateProgress(Control control, IExternalFileRecord record, ProgressInfo progress, ParsedMapFileResult result, FileRecordEventArgs.EventType flags)
            {
                ViewUpdates.Add(flags);
            }

            public override ParsedMapFileResult Parse(IExternalFileRecord record, IParseStatus status)
            {
                // A missing path throws FileNotFoundException here, which
                // AFailedParseIsListedAsAnError expects to find as the record's exception.
                string[] lines = File.ReadAllLines(record.FilePath);
                // A single report with done equal to total, such as 3 of 3 for the three-line
                // file.
                status.ReportProgress(new ProgressInfo(lines.Length, lines.Length));
                // Every warning carries position 0; for "one", "", "three" exactly one message
                // results, which Assert.Single(info.Messages) checks.
                var messages = lines.Where(l => l.Length == 0).Select(l => new FileParseMessage(0, ErrorSeverity.Warning, "empty line")).ToList();
                // No maps are returned, and the final true is what the test later reads back as
                // IsComplete.
                return new ParsedMapFileResult(new List<ExternalMapInfo>(), messages, record.FilePath, true);
            }
        }

        [Fact]
        public void AnOpenedFileIsParsedByItsImporterAndListedUntilRemoved()
        {
            string path = Path.Combine(dir, "a.lines");
            File.WriteAllLines(path, new[] { "one", "", "three" });
            var importer = new LineCountImporter();
            var manager = new ExternalFileManager();
            manager.RegisterImporter(importer);
            var events = new List<FileRecordEventArgs.EventType>();
            // The handler sits in a local so that GC.KeepAlive at the end holds it, since the
            // manager is not expected to keep subscribers alive.
            EventHandler<FileRecordEventArgs> handler = (s, e) => events.Add(e.Events);
            manager.SubscribeAll(handler);

            // An extension with no registered importer is refused with false.
            Assert.False(manager.Open(Path.Combine(dir, "b.other"), true));
            Assert.True(manager.Open(path, true));

            Assert.Same(manager, importer.ParentManager);
            FileRecordInfo info = Assert.Single(manager.GetFileRecords(null, false, false));
            Assert.Equal(FileStatus.COMPLETE, info.Status);
            Assert.Equal("Lines", info.Label);
            Assert.Equal("a.lines", info.Record.FileName);
            Assert.Single(info.Messages);
            Assert.True(info.ParseResult.IsComplete);
            Assert.Contains(FileRecordEventArgs.EventType.ProgressChanged, importer.ViewUpdates);
            Assert.Equal(FileRecordEventArgs.EventType.Complete, importer.ViewUpdates.Last());
            Assert.Contains(FileRecordEventArgs.EventType.Complete, events);
            Assert.Empty(manager.GetFileRecords(new[] { "Other" }, false, false));

            // Removal should raise RecordRemoved as the last event subscribers hear.
            Assert.True(manager.RemoveFile(path));
            Assert.Empty(manager.GetFileRecords(null, false, true));
            Assert.Equal(FileRecordEventArgs.EventType.RecordRemoved, events.Last());
            GC.KeepAlive(handler);
        }

        /// <summary>A view closed without unsubscribing is not kept alive by the manager, which lives on.</summary>
        [Fact]
        public void AViewLeftSubscribedIsNotKeptAliveByTheManager()
        {
            var manager = new ExternalFileManager();
            // The list is created only inside SubscribeView, so once that call returns no local
            // here can root it.
            WeakReference view = SubscribeView(manager);
            // Collecting, running finalizers and collecting again also frees anything that
            // finalizers released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.False(view.IsAlive);
            // Keeps the manager alive, so the list's collection cannot be put down to the manager
            // itself going away.
            GC.KeepAlive(manager);
        }

        /// <summary>
        /// NoInlining keeps the closure and its list out of the caller's frame, where they could
        /// stay rooted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static WeakReference SubscribeView(ExternalFileManager manager)
        {
            var events = new List<FileRecordEventArgs.EventType>();
            // The lambda captures the list, so the list lives exactly as long as the manager keeps
            // the delegate reachable.
            manager.SubscribeFile("a.lines", (s, e) => events.Add(e.Events));
            return new WeakReference(events);
        }

        /// <summary>The list's path box follows the selection when the selected file is removed.</summary>
        [Fact]
        public void RemovingTheSelectedFileLeavesThePathBoxOnTheSelectionThatFollows()
        {
            var manager = new ExternalFileManager();
            manager.RegisterImporter(new LineCountImporter());
            foreach (string name in new[] { "a.lines", "b.lines" })
            {
                File.WriteAllText(Path.Combine(dir, name), "one");
                manager.Open(Path.Combine(dir, name), true);
            }
            using (var list = new ExternalFileManagerControl { ExternalFileManager = manager })
            {
                string b = Path.Combine(dir, "b.lines");
                Assert.True(list.SelectRecord(manager.GetFileRecord(b).Record));
                // Reads the private field "textBoxPath" by reflection; renaming that field breaks
                // this test.
                var path = (Control)typeof(ExternalFileManagerControl).GetField("textBoxPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(list);
                Assert.Equal(b, path.Text);

                manager.RemoveFile(b);

                // After removal the box must show the path of whatever row is now selected, or be
                // empty when none is.
                Assert.Equal(list.GetSelectedRecord()?.Record.FilePath ?? "", path.Text);
            }
        }

        /// <summary>
        /// The list shows the path of the file selected in it when that file is its first row,
        /// which the grid takes as it fills (the External File form opening its first file).
        /// </summary>
        [Fact]
        public void TheFileSelectedInTheFirstRowHasItsPathInThePathBox()
        {
            var manager = new ExternalFileManager();
            manager.RegisterImporter(new LineCountImporter());
            string a = Path.Combine(dir, "a.lines");
            File.WriteAllText(a, "one");
            manager.Open(a, true);
            using (var list = new ExternalFileManagerControl { ExternalFileManager = manager })
            {
                Assert.True(list.SelectRecord(manager.GetFileRecord(a).Record));
                var path = (Control)typeof(ExternalFileManagerControl).GetField("textBoxPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(list);
                Assert.Equal(a, path.Text);
            }
        }

        [Fact]
        public void AFailedParseIsListedAsAnError()
        {
            var importer = new LineCountImporter();
            var manager = new ExternalFileManager();
            manager.RegisterImporter(importer);

            // A missing file still counts as opened because its extension has an importer; the
            // failure shows only in the record's status.
            Assert.True(manager.Open(Path.Combine(dir, "missing.lines"), false));

            FileRecordInfo info = Assert.Single(manager.GetFileRecords(null, false, false));
            Assert.Equal(FileStatus.ERROR, info.Status);
            Assert.IsType<FileNotFoundException>(info.Exception);
            // The view's last update for a failed parse carries the Error flag.
            Assert.Equal(FileRecordEventArgs.EventType.Error, importer.ViewUpdates.Last());
        }
    }
}
