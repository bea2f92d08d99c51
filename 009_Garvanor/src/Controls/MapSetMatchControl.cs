/*
 * A WinForms user control that serves as an external map view, with a map set tree, a name-compare
 * panel, a matching grid above a help label, two checkboxes and a progress bar. Data comes in
 * through Update, which reads progress, the parse result and match results from Controller and
 * then enables or disables the grid, checkboxes and help text. Tree selections and checkbox
 * changes are pushed back into the controller. Setting Controller attaches the name-compare and
 * grid views to its matching controller, and closing the parent form detaches them. Load calls
 * Hades.AutoWire before the first full Update, and Update does nothing while Controller is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Match;
using NorveRel.Tree;
using TorleNex;
using TorleNex.DevEx;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using LandaNor;
using log4net;
using Garvanor.Controls.BirdEye;
using Garvanor.IoC;

namespace Garvanor.Controls
{
	public class MapSetMatchControl : UserControl, IExternalMapView
	{
		/// <summary>
		/// Mirrors AdvancedCheckBox; when true, the grid is refreshed in advanced mode and
		/// GetHelpText appends the criterion and instructions.
		/// </summary>
		private bool advanced;

		private const int STEM_LENGTH = 15;

		private const int ARROW_WIDTH = 4;

		private const int ARROW_HEIGHT = 4;

		private const int X_BUFFER = 10;

		/// <summary>
		/// Gates the bar: while false, the Progress getter returns null and the setter keeps the
		/// bar hidden; Load sets it to true whatever the designer value was.
		/// </summary>
		private bool enableProgressBar;

		private ParsedMapFileResult parseResult;

		/// <summary>
		/// Last tree node chosen as a map set; while null, GetDisplayMapsText returns an empty
		/// string and Update keeps the controls disabled.
		/// </summary>
		private MapSetTreeItemSelectedEventArgs selectedMapSet;

		private ExternalMapMatchController controller;

		private IContainer components;

		private TableLayoutPanel layoutMain;

		private MapSetTreeControl mapSetTreeControl;

		private CheckBox AdvancedCheckBox;

		private CheckBox AllMapsCheckBox;

		private ProgressBarEx progressBarEx;

		private NameCompareControl ctrlNameCompare;

		private MapMatchingGrid mapMatchingGrid;

		private SplitContainerControl splitterGridHelp;

		private LabelControl labelMatchHelp;

		private SplitContainerControl splitterMain;

		private SplitContainerControl splitterListGrid;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IMapSetTreeModel TreeModel
		{
			get
			{
				return mapSetTreeControl.Model;
			}
			set
			{
				if (mapSetTreeControl.Model != value)
				{
					mapSetTreeControl.Model = value;
				}
			}
		}

		[Description("The name of the node in the map set tree control that indicates a blank, dummy map set")]
		public string NewMapSetTreeNode
		{
			get
			{
				return mapSetTreeControl.NewMapSetNodeName;
			}
			set
			{
				mapSetTreeControl.NewMapSetNodeName = value;
			}
		}

		[Description("Toggles the \"Display all maps\" checkbox on or off, without altering its current value.")]
		public bool EnableAllMapsCheckBox
		{
			get
			{
				// True only when the box is both enabled and visible; EnableControls changes
				// Enabled alone, so this can read false while the box is still shown.
				return AllMapsCheckBox.Enabled && AllMapsCheckBox.Visible;
			}
			set
			{
				AllMapsCheckBox.Enabled = value;
				AllMapsCheckBox.Visible = value;
			}
		}

		[Description("If false, the progress bar will never be shown.")]
		[DefaultValue(true)]
		public bool EnableProgressBar
		{
			get
			{
				return enableProgressBar;
			}
			set
			{
				enableProgressBar = value;
				progressBarEx.Visible = value;
			}
		}

		public bool EnableMapSetSelection
		{
			get
			{
				return mapSetTreeControl.Enabled;
			}
			set
			{
				mapSetTreeControl.Enabled = value;
			}
		}

		public bool EnableMapMatching
		{
			get
			{
				return ctrlNameCompare.Enabled;
			}
			set
			{
				ctrlNameCompare.Enabled = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ProgressInfo Progress
		{
			get
			{
				if (enableProgressBar)
				{
					// Position is reported against a fixed total of 100, which matches the bar's
					// Maximum.
					return new ProgressInfo(progressBarEx.Position, 100);
				}
				return null;
			}
			set
			{
				// A null value resets the bar to 0 and hides it; otherwise the bar is shown only
				// if enableProgressBar is set.
				if (value == null)
				{
					progressBarEx.Position = 0;
					progressBarEx.Visible = false;
				}
				else
				{
					progressBarEx.Position = value.Progress;
					progressBarEx.Visible = enableProgressBar;
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ParsedMapFileResult ParseResult
		{
			get
			{
				return parseResult;
			}
			set
			{
				// Reference comparison, so assigning the same object again neither re-forwards it
				// to the controller nor reselects the tree node.
				if (parseResult != value)
				{
					parseResult = value;
					if (controller != null)
					{
						controller.ParseResult = parseResult;
					}
					// A null result, or one without a map set id, leaves the tree selection
					// unchanged.
					NumId? mapSetId = parseResult?.MapSetId;
					if (mapSetId.HasValue)
					{
						mapSetTreeControl.SelectMapSet(mapSetId.Value);
					}
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ExternalMapMatchController Controller
		{
			get
			{
				return controller;
			}
			set
			{
				controller = value;
				// Views are attached only when both the controller and its matching controller
				// exist.
				if (controller != null && controller.MatchingController != null)
				{
					controller.MatchingController.AttachView(ctrlNameCompare);
					controller.MatchingController.AttachView(mapMatchingGrid);
				}
			}
		}

		/// <summary>
		/// Flags this view declares it handles.
		/// </summary>
		public ExternalFileItems SupportedItems => ExternalFileItems.BestMatches | ExternalFileItems.AllMatches | ExternalFileItems.MatchCriteria | ExternalFileItems.SelectedMapSet | ExternalFileItems.Progress | ExternalFileItems.ParseResult;

		bool IMapViewBase.Enabled
		{
			set
			{
				Enabled = value;
			}
		}

		public MapSetMatchControl()
		{
			InitializeComponent();
		}

		private void MapSetMatchControl_Load(object sender, EventArgs e)
		{
			// Load starts with the grid, checkboxes and help label disabled and the bar at step 0;
			// the rest runs only outside the designer.
			EnableControls(enableControls: false);
			enableProgressBar = true;
			progressBarEx.Step = 0;
			progressBarEx.Enabled = false;
			if (!GuiUtils.IsDesignMode(this))
			{
				advanced = false;
				progressBarEx.Visible = false;
				Hades.AutoWire(this);
				Form parentForm = ParentForm;
				if (parentForm != null)
				{
					parentForm.FormClosing += delegate
					{
						// The field is cleared directly, bypassing the ParseResult setter, so the
						// controller's parse result is left as is.
						parseResult = null;
						TreeModel = null;
						if (controller != null && controller.MatchingController != null)
						{
							controller.MatchingController.DetachViews(ctrlNameCompare, mapMatchingGrid);
						}
					};
				}
				// A full refresh so the view reflects whatever state the controller already holds.
				Update(ExternalFileItems.All);
			}
		}

		private void mapSetTreeControl_MapSetSelected(object sender, MapSetTreeItemSelectedEventArgs args)
		{
			// Nodes that are neither the new-map-set node nor a map set are ignored.
			if (args.IsNewMapSetNode || args.IsMapSet)
			{
				// The new-map-set node is sent to the controller as INVALID_ID, but the tree model
				// still receives args.MapSetId; with an invalid id, Update later keeps the
				// controls disabled.
				NumId mapSetId = ((!args.IsNewMapSetNode) ? args.MapSetId : NumId.INVALID_ID);
				TreeModel.SelectedMapSetId = args.MapSetId;
				selectedMapSet = mapSetTreeControl.SelectedNode;
				if (controller != null)
				{
					controller.SelectedMapSetId = mapSetId;
				}
			}
		}

		/// <summary>
		/// gotMatches defaults to false, so the all-maps box is enabled only when a caller passes
		/// true; enabling also regenerates the help text.
		/// </summary>
		private void EnableControls(bool enableControls, bool gotMatches = false)
		{
			mapMatchingGrid.Enabled = enableControls;
			AllMapsCheckBox.Enabled = gotMatches;
			AdvancedCheckBox.Enabled = enableControls;
			if (!enableControls)
			{
				labelMatchHelp.Enabled = false;
				labelMatchHelp.Text = "";
			}
			else
			{
				labelMatchHelp.Enabled = true;
				labelMatchHelp.Text = GetHelpText();
			}
		}

		/// <summary>
		/// Joins the criteria as "A" for one, "A or B" for two and "A, B or C" for three; with no
		/// criteria the phrase is "selected criteria". Returns an empty string when no map set is
		/// selected.
		/// </summary>
		private string GetDisplayMapsText()
		{
			string item = "selected criteria";
			IList<MatchCriteria> selectedCriteria = Controller.SelectedCriteria;
			if (selectedCriteria != null && selectedCriteria.Count > 0)
			{
				item = selectedCriteria[0].ToString();
				for (int i = 1; i < selectedCriteria.Count; i++)
				{
					item = ((i != selectedCriteria.Count - 1) ? (item + ", " + selectedCriteria[i]) : (item + " or " + selectedCriteria[i]));
				}
			}
			if (selectedMapSet == null)
			{
				return "";
			}
			if (!AllMapsCheckBox.Checked)
			{
				return "Displaying maps from " + selectedMapSet.DisplayText + " that are linked to external data using " + item + ".";
			}
			return "Displaying ALL maps from " + selectedMapSet.DisplayText + " irregardless of linkage to external data.";
		}

		private void AdvancedCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			advanced = AdvancedCheckBox.Checked;
			// Only the best-matches view of the grid is refreshed, using the new advanced flag.
			mapMatchingGrid.Update(ExternalFileItems.BestMatches, advanced);
			labelMatchHelp.Text = GetHelpText();
		}

		private void AllMapsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (Controller != null)
			{
				Controller.DisplayAllMaps = AllMapsCheckBox.Checked;
			}
		}

		public void Update(ExternalFileItems updatedItems)
		{
			if (Controller == null)
			{
				return;
			}
			// Each flag is tested separately, so one call can apply progress, parse result and
			// match state together.
			if ((updatedItems & ExternalFileItems.Progress) > ExternalFileItems.None)
			{
				Progress = Controller.Progress;
			}
			if ((updatedItems & ExternalFileItems.ParseResult) > ExternalFileItems.None)
			{
				ParseResult = Controller.ParseResult;
			}
			// Progress and parse-result updates are applied above; anything without the
			// AllMatches or MatchCriteria bit stops here and leaves the help label and controls
			// unchanged.
			if ((updatedItems & (ExternalFileItems.AllMatches | ExternalFileItems.MatchCriteria)) <= ExternalFileItems.None)
			{
				return;
			}
			labelMatchHelp.Text = "";
			// Controls are enabled only when matches exist, the controller holds a valid map set
			// id, and a tree node has been chosen; the all-maps box also needs some criterion with
			// at least one match.
			if (Controller.AllMatches != null)
			{
				if (Controller.SelectedMapSetId.IsValid && selectedMapSet != null)
				{
					EnableControls(enableControls: true, Controller.AllMatches.Any((MatchResults m) => m.MatchCount > 0));
					return;
				}
			}
			EnableControls(enableControls: false);
		}

		/// <summary>
		/// Builds the summary from the first selected criterion only, using the first result in the
		/// matching controller's AllMatches that has that criterion.
		/// </summary>
		private string GetHelpText()
		{
			if (controller == null)
			{
				return "";
			}
			if (controller.SelectedCriteria == null)
			{
				return "";
			}
			if (controller.SelectedCriteria.Count <= 0)
			{
				return "";
			}
			// No summary is shown when the first criterion is none.
			if (controller.SelectedCriteria[0] == MatchCriteria.NONE)
			{
				return "";
			}
			string result = "";
			MatchResults matchResults = controller.MatchingController?.AllMatches?.Where((MatchResults m) => m.Criterion == controller.SelectedCriteria[0]).Select((MatchResults m) => m).FirstOrDefault();
			if (matchResults == null)
			{
				return result;
			}
			// For example, 10 matches with MatchCount 7 gives "Out of {10} maps in this file, {3}
			// could not be found in {name}"; the braces appear literally in the text.
			result = ((!matchResults.IsAllMatched) ? ("Out of {" + matchResults.Matches.Count + "} maps in this file, {" + (matchResults.Matches.Count - matchResults.MatchCount) + "} could not be found in {" + controller.MatchingController.MapSetName + "}") : ("All maps in this file were found in {" + controller.MatchingController.MapSetName + "}"));
			if (advanced)
			{
				// Any criterion other than ACCESSION is described as "name".
				string text = ((matchResults.Criterion == MatchCriteria.ACCESSION) ? "accession" : "name");
				result = result + " using map " + text + ".\nCheck the grid above for the mis-matched maps, then adjust the prefixes if needed.";
			}
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Nesting: splitterMain holds the tree on the left and splitterListGrid on the right;
		/// splitterListGrid holds the name-compare panel and layoutMain; layoutMain puts
		/// splitterGridHelp (grid over help label) across three columns, with the checkboxes and
		/// progress bar in the bottom row. The new-map-set node is named "Unlinked Data" here.
		/// </summary>
		private void InitializeComponent()
		{
			layoutMain = new TableLayoutPanel();
			mapSetTreeControl = new MapSetTreeControl();
			AdvancedCheckBox = new CheckBox();
			AllMapsCheckBox = new CheckBox();
			progressBarEx = new ProgressBarEx();
			mapMatchingGrid = new MapMatchingGrid();
			ctrlNameCompare = new NameCompareControl();
			splitterGridHelp = new SplitContainerControl();
			labelMatchHelp = new LabelControl();
			splitterMain = new SplitContainerControl();
			splitterListGrid = new SplitContainerControl();
			layoutMain.SuspendLayout();
			((ISupportInitialize)progressBarEx.Properties).BeginInit();
			((ISupportInitialize)splitterGridHelp).BeginInit();
			splitterGridHelp.SuspendLayout();
			((ISupportInitialize)splitterMain).BeginInit();
			splitterMain.SuspendLayout();
			((ISupportInitialize)splitterListGrid).BeginInit();
			splitterListGrid.SuspendLayout();
			SuspendLayout();
			layoutMain.ColumnCount = 3;
			layoutMain.ColumnStyles.Add(new ColumnStyle());
			layoutMain.ColumnStyles.Add(new ColumnStyle());
			layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
			layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
			layoutMain.Controls.Add(AllMapsCheckBox, 1, 1);
			layoutMain.Controls.Add(progressBarEx, 2, 1);
			layoutMain.Controls.Add(splitterGridHelp, 0, 0);
			layoutMain.Controls.Add(AdvancedCheckBox, 0, 1);
			layoutMain.Dock = DockStyle.Fill;
			layoutMain.Location = new Point(0, 0);
			layoutMain.Name = "layoutMain";
			layoutMain.RowCount = 2;
			layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			layoutMain.RowStyles.Add(new RowStyle());
			layoutMain.Size = new Size(564, 500);
			layoutMain.TabIndex = 0;
			mapSetTreeControl.AllowRecursiveNodeChecking = false;
			mapSetTreeControl.Dock = DockStyle.Fill;
			mapSetTreeControl.Location = new Point(0, 0);
			mapSetTreeControl.Name = "mapSetTreeControl";
			mapSetTreeControl.NewMapSetNodeName = "Unlinked Data";
			mapSetTreeControl.ShowCheckboxes = false;
			mapSetTreeControl.Size = new Size(182, 500);
			mapSetTreeControl.TabIndex = 0;
			mapSetTreeControl.MapSetSelected += mapSetTreeControl_MapSetSelected;
			AdvancedCheckBox.AutoSize = true;
			AdvancedCheckBox.Location = new Point(3, 479);
			AdvancedCheckBox.Name = "AdvancedCheckBox";
			AdvancedCheckBox.Size = new Size(120, 17);
			AdvancedCheckBox.TabIndex = 4;
			AdvancedCheckBox.Text = "Advanced Matching";
			AdvancedCheckBox.UseVisualStyleBackColor = true;
			AdvancedCheckBox.CheckedChanged += AdvancedCheckBox_CheckedChanged;
			AllMapsCheckBox.AutoSize = true;
			AllMapsCheckBox.Location = new Point(129, 479);
			AllMapsCheckBox.Name = "AllMapsCheckBox";
			AllMapsCheckBox.Size = new Size(201, 17);
			AllMapsCheckBox.TabIndex = 5;
			AllMapsCheckBox.Text = "Display All Maps In Selected Map Set";
			AllMapsCheckBox.UseVisualStyleBackColor = true;
			AllMapsCheckBox.CheckedChanged += AllMapsCheckBox_CheckedChanged;
			progressBarEx.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			progressBarEx.Location = new Point(336, 479);
			progressBarEx.Maximum = 100;
			progressBarEx.Minimum = 0;
			progressBarEx.Name = "progressBarEx";
			progressBarEx.Size = new Size(225, 18);
			progressBarEx.Step = 10;
			progressBarEx.TabIndex = 6;
			mapMatchingGrid.Advanced = false;
			mapMatchingGrid.Dock = DockStyle.Fill;
			mapMatchingGrid.Location = new Point(0, 0);
			mapMatchingGrid.Name = "mapMatchingGrid";
			mapMatchingGrid.Size = new Size(558, 327);
			mapMatchingGrid.TabIndex = 0;
			ctrlNameCompare.Dock = DockStyle.Fill;
			ctrlNameCompare.ExternalFileName = "Label Name";
			ctrlNameCompare.Location = new Point(0, 0);
			ctrlNameCompare.MapSetName = "Label Name";
			ctrlNameCompare.Name = "ctrlNameCompare";
			ctrlNameCompare.Size = new Size(244, 500);
			ctrlNameCompare.TabIndex = 8;
			layoutMain.SetColumnSpan(splitterGridHelp, 3);
			splitterGridHelp.Dock = DockStyle.Fill;
			splitterGridHelp.Horizontal = false;
			splitterGridHelp.Location = new Point(3, 3);
			splitterGridHelp.Name = "splitterGridHelp";
			splitterGridHelp.Panel1.Controls.Add(mapMatchingGrid);
			splitterGridHelp.Panel1.Text = "Panel1";
			splitterGridHelp.Panel2.Controls.Add(labelMatchHelp);
			splitterGridHelp.Panel2.Text = "Panel2";
			splitterGridHelp.Size = new Size(558, 470);
			splitterGridHelp.SplitterPosition = 327;
			splitterGridHelp.TabIndex = 1;
			splitterGridHelp.Text = "splitContainerControl1";
			labelMatchHelp.Appearance.TextOptions.VAlignment = VertAlignment.Top;
			labelMatchHelp.AutoEllipsis = true;
			labelMatchHelp.AutoSizeMode = LabelAutoSizeMode.None;
			labelMatchHelp.Dock = DockStyle.Fill;
			labelMatchHelp.Location = new Point(0, 0);
			labelMatchHelp.Name = "labelMatchHelp";
			labelMatchHelp.Size = new Size(558, 138);
			labelMatchHelp.TabIndex = 0;
			labelMatchHelp.Text = "Matching procedures are described here";
			splitterMain.Dock = DockStyle.Fill;
			splitterMain.Location = new Point(0, 0);
			splitterMain.Name = "splitterMain";
			splitterMain.Panel1.Controls.Add(mapSetTreeControl);
			splitterMain.Panel1.Text = "Panel1";
			splitterMain.Panel2.Controls.Add(splitterListGrid);
			splitterMain.Panel2.Text = "Panel2";
			splitterMain.Size = new Size(1000, 500);
			splitterMain.SplitterPosition = 182;
			splitterMain.TabIndex = 1;
			splitterMain.Text = "splitContainerControl1";
			splitterListGrid.Dock = DockStyle.Fill;
			splitterListGrid.Location = new Point(0, 0);
			splitterListGrid.Margin = new Padding(0);
			splitterListGrid.Name = "splitterListGrid";
			splitterListGrid.Panel1.Controls.Add(ctrlNameCompare);
			splitterListGrid.Panel1.Text = "Panel1";
			splitterListGrid.Panel2.Controls.Add(layoutMain);
			splitterListGrid.Panel2.Text = "Panel2";
			splitterListGrid.Size = new Size(813, 500);
			splitterListGrid.SplitterPosition = 244;
			splitterListGrid.TabIndex = 0;
			splitterListGrid.Text = "splitContainerControl1";
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(splitterMain);
			Name = "MapSetMatchControl";
			Size = new Size(1000, 500);
			Load += MapSetMatchControl_Load;
			layoutMain.ResumeLayout(false);
			layoutMain.PerformLayout();
			((ISupportInitialize)progressBarEx.Properties).EndInit();
			((ISupportInitialize)splitterGridHelp).EndInit();
			splitterGridHelp.ResumeLayout(false);
			((ISupportInitialize)splitterMain).EndInit();
			splitterMain.ResumeLayout(false);
			((ISupportInitialize)splitterListGrid).EndInit();
			splitterListGrid.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
