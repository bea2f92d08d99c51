/*
 * Contract for importing one kind of external map file; its ExternalFileManager is set through
 * ParentManager. It advertises a label and supported extensions. It parses a file record into a
 * ParsedMapFileResult while reporting to an IParseStatus. It builds and updates a UI control for a
 * record. It also manages stored records: creating or replacing, loading, deleting and linking
 * them to a map set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Files;
using Qualara.Db;
using JetBrains.Annotations;

namespace Garvanor.Files
{
    public interface IExternalFileImporter
    {
        ExternalFileManager ParentManager { get; set; }

        [Obsolete]
        bool OpenExternalFile(string path);

        FileSizeWarningInfo? FileSizeWarningInfo { get; }

        Control DisplayUserInterface(IExternalFileRecord record,
            ParsedMapFileResult parseResult = null);

        IList<FieldInfo> ExtraFields { get; }

        /// <summary>
        /// The control, the progress and the result may each be null, but the record must not be;
        /// flags carries the event type.
        /// </summary>
        void UpdateProgress([CanBeNull] Control control,
            [NotNull] IExternalFileRecord record,
            [CanBeNull] ProgressInfo progress,
            [CanBeNull] ParsedMapFileResult result,
            FileRecordEventArgs.EventType flags);

        [NotNull]
        string ExternalFileLabel { get; }

        [NotNull]
        IEnumerable<string> SupportedExtensions { get; }

        ParsedMapFileResult Parse(IExternalFileRecord record, IParseStatus status);

        /// <summary>
        /// The out flag reports whether an existing record was replaced.
        /// </summary>
        IExternalFileRecord CreateOrReplaceRecord(IExternalFileRecord fileRecord, out bool recordReplaced);

        IEnumerable<IExternalFileRecord> LoadExternalRecords();

        bool DeleteRecord(IExternalFileRecord record);

        bool UpdateMapSet(IExternalFileRecord record, NumId mapSetId, string mapSetName, IEnumerable<KeyValuePair<string, NumId>> mapMatches);
    }
}
