/*
 * Lists external file records in a grid and keeps the list current as the assigned
 * ExternalFileManager reports changes. Setting ExternalFileManager, FileLabels or ShowMissingFiles
 * unsubscribes from the manager, resubscribes for the current label filter, then rebuilds the
 * columns and reloads the records. Each change notification reloads the records, but the grid's
 * items are swapped only when a snapshot of the visible values differs. Selection is carried
 * across reloads by file path, and the handleSelection flag keeps the grid's own selection events
 * quiet while items are replaced.
 */
using Qualara;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.GUI.FileSource;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.Files;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.XtraEditors;
using Garvanor.Forms.ExternalFile;
using Garvanor.IoC;
using ServiceStack;

namespace Garvanor.Files
{
	/// <summary>
	/// A user control for displaying the status of multiple external files using a <see cref="QuickSearchGridEx"/>.
	/// </summary>
	[Description("Displays a list of all known external files, along with their status.")]
	public partial class ExternalFileManagerControl : XtraUserControl
	{
		/// <summary>
		/// Snapshot of the values a row shows that can change (path, map set, progress, status
		/// text, exception), read once when the key is built; sets of these keys tell RefreshItems
		/// whether anything visible differs.
		/// </summary>
		private struct FileRecordInfoKey : IEquatable<FileRecordInfoKey>
		{
			public readonly string FilePath;
			public readonly ProgressInfo Progress;
			public readonly string MapSetName;
			public readonly string StatusText;
			public readonly Exception Exception;

			public FileRecordInfoKey(FileRecordInfo info)
			{
				FilePath = info.Record.FilePath;
				MapSetName = info.Record.MapSetName;
				Progress = info.Progress;
				StatusText = info.StatusText;
				Exception = info.Exception;
			}

			/// <summary>
			/// Progress and Exception go through object.Equals, so they match by their own Equals
			/// override or else by reference.
			/// </summary>
			public bool Equals(FileRecordInfoKey other)
			{
				return string.Equals(FilePath, other.FilePath) && Equals(Progress, other.Progress)
				       && string.Equals(MapSetName, other.MapSetName) && string.Equals(StatusText, other.StatusText)
				       && Equals(Exception, other.Exception);
			}

			public override bool Equals(object obj)
			{
				if(ReferenceEquals(null, obj)) return false;
				return obj is FileRecordInfoKey && Equals((FileRecordInfoKey) obj);
			}

			/// <summary>
			/// Combines the five hashes with multiplier 397, a null field adding 0; unchecked lets
			/// overflow wrap instead of throwing. With only FilePath set to hash h the result is
			/// h*397^4 wrapped to 32 bits.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked
				{
					int hashCode = (FilePath != null ? FilePath.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ (Progress != null ? Progress.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ (MapSetName != null ? MapSetName.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ (StatusText != null ? StatusText.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ (Exception != null ? Exception.GetHashCode() : 0);
					return hashCode;
				}
			}
		}

		/// <summary>
		/// Null means no label filter. An empty set also subscribes to all files and hides the
		/// Label column, but it is still passed to GetFileRecords as a filter.
		/// </summary>
		private ICollection<string> fileLabels;
		private bool showMissingFiles;
		private ExternalFileManager externalFileManager;
		/// <summary>
		/// Cleared by RefreshItems while it replaces items, so selection events the grid raises
		/// mid-swap don't update the buttons or raise SelectionChanged.
		/// </summary>
		private bool handleSelection;
		private const string FIELD_STATUS = "StatusText";
		private const string FIELD_PROGRESS = "ProgressValue";
		/// <summary>
		/// Path waiting to be selected. It is cleared only when a matching row is selected or
		/// SelectRecord(null) is called, so a path not yet in the grid is retried at the end of the
		/// next ToggleColumnsAndRefresh.
		/// </summary>
		private string nextSelectedPath;

		#region Properties

		[Description("If false, none of the search options will be shown.")]
		[DefaultValue(true)]
		public bool SearchEnabled
		{
			get { return grid.SearchEnabled; }
			set { grid.SearchEnabled = value; }
		}

		[Description(
			"A pipe-separated list of allowed labels; for example, "
			+ "\"BedGraph|Excel\".If not null, only shows files with the given labels."
		)]
		[DefaultValue(null)]
		public string FileLabels
		{
			// Labels are joined in HashSet order, which may differ from the order that was set.
			get { return fileLabels == null ? null : QualaraUtil.JoinString(fileLabels, "|"); }
			set
			{
				// Null clears the filter and does nothing if none was set. Otherwise the text is
				// split on '|' with empty entries dropped and duplicates merged, so
				// "BedGraph||Excel|Excel" becomes {BedGraph, Excel}; an unchanged set returns
				// before anything is resubscribed or rebuilt.
				if(value == null)
				{
					if(fileLabels == null)
						return;
					DetachEvents();
					fileLabels = null;
				}
				else
				{
					HashSet<string> newLabels = new HashSet<string>(
						value.Split(new char[]{'|'}, StringSplitOptions.RemoveEmptyEntries)
					);

					if(QualaraUtil.SetsEqual(newLabels, fileLabels))
						return;
					DetachEvents();
					fileLabels = newLabels;
				}

				// Reached only after a real change; AttachEvents subscribes per label or to all
				// files depending on the new value.
				AttachEvents();

				ToggleColumnsAndRefresh();
			}
		}

		[Description(
			"If true, also displays any filenames from UserSettings"
			+ " that are not cached in SQLite (or any other local DB)"
		)]
		[DefaultValue(true)]
		public bool ShowMissingFiles
		{
			get { return showMissingFiles; }
			set
			{
				// Returns early so an unchanged value doesn't rebuild the columns.
				if(showMissingFiles == value)
					return;
				showMissingFiles = value;
				ToggleColumnsAndRefresh();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ExternalFileManager ExternalFileManager
		{
			get { return externalFileManager; }
			set
			{
				// Detach runs while the old manager is still referenced, so it is the old one that
				// loses the handler. A null value only detaches, because AttachEvents and
				// ToggleColumnsAndRefresh both do nothing without a manager.
				if(externalFileManager == value)
					return;

				DetachEvents();

				externalFileManager = value;

				AttachEvents();

				ToggleColumnsAndRefresh();
			}
		}

		#endregion

		#region Event declarations

		[Description("Fires when selection is changed in the grid.")]
		public event EventHandler SelectionChanged;

		#endregion

		#region Constructors

		public ExternalFileManagerControl()
		{
			InitializeComponent();

			// Same default as the DefaultValue attribute on ShowMissingFiles.
			handleSelection = true;
			showMissingFiles = true;

			// So that we can reference the column implicitly
			grid.DataSource = new QuickSearchDataSourceEx {
				ItemType = typeof(FileRecordInfo)
			};
		}

		#endregion

		#region Handle user control events

		private void ExternalFileManagerControl_Load(object sender, EventArgs e)
		{
			// The URL button's visibility follows the feature flag, which defaults to true; in the
			// designer it keeps its designed visibility.
			if(!GuiUtils.IsDesignMode(this))
			{
				buttonOpenUrl.Visible = Hades.IsFeatureEnabled("barButtonOpenURL", true);
			}

			grid.SortBy("Record.FileName", ListSortDirection.Ascending);

			// Manual handling of TimeProgress as percent complete (StatusText is a string)
			grid.CellStyleHandler = grid_cellStyle;
			// Attaching the disposal handler here means a control that was never loaded doesn't
			// register it.
			grid.CellWidgetHandler = grid_cellWidget;

			// Detach events when disposal occurs.
			Disposed += (s, e2) => { DetachEvents(); };
		}

		// Manual handling of TimeProgress (and StatusText) fields
		private void grid_cellWidget(ICellWidgetEventArgs args)
		{
			// The widget depends on the row's status. LOADING shows a progress bar in the Progress
			// column only, and ERROR shows a button in the Status column only. Any other status
			// forces plain text in every column, overriding the Progress widget declared on that
			// field. For LOADING and ERROR, the other columns keep whatever widget args already
			// carries.
			FileRecordInfo info = args.Item as FileRecordInfo;
			if(info == null)
				return;

			switch(info.Status)
			{
				case FileStatus.LOADING:
				{
					if(args.FieldName == FIELD_PROGRESS)
					{
						args.Widget = Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Progress;
					}
					break;
				}
				case FileStatus.ERROR:
				{
					if(args.FieldName == FIELD_STATUS)
					{
						args.Widget = Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Button;
					}
					break;
				}
				default:
				{
					args.Widget = Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Text;
					break;
				}
			}
		}

		// Manual handling of Error text format
		private void grid_cellStyle(ICellStyleEventArgs args)
		{
			FileRecordInfo info = args.Item as FileRecordInfo;
			if(info == null)
				return;
			// Every cell of an errored row is drawn in red, not just the Status cell.
			if(info.Status == FileStatus.ERROR)
			{
				args.ForeColor = Color.Red;
			}
		}

		#endregion

		#region Event handling

		private void DetachEvents()
		{
			if(externalFileManager == null)
				return;

			externalFileManager.Unsubscribe(manager_filesChanged);
		}

		/// <summary>
		/// A non-empty label set subscribes once per label; a null or empty set subscribes to all
		/// files.
		/// </summary>
		private void AttachEvents()
		{
			if(externalFileManager == null)
				return;

			if(fileLabels != null && fileLabels.Count > 0)
			{
				foreach(string label in fileLabels)
				{
					externalFileManager.SubscribeLabel(label, manager_filesChanged);
				}
			}
			else
			{
				externalFileManager.SubscribeAll(manager_filesChanged);
			}
		}

		#endregion

		#region Records handling

		/// <summary>
		/// Does nothing in the designer or without a manager. It builds six built-in fields, then
		/// appends each label's extra fields. For example, two labels with two extras each give ten
		/// fields, of which only the first six are docked left. All work runs inside one
		/// PerformUpdate batch.
		/// </summary>
		private void ToggleColumnsAndRefresh()
		{
			if(GuiUtils.IsDesignMode(this))
				return;
			if(externalFileManager == null)
				return;

			FieldList fields = new FieldList {
				new Qualara.GUI.QuickSearchGrid.FieldInfo(
					"Record.FileName", "File", typeof(string), true
				) { ToolTipPropertyName = "Record.FilePath" },
				new Qualara.GUI.QuickSearchGrid.FieldInfo("Label", "Type", typeof(string), true),
				new Qualara.GUI.QuickSearchGrid.FieldInfo(
					"TimeStampText", "Time Stamp", typeof(string), true
				),
				new Qualara.GUI.QuickSearchGrid.FieldInfo(
					FIELD_PROGRESS, "Progress", typeof(int?), true
				) { Widget = Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Progress },
				new Qualara.GUI.QuickSearchGrid.FieldInfo(
					FIELD_STATUS, "Status", typeof(string), true
				),
				new Qualara.GUI.QuickSearchGrid.FieldInfo(
					"Record.MapSetName", "Map Set", typeof(string), true
				)
			};

			// Counted before the extras are appended, so the docking loop below touches only the
			// built-in columns.
			int builtInFieldCount = fields.Count;

			if(fileLabels != null)
			{
				foreach(Qualara.GUI.QuickSearchGrid.FieldInfo field in fileLabels.SelectMany(label =>
					externalFileManager.GetExtraFields(label)))
				{
					fields.Add(field);
				}
			}

			using(grid.PerformUpdate())
			{
				// Don't want to Clear() the grid when nothing changed.
				if(!QualaraUtil.SetsEqual(grid.DataSource.Fields, fields))
				{
					// Fields are reassigned only when they differ, since assigning them resets the
					// grid.
					grid.DataSource.Fields = fields;
				}

				grid.DataSource.Fields["Label"].Visible =
					fileLabels != null && fileLabels.Count > 0;

				// Left-dock all fields from the FileRecordInfo item that are declared first
				for(int i = 0; i < builtInFieldCount; ++i)
				{
					grid.DockColumn(fields[i].PropertyName, DockStyle.Left);
				}

				// Passes load=true so the manager loads records; afterwards the sort is applied,
				// columns are fitted and any pending path is selected.
				RefreshItems(true);

				grid.SortBy("Record.FileName", ListSortDirection.Ascending);

				grid.AutoFitColumns();

				SelectRecordByPath();
			}
		}

		/// <summary>
		/// Compares the new records with the grid's current items as key sets, ignoring order and
		/// duplicates. Only when they differ are the items replaced and the previous selection
		/// restored by path. One selection event is raised after the swap if restoring failed, or
		/// if nothing was selected before and the grid now has a row selected. For example, if the
		/// selected file disappeared, SelectRecord returns false and listeners are notified once.
		/// </summary>
		private void RefreshItems(bool load = false)
		{
			if(externalFileManager == null)
				return;

			IList<FileRecordInfo> newItems = externalFileManager.GetFileRecords(
				fileLabels, load, showMissingFiles
			);

			// Don't refresh the items in the grid if nothing changed in the items.
			if(!QualaraUtil.SetsEqual(ToItemKeys(newItems), ToItemKeys((IEnumerable) grid.Items)))
			{
				handleSelection = false;

				FileRecordInfo selected = GetSelectedRecord();

				grid.Items = newItems;

				// If we couldn't re-select something, or the grid took its first row where nothing
				// was selected, notify listeners of changed selection
				bool selectionChanged = !SelectRecord(selected == null ? null : selected.Record)
					|| selected == null && GetSelectedRecord() != null;

				handleSelection = true;

				if(selectionChanged)
					grid_SelectionChanged(grid, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Each item is cast to FileRecordInfo in the foreach, so any other item type throws.
		/// </summary>
		private HashSet<FileRecordInfoKey> ToItemKeys(IEnumerable items)
		{
			HashSet<FileRecordInfoKey> keys = new HashSet<FileRecordInfoKey>();

			foreach(FileRecordInfo info in items)
			{
				keys.Add(new FileRecordInfoKey(info));
			}

			return keys;
		}

		#endregion

		#region Handle events

		/// <summary>
		/// The event args are not read, so every kind of change triggers the same refresh without
		/// loading (load defaults to false), followed by refitting the columns.
		/// </summary>
		private void manager_filesChanged(object sender, FileRecordEventArgs e)
		{
			this.UIThread(() =>
			{
				using(grid.PerformUpdate())
				{
					RefreshItems();

					grid.AutoFitColumns();
				}
			});
		}

		private void grid_SelectionChanged(object sender, EventArgs e)
		{
			// Skipped while RefreshItems is swapping items; RefreshItems raises the event itself
			// afterwards when needed.
			if(!handleSelection)
				return;

			FileRecordInfo selectedItem = GetSelectedRecord();
			if(selectedItem != null)
			{
				buttonDeleteRecord.Enabled = true;
				textBoxPath.Text = selectedItem.Record.FilePath;
			}
			else
			{
				buttonDeleteRecord.Enabled = false;
				textBoxPath.Text = "";
			}

			OnSelectionChanged();
		}

		#endregion

		#region IFileManager methods

		public FileRecordInfo GetSelectedRecord()
		{
			IList<FileRecordInfo> items = grid.GetSelectedItems<FileRecordInfo>();
			// The designer sets MultiSelect to false, so at most one row is selected; returns null
			// when nothing is selected.
			return items == null ? null : items.FirstOrDefault();
		}

		/// <summary>
		/// Null clears both the selection and any pending path, and returns true. Otherwise the
		/// path is stored and looked up; false means it isn't in the grid yet and stays pending.
		/// </summary>
		public bool SelectRecord(IExternalFileRecord record)
		{
			if(record == null)
			{
				grid.SelectNone();
				nextSelectedPath = null;
				return true;
			}

			nextSelectedPath = record.FilePath;
			return SelectRecordByPath();
		}

		/// <summary>
		/// Returns true without selecting when the items are not FileRecordInfo rows, such as
		/// before any items are set, and the path stays pending. The match is case-insensitive and
		/// takes the first matching row.
		/// </summary>
		private bool SelectRecordByPath()
		{
			// If we don't have any items to search, we can't select the current one.
			if(!(grid.Items is IEnumerable<FileRecordInfo> infos))
				return true;

			int index = infos.IndexOf(
				file => file.Record.FilePath.EqualsIgnoreCase(nextSelectedPath)
			);
			if(index == -1)
				return false;

			grid.SelectedRowIndexes = new[] { index };
			nextSelectedPath = null;
			return true;
		}

		#endregion

		#region Handle UI events

		/// <summary>
		/// Asks for confirmation and then only calls RemoveFile; this handler doesn't touch the
		/// grid.
		/// </summary>
		private void buttonDeleteRecord_Click(object sender, EventArgs e)
		{
			if(ExternalFileManager == null)
				return;

			FileRecordInfo info = GetSelectedRecord();
			if(info == null)
				return;

			DialogResult r = XtraMessageBox.Show(
				this,
				"Remove " + info.Record.FileName + " from the list?",
				"Confirm Remove",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question
			);

			if(r == DialogResult.Yes)
			{
				ExternalFileManager.RemoveFile(info.Record.FilePath);
			}
		}

		private void buttonOpenFile_Click(object sender, EventArgs e)
		{
			if(ExternalFileManager == null)
				return;

			ExternalFileManager.ConfigureFileDialog(openFileDialog, null);

			// The dialog is configured by the manager before being shown; the chosen file is
			// opened only when the user confirms with OK.
			DialogResult r = openFileDialog.ShowDialog(this);

			if(r == DialogResult.OK)
			{
				ExternalFileManager.Open(openFileDialog.FileName, true);
			}
		}

		private void buttonOpenUrl_Click(object sender, EventArgs e)
		{
			if(ExternalFileManager == null)
				return;

			// The current label filter is passed along with the manager.
			GarvanorFileSourceForm.ShowOpenFileDialog(
				FileSourceControl.FileSourceType.Url, fileLabels, this, ExternalFileManager
			);
		}

		#endregion

		#region Protected methods

		protected virtual void OnSelectionChanged()
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call can't make it null.
			EventHandler handler = SelectionChanged;
			if(handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion
	}
}
