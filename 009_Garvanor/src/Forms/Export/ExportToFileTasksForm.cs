/*
 * Lists the manager's export-to-file tasks in a grid, both running and finished, and lets the user
 * cancel a task or reopen the export form with a task's source. The constructor resolves the
 * stores and the ExportManager and subscribes to its events. Both handlers switch to the UI thread
 * and update one shared list of row wrappers, which is bound to the grid once the form is shown. A
 * click on a TaskInfo link runs OpenTask_Execute to load map set or track data, then
 * OpenTask_Complete to open the export form with it. Closing the form asks the manager to drop its
 * finished tasks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Export;
using NorveRel.Tracks;
using NorveRel.Tree;
using TorleNex.Common;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Forms.Export
{
    [Description("Displays all the active export to file tasks in a grid.")]
    public partial class ExportToFileTasksForm : XtraForm
    {
        #region Fields
        /// <summary>
        /// This same list instance becomes the grid's Items in SetupGrid, so it is changed in place
        /// and followed by RefreshDataSource. Assigning a new list here would leave the grid
        /// showing the old one.
        /// </summary>
        private readonly IList<ExportTaskWrapper> exportTasks;
        private readonly ExportManager exportManager;
        /// <summary>
        /// Runs OpenTask_Execute on a task and hands its result, with the task, to
        /// OpenTask_Complete, with this form as the parent control.
        /// </summary>
        private readonly SingleTaskExecutor<ExportTask, ExportLaunchData> taskLauncher;
        /// <summary>
        /// Used as the Cancel column's property name and header. It is also the text of every row's
        /// Cancel link, through ExportTaskWrapper.Cancel.
        /// </summary>
        private const string CANCEL_LINK_PROPERTY_NAME = "Cancel";

        #endregion

        /// <summary>
        /// Store to get track data from.
        /// </summary>
        [Description("Store to get track data from."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public TrackStore TrackStore { get; set; }

        /// <summary>
        /// Store to get map set tree data from.
        /// </summary>
        [Description("Store to get map set tree data from."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public TreeStore TreeStore { get; set; }

        #region Constructors
        /// <summary>
        /// InitializeComponent must run first so gridExportTasks exists. The manager events are
        /// subscribed here, but the grid is only configured in the Shown handler.
        /// </summary>
        public ExportToFileTasksForm()
        {
            InitializeComponent();

            TreeStore = IoC.Hades.Get<TreeStore>();
            TrackStore = IoC.Hades.Get<TrackStore>();

            exportManager = IoC.Hades.Get<ExportManager>();
            exportManager.TasksChanged += exportManager_ExportTasksChanged;
            exportManager.TaskFinished += exportManager_ExportTaskFinished;
            exportTasks = new List<ExportTaskWrapper>();

            taskLauncher = new SingleTaskExecutor<ExportTask, ExportLaunchData>(OpenTask_Execute, OpenTask_Complete, parentControl: this) { AlwaysExecute = true };
        }
        #endregion

        /// <summary>
        /// Swaps in a new wrapper for the finished task so its row is rebuilt, TaskInfo included. A
        /// task that has no row yet is ignored here.
        /// </summary>
        private void exportManager_ExportTaskFinished(object sender, ExportTaskEventArgs e)
        {
            this.UIThread(() =>
            {
                // Matches rows by ExportTask.Equals; -1 means no row wraps this task.
                int taskIndex = exportTasks.IndexOf(et => et.ExportTask.Equals(e.Task));
                if (taskIndex == -1)
                {
                    return;
                }

                exportTasks[taskIndex] = new ExportTaskWrapper(e.Task, TreeStore, TrackStore);
                gridExportTasks.RefreshDataSource();
            });
        }

        /// <summary>
        /// Any change to the manager's task set triggers a full reconcile, run on the UI thread.
        /// </summary>
        private void exportManager_ExportTasksChanged(object sender, EventArgs e)
        {
            this.UIThread(ResetExportTasks);
        }

        /// <summary>
        /// SetupGrid has to run before ResetExportTasks so the fields and the Items binding exist
        /// before the first RefreshDataSource.
        /// </summary>
        private void ExportToFileTasksForm_Shown(object sender, EventArgs e)
        {
            SetupGrid();
            ResetExportTasks();
        }

        private void ExportToFileTasksForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            exportManager.ClearFinishedTasks();
        }

        /// <summary>
        /// Builds the union of the active and finished tasks. The HashSet keeps a task that appears
        /// in both collections to one row. Each task then replaces its existing wrapper in place,
        /// or gets a new wrapper appended at the end. Wrappers whose task is in neither collection
        /// are not removed. For example, rows A, B with active {B, C} and finished {A} become A, B
        /// (both rebuilt) and then C.
        /// </summary>
        private void ResetExportTasks()
        {
            HashSet<ExportTask> rawExportTasks = new HashSet<ExportTask>(exportManager.ExportToFileTasks);
            rawExportTasks.AddRange(exportManager.FinishedExportToFileTasks);

            foreach (ExportTask task in rawExportTasks)
            {
                int taskIndex = exportTasks.IndexOf(et => et.ExportTask.Equals(task));
                if (taskIndex >= 0)
                {
                    exportTasks[taskIndex] = new ExportTaskWrapper(task, TreeStore, TrackStore);
                }
                else
                    exportTasks.Add(new ExportTaskWrapper(task, TreeStore, TrackStore));
            }

            gridExportTasks.RefreshDataSource();
        }

        #region Grid
        /// <summary>
        /// Each field's property name must match a public property of ExportTaskWrapper, because
        /// the grid reads row values by those names. TaskInfo and Cancel show as links and
        /// ProgressPercentage as a progress bar.
        /// </summary>
        private void SetupGrid()
        {
            gridExportTasks.Fields = new Qualara.GUI.QuickSearchGrid.FieldList
                                         {
                                             new Qualara.GUI.QuickSearchGrid.FieldInfo("TaskInfo", "Task Info", true) { Widget = Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Link },
                                             new Qualara.GUI.QuickSearchGrid.FieldInfo("Status", "Status", typeof(string), true),
                                             new Qualara.GUI.QuickSearchGrid.FieldInfo("ProgressPercentage", "Progress", true) { Widget = Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Progress },
                                             new Qualara.GUI.QuickSearchGrid.FieldInfo("OutputFile", "File", true),
                                             new Qualara.GUI.QuickSearchGrid.FieldInfo(CANCEL_LINK_PROPERTY_NAME, CANCEL_LINK_PROPERTY_NAME, true) { Widget = Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Link },
                                         };
            gridExportTasks.Items = exportTasks;

            gridExportTasks.CellLinkClicked += GridExportTasks_CellLinkClicked;
        }

        #region Grid Event Handlers

        /// <summary>
        /// Link clicks are told apart by the field's property name. Cancel cancels the row's task,
        /// and the null-conditional skips rows that are not wrappers. TaskInfo reopens the export
        /// form through taskLauncher. Links in any other field do nothing.
        /// </summary>
        private void GridExportTasks_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            ExportTaskWrapper exportTaskWrapper = e.RowItem as ExportTaskWrapper;
            if(e.Field.PropertyName.Equals(CANCEL_LINK_PROPERTY_NAME))
            {
                exportTaskWrapper?.ExportTask.Cancel();
                return;
            }

            if (e.Field.PropertyName.Equals("TaskInfo"))
            {
                taskLauncher.Execute(exportTaskWrapper.ExportTask);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Each instance carries exactly one of the two values, set by the constructor that built
        /// it; the other stays null. OpenTask_Complete reads whichever property matches the task's
        /// source type.
        /// </summary>
        private class ExportLaunchData
        {
            public TrackMapInfo TrackMapInfo { get; }
            public MapSetPropertiesDb MapSetProperties { get; }

            public ExportLaunchData(TrackMapInfo trackMapInfo)
            {
                TrackMapInfo = trackMapInfo;
            }

            public ExportLaunchData(MapSetPropertiesDb mapSetProperties)
            {
                MapSetProperties = mapSetProperties;
            }
        }

        /// <summary>
        /// Loads the data the export form needs for the source type: map set properties or track
        /// map info. ID_LIST and any other type return null, since OpenTask_Complete builds those
        /// cases from the task's preferences alone.
        /// </summary>
        private ExportLaunchData OpenTask_Execute(ExportTask task)
        {
            switch (task.Preferences.ExportRequest.ExportSourceInfo.SourceType)
            {
                case ExportSourceType.MAP_SET:
                    return new ExportLaunchData(TreeStore.GetMapSetProperties(task.Preferences.ExportRequest.ExportSourceInfo.MapSetId));
                case ExportSourceType.SINGLE_TRACK:
                    return new ExportLaunchData(TrackStore.LoadTrackMapInfo(task.Preferences.ExportRequest.ExportSourceInfo.TrackId));
                default:
                    return null;
            }
        }

        /// <summary>
        /// The launcher is resolved on every call. Any source type without a case here opens
        /// nothing.
        /// </summary>
        private void OpenTask_Complete(ExportTask task, ExportLaunchData exportLaunchData)
        {
            ExportFormLauncher exportLauncher = IoC.Hades.Get<ExportFormLauncher>();
            switch (task.Preferences.ExportRequest.ExportSourceInfo.SourceType)
            {
                case ExportSourceType.MAP_SET:
                    exportLauncher.Show(task.Preferences.ExportRequest.ExportSourceInfo.MapSetId,
                                        exportLaunchData.MapSetProperties.MapSetName,
                                        task.Preferences.ExportRequest.ExportSourceInfo.TrackName);
                    break;
                case ExportSourceType.SINGLE_TRACK:
                    // For "bp" maps the stored (1-based) start and end are shifted down by one to the
                    // map's own coordinates, as the task's region; other distance units pass through
                    // unchanged. E.g. bp start 1, end 100 becomes 0 to 99.
                    IntervalD range = exportLaunchData.TrackMapInfo.MapItem.DistanceUnit.Equals("bp")
                                          ? new IntervalD(exportLaunchData.TrackMapInfo.MapItem.Start.Value - 1, exportLaunchData.TrackMapInfo.MapItem.End.Value - 1)
                                          : new IntervalD(exportLaunchData.TrackMapInfo.MapItem.Start.Value, exportLaunchData.TrackMapInfo.MapItem.End.Value);
                    exportLauncher.Show(exportLaunchData.TrackMapInfo.MapItem.MapId,
                                        exportLaunchData.TrackMapInfo.MapItem.MapName,
                                        exportLaunchData.TrackMapInfo.MapItem.MapSetName,
                                        exportLaunchData.TrackMapInfo.TrackInfo.Name,
                                        range,
                                        task.Preferences.ExportRequest.ExportSourceInfo.MapRegion);
                    break;
                // Prefers the resolved ids grouped by subject type when there is at least one
                // group. Otherwise it falls back to the original subject types and the raw list
                // the user entered.
                case ExportSourceType.ID_LIST:
                    if (task.Preferences.ResolvedIdsBySubjectType != null && task.Preferences.ResolvedIdsBySubjectType.Count > 0)
                    {
                        exportLauncher.Show(task.Preferences.ResolvedIdsBySubjectType);
                    }
                    else
                    {
                        exportLauncher.Show(task.Preferences.OriginalSubjectTypes, task.Preferences.OriginalList);
                    }
                    break;
            }
        }

        /// <summary>
        /// A row object for the grid. Progress and Status read the task live on each refresh, but
        /// TaskInfo is computed once in the constructor. That is why the form replaces wrappers
        /// instead of reusing them.
        /// </summary>
        private class ExportTaskWrapper
        {
            private readonly TreeStore treeStore;
            private readonly TrackStore trackStore;

            public ExportTask ExportTask { get; }

            /// <summary>
            /// Shows 0 while the task has no progress object.
            /// </summary>
            [UsedImplicitly]
            public int ProgressPercentage => ExportTask.Progress?.ProgressPercentage ?? 0;

            [UsedImplicitly]
            public string Status => ExportTask.Status.ToString();

            public string TaskInfo { get; }

            public string OutputFile => ExportTask.Preferences.ExportFileName;

            [UsedImplicitly]
            public string Cancel => ExportToFileTasksForm.CANCEL_LINK_PROPERTY_NAME;

            public ExportTaskWrapper(ExportTask exportTask, TreeStore treeStore, TrackStore trackStore)
            {
                this.treeStore = treeStore;
                this.trackStore = trackStore;
                ExportTask = exportTask;
                TaskInfo = CreateTaskInfo(exportTask);
            }

            /// <summary>
            /// A source type without a case gets an empty TaskInfo, so its link has no text.
            /// </summary>
            private string CreateTaskInfo(ExportTask exportTask)
            {
                IExportRequest request = exportTask.Preferences.ExportRequest;
                switch (request.ExportSourceInfo.SourceType)
                {
                    case ExportSourceType.SINGLE_TRACK:
                        return CreateSingleTrackExportInfo(request);
                    case ExportSourceType.MAP_SET:
                        return CreateMapSetExportInfo(request);
                    case ExportSourceType.ID_LIST:
                        return CreateIdListExportInfo(request);
                    default:
                        return string.Empty;
                }
            }

            private string CreateSingleTrackExportInfo(IExportRequest request)
            {
                // Track data is loaded from the store every time a wrapper is built, which happens
                // on each refresh of the task.
                TrackMapInfo info = trackStore.LoadTrackMapInfo(request.ExportSourceInfo.TrackId);
                // The region is shown 1-based, as the export form's From and To show it. E.g.
                // region 1000..1999 reads "from 1,001 to 2,000". With no region the suffix is
                // empty.
                string regionInfo = request.ExportSourceInfo.MapRegion == null ? string.Empty : $" from {request.ExportSourceInfo.MapRegion.Start + 1:N0} to {request.ExportSourceInfo.MapRegion.End + 1:N0}";
                return info.MapItem.MapSetName + " - " + info.MapItem.MapName + " - " + info.TrackInfo.Name + regionInfo;
            }

            /// <summary>
            /// Shown as the map set's display name followed by the exported track name, for example
            /// "Set - Track".
            /// </summary>
            private string CreateMapSetExportInfo(IExportRequest request)
            {
                return treeStore.LoadMapSet(request.ExportSourceInfo.MapSetId).DisplayName + " - " + request.ExportSourceInfo.TrackName;
            }

            private const int NUMBER_OF_IDS_IN_PREVIEW = 3;
            /// <summary>
            /// Previews at most NUMBER_OF_IDS_IN_PREVIEW ids, each followed by ", ", and then trims
            /// the last separator. For example, ids a, b, c, d give "ID List: a, b, c", and an
            /// empty list gives "ID List: ". The length check keeps Remove from running on an empty
            /// builder, where a negative start index would throw.
            /// </summary>
            private static string CreateIdListExportInfo(IExportRequest request)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < request.ExportSourceInfo.IdentifierList.Count && i < NUMBER_OF_IDS_IN_PREVIEW; i++)
                {
                    sb.AppendFormat("{0}, ", request.ExportSourceInfo.IdentifierList[i]);
                }

                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 2, 2);
                }

                return $"ID List: {sb}";
            }
        }
    }
}
