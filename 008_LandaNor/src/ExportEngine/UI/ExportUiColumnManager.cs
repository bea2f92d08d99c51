/*
 * Keeps an export UI's column list as immutable ExportColumnFieldInfo entries, in step with
 * separate sets of selected, busy and internal columns. Init resets every set, puts the primary
 * key column into the list and the selection, builds the entries and raises both change events.
 * Later setters and updates replace entries through the Invert/Change methods instead of mutating
 * them. The setters raise ExportColumnFieldsChanged or SelectedColumnsChanged only when an entry
 * or the selection changed. Readers and event handlers get clones of entries and columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara;
using Qualara.Collections.Generic;
using NorveRel.Export;
using JetBrains.Annotations;

namespace LandaNor.ExportEngine.UI
{
	public class ExportUiColumnManager
	{
		public event EventHandler<ExportColumnFieldsChangedEventArgs> ExportColumnFieldsChanged;
		public event EventHandler<ExportColumnFieldChangedEventArgs> ExportColumnFieldChanged;
		public event EventHandler SelectedColumnsChanged;

		/// <summary>
		/// Entries are replaced in place by index, never mutated. New entries are appended at the
		/// end.
		/// </summary>
		private readonly IList<ExportColumnFieldInfo> columnFields;

		private const int UNKNOWN_COLUMN_INDEX = -1;
		private readonly ICollection<IExportDataColumn> selectedColumns;
		/// <summary>
		/// Holds BusyColumns values written before the first Init. Every Init seeds busyColumns
		/// from it.
		/// </summary>
		private IList<IExportDataColumn> busyColumnsOnInit;
		private readonly ICollection<IExportDataColumn> busyColumns;
		private IExportUiFactory exportUiFactory;
		private bool showInternalIds;
		private IExportDataColumn primaryKeyColumn;
		private readonly ICollection<IExportDataColumn> internalColumns;
		/// <summary>
		/// Stays false until the first Init reaches its end. While it is false, the BusyColumns
		/// setter only stores its value.
		/// </summary>
		private bool init;

		/// <summary>
		/// Each read builds a new list of cloned entries.
		/// </summary>
		public IList<ExportColumnFieldInfo> ColumnFields => columnFields.Select(cf => cf.Clone() as ExportColumnFieldInfo).ToList();

		public IList<IExportDataColumn> AllColumns
		{
			get => columnFields.Select(c => c.Column.Clone() as IExportDataColumn).ToList();
			// Drops entries whose column is missing from the value and appends entries for new
			// columns. Existing entries are left as they are, and a null value removes every
			// entry. Lookups rely on the column's own Equals and GetHashCode, because Column
			// returns a fresh clone on each read.
			set
			{
				var isSelectedColumnChanged = false;
				var isColumnFieldsChanged = false;
				var newColumnsSet = new HashSet<IExportDataColumn>(value ?? new List<IExportDataColumn>(0));
				// Walks backwards so that RemoveAt does not shift entries not yet visited.
				for (var columnIndex = columnFields.Count - 1; columnIndex >= 0; columnIndex--)
				{
					if (!newColumnsSet.Contains(columnFields[columnIndex].Column))
					{
						var isSelectedColumn = columnFields[columnIndex].Selected;
						if (isSelectedColumn)
						{
							// Dropping a selected entry counts as a selection change, even though
							// selectedColumns keeps the column.
							isSelectedColumnChanged = true;
						}

						columnFields.RemoveAt(columnIndex);
						isColumnFieldsChanged = true;
					}
				}

				// New entries are appended in the HashSet's enumeration order. Their index is
				// UNKNOWN_COLUMN_INDEX until UpdateExportContext sets it.
				foreach (var newColumn in newColumnsSet)
				{
					var found = columnFields.FirstOrDefault(c => c.Column.Equals(newColumn));
					if (found == null)
					{
						var isPrimaryKeyColumn = Equals(primaryKeyColumn, newColumn);
						var selected = isPrimaryKeyColumn || selectedColumns.Contains(newColumn);
						if (selected)
						{
							isSelectedColumnChanged = true;
						}

						var isBusy = busyColumns.Contains(newColumn);
						// && binds tighter than ||, so the primary key is always masked, and an
						// internal column is masked only while internal ids are hidden, the same
						// rule Init uses.
						var masked = isPrimaryKeyColumn || internalColumns.Contains(newColumn) && !showInternalIds;

						// Before Init, exportUiFactory is null, so the caption is null.
						columnFields.Add(new ExportColumnFieldInfo(
							newColumn, UNKNOWN_COLUMN_INDEX, exportUiFactory?.GetCaption(newColumn), newColumn.ValueType,
							selected, masked, isBusy));
						isColumnFieldsChanged = true;
					}
				}

				// The fields-changed event goes out before the selection-changed event, the same
				// order Init uses.
				if (isColumnFieldsChanged)
				{
					OnExportColumnFieldsChanged();
				}

				if (isSelectedColumnChanged)
				{
					OnSelectedColumnsChanged();
				}
			}
		}

		public IList<IExportDataColumn> SelectedColumns
		{
			get => selectedColumns.ToList();
			// Stores the new set as given, but entries follow extra rules. The primary key entry
			// is always selected, and an internal column stays unselected while internal ids are
			// hidden. The getter can therefore differ from the entries' Selected flags.
			set
			{
				var newSelectedColumns = value != null ? new HashSet<IExportDataColumn>(value) : new HashSet<IExportDataColumn>();
				// An equal set returns early, with no events.
				if (this.selectedColumns.ContainsSameElementsFast(newSelectedColumns))
				{
					return;
				}

				this.selectedColumns.Clear();
				this.selectedColumns.AddRange(newSelectedColumns);

				var isChanged = false; // need to be changed in the loop cycle
				for (var index = 0; index < columnFields.Count; index++)
				{
					if (Equals(columnFields[index].Column, primaryKeyColumn))
					{
						if (!columnFields[index].Selected)
						{
							isChanged = true;
							columnFields[index] = columnFields[index].InvertSelected();
						}
					}
					else if (newSelectedColumns.Contains(columnFields[index].Column))
					{
						if (!columnFields[index].Selected && (showInternalIds || !internalColumns.Contains(columnFields[index].Column)))
						{
							isChanged = true;
							columnFields[index] = columnFields[index].InvertSelected();
						}
					}
					else if (columnFields[index].Selected)
					{
						isChanged = true;
						columnFields[index] = columnFields[index].InvertSelected();
					}
				}

				if (!isChanged)
				{
					return;
				}

				OnExportColumnFieldsChanged();
				OnSelectedColumnsChanged();
			}
		}

		public IList<IExportDataColumn> BusyColumns
		{
			get => busyColumns.ToList();
			set
			{
				// Before the first Init, the value is only kept for Init to apply.
				if (!init)
				{
					busyColumnsOnInit = value;
					return;
				}

				var newBusyColumns = value != null ? new HashSet<IExportDataColumn>(value) : new HashSet<IExportDataColumn>();
				if (this.busyColumns.ContainsSameElementsFast(newBusyColumns))
				{
					return;
				}

				this.busyColumns.Clear();
				this.busyColumns.AddRange(newBusyColumns);

				var isChanged = false; // need to be changed in the loop cycle
				for (var index = 0; index < columnFields.Count; index++)
				{
					// Only entries whose busy flag differs are replaced. One
					// ExportColumnFieldsChanged covers all of them, and no selection event is
					// raised.
					if (busyColumns.Contains(columnFields[index].Column))
					{
						if (!columnFields[index].IsBusy)
						{
							columnFields[index] = columnFields[index].InvertIsBusy();
							isChanged = true;
						}
					}
					else if (columnFields[index].IsBusy)
					{
						columnFields[index] = columnFields[index].InvertIsBusy();
						isChanged = true;
					}
				}

				if (isChanged)
				{
					OnExportColumnFieldsChanged();
				}
			}
		}

		public ExportUiColumnManager()
		{
			columnFields = new List<ExportColumnFieldInfo>();
			busyColumns = new HashSet<IExportDataColumn>();
			selectedColumns = new LinkedSet<IExportDataColumn>();
			internalColumns = new HashSet<IExportDataColumn>();
		}

		/// <summary>
		/// Resets all state from the arguments. When allColumns lacks the primary key, the key is
		/// inserted at index 0 of the caller's own list. The selection starts with the primary key,
		/// followed by selectedColumns.
		/// </summary>
		public void Init(
			[NotNull] IList<IExportDataColumn> allColumns, [NotNull] IList<IExportDataColumn> selectedColumns,
			[NotNull] IExportDataColumn primaryKeyColumn, [NotNull] IList<IExportDataColumn> internalColumns,
			[NotNull] IExportUiFactory exportUiFactory, bool showInternalIds)
		{
			// After the first Init, the setter no longer updates busyColumnsOnInit, so a later
			// Init restores that stored list rather than busy columns set since.
			busyColumns.Clear();
			if (busyColumnsOnInit != null)
			{
				busyColumns.AddRange(busyColumnsOnInit);
			}

			this.internalColumns.Clear();
			this.selectedColumns.Clear();
			columnFields.Clear();

			this.exportUiFactory = exportUiFactory;
			this.primaryKeyColumn = primaryKeyColumn;
			this.showInternalIds = showInternalIds;

			this.internalColumns.AddRange(internalColumns);
			this.selectedColumns.Add(primaryKeyColumn);
			this.selectedColumns.AddRange(selectedColumns);

			if (!allColumns.Contains(primaryKeyColumn))
			{
				allColumns.Insert(0, primaryKeyColumn);
			}

			foreach (var newColumn in allColumns)
			{
				// Every entry starts at UNKNOWN_COLUMN_INDEX. A column listed twice in allColumns
				// gets two entries.
				columnFields.Add(new ExportColumnFieldInfo(
					newColumn, UNKNOWN_COLUMN_INDEX, exportUiFactory.GetCaption(newColumn), newColumn.ValueType,
					this.selectedColumns.Contains(newColumn),
					newColumn.Equals(primaryKeyColumn) || (!showInternalIds && this.internalColumns.Contains(newColumn)),
					busyColumns.Contains(newColumn)));
			}

			OnExportColumnFieldsChanged();
			OnSelectedColumnsChanged();
			// Set last, so BusyColumns writes made during the first Init's events above are stored,
			// then applied here.
			if (!init)
			{
				init = true;
				BusyColumns = busyColumnsOnInit;
			}
		}

		/// <summary>
		/// Looks up each entry's column in newContext and uses UNKNOWN_COLUMN_INDEX when it is
		/// absent. For example, a column at index 3 that drops out of the context goes from 3 to
		/// -1. Only changed entries are replaced, and one fields-changed event covers them.
		/// </summary>
		public void UpdateExportContext(ExportContext newContext)
		{
			var isChanged = false;
			for (var i = 0; i < columnFields.Count; i++)
			{
				var field = columnFields[i];
				if (!newContext.TryGetValue(field.Column, out var newColumnIndex))
				{
					newColumnIndex = UNKNOWN_COLUMN_INDEX;
				}

				if (field.ColumnIndex != newColumnIndex)
				{
					columnFields[i] = columnFields[i].ChangeColumnIndex(newColumnIndex);
					isChanged = true;
				}
			}

			if (isChanged)
			{
				OnExportColumnFieldsChanged();
			}
		}

		/// <summary>
		/// Columns without an entry are ignored. A found entry gets the new parameters and a
		/// caption recomputed by the factory. It then raises the single-entry event, not the list
		/// event.
		/// </summary>
		public void UpdateColumnParameter(IExportDataColumn column)
		{
			var index = columnFields.IndexOf(c => c.Column.Equals(column));
			if (index == -1)
			{
				return;
			}

			columnFields[index] = columnFields[index].UpdateColumnParameter(column.Parameters, exportUiFactory);
			OnExportColumnFieldChanged(columnFields[index]);

			if (columnFields[index].Selected)
			{
				// Remove then Add puts the passed column, with its new parameters, back into the
				// selection set. Listeners hear of a selection change even though membership is
				// the same.
				this.selectedColumns.Remove(column);
				this.selectedColumns.Add(column);
				OnSelectedColumnsChanged();
			}
		}

		private void OnExportColumnFieldsChanged()
		{
			// Handlers receive a freshly cloned list from ColumnFields.
			ExportColumnFieldsChanged?.Invoke(this, new ExportColumnFieldsChangedEventArgs(ColumnFields));
		}

		private void OnExportColumnFieldChanged(ExportColumnFieldInfo field)
		{
			ExportColumnFieldChanged?.Invoke(this, new ExportColumnFieldChangedEventArgs(field.Clone() as ExportColumnFieldInfo));
		}

		private void OnSelectedColumnsChanged()
		{
			SelectedColumnsChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Immutable state of one column in the UI. Each change method builds a new instance, cloning
	/// the column on the way in and again on every Column read.
	/// </summary>
	public class ExportColumnFieldInfo : ICloneable
	{
		private readonly IExportDataColumn column;

		/// <summary>
		/// Gives null when the stored column is not ICloneable.
		/// </summary>
		public IExportDataColumn Column => (column as ICloneable)?.Clone() as IExportDataColumn;

		public int ColumnIndex { get; }

		public string Caption { get; }

		public Type DataType { get; }

		public bool Selected { get; }

		public bool Masked { get; }

		public bool IsBusy { get; }

		public ExportColumnFieldInfo(IExportDataColumn column, int columnIndex, string caption, Type dataType, bool selected, bool masked, bool isBusy)
		{
			this.column = column.Clone() as IExportDataColumn;
			ColumnIndex = columnIndex;
			Caption = caption;
			DataType = dataType;
			Selected = selected;
			Masked = masked;
			IsBusy = isBusy;
		}

		public object Clone()
		{
			return new ExportColumnFieldInfo(Column, ColumnIndex, Caption, DataType, Selected, Masked, IsBusy);
		}

		/// <summary>
		/// Formats as, for example, {Name, -1, Selected, !Busy, Masked}. The doubled braces in the
		/// verbatim interpolated string emit literal braces.
		/// </summary>
		public override string ToString()
		{
			var selected = Selected ? "Selected" : "!Selected";
			var busy = IsBusy ? "Busy" : "!Busy";
			var masked = Masked ? "Masked" : "!Masked";
			return $@"{{{Caption}, {ColumnIndex}, {selected}, {busy}, {masked}}}";
		}

		public ExportColumnFieldInfo InvertSelected()
		{
			return new ExportColumnFieldInfo(Column, ColumnIndex, Caption, DataType, !Selected, Masked, IsBusy);
		}

		public ExportColumnFieldInfo InvertIsBusy()
		{
			return new ExportColumnFieldInfo(Column, ColumnIndex, Caption, DataType, Selected, Masked, !IsBusy);
		}

		public ExportColumnFieldInfo ChangeColumnIndex(int newColumnIndex)
		{
			return new ExportColumnFieldInfo(Column, newColumnIndex, Caption, DataType, Selected, Masked, IsBusy);
		}

		/// <summary>
		/// Sets the parameters on a clone and recomputes the caption through the factory. DataType
		/// keeps its old value.
		/// </summary>
		public ExportColumnFieldInfo UpdateColumnParameter(object parameters, IExportUiFactory exportUiFactory)
		{
			var newColumn = Column.Clone() as IExportDataColumn;
			newColumn.Parameters = parameters;
			return new ExportColumnFieldInfo(newColumn, ColumnIndex, exportUiFactory.GetCaption(newColumn), DataType, Selected, Masked, IsBusy);
		}

		public ExportColumnFieldInfo InvertMasked()
		{
			return new ExportColumnFieldInfo(Column, ColumnIndex, Caption, DataType, Selected, !Masked, IsBusy);
		}
	}

	public class ExportColumnFieldsChangedEventArgs : EventArgs
	{
		public IList<ExportColumnFieldInfo> Fields { get; }

		public ExportColumnFieldsChangedEventArgs(IList<ExportColumnFieldInfo> fields)
		{
			Fields = fields;
		}
	}

	public class ExportColumnFieldChangedEventArgs : EventArgs
	{
		public ExportColumnFieldInfo Field { get; }

		public ExportColumnFieldChangedEventArgs(ExportColumnFieldInfo field)
		{
			Field = field;
		}
	}
}
