/*
 * Holds the state an export view shows: column lists, progress, preferences, row count, error and
 * busy flags, around a fixed description, primary key column and internal column list. Update
 * folds an ExportData change into that state, and Clone copies it with fresh lists so one copy can
 * change without touching the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Export
{
    public class ExportViewModel : ICloneable
    {
        public IList<IExportDataColumn> AllColumns { get; set; }
        public IList<IExportDataColumn> BusyColumns { get; set; }
        public bool IsExportingToFile { get; set; }
        public ProgressInfo Progress { get; set; }
        public virtual ExportPreferences Preferences { get; set; }
        public int TotalRowCount { get; set; }
        public string ErrorMessage { get; set; }
        public Exception Error { get; set; }
        public bool Busy { get; set; }

        public string Description { get; }
        public IExportDataColumn PrimaryKeyColumn { get; }
        public IList<IExportDataColumn> AllInternalColumns { get; }

        /// <summary>
        /// The other properties are set before the description is checked, but a null or empty
        /// description still throws, so no model is returned. Internal columns are copied into a
        /// new list, and null becomes an empty list.
        /// </summary>
        public ExportViewModel(string description, IExportDataColumn primaryKeyColumn, IList<IExportDataColumn> allInternalColumns) {
            PrimaryKeyColumn = primaryKeyColumn;
            AllInternalColumns = allInternalColumns?.ToList() ?? new List<IExportDataColumn>();
            AllColumns = new List<IExportDataColumn>();
            BusyColumns = new List<IExportDataColumn>();
            IsExportingToFile = false;
            if (description == null)
            {
                throw new ArgumentNullException(nameof(description));
            }

            if (description.Equals(string.Empty))
            {
                throw new ArgumentException(nameof(description) + " cannot be empty.");
            }

            Description = description;
        }


        public bool Update(ExportData data) {
            if (data.Progress != null && !Equals(Progress, data.Progress)) {
                Progress = data.Progress;
            }
            // Runs after the progress step, so a cancelled or complete update clears progress even
            // if it also carried a new value.
            if (data.Cancelled != null && data.Cancelled.Value) {
                Progress = null;
            }
            if (data.Complete != null && data.Complete.Value) {
                Progress = null;
            }
            if (data.Error != null && !Equals(Error, data.Error)) {
                Error = data.Error;
            }
            if (data.RetrievedColumns != null && data.RetrievedColumns.Count > 0) {
                // LinkedSet keeps first-seen order without duplicates, so existing columns stay in
                // place and new ones are appended; AllColumns is replaced only when the elements
                // differ, and a null AllColumns stays null.
                LinkedSet<IExportDataColumn> retrievedColumns = new LinkedSet<IExportDataColumn>();
                if (AllColumns != null) {
                    retrievedColumns.AddRange(AllColumns);
                }
                retrievedColumns.AddRange(data.RetrievedColumns);
                if (AllColumns != null && !retrievedColumns.ContainsSameElements(AllColumns)) {
                    AllColumns = retrievedColumns;
                }
            }
            // A boxed int and a boxed int? holding a value compare equal when the numbers match.
            if (data.ExpectedRowCount != null && !Equals(TotalRowCount, data.ExpectedRowCount)) {
                TotalRowCount = data.ExpectedRowCount.Value;
            }
            // Always returns true, whether or not anything changed.
            return true;
        }


        public object Clone() {
            // Lists, preferences and progress are copied, but the columns inside the lists and the
            // Error exception are shared with the original.
            ExportViewModel exportModel = new ExportViewModel(Description, PrimaryKeyColumn, AllInternalColumns) {
                AllColumns = AllColumns?.ToList() ?? new List<IExportDataColumn>(),
                Busy = Busy,
                BusyColumns = BusyColumns?.ToList() ?? new List<IExportDataColumn>(),
                Preferences = (ExportPreferences) Preferences?.Clone(),
                Progress = Progress != null ? new ProgressInfo(Progress.Progress, Progress.Maximum, Progress.UserObject) : null,
                TotalRowCount = TotalRowCount,
                IsExportingToFile = IsExportingToFile,
                Error = Error,
                ErrorMessage = ErrorMessage
            };
            return exportModel;
        }

    }
}
