/*
 * Shows the VCF records held by a VcfNgsDao in a grid, shows the focused record's genotypes and
 * contigs beside it, and lets the user assign a map set to a record, add files or URLs, and remove
 * records. On Load the control takes its Dao and ExternalFileManager from Hades, subscribes to the
 * Dao's change, delete and clear events, and starts a SingleTaskExecutor whose execute step
 * fetches all meta records and whose complete step hands them to DisplayVcfs. Dao events are run
 * through UIThread and either merge rows through DisplayVcfs or remove them in place. Each path
 * ends in UpdateSelectedVcf, which sets currentVcf and refreshes the detail grids. The map set
 * button's state comes from currentVcf and the tree selection together. The Dao subscriptions are
 * dropped when the parent form starts closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.IO;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.Ngs;
using NorveRel.Snp;
using NorveRel.Tree;
using TorleNex.ErrorMessageController;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using JetBrains.Annotations;
using Garvanor.Files;
using Garvanor.IoC;
using Garvanor.Properties;

namespace Garvanor.Controls.NGS
{
	public partial class VcfManagerControl : XtraUserControl
	{
		/// <summary>
		/// Filled from Hades in Load; AddVcfRecord and the button handlers call it directly, so
		/// anything used before Load relies on a caller having set it.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public VcfNgsDao Dao { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ExternalFileManager ExternalFileManager { get; set; }

		/// <summary>
		/// The model handed to the tree in Load; UpdateSelectedVcf writes its SelectedMapSetId so
		/// the tree follows the focused record's map set.
		/// </summary>
		private IMapSetTreeModel mapSetTreeModel;
		/// <summary>
		/// The focused record when exactly one grid row is selected, otherwise null; the detail
		/// grids, file tip, remove, details and map set buttons all read it.
		/// </summary>
		private VcfUpdate currentVcf;
		/// <summary>
		/// Set by mapSetTree_MapSetSelected; cleared to null and INVALID_ID when the tree node
		/// picked is not a map set.
		/// </summary>
		private string selectedMapSetName;
		private NumId selectedMapSetId;
		private SingleTaskExecutor<string, IList<VcfUpdate>> loadVcfsExecutor;
		/// <summary>
		/// Gates gridViewVcfs_FocusedRowChanged; it is false until Load sets it and is held false
		/// while DisplayVcfs merges rows.
		/// </summary>
		private bool handleVcfSelection;

		[Description("If true, shows the \"Close\" button in the bottom-right")]
		[DefaultValue(true)]
		public bool ShowCloseButton
		{
			get => buttonClose.Visible;
			// Besides the visibility, the setter keeps the parent form's CancelButton consistent
			// with it through CheckFormCloseButton.
			set
			{
				buttonClose.Visible = value;
				CheckFormCloseButton();
			}
		}

		public VcfManagerControl()
		{
			InitializeComponent();

			// The spinners are centred over their grids; both start hidden from the designer.
			spinnerGenotypes.BackgroundControl = gridControlGenotypes;
			spinnerGenotypes.AutoCenter = true;
			spinnerContigs.BackgroundControl = gridControlContigs;
			spinnerContigs.AutoCenter = true;

			// The URL button stays visible but disabled, with a tooltip, when that feature is
			// switched off.
			if (!Hades.IsFeatureEnabled("barButtonOpenURL", defaultEnabled: true))
			{
				buttonAddVcfUrl.Enabled = false;
				buttonAddVcfUrl.ToolTip = "Opening VCF files from HTTP or FTP is disabled.";
			}
		}

		private void VcfManagerControl_Load(object sender, EventArgs e)
		{
			// Stops here in the designer so Hades lookups and Dao subscriptions never run at
			// design time.
			if (GuiUtils.IsDesignMode(this))
				return;

			Dao = Hades.Get<VcfNgsDao>();
			ExternalFileManager = Hades.Get<ExternalFileManager>();
			// The open dialog is set up from the first entry of the VCF extension list only.
			ExternalFileManager.ConfigureFileDialogByExtension(openFileDialog, VariantCompareControl.VCF_EXTENSIONS[0]);

			handleVcfSelection = true;

			var mapSetTree = new GarvanorMapSetTreeModel(this)
			{
				ExcludedMapTypes = new Collection<MapType> { MapType.MT_BIONANO }
			};
			mapSetTreeModel = mapSetTree;
			this.mapSetTree.Model = mapSetTreeModel;

			Dao.VcfsChanged += dao_VcfsChanged;
			Dao.VcfsDeleted += dao_VcfsDeleted;
			Dao.AllVcfsCleared += dao_AllVcfsCleared;

			Cursor.Current = Cursors.Default;

			// ParentForm can still be null at this point; AttachForm ignores null, so a host can
			// call it again once the control is parented.
			AttachForm(ParentForm);

			colFile.SortOrder = ColumnSortOrder.Ascending;
			// The string given to Execute reaches both callbacks as fileNameToSelect; the spinner
			// callback shows the loading label while the task runs.
			loadVcfsExecutor = new SingleTaskExecutor<string, IList<VcfUpdate>>(loadVcfs_execute, loadVcfs_complete, ShowSpinner, this, null);
			loadVcfsExecutor.Execute("", false);
		}

		public void AttachForm(Form parentForm)
		{
			if (parentForm != null)
			{
				// Removing before adding keeps a repeated AttachForm call from subscribing the
				// handler twice.
				parentForm.FormClosing -= ParentForm_FormClosing;
				parentForm.FormClosing += ParentForm_FormClosing;
				CheckFormCloseButton();
			}
		}

		/// <summary>
		/// Claims the form's CancelButton only when it is empty, and on hiding clears it only if it
		/// still points at buttonClose, so a cancel button set by the host is left alone.
		/// </summary>
		private void CheckFormCloseButton()
		{
			if (GuiUtils.IsDesignMode(this))
				return;

			Form form = ParentForm;
			if (form == null) return;

			if (ShowCloseButton)
			{
				if (form.CancelButton == null)
					form.CancelButton = buttonClose;
			}
			else if (ReferenceEquals(form.CancelButton, buttonClose))
			{
				form.CancelButton = null;
			}
		}

		public bool AddVcfRecord([CanBeNull] string filePath)
		{
			// A null or empty path returns false without calling the Dao.
			return !string.IsNullOrEmpty(filePath) && Dao.AddVcfRecord(filePath);
		}

		private IList<VcfUpdate> loadVcfs_execute(string fileNameToSelect)
		{
			IEnumerable<VcfUpdate> vcfs = Dao.GetAllMetaRecords();
			return vcfs?.ToList();
		}

		private void ShowSpinner(bool visible)
		{
			// Showing restores the hidden layout item; hiding removes it from the layout so the
			// row's other items take its space.
			if (visible)
				layoutControlItemSpinner.RestoreFromCustomization();
			else
				layoutControlTop.HideItem(layoutControlItemSpinner);
		}

		private void loadVcfs_complete(string fileNameToSelect, IList<VcfUpdate> r)
		{
			DisplayVcfs(r, fileNameToSelect);
		}

		/// <summary>
		/// Merges the incoming records into the grid's existing list by FileKey: a matching row is
		/// replaced in place and a new key is appended. Rows whose key is missing from vcfs are
		/// never removed here; only dao_VcfsDeleted and dao_AllVcfsCleared remove them. handleVcfSelection stays false
		/// until the finally block, so the grid's focus changes during the merge do not reach
		/// UpdateSelectedVcf.
		/// </summary>
		private void DisplayVcfs(IList<VcfUpdate> vcfs, string fileName)
		{
			handleVcfSelection = false;
			var listDataSource = gridControlVcfs.DataSource as IList<VcfUpdate>;
			try
			{
				bool resetDataSource;
				if (listDataSource == null)
				{
					resetDataSource = true;
					listDataSource = new List<VcfUpdate>();
				}
				else
				{
					resetDataSource = false;
				}

				foreach (VcfUpdate vcf in vcfs)
				{
					VcfUpdate vcf2 = vcf;
					// Rows are matched by FileKey: with the grid holding A and B and vcfs holding
					// B' and C, the list becomes A, B', C.
					int i = listDataSource.IndexOf(v => v.VcfMetaRecord.FileKey == vcf2.VcfMetaRecord.FileKey);
					if (i >= 0)
					{
						listDataSource[i] = vcf;
					}
					else
					{
						listDataSource.Add(vcf);
					}
				}

				// The first call binds a new list; later calls change that bound list in place and
				// only ask the grid to refresh.
				if (resetDataSource)
					gridControlVcfs.DataSource = listDataSource;
				else
					gridControlVcfs.RefreshDataSource();
				
				VcfUpdate vcf1 = currentVcf;
				// With no requested name, focus stays on currentVcf if there is one, otherwise
				// falls to the first row of the list.
				if (fileName == null)
				{
					if (vcf1 != null)
					{
						fileName = vcf1.VcfMetaRecord.FileKey;
					}
					else if (listDataSource.Count > 0)
					{
						fileName = listDataSource[0].VcfMetaRecord.FileKey;
					}
				}

				// Only set this up once
				if (colProgress != null && !(colProgress.ColumnEdit is RepositoryItemBaseProgressBar))
				{
					colProgress.ColumnEdit = new RepositoryItemProgressBar
					                         {
					                         	ShowTitle = true, 
												NullText = "", 
												PercentView = false, 
												ProgressViewStyle = ProgressViewStyle.Solid
					                         };
				}
			}
			finally
			{
				handleVcfSelection = true;
			}

			bool couldSelect = false;
			if (fileName != null)
			{
				// The index is into the data source list; GetRowHandle turns it into a row handle,
				// since the ascending sort on colFile can put the row elsewhere in the view.
				int i = listDataSource.IndexOf(v => v.VcfMetaRecord.FileKey == fileName);
				if (i != -1)
				{
					gridViewVcfs.FocusedRowHandle = gridViewVcfs.GetRowHandle(i);
					couldSelect = true;
				}
			}

			// When a row was focused the detail grids are reloaded even if the same record stays
			// current, as it may have been replaced by a newer object.
			UpdateSelectedVcf(couldSelect);
			UpdateMapSetButton();
		}

		private void mapSetTree_MapSetSelected(object sender, MapSetTreeItemSelectedEventArgs e)
		{
			if (e.IsMapSet)
			{
				selectedMapSetName = e.DisplayText;
				selectedMapSetId = e.MapSetId;
			}
			else
			{
				selectedMapSetName = null;
				selectedMapSetId = NumId.INVALID_ID;
			}

			UpdateMapSetButton();
		}

		private void dao_VcfsDeleted(object sender, VcfsDeletedEventArgs e)
		{
			this.UIThread(() =>
			              {
				              var vcfs = gridControlVcfs.DataSource as IList<VcfUpdate>;
				              if (vcfs != null)
				              {
					              bool found = false;
					              foreach (VcfMetaRecord vcf in e.DeletedVcfs)
					              {
						              VcfMetaRecord vcf2 = vcf;
						              int i = vcfs.IndexOf(v => v.VcfMetaRecord.FileKey == vcf2.FileKey);
						              // Each deleted record is looked up by FileKey; records not
						              // in the grid are skipped.
						              if (i >= 0 && i < vcfs.Count)
						              {
							              vcfs.RemoveAt(i);
							              found = true;
						              }
					              }

								  if (found)
								  {
									  gridControlVcfs.RefreshDataSource();
									  // Only runs when at least one row was removed, forcing the
									  // detail grids to follow the new focus.
									  UpdateSelectedVcf(true);
								  }
				              }
			              });
		}

		private void dao_AllVcfsCleared(object sender, EventArgs e)
		{
			this.UIThread(() =>
			              {
				              var vcfs = gridControlVcfs.DataSource as IList<VcfUpdate>;
				              if (vcfs != null)
				              {
					              // After emptying the grid, the executor reloads whatever records
					              // the Dao still reports.
					              vcfs.Clear();
					              gridControlVcfs.RefreshDataSource();
					              UpdateSelectedVcf(true);
				              }

				              if (loadVcfsExecutor != null)
				              {
					              loadVcfsExecutor.Execute("", false);
				              }
			              });
		}

		private void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Undoes the subscriptions made in Load so the Dao no longer calls into this control
			// once its form is closing.
			Dao.VcfsChanged -= dao_VcfsChanged;
			Dao.VcfsDeleted -= dao_VcfsDeleted;
			Dao.AllVcfsCleared -= dao_AllVcfsCleared;
		}

		private void dao_VcfsChanged(object sender, VcfsChangedEventArgs e)
		{
			this.UIThread(() =>
			              {
				              DisplayVcfs(e.Vcfs, e.RecentlyAddedFilename);
			              });
		}

		private void gridViewVcfs_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
		{
			if (!handleVcfSelection)
				return;

			UpdateSelectedVcf(true);
		}

		private void UpdateSelectedVcf(bool force)
		{
			// With zero or several selected rows currentVcf becomes null; GetDataSourceRowIndex
			// maps the focused handle back to the bound list's index.
			VcfUpdate vcf = gridViewVcfs.SelectedRowsCount == 1 ? GetSelectedVcf(gridViewVcfs.GetDataSourceRowIndex(gridViewVcfs.FocusedRowHandle)) : null;
			bool changed = !Equals(vcf, currentVcf);
			currentVcf = vcf;
			if (changed || force)
			{
				if (currentVcf != null)
				{
					mapSetTreeModel.SelectedMapSetId = new NumId(currentVcf.VcfMetaRecord.MapSetId);

					IList<VcfContig> contigs = currentVcf.Contigs;
					// While Progress has a value the record is still being processed, so every
					// contig's map name is overwritten with a placeholder before binding.
					if (currentVcf.VcfMetaRecord.Progress.HasValue)
					{
						foreach (VcfContig contig in contigs)
						{
							contig.CorrespondingMapName = "Working...";
						}
					}

					gridControlContigs.DataSource = contigs;
					gridControlGenotypes.DataSource = currentVcf.Genotypes;

					UpdateProgressLabel(currentVcf.VcfMetaRecord.Message, currentVcf.VcfMetaRecord.Exception, currentVcf.Warnings);
				}
				else
				{
					// Empty lists are bound rather than null so both grids clear their rows.
					gridControlGenotypes.DataSource = new List<GenotypeLine>();
					gridControlContigs.DataSource = new List<VcfContig>();
					
					UpdateProgressLabel("Ready", null, null);
				}
			}

			if (currentVcf == null)
			{
				textBoxFileTip.Text = "";
			}
			else
			{
				textBoxFileTip.Text = currentVcf.VcfMetaRecord.Filename;
			}

			UpdateMapSetButton();
		}

		private void UpdateProgressLabel(string text, Exception exception, IList<FileParseMessage> warnings)
		{
			if (exception != null)
			{
				labelProgress.Text = text;
				labelProgress.ForeColor = Globals.ERROR_TEXT_COLOR;
				buttonErrorDetails.Appearance.BackColor = Globals.ERROR_TEXT_BACK_COLOR;
				buttonErrorDetails.Visible = true;
				buttonErrorDetails.Text = "Show error...";
			}
			else if (warnings != null && warnings.Count > 0)
			{
				// An exception outranks warnings; with warnings and no message text the label
				// reads, for example, "3 warnings".
				labelProgress.Text = text ?? $"{warnings.Count} warnings";
				labelProgress.ForeColor = Globals.WARNING_TEXT_COLOR;
				buttonErrorDetails.Appearance.BackColor = Globals.WARNING_TEXT_BACK_COLOR;
				buttonErrorDetails.Visible = true;
				buttonErrorDetails.Text = "Show warnings...";
			}
			else
			{
				labelProgress.Text = text;
				labelProgress.ForeColor = DefaultForeColor;
				buttonErrorDetails.ResetBackColor();
				buttonErrorDetails.Visible = false;
				buttonErrorDetails.Text = "Ready";
			}

			// The caption changes between branches, so the button is resized to fit its new text.
			buttonErrorDetails.Width = buttonErrorDetails.CalcBestSize().Width;
		}

		private void UpdateMapSetButton()
		{
			// Enabled only for a saved record (VcfId above zero) with a valid tree selection that
			// differs from its map set: record on set 5 with set 7 picked enables it, set 5 picked
			// disables it.
			buttonUseMapSet.Enabled = selectedMapSetId.IsValid && currentVcf != null && currentVcf.VcfMetaRecord.VcfId > 0 && currentVcf.VcfMetaRecord.MapSetId != selectedMapSetId.Value;
		}

		[CanBeNull]
		private VcfUpdate GetSelectedVcf(int index)
		{
			var list = gridControlVcfs.DataSource as IList<VcfUpdate>;
			if (list != null && index >= 0 && index < list.Count)
			{
				return list[index];
			}

			return null;
		}

		private void AssignMaps(VcfMetaRecord vcfMeta, NumId newMapSetId, string newMapSetName)
		{
			// The early return compares with the field selectedMapSetId; buttonUseMapSet_Click
			// passes that same id as newMapSetId, so both checks agree.
			if (vcfMeta.MapSetId == selectedMapSetId.Value) return;
			Dao.BeginUpdateMapSetForVcf(vcfMeta, newMapSetId, newMapSetName);
		}

		private void buttonUseMapSet_Click(object sender, EventArgs e)
		{
			if (selectedMapSetId.IsValid && currentVcf != null)
			{
				AssignMaps(currentVcf.VcfMetaRecord, selectedMapSetId, selectedMapSetName);
			}
		}

		private void buttonAddVcf_Click(object sender, EventArgs e)
		{
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				// Nothing here touches the grid; rows appear only through DisplayVcfs, called from
				// the executor or dao_VcfsChanged.
				ExternalFileManager.Open(openFileDialog.FileName, add: true);
			}
		}

		private void buttonAddVcfUrl_Click(object sender, EventArgs e)
		{
			var form = new OpenUrlDialog();
			if (form.ShowDialog(this) == DialogResult.OK)
			{
				ExternalFileManager.Open(form.UriText, add: true);
			}
		}

		private void buttonRemoveVcf_Click(object sender, EventArgs e)
		{
			// The confirmation box is only shown when a record is current, thanks to the
			// short-circuit.
			if (currentVcf != null &&
			    XtraMessageBox.Show(this, "Remove " + currentVcf.VcfMetaRecord.File + " from the list?",
			                        "Confirm Remove",
			                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				Dao.RemoveVcf(currentVcf.VcfMetaRecord);
			}
		}

		private void buttonErrorDetails_Click(object sender, EventArgs e)
		{
			if (currentVcf == null) return;

			Exception exception = currentVcf.VcfMetaRecord.Exception;
			IList<FileParseMessage> warnings = currentVcf.Warnings;

			var messages = new List<IErrorMessage>();
			var fields = new List<FieldInfo>();
			bool advancedMode = false;

			// The same order as UpdateProgressLabel: an exception wins over warnings, and only the
			// exception view offers the advanced checkbox.
			if (exception != null)
			{
				messages.Add(new ExceptionErrorMessage(exception));
				fields.AddRange(new[]
				                {
					                new FieldInfo("Severity", "Severity", typeof(ErrorSeverity), visible: true, weight: new FieldWeight(4)),
					                new FieldInfo("Message", "Message", typeof(string), visible: true, weight: new FieldWeight(4)),
					                new FieldInfo("Description", "Message", typeof(string), visible: true, weight: new FieldWeight(2))
				                });

				advancedMode = true;
			}
			else if (warnings != null && warnings.Count > 0)
			{
				messages.AddRange(warnings);
				fields.AddRange(new[]
				                {
					                new FieldInfo("Severity", "Severity", typeof(ErrorSeverity), visible: true),
					                new FieldInfo("LineNo", "Line", typeof(int), visible: true),
					                new FieldInfo("Message", "Message", typeof(string), visible: true)
				                });
			}
			else
			{
				// Reached when the button is clicked with neither an exception nor warnings on the
				// record.
				messages.Add(new SimpleErrorMessage("Unexpected error occurred"));
				fields.AddRange(new[]
				                {
					                new FieldInfo("Severity", "Severity", typeof(ErrorSeverity), visible: true),
					                new FieldInfo("Message", "Message", typeof(string), visible: true)
				                });
			}

			using (var form = new ErrorMessageForm
			                  {
				                  ShowAdvancedCheckbox = advancedMode,
				                  AdvancedMode = false,
				                  ErrorMessages = messages,
				                  Fields = fields,
				                  ShowHideAndCloseButton = false
			                  })
			{
				form.ShowDialog(this);
			}
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			// Closes the form only when this button is its CancelButton, the state
			// CheckFormCloseButton sets up.
			if (ShowCloseButton && ParentForm != null && ReferenceEquals(ParentForm.CancelButton, buttonClose))
			{
				ParentForm.Close();
			}
		}
	}
}
