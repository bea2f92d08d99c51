/*
 * Shows BLAST results in one form. The constructor creates a BlastHitDetailsController and
 * attaches the HSP list, sequence list, hit panel, map set, property grid, alignment strip, BLAST
 * text, aligned-sequence controls and the form itself to it, so one controller feeds all of them.
 * The form recomputes its pane, tab and button states in HandleDataChanged. ShowMap turns the
 * selected maps into track models and hands them to the main map stage. BlastResultsFormExLauncher
 * keeps a single instance and fills it from raw result data or from an existing model. Closing the
 * form unsubscribes from BlastResultsController and disposes the controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Blast;
using DevExpress.XtraEditors;
using Garvanor.Controls.Blast;
using Garvanor.Properties;
using Qualara;
using Qualara.GUI;
using Qualara.Blast;
using Qualara.Db;
using Qualara.Common;
using TorleNex.ErrorMessageController;
using Qualara.Threading;
using Garvanor.Forms.Export;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.Export;
using NorveRel.Highlight;
using NorveRel.Plate;
using Garvanor.Blast;
using Garvanor.IoC;
using Garvanor.Tracks;
using ServiceStack;
using BlastTypes = Qualara.Blast.Blast.BlastTypes;
using System.Drawing;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// Uses a BlastHitDetailsController to tie all the new-style BLAST result displaycontrols together.
	/// </summary>
	[Description ("Uses a BlastHitDetailsController to tie all the new-style BLAST result displaycontrols together.")]
	public partial class BlastResultsFormEx : XtraForm, IBlastView
	{
		/// <summary>
		/// Shared by every attached view and read by nearly every handler below; it is disposed in
		/// FormClosing, so it must not be used after the form closes.
		/// </summary>
		private readonly BlastHitDetailsController controller;
		private readonly BlastResultsController blastResultsController;
		private readonly ErrorMessageController errorMessageController;

		public BlastResultsFormEx ()
		{
			InitializeComponent ();
			// In the designer the method returns here and all three controller fields stay null,
			// which is why HandleDataChanged and ShowMap check controller for null.
			if (GuiUtils.IsDesignMode (this))
				return;

			controller = new BlastHitDetailsController ();

			// Resolved from the container, not created here; its BlastResultsUpdated subscription
			// below must be removed in FormClosing, or the delegate keeps this form reachable from
			// that controller.
			blastResultsController = Hades.Get<BlastResultsController> ();
			// Errors are written into labelError, which starts hidden in the bottom layout row.
			errorMessageController = new TorleNex.ErrorMessageController.ErrorMessageController (
				new TorleNex.Common.DevExpressHyperLinkLabel (labelError), this, true)
			{
				FormTitle = "Blast Manager error",
				AdvancedMode = false
			};

			Hades.AutoWire (controller);
			controller.AttachView (hitListControl);	// Hsp list
			controller.AttachView (seqListControl);	// seq list
			controller.AttachView (blastHitPanel);	// blast panel
			controller.AttachView (blastMapSetControl);
			controller.AttachView (hspPropertyGrid);
			controller.AttachView (hspAlignmentControl);
			controller.AttachView (blastFileTextControl);
			controller.AttachView (alignedSeqPropertiesControl);
			// The form is attached as an IBlastView as well; HandleDataChanged is where it
			// recomputes pane, tab and button states.
			controller.AttachView (this);

			// Both events may arrive off the UI thread, so both handlers marshal through UIThread.
			controller.Error += OnBlastError;
			blastResultsController.BlastResultsUpdated += OnBlastResultsUpdated;
		}

		/// <summary>
		/// Forwards to blastHitPanel; the launcher sets this in an object initializer, after
		/// InitializeComponent has created the panel.
		/// </summary>
		[Description ("Switches between horizontal or vertical view")]
		[DefaultValue (true)]
		public bool IsHorizontal
		{
			get { return blastHitPanel.IsHorizontal; }
			set { blastHitPanel.IsHorizontal = value; }
		}

		public void PopulateRealTimeBlast (BlastResultData blastResultData, BlastResultMeta blastResultMeta, string blastFilePath, 
			SubjectSeqNameParserBase subjectSeqNameParser, bool resultsFromFriendlyFile = false)
		{
			controller.PopulateRealTimeBlast (blastResultData, blastResultMeta, blastFilePath, subjectSeqNameParser, resultsFromFriendlyFile);
		}

		/// <summary>
		/// The model is populated before the selection, so the given HSP id is selected within the
		/// newly loaded results.
		/// </summary>
		public void PopulateRealTimeBlast (BlastDetailsModel model, NumId selectedHspId, bool generateFriendlyFile = true)
		{
			controller.PopulateRealTimeBlast (model, generateFriendlyFile);
			controller.Select (new BlastSelection { SelectedHspIds = new[] {selectedHspId} });
		}

		private void BlastResultsFormEx_FormClosing (object sender, FormClosingEventArgs e)
		{
			blastResultsController.BlastResultsUpdated -= OnBlastResultsUpdated;
			controller.Dispose ();
		}

		private void buttonShowMapClose_Click (object sender, EventArgs e)
		{
			ShowMap ();
			Close ();
		}

		private void buttonShowMap_Click (object sender, EventArgs e)
		{
			ShowMap ();
		}

		/// <summary>
		/// For each selected map that has a Map object, builds its track models and gives the Blast
		/// Run tracks this form's model. It picks a display span, collects the selected HSPs as
		/// highlights, pins the map and shows it. Maps with no track models, or with no Start and
		/// no HSPs, are skipped.
		/// </summary>
		private void ShowMap ()
		{
			var maps = blastMapSetControl.SelectedMaps;
			if (maps == null || maps.Count == 0)
				return;

			var mapsWithData = maps.Where (m => m.Map != null);
			foreach (var map in mapsWithData)
			{
				var trackModels = map.CreateTrackModels ();
				if (trackModels == null || trackModels.Count == 0)
					continue;

				// assign BlastDetailsModel to Blast Run track models
				if (controller != null)
				{
					foreach (BlastRunTrackModel blastRunTrackModel in trackModels.OfType<BlastRunTrackModel> ())
						blastRunTrackModel.BlastDetailsModel = controller.Model;
				}

				IntervalD span;
				// With Start set but End null, the span is zero-length, e.g. Start 1000 gives
				// [1000, 1000].
				if (map.Map.Start != null)
					span = new IntervalD (map.Map.Start ?? 0, map.Map.End ?? (map.Map.Start ?? 0));
				else
				{
					// NaN marks "no HSP seen yet". For example, HSPs covering [100, 250] and [50,
					// 180] give the span [50, 250].
					double minSpan = double.NaN;
					double maxSpan = double.NaN;
					foreach (BlastHspBase hsp in trackModels.OfType<BlastRunTrackModel> ().SelectMany (m => m.Hits).SelectMany (h => h.Hsps))
					{
						if (double.IsNaN (minSpan) || hsp.GenomeSpan.Left < minSpan)
							minSpan = hsp.GenomeSpan.Left;
						if (double.IsNaN (maxSpan) || hsp.GenomeSpan.Right > maxSpan)
							maxSpan = hsp.GenomeSpan.Right;
					}
					if (double.IsNaN (minSpan))
						continue;	// skip the map
					span = new IntervalD (minSpan, maxSpan);
				}

				// Stays null when nothing is selected, so no highlights are passed.
				IList<HspInfo> allItemHighlights = null;
				if (controller != null)
				{
					var hspIds = controller.Selection.SelectedHspIds;
					if (hspIds != null && hspIds.Count > 0)
						allItemHighlights = hspIds.Select (id => new HspInfo (id)).ToList ();
				}

				// for BLAST maps, we auto-pin them (we're not opening from the domain tree)
				MainForm.MapStage.SetMapPinned (map.Map.MapId, true);

				MainForm.MapStage.ShowExternalMap (map.Map, trackModels, span, allItemHighlights);
			}
		}

		/// <summary>
		/// The BLAST File tab loads its text only on first display, and clears it if loading fails.
		/// That tab and Aligned Seq collapse the HSP alignment strip; the other tabs restore it.
		/// </summary>
		private void tabControlAlignment_SelectedPageChanged (object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
		{
			if (Equals (tabControlAlignment.SelectedTabPage, tabPageBlastText))
			{
				// display BLAST text
				if (!blastFileTextControl.HasText && !controller.LoadBlastFile ())
					blastFileTextControl.ClearFileText ();
				splitterAlignmentText.Collapsed = true;
			}
			else if (Equals (tabControlAlignment.SelectedTabPage, tabPageAlignedSeq))
			{
				splitterAlignmentText.Collapsed = true;
			}
			else
				splitterAlignmentText.Collapsed = false;
		}

		private void buttonCopy_Click (object sender, EventArgs e)
		{
			hitListControl.CopyToClipboard ();
		}

		private void buttonClose_Click (object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close ();
		}

		public void HandleDataChanged (BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems)
		{
			// The sequence selector collapses when there is at most one aligned sequence.
			if (controller == null)
				return;

			// disable seq selection when not necessary
			splitterHitSelector.Collapsed = controller.CountAlignedSequences () <= 1;

			// only show Alignment when we can
			tabPageAlignment.PageVisible = controller.CanShowAlignment;

			// Peptide types enable export only if the first alignment of the selected HSPs is
			// non-empty. BlastN and TBlastX always enable it. Other types or a null run leave it
			// disabled.
			bool isExportAvailable = false;
			switch (controller?.BlastRun?.BlastType)
			{
				case BlastTypes.TBlastNPep:
				case BlastTypes.BlastPep:
					// must have at least one alignment
					isExportAvailable = !string.IsNullOrEmpty (controller?.GetAlignmentsForSelectedHsps ()?.FirstNonDefault ().Value);
					break;
				case BlastTypes.BlastN:
				case BlastTypes.TBlastX:
					// always available
					isExportAvailable = true;
					break;
			}
			buttonExportResults.Enabled = isExportAvailable;

			// New results shown while the BLAST File tab is up load their text once their hits are in, as selecting the tab does.
			if (loadedItems == BlastHitDetailsController.Items.All && Equals (tabControlAlignment.SelectedTabPage, tabPageBlastText)
			    && !blastFileTextControl.HasText && controller.Model.AllResults?.Count > 0)
				controller.LoadBlastFile ();

			// Save availability is also refreshed whenever BlastResultsController reports an
			// update.
			UpdateButtonSaveAvailability ();
		}

		/// <summary>
		/// Busy changes are ignored by this view.
		/// </summary>
		public void HandleBusyChanged (BlastHitDetailsController.Items items)
		{
		}

		/// <summary>
		/// The setter discards its value; the form always uses the controller it created itself.
		/// </summary>
		public BlastHitDetailsController Controller
		{
			set { }
		}

		private void buttonExportResults_Click (object sender, EventArgs e)
		{
			// Each export branch matches a branch in HandleDataChanged, so the button is only
			// enabled for types handled here.
			NorveRel.Plate.BlastRun blastRun = controller?.BlastRun;
			switch (blastRun?.BlastType)
			{
				case BlastTypes.TBlastNPep:
				case BlastTypes.BlastPep:
					// only export the CRS entity info
					List<NumId> alignedSeqIds = controller.Model.ListAlignedSequences ().Select (s => s.Id).ToList ();

					// Hits without a valid GenomeDnaId use the hash of their MapName as the row
					// key's id, so hits from the same map share one key id.
					List<ResolvedExportElement> exportElements = new List<ResolvedExportElement> ();
					foreach (var hit in controller.GetHspResults (alignedSeqIds))
					{
						// AnnotExportRowKey can handle our "hashcode" for non-GENOME_DNA map export
						var rowKey = new AnnotExportRowKey (
							hit.GenomeDnaId.IsValid ? hit.GenomeDnaId : new NumId (hit.MapName.GetHashCode ()), 
							hit.Left, hit.AnnotId);
						
						exportElements.Add (new ResolvedExportElement (hit.AnnotId.ToString (), rowKey));
					}

					// Peptide results are exported only as annotations.
					var itemsToExport = new Dictionary<SubjectTypes, ICollection<ResolvedExportElement>> ()
						{
							{SubjectTypes.ANNOTATION, exportElements}
						};
					
					// launch export
					Hades.Get<ExportFormLauncher> ().Show (itemsToExport);
					break;

				case BlastTypes.BlastN:
				case BlastTypes.TBlastX:
					// Nucleotide results pass the run and the hit list's current items to the
					// export form.
					Hades.Get<ExportFormLauncher> ().Show (blastRun, hitListControl.Items);
					break;
			}
		}


		#region Blast results saved/restored

		private void buttonSave_Click (object sender, EventArgs e)
		{
			// The button is not disabled here; its state is refreshed when BlastResultsUpdated
			// arrives.
			blastResultsController.ReSaveBlastResultPermanentlyAsync (controller.BlastResultMeta);
		}

		private void UpdateButtonSaveAvailability ()
		{
			// Enabled only when result metadata exists, the controller allows a permanent save,
			// and no save is in progress.
			buttonSave.Enabled = controller.BlastResultMeta != null && 
				blastResultsController.CanSaveResultAsPermanent (controller.BlastResultMeta) && !blastResultsController.Busy;
		}

		private void OnBlastResultsUpdated (BlastResultsController sender, BlastResultsUpdateArgs args)
		{
			this.UIThread (() =>
			{
				UpdateButtonSaveAvailability ();
			});
		}

		private void OnBlastError (object sender, System.IO.ErrorEventArgs args)
		{
			this.UIThread (() =>
			{
				// The advanced checkbox is switched on when the first error arrives, even though
				// the constructor sets AdvancedMode to false.
				errorMessageController.ShowAdvancedCheckbox = true;
				errorMessageController.AddError (args.GetException ());
			});
		}

		private void buttonSavedResults_Click (object sender, EventArgs e)
		{
			// The saved-results form is modal and is disposed when it closes.
			using (var form = new BlastManagerResultsForm ())
				form.ShowDialog ();
		}

		#endregion
	}

	/// <summary>
	/// Keeps one BlastResultsFormEx under SINGLETON_KEY and fills it through one of two
	/// PopulateRealTimeBlast overloads.
	/// </summary>
	public class BlastResultsFormExLauncher : SingletonFormController<BlastResultsFormEx>
	{
		public BlastResultsFormExLauncher() 
			: base()
		{
		}

		/// <summary>
		/// Pops up a window containing blast results.
		/// </summary>
		public Form ShowRealTimeBlast(ShowBlastResultsFormExArgs args)
		{
			// The first lambda builds the form with its orientation. The second fills it with
			// results and applies CustomSize when given. ParentForm and CustomLocation go to the
			// base Show.
			return base.Show(
				SINGLETON_KEY,
				() => new BlastResultsFormEx { IsHorizontal = args.IsHorizontal },
				(f, newForm) =>
				{
					f.PopulateRealTimeBlast(
						args.BlastResultData,
						args.BlastResultMeta,
						args.BlastFilePath,
						args.SubjectSeqNameParser,
						args.ResultsFromFriendlyFile);

					if (args.CustomSize != null)
					{
						f.Size = args.CustomSize.Value;
					}
				},
				args.ParentForm,
				args.CustomLocation);
		}
		
		/// <summary>
		/// Pops up a window containing blast results.
		/// </summary>
		public void ShowRealTimeBlast(BlastDetailsModel blastData, NumId selectedHspId, Control parentForm = null, Point? customLocation = null, bool isHorizontal = true, bool generateFriendlyFile = true)
		{
			base.Show(
				SINGLETON_KEY,
				() => new BlastResultsFormEx { IsHorizontal = isHorizontal },
				(f, newForm) =>
				{
					f.PopulateRealTimeBlast(blastData, selectedHspId, generateFriendlyFile);
				},
				parentForm,
				customLocation);
		}
    }

	/// <summary>
	/// Bundles the launcher arguments. The fields are readonly and set only by the constructor, so
	/// a default instance has null data and IsHorizontal false.
	/// </summary>
	public struct ShowBlastResultsFormExArgs
	{
		public readonly BlastResultData BlastResultData;
		public readonly BlastResultMeta BlastResultMeta;
		public readonly string BlastFilePath;
		public readonly Control ParentForm;
		public readonly Point? CustomLocation;
		public readonly Size? CustomSize;
		public readonly bool IsHorizontal;
		public readonly SubjectSeqNameParserBase SubjectSeqNameParser;
		public readonly bool ResultsFromFriendlyFile;

		public ShowBlastResultsFormExArgs(BlastResultData blastResultData, BlastResultMeta blastResultMeta, string blastFilePath,
		                                  SubjectSeqNameParserBase parser = null, bool resultsFromFriendlyFile = false,
		                                  Control parentForm = null, bool isHorizontal = true, Point? customLocation = null,
		                                  Size? customSize = null)
		{
			this.BlastResultData = blastResultData;
			this.BlastResultMeta = blastResultMeta;
			this.BlastFilePath = blastFilePath;
			this.ParentForm = parentForm;
			this.CustomLocation = customLocation;
			this.CustomSize = customSize;
			this.IsHorizontal = isHorizontal;
			this.SubjectSeqNameParser = parser;
			this.ResultsFromFriendlyFile = resultsFromFriendlyFile;
		}
	}
}
