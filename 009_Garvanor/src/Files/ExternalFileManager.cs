/*
 * Keeps a case-insensitive, path-keyed table of the external files opened in the session, each
 * tied to the importer that its extension selects. Open and ParseAsync both pass through
 * StartRecord, which reuses an unchanged and unfailed record or makes a new one, and then through
 * StartParse, which runs the importer's Parse on the task queue (or inline when there is no queue)
 * and ends in Finish. The importer reports progress and messages through a ParseStatus, and each
 * change refreshes the importer's view and raises events to three subscriber sets: all files, by
 * label and by path. One lock guards the importers, the records and the subscriber tables, while
 * stored-record loading, record creation and event raising run outside it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JetBrains.Annotations;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Config;
using NorveRel.Files;
using NorveRel.Session;
using NorveRel.Tree;

namespace Garvanor.Files
{
	/// <summary>
	/// Keeps the external files that the user opens: picks the importer of each file by its
	/// extension, parses it on the task queue, shows the importer's view of it and tells the
	/// subscribers of every change to the records.
	/// </summary>
	public class ExternalFileManager
	{
		/// <summary>
		/// Ids of data read from files count down from here: negative, so that no id a database
		/// hands out is met and the program takes them as invalid (a file's track, its features).
		/// </summary>
		private const long FIRST_LOCAL_ID = -1L;

		/// <summary>
		/// Static and shared by every manager, changed only through Interlocked. The first
		/// GenerateNextLocalTrackId call turns -1 into -2 and returns -2.
		/// </summary>
		private static long lastLocalId = FIRST_LOCAL_ID;

		/// <summary>
		/// Guards importers, records and all three event tables, including subscribing.
		/// </summary>
		private readonly object syncRoot = new object();
		private readonly List<FileHandlerWrapper> importers = new List<FileHandlerWrapper>();
		/// <summary>
		/// Paths differ only in case map to one record, so "A.txt" and "a.TXT" share an entry.
		/// </summary>
		private readonly Dictionary<string, FileRecordInfo> records = new Dictionary<string, FileRecordInfo>(StringComparer.OrdinalIgnoreCase);
		private readonly FileEventWrapper allEvents = new FileEventWrapper();
		/// <summary>
		/// Wrappers are created on first subscription to a label or path and dropped again in
		/// Unsubscribe once they report not alive.
		/// </summary>
		private readonly Dictionary<string, FileEventWrapper> labelEvents = new Dictionary<string, FileEventWrapper>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, FileEventWrapper> fileEvents = new Dictionary<string, FileEventWrapper>(StringComparer.OrdinalIgnoreCase);

		public ITaskQueue Queue { get; set; }

		public ISessionLogger Logger { get; set; }

		public TreeStore TreeStore { get; set; }

		/// <summary>
		/// Where the importers' views are updated; null runs the updates on the worker thread.
		/// </summary>
		public ISynchronizeInvoke SyncContext { get; set; }

		public ConnectionGroupManager ConnectionGroupManager { get; private set; }

		public void Configure([CanBeNull] ConnectionGroupManager connectionGroupManager)
		{
			ConnectionGroupManager = connectionGroupManager;
		}

		#region Local ids

		public static NumId GenerateNextLocalTrackId()
		{
			return new NumId(Interlocked.Decrement(ref lastLocalId));
		}

		public static IEnumerable<NumId> GenerateNextLocalIds(int count)
		{
			// Reserves the whole block in one atomic step. Example: with lastLocalId at -5 and
			// count 3, last is -8 and the ids yielded are -6, -7, -8. Because this is an iterator,
			// the reservation happens only when enumeration starts, and each new enumeration
			// reserves a fresh block.
			long last = Interlocked.Add(ref lastLocalId, -count);
			for (long id = last + count - 1; id >= last; id--)
				yield return new NumId(id);
		}

		#endregion

		#region Importers

		public void RegisterImporter([NotNull] IExternalFileImporter importer)
		{
			lock (syncRoot)
			{
				// A second registration of the same instance, compared by reference, is ignored.
				if (importers.Any(w => w.Importer == importer))
					return;
				importer.ParentManager = this;
				importers.Add(new FileHandlerWrapper(importer));
			}
		}

		public IExternalFileImporter GetImporterByLabel(string label)
		{
			// Returns the first registered importer whose label matches ignoring case, or null.
			lock (syncRoot)
				return importers.Select(w => w.Importer).FirstOrDefault(i => string.Equals(i.ExternalFileLabel, label, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The importer that reads files of the path's extension; a path of a compressed file is
		/// judged by the extension before the compression's.
		/// </summary>
		public IExternalFileImporter GetImporterForFile(string path)
		{
			// For "data.txt.gz" the extension is first "gz", so the name without it, "data.txt",
			// gives "txt". The first registered importer listing that extension wins.
			string name = Path.GetFileName(path ?? "");
			string ext = NormalizeExtension(Path.GetExtension(name));
			if (ext == "gz" || ext == "zip")
				ext = NormalizeExtension(Path.GetExtension(Path.GetFileNameWithoutExtension(name)));
			lock (syncRoot)
				return importers.Select(w => w.Importer).FirstOrDefault(i => i.SupportedExtensions.Any(e => NormalizeExtension(e) == ext));
		}

		public IEnumerable<Qualara.GUI.QuickSearchGrid.FieldInfo> GetExtraFields(string label)
		{
			return GetImporterByLabel(label)?.ExtraFields ?? Enumerable.Empty<Qualara.GUI.QuickSearchGrid.FieldInfo>();
		}

		private static string NormalizeExtension(string ext)
		{
			// Makes "*.TXT", ".txt" and " txt " all compare as "txt".
			return (ext ?? "").Trim().TrimStart('*').TrimStart('.').ToLowerInvariant();
		}

		/// <summary>
		/// Filters the dialog to the files of the labelled importers, all importers when no label
		/// is given.
		/// </summary>
		public void ConfigureFileDialog(FileDialog dialog, [CanBeNull] ICollection<string> labels)
		{
			List<IExternalFileImporter> selected;
			lock (syncRoot)
				selected = importers.Select(w => w.Importer)
					.Where(i => labels == null || labels.Count == 0 || labels.Contains(i.ExternalFileLabel, StringComparer.OrdinalIgnoreCase))
					.ToList();
			// Each filter is "label files|*.a;*.b", and string.Join below turns the pairs into the
			// single Filter string the dialog expects.
			var filters = selected.Select(i => i.ExternalFileLabel + " files|" + Patterns(i.SupportedExtensions)).ToList();
			if (selected.Count > 1)
				filters.Insert(0, "All supported files|" + Patterns(selected.SelectMany(i => i.SupportedExtensions)));
			filters.Add("All files|*.*");
			dialog.Filter = string.Join("|", filters);
			// FilterIndex is 1-based, so this picks the combined entry when several importers are
			// selected and the single importer's entry otherwise. With no importer selected, only
			// "All files" remains.
			dialog.FilterIndex = 1;
		}

		public void ConfigureFileDialogByExtension(FileDialog dialog, string extension)
		{
			// A made-up file name sends the extension through GetImporterForFile's matching. An
			// unknown extension yields null, which lists every importer.
			IExternalFileImporter importer = GetImporterForFile("file." + NormalizeExtension(extension));
			ConfigureFileDialog(dialog, importer == null ? null : new[] { importer.ExternalFileLabel });
		}

		private static string Patterns(IEnumerable<string> extensions)
		{
			// Distinct runs after normalizing, so "*.TXT" and "txt" produce one pattern.
			return string.Join(";", extensions.Select(NormalizeExtension).Distinct().Select(e => "*." + e));
		}

		#endregion

		#region Records

		/// <summary>
		/// The records of the labelled importers (all when no label is given), copied so that the
		/// caller may hold them. With <paramref name="load"/> the importers that have not yet read
		/// their stored records read them first.
		/// </summary>
		public IList<FileRecordInfo> GetFileRecords([CanBeNull] ICollection<string> labels, bool load, bool showMissingFiles)
		{
			// Loading happens before the lock because LoadStoredRecords takes the lock itself and
			// calls importers outside it.
			if (load)
				LoadStoredRecords();
			lock (syncRoot)
			{
				// Clones are returned so callers cannot change the shared records; a status set
				// later is not seen in a copy.
				return records.Values
					.Where(r => labels == null || labels.Count == 0 || labels.Contains(r.Label, StringComparer.OrdinalIgnoreCase))
					.Where(r => showMissingFiles || r.Status != FileStatus.MISSING)
					.Select(r => (FileRecordInfo)r.Clone())
					.ToList();
			}
		}

		private void LoadStoredRecords()
		{
			List<FileHandlerWrapper> toLoad;
			lock (syncRoot)
				toLoad = importers.Where(w => !w.RecordsLoaded).ToList();
			foreach (FileHandlerWrapper wrapper in toLoad)
			{
				// The flag is set before loading, so an importer whose load returns null or throws
				// is not asked again.
				wrapper.RecordsLoaded = true;
				IEnumerable<IExternalFileRecord> stored = wrapper.Importer.LoadExternalRecords();
				if (stored == null)
					continue;
				lock (syncRoot)
				{
					foreach (IExternalFileRecord record in stored)
					{
						// A path already in the table, for example one opened earlier in the
						// session, keeps its current record.
						if (record?.FilePath == null || records.ContainsKey(record.FilePath))
							continue;
						// URLs are marked NEW without a check. A local path that no longer exists
						// is MISSING and is hidden unless showMissingFiles is set.
						records[record.FilePath] = new FileRecordInfo(record, wrapper.Importer)
						{
							Status = IsUrl(record.FilePath) || File.Exists(record.FilePath) ? FileStatus.NEW : FileStatus.MISSING
						};
					}
				}
			}
		}

		[CanBeNull]
		public FileRecordInfo GetFileRecord(string path)
		{
			lock (syncRoot)
				return path != null && records.TryGetValue(path, out FileRecordInfo info) ? info : null;
		}

		/// <summary>
		/// Opens the file: shows its importer's view and parses it in the background. With
		/// <paramref name="add"/> the record is kept in the list of files; otherwise it is shown
		/// once. Returns false when no importer reads the file.
		/// </summary>
		public bool Open(string path, bool add)
		{
			FileRecordInfo info = StartRecord(path, add);
			if (info == null)
				return false;
			// The view is shown before parsing starts. A new record's ParseResult is still null,
			// while a reused record passes the result it already holds.
			info.Control = info.Importer.DisplayUserInterface(info.Record, info.ParseResult);
			if (info.Control != null)
			{
				info.Control.Disposed += info.HandleControlDisposed;
				if (info.Control is Form form)
					form.FormClosing += info.HandleFormClosing;
			}
			StartParse(info);
			return true;
		}

		/// <summary>
		/// Parses the file in the background without showing it. Returns false when no importer
		/// reads the file.
		/// </summary>
		public bool ParseAsync(string path, bool add = false)
		{
			FileRecordInfo info = StartRecord(path, add);
			if (info == null)
				return false;
			StartParse(info);
			return true;
		}

		private FileRecordInfo StartRecord(string path, bool add)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			IExternalFileImporter importer = GetImporterForFile(path);
			if (importer == null)
				return null;

			// An id is taken on every call, even when the old record is reused below.
			var record = new ExternalFileRecord(GenerateNextLocalTrackId(), path);
			if (!IsUrl(path) && File.Exists(path))
			{
				var fileInfo = new FileInfo(path);
				record.FileLength = fileInfo.Length;
				record.TimeStamp = fileInfo.LastWriteTime;
			}

			IExternalFileRecord stored = record;
			bool replaced = false;
			if (add)
				stored = importer.CreateOrReplaceRecord(record, out replaced) ?? record;

			FileRecordInfo info;
			lock (syncRoot)
			{
				// The old record is reused only if the importer kept it, it belongs to the same
				// importer, its file attributes compare equal and its last parse neither failed
				// nor was cancelled. A failed or cancelled file is therefore parsed again.
				if (records.TryGetValue(path, out FileRecordInfo old) && !replaced && old.Importer == importer
					&& !old.Record.FileAttributesDiffer(stored) && old.Status != FileStatus.ERROR && old.Status != FileStatus.CANCELLED)
				{
					return old;
				}
				// The old record's control is carried over, so an open view keeps receiving
				// updates from the new record.
				info = new FileRecordInfo(stored, importer) { IsTemporary = !add, Control = old?.Control };
				records[path] = info;
			}
			Notify(info, FileRecordEventArgs.EventType.RecordChanged);
			return info;
		}

		private void StartParse(FileRecordInfo info)
		{
			// A reused record that is already loading or loaded is not parsed a second time; its
			// view is only refreshed.
			if (info.Status == FileStatus.LOADING || info.Status == FileStatus.COMPLETE)
			{
				UpdateImporterView(info, FileRecordEventArgs.EventType.Complete);
				return;
			}
			info.Status = FileStatus.LOADING;
			info.Exception = null;
			// The lambdas send a result, an exception or a cancellation into Finish. Cancellation
			// is passed as OperationCanceledException so that Finish marks the record CANCELLED.
			var task = new WorkTaskInfo<FileRecordInfo, ParsedMapFileResult>(
				(i, status) => i.Importer.Parse(i.Record, new ParseStatus(this, i, status)),
				null,
				(i, result) => Finish(i, result, null),
				(i, ex) => Finish(i, null, ex),
				null,
				false,
				i => Finish(i, null, new OperationCanceledException()));
			if (Queue == null)
			{
				// Without a queue the file is parsed on the caller's thread.
				try
				{
					// Blocks the caller until Parse returns, with a fresh cancellable task
					// standing in for the queue's status.
					Finish(info, info.Importer.Parse(info.Record, new ParseStatus(this, info, new SimpleCancellableTask())), null);
				}
				catch (Exception ex)
				{
					Finish(info, null, ex);
				}
				return;
			}
			Queue.EnqueueTask(task, info, true);
		}

		private void Finish(FileRecordInfo info, ParsedMapFileResult result, Exception error)
		{
			FileRecordEventArgs.EventType flags;
			// An OperationCanceledException thrown by the importer itself also counts as a stop,
			// not as an error.
			if (error is OperationCanceledException)
			{
				info.Status = FileStatus.CANCELLED;
				flags = FileRecordEventArgs.EventType.Stopped;
			}
			else if (error != null)
			{
				info.Status = FileStatus.ERROR;
				info.Exception = error;
				Logger?.LogExceptionAsync(error, "Parsing " + info.Record.FilePath);
				flags = FileRecordEventArgs.EventType.Error;
			}
			else
			{
				info.Status = FileStatus.COMPLETE;
				info.ParseResult = result;
				// Messages are replaced only when the result brings its own; otherwise the ones
				// reported during the parse remain.
				if (result?.Messages != null)
					info.Messages = result.Messages;
				flags = FileRecordEventArgs.EventType.Complete;
			}
			// Progress is cleared before the view update, so the final view sees no progress.
			info.Progress = null;
			UpdateImporterView(info, flags);
			Notify(info, flags);
		}

		internal void ReportProgress(FileRecordInfo info, ProgressInfo progress, ParsedMapFileResult parsed)
		{
			info.Progress = progress;
			// A partial result replaces the held one, so the view can show data before the parse
			// ends.
			if (parsed != null)
				info.ParseResult = parsed;
			UpdateImporterView(info, FileRecordEventArgs.EventType.ProgressChanged);
			Notify(info, FileRecordEventArgs.EventType.ProgressChanged);
		}

		internal void ReportParseMessages(FileRecordInfo info, IEnumerable<FileParseMessage> messages)
		{
			// Treats null on either side as empty and builds a new list each time.
			info.Messages = (info.Messages ?? Enumerable.Empty<FileParseMessage>()).Concat(messages ?? Enumerable.Empty<FileParseMessage>()).ToList();
			Notify(info, FileRecordEventArgs.EventType.ParseMessagesChanged);
		}

		private void UpdateImporterView(FileRecordInfo info, FileRecordEventArgs.EventType flags)
		{
			Control control = info.Control;
			// The lambda reads the record's progress and result when it runs, not when it is
			// queued, so a posted update shows the latest values.
			Action update = () => info.Importer.UpdateProgress(control, info.Record, info.Progress, info.ParseResult, flags);
			// Updates go to the control's thread when it has one. Without a control they go to
			// SyncContext if that needs an invoke; in every other case they run on the current
			// thread.
			if (control != null && control.InvokeRequired)
				control.BeginInvoke(update);
			else if (control == null && SyncContext != null && SyncContext.InvokeRequired)
				SyncContext.BeginInvoke(update, null);
			else
				update();
		}

		public bool RemoveFile(string path)
		{
			FileRecordInfo info;
			lock (syncRoot)
			{
				if (path == null || !records.TryGetValue(path, out info))
					return false;
				// The record leaves the table first, so later lookups no longer find it.
				records.Remove(path);
			}
			Queue?.CancelByArgs<FileRecordInfo>(i => i == info);
			// Only records the importer stores are deleted from it.
			if (!info.IsTemporary)
				info.Importer.DeleteRecord(info.Record);
			// REMOVED makes ParseStatus.IsCancelled return true, so a running parse that polls it
			// will stop.
			info.Status = FileStatus.REMOVED;
			Notify(info, FileRecordEventArgs.EventType.RecordRemoved);
			return true;
		}

		/// <summary>
		/// Ties the file to a map set in the background, through its importer, and tells the
		/// subscribers once done.
		/// </summary>
		public void UpdateMapSetAsync(string path, NumId mapSetId, string mapSetName, IEnumerable<KeyValuePair<string, NumId>> mapMatches)
		{
			FileRecordInfo info = GetFileRecord(path);
			if (info == null)
				return;
			var matches = mapMatches?.ToList() ?? new List<KeyValuePair<string, NumId>>();
			Func<FileRecordInfo, ITaskStatus, bool> work = (i, status) =>
			{
				// the match form hands the id alone: the name (stored, and listed under Map Set) is the tree's
				if (mapSetName == null && mapSetId.IsValid)
					mapSetName = TreeStore?.GetMapSetName(mapSetId);
				// The record takes the new map set whatever UpdateMapSet returns, and subscribers
				// are told in both cases.
				bool updated = i.Importer.UpdateMapSet(i.Record, mapSetId, mapSetName, matches);
				i.Record.MapSetId = mapSetId;
				i.Record.MapSetName = mapSetName;
				return updated;
			};
			if (Queue == null)
			{
				work(info, null);
				Notify(info, FileRecordEventArgs.EventType.RecordChanged);
				return;
			}
			Queue.EnqueueTask(work, (i, updated) => Notify(i, FileRecordEventArgs.EventType.RecordChanged), info);
		}

		private static bool IsUrl(string path)
		{
			return Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && !uri.IsFile;
		}

		#endregion

		#region Subscriptions

		public void SubscribeAll(EventHandler<FileRecordEventArgs> handler)
		{
			lock (syncRoot)
				allEvents.RecordsChanged += handler;
		}

		public void SubscribeLabel(string label, EventHandler<FileRecordEventArgs> handler)
		{
			lock (syncRoot)
				GetWrapper(labelEvents, label).RecordsChanged += handler;
		}

		public void SubscribeFile(string path, EventHandler<FileRecordEventArgs> handler)
		{
			lock (syncRoot)
				GetWrapper(fileEvents, path).RecordsChanged += handler;
		}

		public void Unsubscribe(EventHandler<FileRecordEventArgs> handler)
		{
			lock (syncRoot)
			{
				allEvents.RecordsChanged -= handler;
				foreach (FileEventWrapper wrapper in labelEvents.Values.Concat(fileEvents.Values))
					wrapper.RecordsChanged -= handler;
				DropDead(labelEvents);
				DropDead(fileEvents);
			}
		}

		private static FileEventWrapper GetWrapper(IDictionary<string, FileEventWrapper> wrappers, string key)
		{
			// A null key becomes "", matching Notify, which looks up a null label as "".
			if (!wrappers.TryGetValue(key ?? "", out FileEventWrapper wrapper))
				wrappers[key ?? ""] = wrapper = new FileEventWrapper();
			return wrapper;
		}

		private static void DropDead(IDictionary<string, FileEventWrapper> wrappers)
		{
			foreach (string key in wrappers.Where(p => !p.Value.IsAlive).Select(p => p.Key).ToList())
				wrappers.Remove(key);
		}

		private void Notify(FileRecordInfo info, FileRecordEventArgs.EventType flags)
		{
			var e = new FileRecordEventArgs(flags);
			// Targets are gathered under the lock and raised after it is released, so handlers run
			// without holding it. The order is all, then label, then path.
			var targets = new List<FileEventWrapper>();
			lock (syncRoot)
			{
				targets.Add(allEvents);
				if (labelEvents.TryGetValue(info.Label ?? "", out FileEventWrapper byLabel))
					targets.Add(byLabel);
				if (info.Record?.FilePath != null && fileEvents.TryGetValue(info.Record.FilePath, out FileEventWrapper byFile))
					targets.Add(byFile);
			}
			foreach (FileEventWrapper target in targets)
				target.OnRecordsChanged(e);
		}

		#endregion

		/// <summary>
		/// What an importer sees of the parse it runs: progress and messages go to the record and
		/// its subscribers, cancelling goes to the queued task.
		/// </summary>
		private class ParseStatus : IParseStatus
		{
			private readonly ExternalFileManager manager;
			private readonly FileRecordInfo info;
			private readonly ICancellableTask task;
			/// <summary>
			/// Tripped only from IsCancelled or Cancel, so the token reflects cancellation only
			/// once one of them has been called.
			/// </summary>
			private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

			public ParseStatus(ExternalFileManager manager, FileRecordInfo info, ICancellableTask task)
			{
				this.manager = manager;
				this.info = info;
				this.task = task;
			}

			public ProgressInfo Progress
			{
				get => task.Progress;
				set => Report(value);
			}

			public bool IsCancelled()
			{
				// Removing the file counts as a cancel even when the queued task was not
				// cancelled.
				bool cancelled = task.IsCancelled() || info.Status == FileStatus.REMOVED;
				if (cancelled && !cancellation.IsCancellationRequested)
					cancellation.Cancel();
				return cancelled;
			}

			public bool Cancel()
			{
				cancellation.Cancel();
				// Trips the token for code that watches it and also cancels the queued task.
				return task.Cancel();
			}

			public bool CanContinue(ProgressInfo progress)
			{
				// Each progress report is also a cancellation check.
				Report(progress);
				return !IsCancelled();
			}

			public void Report(ProgressInfo value)
			{
				ReportProgress(value);
			}

			public void ReportParseMessages(IEnumerable<FileParseMessage> message)
			{
				manager.ReportParseMessages(info, message);
			}

			public void ReportProgress(ProgressInfo progress, ParsedMapFileResult parsedData = null)
			{
				// Stores the progress on the task so that the Progress getter returns it.
				task.Progress = progress;
				manager.ReportProgress(info, progress, parsedData);
			}

			public CancellationToken CancellationToken
			{
				get
				{
					// Checks cancellation first, so a token fetched after a cancel or a removal is
					// already cancelled.
					IsCancelled();
					return cancellation.Token;
				}
			}
		}
	}
}
