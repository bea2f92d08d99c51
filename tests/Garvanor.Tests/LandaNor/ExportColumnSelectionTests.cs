/*
 * Drives ExportUiColumnManager and ExportUiFactory with four hand-made columns. Id is the key
 * column, InternalId an internal column, and Name the one selected at first. NewManager subscribes
 * to both manager events before Init, so the field list it captures is the one Init publishes.
 * Later tests attach their own selection counters after Init. The factory tests call the tree
 * builder and the format and row-scope rule builders directly.
 */
using System.Collections.Generic;
using System.Linq;
using LandaNor.ExportEngine.UI;
using NorveRel.Export;
using static NorveRel.CommonModels.Maps;
using static NorveRel.Export.ExportPreferences;
using Xunit;

namespace Garvanor.Tests.LandaNor
{
    /// <summary>
    /// The export screen's column selection: the field list that the column chooser shows, kept by
    /// ExportUiColumnManager, the column tree that ExportUiFactory builds for it, and the
    /// factory's rules for which file formats and row scopes go together.
    /// </summary>
    public class ExportColumnSelectionTests
    {
        /// <summary>
        /// Id, Start and InternalId are typed as long; Name passes only a name and a category.
        /// </summary>
        private static readonly ExportDataColumn Id = new ExportDataColumn("Id", ExportDataColumnCategory.BASIC, typeof(long));
        private static readonly ExportDataColumn Name = new ExportDataColumn("Name", ExportDataColumnCategory.BASIC);
        private static readonly ExportDataColumn Start = new ExportDataColumn("Start", ExportDataColumnCategory.BASIC, typeof(long));
        private static readonly ExportDataColumn InternalId = new ExportDataColumn("InternalId", ExportDataColumnCategory.BASIC, typeof(long));

        /// <summary>
        /// shown is the live list that ExportColumnFieldsChanged keeps refilling, so callers see
        /// later changes. selectionEvents, by contrast, is only the count at the moment Init
        /// returned.
        /// </summary>
        private static ExportUiColumnManager NewManager(out List<ExportColumnFieldInfo> shown, out int selectionEvents)
        {
            var manager = new ExportUiColumnManager();
            var fields = new List<ExportColumnFieldInfo>();
            // A one-element array holds the counter because a lambda cannot capture an out
            // parameter; the field list is captured through a local for the same reason.
            var events = new int[1];
            // Each event replaces the list's contents in place, so the reference handed out
            // through shown stays current.
            manager.ExportColumnFieldsChanged += (s, e) => { fields.Clear(); fields.AddRange(e.Fields); };
            manager.SelectedColumnsChanged += (s, e) => events[0]++;
            // Id is passed only as the key, not in the first column list, yet it still appears
            // first among the fields.
            manager.Init(new List<IExportDataColumn> { Name, Start, InternalId }, new List<IExportDataColumn> { Name },
                Id, new List<IExportDataColumn> { InternalId }, new ExportUiFactory(), false);
            shown = fields;
            selectionEvents = events[0];
            return manager;
        }

        /// <summary>
        /// Single throws if a column is missing or listed twice, so each lookup also asserts that
        /// the column appears exactly once.
        /// </summary>
        private static ExportColumnFieldInfo Field(IEnumerable<ExportColumnFieldInfo> fields, IExportDataColumn column) =>
            fields.Single(f => f.Column.Equals(column));

        [Fact]
        public void InitShowsEveryColumnWithTheKeySelectedAndMaskedAndInternalIdsMasked()
        {
            NewManager(out var shown, out var selectionEvents);

            Assert.Equal(new[] { "Id", "Name", "Start", "InternalId" }, shown.Select(f => f.Column.Name));
            Assert.True(Field(shown, Id).Selected && Field(shown, Id).Masked);
            Assert.True(Field(shown, Name).Selected && !Field(shown, Name).Masked);
            Assert.False(Field(shown, Start).Selected || Field(shown, Start).Masked);
            Assert.True(Field(shown, InternalId).Masked && !Field(shown, InternalId).Selected);
            // Init raises SelectedColumnsChanged exactly once.
            Assert.Equal(1, selectionEvents);
        }

        [Fact]
        public void ChangingTheSelectionKeepsTheKeyAndHiddenInternalIdsUnticked()
        {
            var manager = NewManager(out var shown, out _);
            var events = 0;
            manager.SelectedColumnsChanged += (s, e) => events++;

            // Name is dropped, Start is added, and InternalId is asked for as well.
            manager.SelectedColumns = new List<IExportDataColumn> { Start, InternalId };

            Assert.True(Field(shown, Id).Selected);
            Assert.False(Field(shown, Name).Selected);
            Assert.True(Field(shown, Start).Selected);
            // Hidden internal ids stay unticked, though the selection keeps them.
            Assert.False(Field(shown, InternalId).Selected);
            // SelectedColumns holds Start and InternalId only, so the key is ticked in the fields
            // without being counted here.
            Assert.Equal(2, manager.SelectedColumns.Count);
            Assert.Contains(InternalId, manager.SelectedColumns);
            Assert.Equal(1, events);

            // The same set in another order raises no new event, so the comparison ignores order.
            manager.SelectedColumns = new List<IExportDataColumn> { InternalId, Start };
            Assert.Equal(1, events);
        }

        [Fact]
        public void ReplacingTheColumnsDropsSelectedOnesAndPutsTheKeyBackSelected()
        {
            var manager = NewManager(out var shown, out _);
            var events = 0;
            manager.SelectedColumnsChanged += (s, e) => events++;

            // Name was selected and is missing from the new list, and dropping it raises one
            // selection event. Id is absent from the fields because it is not in the list.
            manager.AllColumns = new List<IExportDataColumn> { Start };
            Assert.Equal(new[] { "Start" }, shown.Select(f => f.Column.Name));
            Assert.Equal(1, events);

            // Once Id is back in the list, its field returns selected and masked, with a second
            // selection event.
            manager.AllColumns = new List<IExportDataColumn> { Start, Id };
            Assert.True(Field(shown, Id).Selected && Field(shown, Id).Masked);
            Assert.Equal(2, events);
        }

        [Fact]
        public void ColumnTreeGroupsUnregisteredColumnsAndDropsEmptyGroups()
        {
            var factory = new ExportUiFactory();
            // Registering a group returns the id that column nodes registered under it then carry
            // as ParentId.
            var sequence = factory.RegisterOrganizationalNode("Sequence");
            var upstream = new ExportDataColumn("UpstreamSeq", ExportDataColumnCategory.SEQUENCE);
            factory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "UpstreamSeq", sequence);
            var qualifier = new ExportDataColumn("Colour", ExportDataColumnCategory.QUALIFIER);

            // Only upstream has a registered node. The unregistered qualifier lands in a
            // "Qualifier" group, while the basic Name lands in "Other".
            var nodes = factory.BuildExportColumnTree(new IExportDataColumn[] { upstream, qualifier, Name });

            Assert.Equal(sequence, nodes.Single(n => upstream.Equals(n.Column)).ParentId);
            var qualifierNode = nodes.Single(n => qualifier.Equals(n.Column));
            Assert.Equal("Qualifier", nodes.Single(n => n.NodeId == qualifierNode.ParentId).Caption);
            var nameNode = nodes.Single(n => Name.Equals(n.Column));
            Assert.Equal("Other", nodes.Single(n => n.NodeId == nameNode.ParentId).Caption);

            var onlyRegistered = new ExportUiFactory();
            var group = onlyRegistered.RegisterOrganizationalNode("Sequence");
            onlyRegistered.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "UpstreamSeq", group);
            // Group nodes are the ones without a column. With only a registered column present, no
            // fallback group is built, leaving "Sequence" alone.
            var captions = onlyRegistered.BuildExportColumnTree(new IExportDataColumn[] { upstream })
                .Where(n => n.Column == null).Select(n => n.Caption);
            Assert.Equal(new[] { "Sequence" }, captions);
        }

        [Fact]
        public void FileFormatRulesOfferGenbankOnlyForPreviewRowsOfOneAnnotationOrMarkerTrack()
        {
            var rules = new ExportUiFactory().CreateExportFileOptionRules(new List<ExportFileOptions> {
                new CsvExportFileOptions(), new FastaExportFileOptions(), new GenbankExportFileOptions() });

            var genbank = rules.Single(r => r.ExportFileOptions is GenbankExportFileOptions);
            Assert.Equal(new[] { ExportRowsOption.PREVIEW_ROWS }, genbank.AllowedExportRowsOptions);
            Assert.Equal(new[] { ExportSourceType.SINGLE_TRACK }, genbank.AllowedExportSourceTypes);
            Assert.Equal(new[] { TrackType.ANNOT_TRACK, TrackType.MARKER_TRACK }, genbank.AllowedTrackTypes);
            var fasta = rules.Single(r => r.ExportFileOptions is FastaExportFileOptions);
            // FASTA is offered only when at least one sequence column is present.
            Assert.False(fasta.IsAllowedWithNoSequenceColumns);
            Assert.Contains(ExportRowsOption.ALL_ROWS, fasta.AllowedExportRowsOptions);
            // Only the formats offered get rules, and each row scope lists the formats it allows.
            Assert.Single(new ExportUiFactory().CreateExportFileOptionRules(new List<ExportFileOptions> { new CsvExportFileOptions() }));
            // This factory is given no format list, so the counts that follow come from its own
            // set of formats.
            var rowRules = new ExportUiFactory().CreateExportRowsOptionsRules();
            Assert.Equal(3, rowRules.Single(r => r.ExportRowsOption == ExportRowsOption.PREVIEW_ROWS).AllowedExportFileOptions.Count);
            Assert.Equal(2, rowRules.Single(r => r.ExportRowsOption == ExportRowsOption.ALL_ROWS).AllowedExportFileOptions.Count);
        }
    }
}
