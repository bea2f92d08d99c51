/*
 * Gives importers a base that stores their label, extensions and optional extra fields, and leaves
 * the UI, the progress display and the parsing to subclasses. Record persistence goes through
 * LoadRecord, SaveRecord and DeleteRecord. By default these find nothing and save nothing, so
 * CreateOrReplaceRecord returns null unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Qualara.Db;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Files;
using JetBrains.Annotations;

namespace Garvanor.Files
{
	public abstract class SimpleFileImporter : IExternalFileImporter
	{
		protected SimpleFileImporter() { }

		protected SimpleFileImporter( [NotNull] string externalFileLabel, [NotNull] IEnumerable<string> supportedExtensions, params FieldInfo[] extraFields )
		{
			if (externalFileLabel == null)
				throw new ArgumentNullException( nameof( externalFileLabel ) );
			if (supportedExtensions == null)
				throw new ArgumentNullException( nameof( supportedExtensions ) );
			ExternalFileLabel = externalFileLabel;
			SupportedExtensions = supportedExtensions;
			// A null or empty extra-field array leaves ExtraFields null rather than an empty list.
			if (extraFields != null && extraFields.Length > 0)
				ExtraFields = extraFields;
		}

		/// <summary>
		/// This passes an empty field array, so ExtraFields stays null.
		/// </summary>
		protected SimpleFileImporter( [NotNull] string externalFileLabel, params string[] extensions ) : this( externalFileLabel, extensions, Array.Empty<FieldInfo>() ) { }

		public ExternalFileManager ParentManager { get; set; }

		[Obsolete]
		public virtual bool OpenExternalFile( string path ) => ParentManager.ParseAsync( path );

		public virtual FileSizeWarningInfo? FileSizeWarningInfo => null;

		public abstract Control DisplayUserInterface( IExternalFileRecord record, ParsedMapFileResult parseResult = null );

		public abstract void UpdateProgress( Control control, IExternalFileRecord record, ProgressInfo progress, ParsedMapFileResult result, FileRecordEventArgs.EventType flags );

		public virtual string ExternalFileLabel { get; private set; }

		public virtual IEnumerable<string> SupportedExtensions { get; private set; }

		protected Control ParentControl { get; set; }

		public virtual IList<FieldInfo> ExtraFields { get; private set; }

		public abstract ParsedMapFileResult Parse( IExternalFileRecord record, IParseStatus status );

		public virtual IExternalFileRecord CreateOrReplaceRecord( IExternalFileRecord fileRecord, out bool recordReplaced )
		{
			recordReplaced = false;
			// If a stored record exists and its file attributes differ, it is deleted, the
			// incoming record is saved and recordReplaced is true. If the attributes match, the
			// stored record is kept and nothing is written.
			var existingRecord = LoadRecord( fileRecord );
			if (existingRecord == null)
				return SaveRecord( fileRecord );
			if (existingRecord.FileAttributesDiffer( fileRecord ))
			{
				recordReplaced = true;
				DeleteRecord( existingRecord );
				return SaveRecord( fileRecord );
			}
			return existingRecord;
		}

		/// <summary>
		/// These are persistence hooks for subclasses. The defaults report no stored record, no
		/// saved record and no deletion.
		/// </summary>
		protected virtual IExternalFileRecord LoadRecord( IExternalFileRecord fileRecord ) => null;

		protected virtual IExternalFileRecord SaveRecord( IExternalFileRecord fileRecord ) => null;

		public virtual IEnumerable<IExternalFileRecord> LoadExternalRecords() => null;

		public virtual bool DeleteRecord( IExternalFileRecord record ) => false;

		public virtual bool UpdateMapSet( IExternalFileRecord record, NumId mapSetId, string mapSetName, IEnumerable<KeyValuePair<string, NumId>> mapMatches ) => false;
	}
}
