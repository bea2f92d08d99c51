/*
 * Looks up details for a pasted list of marker names, shows them in a grid, exports their
 * sequences as FASTA and shows where they sit on a chosen map. Get Details runs worker_DoWork
 * under a cancel dialog, and worker_Completed then builds the grid columns from the returned rows,
 * records names that were not found, and starts a map lookup. That lookup's result narrows the map
 * set tree and map list, and each change of selected map loads Start/End coordinates for every row
 * into the grid. The grid's current items are the shared state read by the coordinate, preview and
 * export steps.
 */
using NorveRel.Tree;
using Qualara.GUI;
using Qualara.Threading;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Marker;
using NorveRel.Session;
using TorleNex.Common;
using Qualara.Common;
using Qualara.Db.Query;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Qualara.Diagnostics;
using NorveRel.CommonModels;
using Qualara.GUI.QuickSearchGrid;
using TorleNex.Grid;
using LandaNor;
using Garvanor.IoC;

#pragma warning disable CS0618
namespace Garvanor.Forms.Tools
{
  public class ExportMarkerDetailsToolForm : XtraForm
  {
    /// <summary>
    /// Logger, MarkerDao and DataStore are not set anywhere in this file, and the designer
    /// attributes keep them out of serialization. The worker and executor delegates read them only
    /// when they run, so they must be assigned before Get Details is used.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ISessionLogger Logger { get; set; }
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IMarkerDao MarkerDao { get; set; }
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IDataStore DataStore { get; set; }

    /// <summary>
    /// A new dialog is created on each Get Details click. It is closed in worker_Completed and
    /// receives progress through worker_ReportProgress.
    /// </summary>
    private ThreadCancelForm cancelForm;
    /// <summary>
    /// Pasted names that matched no returned row. It stays null until the first successful lookup.
    /// </summary>
    private List<string> missing;

    private readonly FilteredMapSetTreeModel treeModel;
    private readonly FilteredMapListModel listModel;

    /// <summary>
    /// Given a list of marker ids, this runs a query returning map set id mapped to the ids of maps
    /// holding those markers. findMaps_complete then applies the result to the tree and list
    /// models.
    /// </summary>
    private readonly SingleTaskExecutor<IList<NumId>, IDictionary<NumId, ICollection<NumId>>>
      findMapsExecutor;

    private readonly SingleTaskExecutor<LoadCoordinatesRequest, IDictionary<NumId, MarkerCoordinatesInfo>>
      loadCoordinatesExecutor;

    /// <summary>
    /// Each of these is used as the property name, the column caption and the key into the grid's
    /// FieldList.
    /// </summary>
    private const string START = "Start";
    private const string END = "End";

    private IContainer components;
    private Label label1;
    private SplitContainer splitContainerMain;
    private Button buttonGetDetails;
    private Button buttonGetFasta;
    private ComboBox comboSeqType;
    private Label label2;
    private RadioButton radioMarkerName;
    private RadioButton radioMarkerId;
    private Button buttonMissing;
    private RestoreSessionControl restoreSessionControl1;
    private Label label3;
    private TextBox textBoxSuffix;
    private ToolTip toolTip1;
    private Button buttonClose;
    private Label labelTotal;
    private RadioButton radioAllNames;
    private KeywordEntryList keywordListNames;
    private SplitContainer splitContainerMarkerGrid;
    private QuickSearchGridEx gridMarkerResults;
    private TableLayoutPanel layoutOptions;
    private TabControl tabControlExportOptions;
    private TabPage tabPageExportSeq;
    private GroupBox groupBoxFasta;
    private TabPage tabPageMarkerPositions;
    private TextBox textBoxHeaderPreview;
    private Label labelPreview;
    private SplitContainer splitContainerMarkerPositions;
    private MapSetTreeControl mapSetTreeControl;
    private MapGridViewControl mapGridViewControl;
    private Label labelNoPositions;

    public ExportMarkerDetailsToolForm()
    {
      InitializeComponent();

      // At design time the method returns early, so the models and executors stay unassigned.
      if (GuiUtils.IsDesignMode(this))
        return;

      // The filtered models wrap the main form's shared map set and map models. They let this form
      // hide map sets and maps that lack the markers without changing the main form's view.
      treeModel = new FilteredMapSetTreeModel(MainForm.MainFormInstance.MapSetTreeModel);
      listModel = new FilteredMapListModel(MainForm.MainFormInstance.MapListModel);
      mapSetTreeControl.Model = treeModel;
      mapGridViewControl.Model = listModel;
      listModel.SelectedMapChanged += listModel_SelectedMapChanged;

      // The lambdas read MarkerDao when they execute, not when they are built, so the DAO only
      // needs to be set before the first Execute call.
      findMapsExecutor = new SingleTaskExecutor<IList<NumId>, IDictionary<NumId, ICollection<NumId>>>(
        ids => MarkerDao.GetMapIdsWithMarkers(ids), findMaps_complete, findMaps_busy, this);
      loadCoordinatesExecutor =
        new SingleTaskExecutor<LoadCoordinatesRequest, IDictionary<NumId, MarkerCoordinatesInfo>>(
          req => MarkerDao.GetMarkerCoordinates(req.MapId, req.MarkerIds), loadCoordinates_complete,
          loadCoordinates_busy, this);
    }

    private void ExportMarkerDetailsToolForm_Load(object sender, EventArgs e)
    {
      if (GuiUtils.IsDesignMode(this))
        return;

      Hades.AutoWire(this);
      FormatFastaPreview();
    }

    private void gridMarkers_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
    {
      MarkerDetailsRow row = e.RowItem as MarkerDetailsRow;
      if (row != null)
      {
        // The detail form opens with StartPos 0 and only the id and primary name of the clicked
        // row.
        MarkerDetailsForm.ShowForm(new MarkerDetails {
          MarkerId = row.MarkerId,
          StartPos = 0,
          PrimaryName = row.Name
        }, null, MainForm.MapStage, this, null);
      }
    }

    private void buttonGetDetails_Click(object sender, EventArgs e)
    {
      SessionLogger.LogUserEventAsync(Logger, UserEventType
			.TOOLS_MARKER_DETAILS, keywordListNames.Keywords.Count);
      // Both executors are cancelled before a new lookup. This keeps map and coordinate work
      // started for the previous result set from running on for rows that are about to be
      // replaced.
      findMapsExecutor.Cancel();
      loadCoordinatesExecutor.Cancel();
      cancelForm = new ThreadCancelForm(
        "Getting Details...",
        worker_DoWork, worker_ReportProgress, worker_Completed, keywordListNames.Keywords.ToArray());
      cancelForm.ShowDialog(this);
    }

    private void worker_Completed(object sender, RunWorkerCompletedEventArgs e)
    {
      // On cancellation the method returns without closing cancelForm.
      if (e.Cancelled)
        return;

      if (e.Error != null)
      {
        SessionLogger.LogExceptionAsync(Logger, e.Error);
        MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else
      {
        Results results = e.Result as Results;
        if (results != null)
        {
          IList<MarkerDetailsRow> markerDetailsRows = results.Items;
          IList<string> qualifiers = results.Qualifiers;
          FieldList fields = new FieldList();
          FieldInfo nameField = new FieldInfo("Name", "Marker Name", true) { IsLink = true };
          fields.Add(nameField);
          fields.Add(new FieldInfo("MarkerId", "Marker Id", typeof (NumId), true));
          fields.Add(new FieldInfo("MarkerType", "Marker Type", true));
          fields.Add(new FieldInfo("OrganismName", "Organism Name", true));
          fields.Add(new FieldInfo(START, START, typeof (double?), false) { ValueFormat = "N0" });
          fields.Add(new FieldInfo(END, END, typeof (double?), false) { ValueFormat = "N0" });
          // Only the six fixed columns are docked left. Qualifier, sequence and Names columns are
          // added after the loop, so they stay undocked and scroll.
          foreach (FieldInfo field in fields)
            gridMarkerResults.DockColumn(field.PropertyName, DockStyle.Left);
          // The nested property paths bind a column to one key of each row's Qualifiers or
          // Sequences dictionary.
          foreach (string qualifier in qualifiers)
            fields.Add(new FieldInfo("Qualifiers." + qualifier, qualifier, true));
          comboSeqType.Items.Clear();
          // Sequence types are the distinct keys across all rows, in first-seen order. The same
          // list fills the export combo, so only types present in at least one row can be chosen.
          foreach (string seqType in markerDetailsRows.SelectMany(i => i.Sequences.Keys).Distinct())
          {
            fields.Add(new FieldInfo("Sequences." + seqType, seqType, true));
            comboSeqType.Items.Add(seqType);
          }
          if (markerDetailsRows.Any(i => i.Names.Length > 0))
            fields.Add(new FieldInfo("Names", "Names", true));
          gridMarkerResults.DataSource = new QuickSearchDataSourceEx {
            Fields = fields,
            ItemType = typeof (MarkerDetailsRow),
            Items = markerDetailsRows
          };
          if (comboSeqType.Items.Count > 0)
            comboSeqType.SelectedIndex = 0;

          // Except is an ordinal set difference that also drops duplicates. For example, pasted
          // [a, b, b, c] with returned names [a] gives missing [b, c], a count of 2.
          missing = keywordListNames.Keywords.ToList().Except(markerDetailsRows.Select(i => i.Name)).ToList();
          buttonMissing.Text = string.Format("List of {0} missing markers", missing.Count);
          // The map lookup starts only after the grid has new rows. Its completion reads those
          // rows to load coordinates.
          findMapsExecutor.Execute(markerDetailsRows.Select(m => m.MarkerId).ToList());
        }
      }
      cancelForm.Close();
    }

    private void findMaps_busy(bool busy)
    {
      splitContainerMarkerPositions.Enabled = !busy;
      mapSetTreeControl.SpinnerVisible = busy;
    }

    private void SetCoordinatesBusy(bool busy)
    {
      FieldList fields = gridMarkerResults.Fields;
      if (fields != null)
      {
        fields[START].Busy = busy;
        fields[END].Busy = busy;
      }
    }

    /// <summary>
    /// Example: {S1: [M1, M2], S2: [M3]} keeps map sets S1 and S2 and maps M1, M2 and M3. The tree
    /// is then rebuilt and coordinates load for whatever map is selected after filtering.
    /// </summary>
    private void findMaps_complete(IList<NumId> markerIds, IDictionary<NumId, ICollection<NumId>> mapSetMaps)
    {
      treeModel.RetainMapSets(mapSetMaps.Keys);
      listModel.RetainMaps(mapSetMaps.Values.SelectMany(list => list, (list, mapId) => mapId));
      mapSetTreeControl.PopulateTree(true);
      LoadMarkerCoordinates(listModel.SelectedMap);
    }

    private void loadCoordinates_busy(bool busy)
    {
      // While loading, the Start/End columns are made visible with whole-number format so their
      // busy state shows. MergeMarkerCoordinates then sets the final visibility and format.
      if (busy)
        ShowMarkerCoordinates(true, false);
      SetCoordinatesBusy(busy);
    }

    private void loadCoordinates_complete(LoadCoordinatesRequest req,
      IDictionary<NumId, MarkerCoordinatesInfo> results)
    {
      MergeMarkerCoordinates(results);
    }

    private void worker_ReportProgress(object sender, ProgressChangedEventArgs e)
    {
      if (cancelForm != null)
        cancelForm.SetProgress(e.ProgressPercentage);
    }

    private void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      // The argument is the keyword array passed to ThreadCancelForm. Any other argument leaves
      // e.Result null, and worker_Completed then does nothing but close the dialog.
      string[] ss = e.Argument as string[];
      if (ss != null)
      {
        BackgroundWorker worker = sender as BackgroundWorker;
        var t = worker == null ? null : new BackgroundWorkerTask(worker);
        IList<MarkerDetailsRow> list;
        // Rows are read from the data store cache first. On a miss the whole list is fetched from
        // the DAO and cached with each row's Name as its key.
        if (!DataStore.TryGetMany(ss, out list))
        {
          list = MarkerDao.GetMarkerDetailsRow(ss, t);
          DataStore.SetMany(list, i => i.Name);
        }
        if (list != null)
        {
          // The HashSet removes qualifier keys that repeat across rows. The list is then sorted
          // with NaturalCompare, which gives the qualifier column order.
          var qualifiers = new HashSet<string>(list.SelectMany(m => m.Qualifiers.Keys, (m, k) => k)).ToList();
          qualifiers.Sort((s1, s2) => QualaraUtil.NaturalCompare(s1, s2, false));
          e.Result = new Results { Items = list, Qualifiers = qualifiers };
        }
      }
    }

    private void buttonGetFasta_Click(object sender, EventArgs e)
    {
      // Nothing is exported until a sequence type is chosen. The combo is a drop-down list, so its
      // text is empty only when nothing is selected.
      if (comboSeqType.Text.Length <= 0)
        return;
      bool useId = radioMarkerId.Checked;
      bool useName = radioMarkerName.Checked;
      bool useAllNames = radioAllNames.Checked;
      string suffix = textBoxSuffix.Text;
      string selectedSeqType = comboSeqType.Text;
      SaveFileDialog sd = new SaveFileDialog { Title = "Save FASTA sequences" };
      if (sd.ShowDialog(this) == DialogResult.OK)
      {
        int okCount = 0;
        int skipCount = 0;
        using (QualaraOutFile sw = new QualaraOutFile(sd.FileName, false))
        {
          // Only selected rows are written, each as a header line followed by its sequence on one
          // line. Rows with no sequence of the chosen type are counted as skipped.
          foreach (MarkerDetailsRow item in gridMarkerResults.GetSelectedItems<MarkerDetailsRow>())
          {
            string s;
            if (item.Sequences.TryGetValue(selectedSeqType, out s))
            {
              sw.WriteLine(FormatFastaHeader(item, useId, useName, useAllNames, suffix));
              sw.WriteLine(s);
              okCount++;
            }
            else
            {
              skipCount++;
            }
          }
          MessageBox.Show(string.Format("Exported {0} sequences, skipped {1} sequences", okCount, skipCount));
        }
      }
    }

    private string FormatFastaHeader(MarkerDetailsRow item, bool useId, bool useName, bool useAllNames,
      string suffix)
    {
      // The checked radio picks the label: id first, then name, then all names. If none is
      // checked, the header is just ">" plus the suffix. For example, id 12345 with suffix "_v2"
      // gives ">12345_v2".
      string s = "";
      if (useId)
        s = item.MarkerId.ToString();
      else if (useName)
        s = item.Name;
      else if (useAllNames)
        s = item.Names;
      return ">" + s + suffix;
    }

    private void girdMarkers_SelectionChanged(object sender, EventArgs e)
    {
      FormatFastaPreview();
      buttonGetFasta.Text = string.Format("Export {0} selected sequences in FASTA format",
        gridMarkerResults.SelectedItemCount);
    }

    private void textBoxSuffix_TextChanged(object sender, EventArgs e)
    {
      FormatFastaPreview();
    }

    private void radioOptions_CheckedChanged(object sender, EventArgs e)
    {
      FormatFastaPreview();
    }

    private void FormatFastaPreview()
    {
      IList<MarkerDetailsRow> qss = gridMarkerResults.GetSelectedItems<MarkerDetailsRow>();
      MarkerDetailsRow qs;
      // With no selected row the FASTA controls are disabled and the preview is cleared. Otherwise
      // the preview shows the header the first selected row would get.
      if (qss == null || (qs = qss.FirstOrDefault()) == null)
      {
        groupBoxFasta.Enabled = buttonGetFasta.Enabled = comboSeqType.Enabled = false;
        textBoxHeaderPreview.Text = "";
      }
      else
      {
        groupBoxFasta.Enabled = buttonGetFasta.Enabled = comboSeqType.Enabled = true;
        textBoxHeaderPreview.Text = FormatFastaHeader(qs, radioMarkerId.Checked, radioMarkerName.Checked,
          radioAllNames.Checked, textBoxSuffix.Text);
      }
    }

    private void buttonMissing_Click(object sender, EventArgs e)
    {
      ListForm form = new ListForm(missing);
      form.ShowDialog(this);
    }

    private void keywordListNames_SearchTextChanged(object sender, EventArgs e)
    {
      int n = keywordListNames.Keywords.Count;
      labelTotal.Text = string.Format("Total: {0} markers", n);
    }

    private void mapSetTreeControl_MapSetSelected(object sender, MapSetTreeItemSelectedEventArgs e)
    {
      if (e.IsMapSet)
        mapGridViewControl.SelectMapSet(e.MapSetId);
    }

    private void listModel_SelectedMapChanged(object sender, SelectedMapChangedEventArgs e)
    {
      LoadMarkerCoordinates(e.NewMap);
    }

    private void LoadMarkerCoordinates(IMapItem selectedMap)
    {
      // Items must be a collection of MarkerDetailsRow. Before any results are loaded it is not,
      // and the method does nothing.
      System.Collections.ICollection c = gridMarkerResults.Items as System.Collections.ICollection;
      ICollection<MarkerDetailsRow> rows = c as ICollection<MarkerDetailsRow>;
      if (rows == null)
        return;
      // With no selected map, an empty dictionary is merged. This clears every row's Start/End and
      // hides both columns.
      if (selectedMap == null)
      {
        MergeMarkerCoordinates(new Dictionary<NumId, MarkerCoordinatesInfo>());
        return;
      }
      loadCoordinatesExecutor.Execute(new LoadCoordinatesRequest(selectedMap.MapId,
        rows.Select(row => row.MarkerId).ToList()));
    }

    private void MergeMarkerCoordinates(IDictionary<NumId, MarkerCoordinatesInfo> markerCoordinates)
    {
      System.Collections.ICollection c = gridMarkerResults.Items as System.Collections.ICollection;
      ICollection<MarkerDetailsRow> rows = c as ICollection<MarkerDetailsRow>;
      if (rows == null)
        return;
      bool anyCoordinates = false, anyDecimals = false;
      // Row values change inside PerformUpdate so the grid refreshes once for the whole batch
      // rather than once per row.
      using (gridMarkerResults.PerformUpdate())
      {
        foreach (MarkerDetailsRow row in rows)
        {
          MarkerCoordinatesInfo loc;
          if (markerCoordinates.TryGetValue(row.MarkerId, out loc))
          {
            row.Start = loc.Start;
            row.End = loc.End;
            anyCoordinates = true;
            // Any fractional coordinate switches both columns from "N0" to "N". For example, Start
            // 1200 with End 1350.5 sets anyDecimals, so the columns show the culture's default
            // decimal places instead of whole numbers.
            if ((row.Start != null && Math.Floor(row.Start.Value) != row.Start.Value ||
              row.End != null && Math.Floor(row.End.Value) != row.End.Value))
              anyDecimals = true;
          }
          else
          {
            // Rows without coordinates on this map are cleared, so values from a previously
            // selected map do not remain.
            row.Start = row.End = null;
          }
        }

        ShowMarkerCoordinates(anyCoordinates, anyDecimals);
      }
    }

    private void ShowMarkerCoordinates(bool visible, bool anyDecimal)
    {
      FieldList fields = gridMarkerResults.Fields;
      if (fields != null)
      {
        // Start and End always share one format and one visibility.
        var format = anyDecimal ? "N" : "N0";
        FieldInfo end = fields[END];
        if (end != null)
        {
          end.Visible = visible;
          end.ValueFormat = format;
        }
        FieldInfo start = fields[START];
        if (start != null)
        {
          start.Visible = visible;
          start.ValueFormat = format;
        }
      }
    }

    /// <summary>
    /// Only the designer container is disposed here. The executors and the SelectedMapChanged
    /// subscription are not released in this method.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-generated layout. The initial keyword list is loaded from the form's resources, and
    /// the Close button doubles as the form's CancelButton.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources =
        new System.ComponentModel.ComponentResourceManager(typeof (ExportMarkerDetailsToolForm));
      this.label1 = new System.Windows.Forms.Label();
      this.splitContainerMain = new System.Windows.Forms.SplitContainer();
      this.keywordListNames = new TorleNex.Common.KeywordEntryList();
      this.labelTotal = new System.Windows.Forms.Label();
      this.buttonMissing = new System.Windows.Forms.Button();
      this.buttonGetDetails = new System.Windows.Forms.Button();
      this.splitContainerMarkerGrid = new System.Windows.Forms.SplitContainer();
      this.gridMarkerResults = new TorleNex.Grid.QuickSearchGridEx();
      this.layoutOptions = new System.Windows.Forms.TableLayoutPanel();
      this.buttonClose = new System.Windows.Forms.Button();
      this.tabControlExportOptions = new System.Windows.Forms.TabControl();
      this.tabPageExportSeq = new System.Windows.Forms.TabPage();
      this.buttonGetFasta = new System.Windows.Forms.Button();
      this.groupBoxFasta = new System.Windows.Forms.GroupBox();
      this.textBoxHeaderPreview = new System.Windows.Forms.TextBox();
      this.labelPreview = new System.Windows.Forms.Label();
      this.textBoxSuffix = new System.Windows.Forms.TextBox();
      this.radioMarkerId = new System.Windows.Forms.RadioButton();
      this.radioMarkerName = new System.Windows.Forms.RadioButton();
      this.radioAllNames = new System.Windows.Forms.RadioButton();
      this.label3 = new System.Windows.Forms.Label();
      this.comboSeqType = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.tabPageMarkerPositions = new System.Windows.Forms.TabPage();
      this.splitContainerMarkerPositions = new System.Windows.Forms.SplitContainer();
      this.mapSetTreeControl = new LandaNor.MapSetTreeControl();
      this.mapGridViewControl = new LandaNor.MapGridViewControl();
      this.labelNoPositions = new System.Windows.Forms.Label();
      this.restoreSessionControl1 = new Qualara.GUI.RestoreSessionControl();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.splitContainerMain.Panel1.SuspendLayout();
      this.splitContainerMain.Panel2.SuspendLayout();
      this.splitContainerMain.SuspendLayout();
      this.splitContainerMarkerGrid.Panel1.SuspendLayout();
      this.splitContainerMarkerGrid.Panel2.SuspendLayout();
      this.splitContainerMarkerGrid.SuspendLayout();
      this.layoutOptions.SuspendLayout();
      this.tabControlExportOptions.SuspendLayout();
      this.tabPageExportSeq.SuspendLayout();
      this.groupBoxFasta.SuspendLayout();
      this.tabPageMarkerPositions.SuspendLayout();
      this.splitContainerMarkerPositions.Panel1.SuspendLayout();
      this.splitContainerMarkerPositions.Panel2.SuspendLayout();
      this.splitContainerMarkerPositions.SuspendLayout();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(9, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(151, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Paste the list of marker names:";
      // 
      // splitContainerMain
      // 
      this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
      this.splitContainerMain.Name = "splitContainerMain";
      this.splitContainerMain.Panel1.Controls.Add(this.keywordListNames);
      this.splitContainerMain.Panel1.Controls.Add(this.labelTotal);
      this.splitContainerMain.Panel1.Controls.Add(this.buttonMissing);
      this.splitContainerMain.Panel1.Controls.Add(this.buttonGetDetails);
      this.splitContainerMain.Panel1.Controls.Add(this.label1);
      this.splitContainerMain.Panel2.Controls.Add(this.splitContainerMarkerGrid);
      this.splitContainerMain.Panel2.Controls.Add(this.restoreSessionControl1);
      this.splitContainerMain.Size = new System.Drawing.Size(884, 562);
      this.splitContainerMain.SplitterDistance = 163;
      this.splitContainerMain.TabIndex = 2;
      // 
      // keywordListNames
      // 
      this.keywordListNames.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Bottom)
        | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.keywordListNames.Keywords = ((System.Collections.Generic.IList<string>)(resources.GetObject("keywordListNames.Keywords")));
      this.keywordListNames.Location = new System.Drawing.Point(12, 32);
      this.keywordListNames.LookAndFeel.UseDefaultLookAndFeel = false;
      this.keywordListNames.Name = "keywordListNames";
      this.keywordListNames.Size = new System.Drawing.Size(144, 435);
      this.keywordListNames.TabIndex = 5;
      this.keywordListNames.SearchTextChanged += new System.EventHandler(this.keywordListNames_SearchTextChanged);
      // 
      // labelTotal
      // 
      this.labelTotal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
        | System.Windows.Forms.AnchorStyles.Left)));
      this.labelTotal.AutoSize = true;
      this.labelTotal.Location = new System.Drawing.Point(12, 474);
      this.labelTotal.Name = "labelTotal";
      this.labelTotal.Size = new System.Drawing.Size(83, 13);
      this.labelTotal.TabIndex = 4;
      this.labelTotal.Text = "Total: 0 markers";
      // 
      // buttonMissing
      // 
      this.buttonMissing.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
        | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonMissing.Location = new System.Drawing.Point(12, 527);
      this.buttonMissing.Name = "buttonMissing";
      this.buttonMissing.Size = new System.Drawing.Size(148, 23);
      this.buttonMissing.TabIndex = 3;
      this.buttonMissing.Text = "List of missing markers";
      this.buttonMissing.UseVisualStyleBackColor = true;
      this.buttonMissing.Click += new System.EventHandler(this.buttonMissing_Click);
      // 
      // buttonGetDetails
      // 
      this.buttonGetDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
        | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonGetDetails.Location = new System.Drawing.Point(12, 498);
      this.buttonGetDetails.Name = "buttonGetDetails";
      this.buttonGetDetails.Size = new System.Drawing.Size(148, 23);
      this.buttonGetDetails.TabIndex = 2;
      this.buttonGetDetails.Text = "Get Details->";
      this.buttonGetDetails.UseVisualStyleBackColor = true;
      this.buttonGetDetails.Click += new System.EventHandler(this.buttonGetDetails_Click);
      // 
      // splitContainerMarkerGrid
      // 
      this.splitContainerMarkerGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainerMarkerGrid.Location = new System.Drawing.Point(0, 0);
      this.splitContainerMarkerGrid.Name = "splitContainerMarkerGrid";
      this.splitContainerMarkerGrid.Orientation = System.Windows.Forms.Orientation.Horizontal;
      this.splitContainerMarkerGrid.Panel1.Controls.Add(this.gridMarkerResults);
      this.splitContainerMarkerGrid.Panel2.Controls.Add(this.layoutOptions);
      this.splitContainerMarkerGrid.Size = new System.Drawing.Size(717, 562);
      this.splitContainerMarkerGrid.SplitterDistance = 329;
      this.splitContainerMarkerGrid.TabIndex = 8;
      // 
      // gridMarkerResults
      // 
      this.gridMarkerResults.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gridMarkerResults.Location = new System.Drawing.Point(0, 0);
      this.gridMarkerResults.LookAndFeel.UseDefaultLookAndFeel = false;
      this.gridMarkerResults.MaskedFieldNames = null;
      this.gridMarkerResults.Name = "gridMarkerResults";
      this.gridMarkerResults.SearchText = "";
      this.gridMarkerResults.Size = new System.Drawing.Size(717, 329);
      this.gridMarkerResults.TabIndex = 0;
      this.gridMarkerResults.CellLinkClicked += new System.EventHandler<TorleNex.Common.CellLinkClickedEventArgs>(this.gridMarkers_CellLinkClicked);
      this.gridMarkerResults.SelectionChanged += new System.EventHandler(this.girdMarkers_SelectionChanged);
      // 
      // layoutOptions
      // 
      this.layoutOptions.ColumnCount = 1;
      this.layoutOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutOptions.Controls.Add(this.buttonClose, 0, 1);
      this.layoutOptions.Controls.Add(this.tabControlExportOptions, 0, 0);
      this.layoutOptions.Dock = System.Windows.Forms.DockStyle.Fill;
      this.layoutOptions.Location = new System.Drawing.Point(0, 0);
      this.layoutOptions.Name = "layoutOptions";
      this.layoutOptions.RowCount = 2;
      this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.layoutOptions.Size = new System.Drawing.Size(717, 229);
      this.layoutOptions.TabIndex = 0;
      // 
      // buttonClose
      // 
      this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
        | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonClose.Location = new System.Drawing.Point(639, 203);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(75, 23);
      this.buttonClose.TabIndex = 6;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      // 
      // tabControlExportOptions
      // 
      this.tabControlExportOptions.Controls.Add(this.tabPageExportSeq);
      this.tabControlExportOptions.Controls.Add(this.tabPageMarkerPositions);
      this.tabControlExportOptions.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControlExportOptions.Location = new System.Drawing.Point(3, 3);
      this.tabControlExportOptions.Name = "tabControlExportOptions";
      this.tabControlExportOptions.SelectedIndex = 0;
      this.tabControlExportOptions.Size = new System.Drawing.Size(711, 194);
      this.tabControlExportOptions.TabIndex = 7;
      // 
      // tabPageExportSeq
      // 
      this.tabPageExportSeq.Controls.Add(this.buttonGetFasta);
      this.tabPageExportSeq.Controls.Add(this.groupBoxFasta);
      this.tabPageExportSeq.Controls.Add(this.comboSeqType);
      this.tabPageExportSeq.Controls.Add(this.label2);
      this.tabPageExportSeq.Location = new System.Drawing.Point(4, 22);
      this.tabPageExportSeq.Name = "tabPageExportSeq";
      this.tabPageExportSeq.Padding = new System.Windows.Forms.Padding(3);
      this.tabPageExportSeq.Size = new System.Drawing.Size(703, 168);
      this.tabPageExportSeq.TabIndex = 0;
      this.tabPageExportSeq.Text = "Export sequences";
      this.tabPageExportSeq.UseVisualStyleBackColor = true;
      // 
      // buttonGetFasta
      // 
      this.buttonGetFasta.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonGetFasta.Location = new System.Drawing.Point(411, 93);
      this.buttonGetFasta.Name = "buttonGetFasta";
      this.buttonGetFasta.Size = new System.Drawing.Size(286, 23);
      this.buttonGetFasta.TabIndex = 2;
      this.buttonGetFasta.Text = "Export selected sequences in FASTA format";
      this.buttonGetFasta.UseVisualStyleBackColor = true;
      this.buttonGetFasta.Click += new System.EventHandler(this.buttonGetFasta_Click);
      // 
      // groupBoxFasta
      // 
      this.groupBoxFasta.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxFasta.Controls.Add(this.textBoxHeaderPreview);
      this.groupBoxFasta.Controls.Add(this.labelPreview);
      this.groupBoxFasta.Controls.Add(this.textBoxSuffix);
      this.groupBoxFasta.Controls.Add(this.radioMarkerId);
      this.groupBoxFasta.Controls.Add(this.radioMarkerName);
      this.groupBoxFasta.Controls.Add(this.radioAllNames);
      this.groupBoxFasta.Controls.Add(this.label3);
      this.groupBoxFasta.Location = new System.Drawing.Point(6, 6);
      this.groupBoxFasta.Name = "groupBoxFasta";
      this.groupBoxFasta.Size = new System.Drawing.Size(691, 74);
      this.groupBoxFasta.TabIndex = 9;
      this.groupBoxFasta.TabStop = false;
      this.groupBoxFasta.Text = "FASTA Header:";
      // 
      // textBoxHeaderPreview
      // 
      this.textBoxHeaderPreview.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.textBoxHeaderPreview.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.textBoxHeaderPreview.Location = new System.Drawing.Point(61, 47);
      this.textBoxHeaderPreview.Name = "textBoxHeaderPreview";
      this.textBoxHeaderPreview.ReadOnly = true;
      this.textBoxHeaderPreview.Size = new System.Drawing.Size(624, 13);
      this.textBoxHeaderPreview.TabIndex = 9;
      // 
      // labelPreview
      // 
      this.labelPreview.AutoSize = true;
      this.labelPreview.Location = new System.Drawing.Point(7, 47);
      this.labelPreview.Name = "labelPreview";
      this.labelPreview.Size = new System.Drawing.Size(48, 13);
      this.labelPreview.TabIndex = 8;
      this.labelPreview.Text = "Preview:";
      // 
      // textBoxSuffix
      // 
      this.textBoxSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Right)));
      this.textBoxSuffix.Location = new System.Drawing.Point(372, 18);
      this.textBoxSuffix.Name = "textBoxSuffix";
      this.textBoxSuffix.Size = new System.Drawing.Size(107, 20);
      this.textBoxSuffix.TabIndex = 6;
      this.toolTip1.SetToolTip(this.textBoxSuffix, "Suffix will be added to the Fasta headers");
      this.textBoxSuffix.TextChanged += new System.EventHandler(this.textBoxSuffix_TextChanged);
      // 
      // radioMarkerId
      // 
      this.radioMarkerId.AutoSize = true;
      this.radioMarkerId.Checked = true;
      this.radioMarkerId.Location = new System.Drawing.Point(7, 19);
      this.radioMarkerId.Name = "radioMarkerId";
      this.radioMarkerId.Size = new System.Drawing.Size(70, 17);
      this.radioMarkerId.TabIndex = 0;
      this.radioMarkerId.TabStop = true;
      this.radioMarkerId.Text = "Marker Id";
      this.radioMarkerId.UseVisualStyleBackColor = true;
      this.radioMarkerId.CheckedChanged += new System.EventHandler(this.radioOptions_CheckedChanged);
      // 
      // radioMarkerName
      // 
      this.radioMarkerName.AutoSize = true;
      this.radioMarkerName.Location = new System.Drawing.Point(83, 19);
      this.radioMarkerName.Name = "radioMarkerName";
      this.radioMarkerName.Size = new System.Drawing.Size(89, 17);
      this.radioMarkerName.TabIndex = 1;
      this.radioMarkerName.Text = "Marker Name";
      this.radioMarkerName.UseVisualStyleBackColor = true;
      this.radioMarkerName.CheckedChanged += new System.EventHandler(this.radioOptions_CheckedChanged);
      // 
      // radioAllNames
      // 
      this.radioAllNames.AutoSize = true;
      this.radioAllNames.Location = new System.Drawing.Point(178, 19);
      this.radioAllNames.Name = "radioAllNames";
      this.radioAllNames.Size = new System.Drawing.Size(108, 17);
      this.radioAllNames.TabIndex = 7;
      this.radioAllNames.TabStop = true;
      this.radioAllNames.Text = "All Marker Names";
      this.radioAllNames.UseVisualStyleBackColor = true;
      this.radioAllNames.CheckedChanged += new System.EventHandler(this.radioOptions_CheckedChanged);
      // 
      // label3
      // 
      this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Right)));
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(301, 21);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(65, 13);
      this.label3.TabIndex = 5;
      this.label3.Text = "Name suffix:";
      this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // comboSeqType
      // 
      this.comboSeqType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboSeqType.FormattingEnabled = true;
      this.comboSeqType.Location = new System.Drawing.Point(102, 95);
      this.comboSeqType.Name = "comboSeqType";
      this.comboSeqType.Size = new System.Drawing.Size(190, 21);
      this.comboSeqType.TabIndex = 1;
      this.toolTip1.SetToolTip(this.comboSeqType, "Sequences of this type will be exported");
      // 
      // label2
      // 
      this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(10, 98);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(86, 13);
      this.label2.TabIndex = 3;
      this.label2.Text = "Sequence Type:";
      this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // tabPageMarkerPositions
      // 
      this.tabPageMarkerPositions.Controls.Add(this.splitContainerMarkerPositions);
      this.tabPageMarkerPositions.Controls.Add(this.labelNoPositions);
      this.tabPageMarkerPositions.Location = new System.Drawing.Point(4, 22);
      this.tabPageMarkerPositions.Name = "tabPageMarkerPositions";
      this.tabPageMarkerPositions.Padding = new System.Windows.Forms.Padding(3);
      this.tabPageMarkerPositions.Size = new System.Drawing.Size(703, 168);
      this.tabPageMarkerPositions.TabIndex = 1;
      this.tabPageMarkerPositions.Text = "Show marker positions";
      this.tabPageMarkerPositions.UseVisualStyleBackColor = true;
      // 
      // splitContainerMarkerPositions
      // 
      this.splitContainerMarkerPositions.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainerMarkerPositions.Location = new System.Drawing.Point(3, 3);
      this.splitContainerMarkerPositions.Name = "splitContainerMarkerPositions";
      this.splitContainerMarkerPositions.Panel1.Controls.Add(this.mapSetTreeControl);
      this.splitContainerMarkerPositions.Panel2.Controls.Add(this.mapGridViewControl);
      this.splitContainerMarkerPositions.Size = new System.Drawing.Size(697, 162);
      this.splitContainerMarkerPositions.SplitterDistance = 331;
      this.splitContainerMarkerPositions.TabIndex = 0;
      // 
      // mapSetTreeControl
      // 
      this.mapSetTreeControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mapSetTreeControl.Location = new System.Drawing.Point(0, 0);
      this.mapSetTreeControl.Name = "mapSetTreeControl";
      this.mapSetTreeControl.RecentlyUsedNodeName = "";
      this.mapSetTreeControl.Size = new System.Drawing.Size(331, 162);
      this.mapSetTreeControl.TabIndex = 0;
      this.mapSetTreeControl.MapSetSelected += new System.EventHandler<NorveRel.Tree.MapSetTreeItemSelectedEventArgs>(this.mapSetTreeControl_MapSetSelected);
      // 
      // mapGridViewControl
      // 
      this.mapGridViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mapGridViewControl.Location = new System.Drawing.Point(0, 0);
      this.mapGridViewControl.Name = "mapGridViewControl";
      this.mapGridViewControl.ShowPinColumn = false;
      this.mapGridViewControl.Size = new System.Drawing.Size(362, 162);
      this.mapGridViewControl.TabIndex = 0;
      // 
      // labelNoPositions
      // 
      this.labelNoPositions.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelNoPositions.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelNoPositions.Location = new System.Drawing.Point(3, 3);
      this.labelNoPositions.Name = "labelNoPositions";
      this.labelNoPositions.Size = new System.Drawing.Size(697, 162);
      this.labelNoPositions.TabIndex = 1;
      this.labelNoPositions.Text = "Selected markers do not appear on any maps";
      this.labelNoPositions.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // restoreSessionControl1
      // 
      this.restoreSessionControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
        | System.Windows.Forms.AnchorStyles.Right)));
      this.restoreSessionControl1.IsHidden = true;
      this.restoreSessionControl1.Location = new System.Drawing.Point(488, 515);
      this.restoreSessionControl1.Name = "restoreSessionControl1";
      this.restoreSessionControl1.SaveFromRoot = true;
      this.restoreSessionControl1.Size = new System.Drawing.Size(163, 35);
      this.restoreSessionControl1.TabIndex = 5;
      // 
      // ExportMarkerDetailsToolForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonClose;
      this.ClientSize = new System.Drawing.Size(884, 562);
      this.Controls.Add(this.splitContainerMain);
      this.Name = "ExportMarkerDetailsToolForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Export Marker Details";
      this.Load += new System.EventHandler(this.ExportMarkerDetailsToolForm_Load);
      this.splitContainerMain.Panel1.ResumeLayout(false);
      this.splitContainerMain.Panel1.PerformLayout();
      this.splitContainerMain.Panel2.ResumeLayout(false);
      this.splitContainerMain.ResumeLayout(false);
      this.splitContainerMarkerGrid.Panel1.ResumeLayout(false);
      this.splitContainerMarkerGrid.Panel2.ResumeLayout(false);
      this.splitContainerMarkerGrid.ResumeLayout(false);
      this.layoutOptions.ResumeLayout(false);
      this.tabControlExportOptions.ResumeLayout(false);
      this.tabPageExportSeq.ResumeLayout(false);
      this.tabPageExportSeq.PerformLayout();
      this.groupBoxFasta.ResumeLayout(false);
      this.groupBoxFasta.PerformLayout();
      this.tabPageMarkerPositions.ResumeLayout(false);
      this.splitContainerMarkerPositions.Panel1.ResumeLayout(false);
      this.splitContainerMarkerPositions.Panel2.ResumeLayout(false);
      this.splitContainerMarkerPositions.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
