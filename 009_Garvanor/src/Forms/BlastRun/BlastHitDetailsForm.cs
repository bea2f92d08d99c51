/*
 * Shows one aligned sequence from a BLAST run: run and sequence properties, qualifiers, sequence
 * text, a chromosome overview of the hits, a hit list, and the properties and text alignment of
 * the selected HSP. A shared BlastAlignmentModel holds the details and the current map, hit and
 * HSP selection. The alignment control, hit list and chromosomes read that model, and its
 * SelectionChanged event drives the HSP panels. The constructor shows what the caller passed in;
 * the Load handler then fetches the full details, merges them over the current ones and shows them
 * again. HSP alignments and sequence text load lazily, and a result for an HSP that is no longer
 * selected is dropped.
 */
using Qualara;
using EvvoLia;
using Qualara.Blast;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Plate;
using NorveRel.Highlight;
using Garvanor.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Forms.BlastRun {
	[Description( "Displays metadata and graphical alignment of a single protein/DNA against the genome" )]
	public class BlastHitDetailsForm : DevExpress.XtraEditors.XtraForm {
		/// <summary>
		/// Fetches the full details for the run, map set and aligned sequence. Its callback merges
		/// them and redraws the form, and SetBusy shows or hides the panel spinners while it runs.
		/// </summary>
		private SingleTaskExecutor<LoadDetailsArgs, BlastHitDetails> loadExecutor;
		/// <summary>
		/// Keyed by HSP id. It decodes the stored alignment and hands it to the model, or directly
		/// to ShowHspAlignment if there is no model. It has no busy callback.
		/// </summary>
		private SingleTaskExecutor<NumId, string> loadAlignmentExecutor;
		/// <summary>
		/// Created in Init over chromosomeControl and toggled only by SetBusy.
		/// </summary>
		private TransparentSpinnerOverlay chromosomeSpinner;

		public PropertyStore PropertyStore { get; set; }
		/// <summary>
		/// Placeholder text for a missing sequence or alignment. ShowSequenceSeq compares against
		/// it to disable the text box.
		/// </summary>
		const string SEQ_NOT_AVAILABLE = "Not available";

		//------------------------------------------------------------------------------
		private BlastAlignmentModel Model { get; set; }

		private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SplitContainerControl splitDetails;
        private HspPropertiesControl hspDetailsControl;
        private System.Windows.Forms.TableLayoutPanel layoutTop;
        private BlastRunPropertiesControl blastRunProperties;
        private AlignedSeqPropertiesControl alignedSeqProperties;
        private System.Windows.Forms.TableLayoutPanel layoutButtons;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private DevExpress.XtraEditors.SimpleButton buttonDisplayMap;
        private DevExpress.XtraEditors.SimpleButton buttonDisplayMapClose;
        private DevExpress.XtraEditors.SplitContainerControl splitSeqHsp;
        private DevExpress.XtraTab.XtraTabControl tabControlDetails;
        private DevExpress.XtraTab.XtraTabPage tabProperties;
        private DevExpress.XtraTab.XtraTabPage tabAlignment;
        private DevExpress.XtraEditors.MemoEdit textBoxAlignment;
        private DevExpress.XtraEditors.SplitContainerControl splitBirdsEye;
        private Controls.BirdEye.BirdEyeChromosomesControl chromosomeControl;
        private DevExpress.XtraTab.XtraTabControl tabControlAlignedSeq;
        private DevExpress.XtraTab.XtraTabPage tabSequenceProperties;
        private DevExpress.XtraTab.XtraTabPage tabSequenceSeq;
        private DevExpress.XtraTab.XtraTabPage tabSequenceQualifiers;
        private TorleNex.Grid.QuickSearchGridEx gridQualifiers;
        private BlastHitAlignmentControl alignmentControl;
        private DevExpress.XtraEditors.MemoEdit textBoxSequenceSeq;
        private TransparentSpinnerControl spinnerSeqText;
        private DevExpress.XtraEditors.SplitContainerControl splitHitSelect;
        private HitListControl hitListControl;

		//------------------------------------------------------------------------------
		public BlastHitDetailsForm(
			NorveRel.Plate.BlastRun blastRun,
			NumId mapSetId,
			BlastAlignedSequence alignedSeq,
			IMapItem currentMap = null,
			BlastHit currentHit = null,
			BlastHspBase currentHsp = null ) {
			// Must run before Init, which wires the controls created here.
			InitializeComponent();
			// Only the run, map set and aligned sequence are known here. Hits, qualifiers, text
			// and compressed alignments stay null until the Load fetch fills them.
			BlastHitDetails details = new BlastHitDetails {
				BlastRun = blastRun,
				MapSetId = mapSetId,
				AlignedSequence = alignedSeq,
			};
			Init( details, currentMap, currentHit, currentHsp );
		}

		//------------------------------------------------------------------------------
		private void Init(
			BlastHitDetails details,
			IMapItem currentMap,
			BlastHit currentHit,
			BlastHspBase currentHsp ) {
			// In design mode the form stays a bare layout, with no model, executors or event
			// wiring.
			if ( GuiUtils.IsDesignMode( this ) )
				return;

			// PropertyStore is never assigned in this class, so it has to be set before either
			// executor runs.
			IoC.Hades.AutoWire( this );

			// Both item sets are requested in full. The callback merges before showing, so any
			// field the fetch leaves null keeps the value already displayed.
			this.loadExecutor = new SingleTaskExecutor<LoadDetailsArgs, BlastHitDetails>(
				a => PropertyStore.GetBlastHitDetails( a.BlastRunId, a.MapSetId, a.AlignedSequenceId,
					BlastHitDetails.Items.All, BlastHitDetails.Items.All ),
				( a, r ) => { r = MergeDetails( r ); ShowDetails( r ); },
				SetBusy, this );

			this.loadAlignmentExecutor = new SingleTaskExecutor<NumId, string>(
				hspId => LoadAndDecompressAlignment( hspId ),
				( hspId, alignment ) => {
					// Stores the alignment in the model, where LoadHspAlignmentIfNeeded looks it
					// up through GetHspAlignment before starting another load.
					if ( this.Model != null ) {
						this.Model.SetHspAlignment( hspId, alignment );
					} else {
                        ShowHspAlignment( hspId, alignment );
					}
				}, (Action<bool>) null, this );

			this.chromosomeSpinner = GuiUtils.CreateLargeSpinnerOverlay( this.chromosomeControl, this );

			// The model is built from the partial details. The executors above exist first, but
			// they deliver nothing until Load or a selection starts them.
			this.Model = new BlastAlignmentModel( details );
			// Only when both a map and a hit are given, Hits is seeded with that single pair so
			// the views have something to draw before the fetch returns. With just one of them,
			// Hits stays null.
			if (currentHit != null && currentMap != null)
            {
				details.Hits = new List<BlastHitInfo> { new BlastHitInfo() { MapItem = currentMap, Hits = new List<BlastHit> { currentHit }} };
            }
			SelectModelMaps();

            // Subscribed before the Select call below, so the initial selection already drives the
            // HSP panels.
            Model.SelectionChanged += Model_SelectionChanged;
			alignmentControl.Model = this.Model;
            hitListControl.Model = this.Model;
			// Both tabs start hidden. ShowDetails re-shows the qualifiers tab when there is data,
			// and ShowHspAlignment re-shows the alignment tab when there is text.
			this.tabAlignment.PageVisible = false;
			this.tabSequenceQualifiers.PageVisible = false;
            // Draws the chromosomes from the seeded hits before the selection is applied, so the
            // chromosome control can select the chosen map.
            ShowDetails( details );

			Model.Select( currentMap, currentHit, currentHsp );
		}

		//------------------------------------------------------------------------------
		private string LoadAndDecompressAlignment( NumId hspId ) {
			// Looks first in the compressed alignments delivered with the details. A miss, or no
			// dictionary at all, leaves data null and falls through to a per-HSP fetch from the
			// store.
			byte[] data = null;
			if ( this.Model != null && this.Model.Details != null
			     && this.Model.Details.CompressedHspAlignments != null
			     && ! this.Model.Details.CompressedHspAlignments.TryGetValue( hspId, out data ) ) {
				data = null;
			}
			if ( data == null ) {
				data = this.PropertyStore.GetCompressedHspAlignment( hspId );
			}
			// A null result reaches the executor callback unchanged.
			if ( data == null )
				return null;

			string alignment;
			try {
				// We store the alignment compressed. We used to store it uncompressed (pre-2013) and stored them as Unicode.
				// This inconsistent storage has been a constant problem.
				// We can recognize that the alignment is compressed by the fact that it won't decompress as a UTF8 string
				// properly.
				// We decompress every alignment; even the old / uncomressed ones.
				// If we find that the string won't decompress properly (meaning it is stored uncompressed) we simply
				// interpret the raw bytes as a Unicode string (which we know is the way they are stored).
				try {
					alignment = QualaraUtil.DecompressText( data );
				} catch ( Exception ) {
					// If UTF-8 decoding gives an empty string or NUL characters, the bytes are
					// read as UTF-16 little-endian. For example, bytes 41 00 43 00 decode as
					// "A\0C\0" in UTF-8, which contains NUL, and as "AC" in UTF-16.
					alignment = Encoding.UTF8.GetString( data );
					if ( string.IsNullOrEmpty( alignment ) || alignment.Any( c => c == '\0' ) )
						alignment = Encoding.Unicode.GetString( data );
				}

				// In newer alignments (post-July 2013) we prefix the alignment with the target and query sequence, so we can rebuild the alignment display
				// using our own library, which has nicer formatting than NCBI's alignment.
				// We look for the presence of two lines (separated by a \r instead of the more traditional \r\n), which we interpret to mean that
				// the prefix is present.
				string[] seqs = alignment.Split( new[] { '\r' } );
				// There should be two prefixed sequences (query and target) followed by the alignment itself.
				if ( seqs.Length > 1 && ! seqs[ 1 ].StartsWith( "\n" ) ) {
					// For "ACGT\rACGA\r\n…", splitting on '\r' gives ["ACGT", "ACGA", "\n…"].
					// seqs[1] does not start with "\n", so it is a prefix. Plain "line1\r\nline2"
					// gives seqs[1] = "\nline2" and is left as is. Only the first two parts are
					// used to rebuild the alignment.
					string targetSeq = seqs[ 0 ];
					string querySeq = seqs[ 1 ];
					// The alignment type comes only from the run's sequence type: protein gives
					// blastp, anything else gives blastn.
					Qualara.Blast.Blast.BlastTypes type = Qualara.Blast.Blast.BlastTypes.blastn;
					if ( Model.BlastRun.SequenceType == SequenceType.Protein )
						type = Qualara.Blast.Blast.BlastTypes.blastp;	// also BlastTypes.tblastn, but we're assuming blastp for the type here.
					string alignmentLine = Qualara.Blast.BlastHsp.ConstructAlignmentLine( targetSeq, querySeq, type );
					// The output order is query, match line, then target, joined with
					// Environment.NewLine.
					alignment = String.Concat( querySeq, Environment.NewLine,
												alignmentLine, Environment.NewLine,
												targetSeq );
				}

				// Make sure the alignment has DOS-style line endings (CR LF)
				// otherwise the alignment lines get all jumbled together

				if ( ! alignment.Contains( "\r\n" ) )
					alignment = alignment.Replace( "\r", "\r\n" );

			} catch ( Exception ex ) {
				// Errors become the displayed text, including the full stack trace, rather than
				// propagating to the executor.
				alignment = "Error loading alignment for HSP " + hspId + ": " + ex.Message + "\n" + ex.FullStackTrace();
			}
			return alignment;
		}

        //------------------------------------------------------------------------------
        void Model_SelectionChanged( object sender, BlastSelectEventArgs e ) {
            // Only map changes resync the chromosome selection. Every change refreshes the HSP
            // panels and repaints the chromosomes.
            if ((e.ChangedItems & BlastSelectEventArgs.Items.Map) != 0)
            {
                SelectModelMaps();
            }
            ShowHideHitSelectionControl();
            ShowSelectedHsp();
            chromosomeControl.Refresh();
        }

        //------------------------------------------------------------------------------
        void ShowHideHitSelectionControl()
        {
		}

		//------------------------------------------------------------------------------
		private void SelectModelMaps() {
			// Passes a one-element id array, or null when no map is selected.
			if ( this.Model != null )
				this.chromosomeControl.SelectMaps( this.Model.SelectedMap == null ? null : new[] { this.Model.SelectedMap.MapId } );
        }

		//------------------------------------------------------------------------------
		void chromosomeControl_SelectionChanged( object sender, EventArgs e ) {
			// An empty chromosome selection clears the whole model selection. Otherwise only the
			// first selected chromosome picks the map, and MultiSelect is off in the designer.
			IList<Controls.BirdEye.BirdEyeChromosome> chromosomes = chromosomeControl.SelectedMaps;
			if ( chromosomes == null || chromosomes.Count == 0 ) {
				Model.Select( null, null, null );
				return;
			}
			Model.SelectMap( chromosomes[ 0 ].Map );
		}

		//------------------------------------------------------------------------------
		public void SelectHit( IMapItem map, BlastHit hit, BlastHspBase hsp ) {
			// Public entry for callers to move the shared selection. Listeners update through
			// SelectionChanged.
			Model.Select( map, hit, hsp );
		}

		//------------------------------------------------------------------------------
		private BlastHitDetails MergeDetails( BlastHitDetails result ) {
			// Normally non-null, because Init's ShowDetails has already assigned it.
			if ( Model.Details == null )
				return result;

			// Each field takes the fetched value unless it is null. For example, a fetch with null
			// Hits keeps the single hit seeded in Init.
			BlastHitDetails merged = new BlastHitDetails() {
				BlastRun = result.BlastRun ?? Model.Details.BlastRun,
				AlignedSequence = result.AlignedSequence ?? Model.Details.AlignedSequence,
				AlignedSequenceQualifiers = result.AlignedSequenceQualifiers ?? Model.Details.AlignedSequenceQualifiers,
				Hits = result.Hits ?? Model.Details.Hits,
				AlignedSequenceText = result.AlignedSequenceText ?? Model.Details.AlignedSequenceText,
				CompressedHspAlignments = result.CompressedHspAlignments ?? Model.Details.CompressedHspAlignments,
			};
			// MapSetId cannot be null, so its validity flag decides which value wins.
			merged.MapSetId = result.MapSetId.IsValid ? result.MapSetId : Model.Details.MapSetId;
			return merged;
        }

		//------------------------------------------------------------------------------
		void ShowDetails( BlastHitDetails blastHitDetails ) {

			this.blastRunProperties.BlastRun = blastHitDetails.BlastRun;
			this.alignedSeqProperties.AlignedSeq = blastHitDetails.AlignedSequence;
			// Must be set before ShowSelectedHsp, because the alignment loader reads
			// CompressedHspAlignments from these details.
			Model.Details = blastHitDetails;
			ShowSelectedHsp();
            ShowHideHitSelectionControl();
			// Null hits leave the chromosomes already displayed untouched.
			if (blastHitDetails.Hits != null) {
				this.chromosomeControl.DisplayChromosomes(
					blastHitDetails.Hits.Select( hit => (Controls.BirdEye.BirdEyeChromosome)new BlastHitChromosome( hit.MapItem, this.Model, hit.Hits ) ) );
			}

			if ( blastHitDetails.AlignedSequenceQualifiers != null && blastHitDetails.AlignedSequenceQualifiers.Count > 0 ) {
				List<KeyValuePair<string, string>> qualifiers = blastHitDetails.AlignedSequenceQualifiers.ToList();
				// Natural ordering, so "note2" sorts before "note10".
				qualifiers.Sort( ( p1, p2 ) => QualaraUtil.NaturalCompare( p1.Key, p2.Key ) );
				this.gridQualifiers.Items = qualifiers;
				this.gridQualifiers.AutoFitColumns( null );
				tabSequenceQualifiers.PageVisible = true;
			} else {
				tabSequenceQualifiers.PageVisible = false;
			}

			// Null text means not loaded yet. It is fetched later when the sequence tab is opened.
			ShowSequenceSeq( blastHitDetails.AlignedSequenceText );
		}

		//------------------------------------------------------------------------------
		private void ShowSequenceSeq( string seq ) {
			// Null leaves the tab unchanged, empty hides it, and the placeholder is shown in a
			// disabled box.
			if ( seq == null )
				return;
			if ( ! string.IsNullOrEmpty( seq ) ) {
				this.textBoxSequenceSeq.Text = seq;
				this.textBoxSequenceSeq.Enabled = ! SEQ_NOT_AVAILABLE.Equals( seq );
				this.tabSequenceSeq.PageVisible = true;
			} else {
				this.tabSequenceSeq.PageVisible = false;
			}
		}

		//------------------------------------------------------------------------------
		private void ShowSelectedHsp() {
			var hspBase = Model.SelectedHsp;
			this.hspDetailsControl.Hsp = hspBase;
			if ( hspBase == null ) {
				// Cancels any pending alignment load and clears the text when nothing is selected.
				this.loadAlignmentExecutor.Cancel();
				this.textBoxAlignment.Text = "";
				tabAlignment.PageVisible = false;
			} else {
				LoadHspAlignmentIfNeeded( hspBase );
			}
			// Both map buttons need a selected HSP, even though DisplayMap can also work from a
			// hit alone.
			this.buttonDisplayMap.Enabled
			= this.buttonDisplayMapClose.Enabled
			= hspBase != null;
		}

		//------------------------------------------------------------------------------
		private void LoadHspAlignmentIfNeeded( BlastHspBase hspBase ) {
			// Tries three sources in order: an alignment already on a plate HSP, then the model's
			// stored alignment, then a background load.
			NorveRel.Plate.BlastHsp hsp = hspBase as NorveRel.Plate.BlastHsp;
			if ( hsp != null && ! string.IsNullOrEmpty( hsp.Alignment ) ) {
				this.loadAlignmentExecutor.Cancel();
				ShowHspAlignment( hsp.Id, hsp.Alignment );
			} else {
				if ( this.Model != null ) {
					string alignment = this.Model.GetHspAlignment( hspBase.Id );
					if ( alignment != null ) {
						this.loadAlignmentExecutor.Cancel();
						ShowHspAlignment( hspBase.Id, alignment );
					} else {
						this.loadAlignmentExecutor.Execute( hspBase.Id, false, null );
					}
				}
			}
		}

		//------------------------------------------------------------------------------
		private void ShowHspAlignment( NumId id, string alignment ) {
			// Drops results for an HSP that is no longer selected. For example, if the user moves
			// from HSP 5 to HSP 7 while 5 is loading, the result for 5 is ignored.
			if ( Model == null || Model.SelectedHsp == null || Model.SelectedHsp.Id != id )
				return;
			if ( ! string.IsNullOrEmpty( alignment ) ) {
				this.textBoxAlignment.Text = alignment;
				tabAlignment.PageVisible = true;
			} else {
				// An empty alignment shows the placeholder but leaves the tab's visibility
				// unchanged.
				this.textBoxAlignment.Text = SEQ_NOT_AVAILABLE;
			}
		}

		//------------------------------------------------------------------------------
		private void SetBusy( bool busy ) {
            // Called by loadExecutor around the full-details fetch only.
            this.alignmentControl.SpinnerVisible = busy;
            this.chromosomeSpinner.Visible = busy;
			this.hspDetailsControl.SpinnerVisible = busy;
            this.hitListControl.SpinnerVisible = busy;
        }

		//------------------------------------------------------------------------------
		private void BlastHitDetailsForm_Load( object sender, EventArgs e ) {
			if ( GuiUtils.IsDesignMode( this ) )
				return;

			// The grid columns match the Key and Value properties of the pairs that ShowDetails
			// supplies.
			this.gridQualifiers.DataSource = new TorleNex.Grid.QuickSearchDataSourceEx() {
				ItemType = typeof( KeyValuePair<string, string> ),
				Fields = new QuickSearchGrid.FieldList {
					new QuickSearchGrid.FieldInfo( "Key", "Key", typeof( string ), true ),
					new QuickSearchGrid.FieldInfo( "Value", "Value", typeof( string ), true )
				},
			};
			this.gridQualifiers.DockColumn( "Key", DockStyle.Left );

			// A missing run or sequence is sent as INVALID_ID, and the map set id comes from the
			// constructor or the merge.
			if ( Model.Details != null ) {
				NumId runId = Model.Details.BlastRun != null ? Model.Details.BlastRun.Id : NumId.INVALID_ID;
				NumId seqId = Model.Details.AlignedSequence != null ? Model.Details.AlignedSequence.Id : NumId.INVALID_ID;
				this.loadExecutor.Execute( new LoadDetailsArgs( runId, Model.Details.MapSetId, seqId ), false, null );
			}
		}

		//------------------------------------------------------------------------------
		private void tabControlAlignedSeq_SelectedPageChanged( object sender, DevExpress.XtraTab.TabPageChangedEventArgs e ) {
			// The load runs only when the sequence tab is opened and the text is still null.
			if ( e.Page != this.tabSequenceSeq )
				return;
			if ( Model.Details == null || Model.Details.AlignedSequenceText != null )
				return;
			if ( Model.Details.AlignedSequence == null )
				return;

			string accession = Model.Details.AlignedSequence.Accession;
			if ( string.IsNullOrEmpty( accession ) )
				return;
			NorveRel.Plate.BlastRun run = Model.Details.BlastRun;
			if ( run == null )
				return;

			// We load the sequence as a single value so that it is linked to the specific accession/run combo.
			// This only matters if the user switches views qiuckly (so that two HSP loads might be happening)
			// which we guard against anyhow.

			LoadSeqTextArgs args = new LoadSeqTextArgs( run, accession );
			// An empty or missing sequence becomes the placeholder, which ShowSequenceSeq then
			// shows in a disabled box.
			this.SingleTaskAsync(
				id => {
					string seq = PropertyStore.GetBlastAlignedSequenceText( args.BlastRun, args.Accession );
					if ( string.IsNullOrEmpty( seq ) )
						seq = SEQ_NOT_AVAILABLE;
					return seq;
				},
				( id, text ) => ShowSequenceSeq( text ),
				spinnerSeqText, args, false );
        }

        private void buttonDisplayMap_Click(object sender, EventArgs e)
        {
            DisplayMap();
		}

		private void buttonDisplayMapClose_Click(object sender, EventArgs e)
		{
			DisplayMap();
			// This button also carries DialogResult OK and is the form's AcceptButton.
			Close();
		}
		private void DisplayMap()
		{
			// Requires a selected map. It highlights the selected HSP, or otherwise every HSP of
			// the selected hit, or nothing. The map is pinned before it is shown.
			IMapItem curMap = Model.SelectedMap;
            if (curMap == null)
            {
                return;
            }
            var highlights = new List<IItemHighlight>();
            if (Model.SelectedHsp != null)
            {
                highlights.Add(new HspInfo(Model.SelectedHsp.Id));
            }
            else if (Model.SelectedHit != null)
            {
                highlights.AddRange(Model.SelectedHit.Hsps.Select(hsp => (IItemHighlight)new HspInfo(hsp.Id)));
            }
			MainForm.MapStage.SetMapPinned(curMap.MapId, true);
			MainForm.MapStage.ShowMap(new ShowMapInfo(curMap) {SelectedItems = highlights});
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Designer components are released only on an explicit dispose, not during
			// finalization.
			if ( disposing ) {
				if ( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.splitDetails = new DevExpress.XtraEditors.SplitContainerControl();
            this.layoutTop = new System.Windows.Forms.TableLayoutPanel();
            this.blastRunProperties = new Garvanor.Forms.BlastRun.BlastRunPropertiesControl();
            this.splitBirdsEye = new DevExpress.XtraEditors.SplitContainerControl();
            this.splitHitSelect = new DevExpress.XtraEditors.SplitContainerControl();
            this.chromosomeControl = new Garvanor.Controls.BirdEye.BirdEyeChromosomesControl();
            this.hitListControl = new Garvanor.Forms.BlastRun.HitListControl();
            this.alignmentControl = new Garvanor.Forms.BlastRun.BlastHitAlignmentControl();
            this.splitSeqHsp = new DevExpress.XtraEditors.SplitContainerControl();
            this.tabControlAlignedSeq = new DevExpress.XtraTab.XtraTabControl();
            this.tabSequenceProperties = new DevExpress.XtraTab.XtraTabPage();
            this.alignedSeqProperties = new Garvanor.Forms.BlastRun.AlignedSeqPropertiesControl();
            this.tabSequenceSeq = new DevExpress.XtraTab.XtraTabPage();
            this.spinnerSeqText = new Qualara.GUI.TransparentSpinnerControl();
            this.textBoxSequenceSeq = new DevExpress.XtraEditors.MemoEdit();
            this.tabSequenceQualifiers = new DevExpress.XtraTab.XtraTabPage();
            this.gridQualifiers = new TorleNex.Grid.QuickSearchGridEx();
            this.tabControlDetails = new DevExpress.XtraTab.XtraTabControl();
            this.tabProperties = new DevExpress.XtraTab.XtraTabPage();
            this.hspDetailsControl = new Garvanor.Forms.BlastRun.HspPropertiesControl();
            this.tabAlignment = new DevExpress.XtraTab.XtraTabPage();
            this.textBoxAlignment = new DevExpress.XtraEditors.MemoEdit();
            this.layoutButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplayMap = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplayMapClose = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitDetails)).BeginInit();
            this.splitDetails.SuspendLayout();
            this.layoutTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitBirdsEye)).BeginInit();
            this.splitBirdsEye.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitHitSelect)).BeginInit();
            this.splitHitSelect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitSeqHsp)).BeginInit();
            this.splitSeqHsp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlAlignedSeq)).BeginInit();
            this.tabControlAlignedSeq.SuspendLayout();
            this.tabSequenceProperties.SuspendLayout();
            this.tabSequenceSeq.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSequenceSeq.Properties)).BeginInit();
            this.tabSequenceQualifiers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlDetails)).BeginInit();
            this.tabControlDetails.SuspendLayout();
            this.tabProperties.SuspendLayout();
            this.tabAlignment.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAlignment.Properties)).BeginInit();
            this.layoutButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitDetails
            // 
            this.layoutButtons.SetColumnSpan(this.splitDetails, 5);
            this.splitDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitDetails.Horizontal = false;
            this.splitDetails.Location = new System.Drawing.Point(3, 3);
            this.splitDetails.Name = "splitDetails";
            // 
            // splitDetails.Panel1
            // 
            this.splitDetails.Panel1.Controls.Add(this.layoutTop);
            this.splitDetails.Panel1.Text = "Panel1";
            // 
            // splitDetails.Panel2
            // 
            this.splitDetails.Panel2.Controls.Add(this.splitSeqHsp);
            this.splitDetails.Panel2.Text = "Panel2";
            this.splitDetails.Size = new System.Drawing.Size(878, 627);
            this.splitDetails.SplitterPosition = 434;
            this.splitDetails.TabIndex = 0;
            this.splitDetails.Text = "splitContainerControl1";
            // 
            // layoutTop
            // 
            this.layoutTop.ColumnCount = 1;
            this.layoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutTop.Controls.Add(this.blastRunProperties, 0, 0);
            this.layoutTop.Controls.Add(this.splitBirdsEye, 0, 1);
            this.layoutTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutTop.Location = new System.Drawing.Point(0, 0);
            this.layoutTop.Name = "layoutTop";
            this.layoutTop.RowCount = 3;
            this.layoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutTop.Size = new System.Drawing.Size(878, 434);
            this.layoutTop.TabIndex = 1;
            // 
            // blastRunProperties
            // 
            this.blastRunProperties.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.blastRunProperties.Location = new System.Drawing.Point(3, 3);
            this.blastRunProperties.Name = "blastRunProperties";
            this.blastRunProperties.Size = new System.Drawing.Size(872, 28);
            this.blastRunProperties.TabIndex = 1;
            // 
            // splitBirdsEye
            // 
            this.splitBirdsEye.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitBirdsEye.Horizontal = false;
            this.splitBirdsEye.Location = new System.Drawing.Point(3, 37);
            this.splitBirdsEye.Name = "splitBirdsEye";
            // 
            // splitBirdsEye.Panel1
            // 
            this.splitBirdsEye.Panel1.Controls.Add(this.splitHitSelect);
            this.splitBirdsEye.Panel1.Text = "Panel1";
            // 
            // splitBirdsEye.Panel2
            // 
            this.splitBirdsEye.Panel2.Controls.Add(this.alignmentControl);
            this.splitBirdsEye.Panel2.Text = "Panel2";
            this.splitBirdsEye.Size = new System.Drawing.Size(872, 394);
            this.splitBirdsEye.SplitterPosition = 154;
            this.splitBirdsEye.TabIndex = 2;
            this.splitBirdsEye.Text = "Graphical alignment";
            // 
            // splitHitSelect
            // 
            this.splitHitSelect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitHitSelect.Location = new System.Drawing.Point(0, 0);
            this.splitHitSelect.Name = "splitHitSelect";
            // 
            // splitHitSelect.Panel1
            // 
            this.splitHitSelect.Panel1.Controls.Add(this.chromosomeControl);
            this.splitHitSelect.Panel1.Text = "Panel1";
            // 
            // splitHitSelect.Panel2
            // 
            this.splitHitSelect.Panel2.Controls.Add(this.hitListControl);
            this.splitHitSelect.Panel2.Text = "Panel2";
            this.splitHitSelect.Size = new System.Drawing.Size(872, 154);
            this.splitHitSelect.SplitterPosition = 662;
            this.splitHitSelect.TabIndex = 2;
            this.splitHitSelect.Text = "splitContainerControl1";
            // 
            // chromosomeControl
            // 
            this.chromosomeControl.BottomPadding = 15;
            this.chromosomeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chromosomeControl.Location = new System.Drawing.Point(0, 0);
            this.chromosomeControl.MinimumSize = new System.Drawing.Size(100, 100);
            this.chromosomeControl.MultiSelect = false;
            this.chromosomeControl.Name = "chromosomeControl";
            this.chromosomeControl.Size = new System.Drawing.Size(662, 154);
            this.chromosomeControl.SpinnerVisible = false;
            this.chromosomeControl.TabIndex = 0;
            this.chromosomeControl.TrackMouseHighlight = true;
            this.chromosomeControl.SelectionChanged += new System.EventHandler(this.chromosomeControl_SelectionChanged);
            // 
            // hitListControl
            // 
            this.hitListControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hitListControl.Location = new System.Drawing.Point(0, 0);
            this.hitListControl.Name = "hitListControl";
            this.hitListControl.Size = new System.Drawing.Size(205, 154);
            this.hitListControl.TabIndex = 0;
            // 
            // alignmentControl
            // 
            this.alignmentControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.alignmentControl.Location = new System.Drawing.Point(0, 0);
            this.alignmentControl.Margin = new System.Windows.Forms.Padding(0);
            this.alignmentControl.Name = "alignmentControl";
            this.alignmentControl.Size = new System.Drawing.Size(872, 235);
            this.alignmentControl.TabIndex = 0;
            // 
            // splitSeqHsp
            // 
            this.splitSeqHsp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitSeqHsp.Location = new System.Drawing.Point(0, 0);
            this.splitSeqHsp.Name = "splitSeqHsp";
            // 
            // splitSeqHsp.Panel1
            // 
            this.splitSeqHsp.Panel1.Controls.Add(this.tabControlAlignedSeq);
            this.splitSeqHsp.Panel1.Text = "Panel1";
            // 
            // splitSeqHsp.Panel2
            // 
            this.splitSeqHsp.Panel2.Controls.Add(this.tabControlDetails);
            this.splitSeqHsp.Panel2.Text = "Panel2";
            this.splitSeqHsp.Size = new System.Drawing.Size(878, 188);
            this.splitSeqHsp.SplitterPosition = 342;
            this.splitSeqHsp.TabIndex = 0;
            this.splitSeqHsp.Text = "splitContainerControl1";
            // 
            // tabControlAlignedSeq
            // 
            this.tabControlAlignedSeq.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlAlignedSeq.Location = new System.Drawing.Point(0, 0);
            this.tabControlAlignedSeq.Name = "tabControlAlignedSeq";
            this.tabControlAlignedSeq.SelectedTabPage = this.tabSequenceProperties;
            this.tabControlAlignedSeq.Size = new System.Drawing.Size(342, 188);
            this.tabControlAlignedSeq.TabIndex = 4;
            this.tabControlAlignedSeq.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabSequenceProperties,
            this.tabSequenceSeq,
            this.tabSequenceQualifiers});
            this.tabControlAlignedSeq.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.tabControlAlignedSeq_SelectedPageChanged);
            // 
            // tabSequenceProperties
            // 
            this.tabSequenceProperties.Controls.Add(this.alignedSeqProperties);
            this.tabSequenceProperties.Name = "tabSequenceProperties";
            this.tabSequenceProperties.Size = new System.Drawing.Size(336, 160);
            this.tabSequenceProperties.Text = "Aligned Sequence properties";
            // 
            // alignedSeqProperties
            // 
            this.alignedSeqProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.alignedSeqProperties.Location = new System.Drawing.Point(0, 0);
            this.alignedSeqProperties.Name = "alignedSeqProperties";
            this.alignedSeqProperties.Size = new System.Drawing.Size(336, 160);
            this.alignedSeqProperties.TabIndex = 2;
            // 
            // tabSequenceSeq
            // 
            this.tabSequenceSeq.Controls.Add(this.spinnerSeqText);
            this.tabSequenceSeq.Controls.Add(this.textBoxSequenceSeq);
            this.tabSequenceSeq.Name = "tabSequenceSeq";
            this.tabSequenceSeq.Size = new System.Drawing.Size(336, 160);
            this.tabSequenceSeq.Text = "Aligned sequence";
            // 
            // spinnerSeqText
            // 
            this.spinnerSeqText.AutoCenter = false;
            this.spinnerSeqText.BackColor = System.Drawing.Color.Transparent;
            this.spinnerSeqText.FirstBladeColor = System.Drawing.Color.Black;
            this.spinnerSeqText.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinnerSeqText.Location = new System.Drawing.Point(146, 58);
            this.spinnerSeqText.Name = "spinnerSeqText";
            this.spinnerSeqText.Size = new System.Drawing.Size(43, 43);
            this.spinnerSeqText.TabIndex = 1;
            this.spinnerSeqText.Text = "Loading...";
            this.spinnerSeqText.Visible = false;
            // 
            // textBoxSequenceSeq
            // 
            this.textBoxSequenceSeq.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxSequenceSeq.Location = new System.Drawing.Point(0, 0);
            this.textBoxSequenceSeq.Name = "textBoxSequenceSeq";
            this.textBoxSequenceSeq.Properties.ReadOnly = true;
            this.textBoxSequenceSeq.Size = new System.Drawing.Size(336, 160);
            this.textBoxSequenceSeq.TabIndex = 0;
            this.textBoxSequenceSeq.Font = new System.Drawing.Font("Consolas", 8f);
            // 
            // tabSequenceQualifiers
            // 
            this.tabSequenceQualifiers.Controls.Add(this.gridQualifiers);
            this.tabSequenceQualifiers.Name = "tabSequenceQualifiers";
            this.tabSequenceQualifiers.Size = new System.Drawing.Size(336, 160);
            this.tabSequenceQualifiers.Text = "Qualifiers";
            // 
            // gridQualifiers
            // 
            this.gridQualifiers.CellStyleHandler = null;
            this.gridQualifiers.CellWidgetHandler = null;
            this.gridQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridQualifiers.EvenRowColor = System.Drawing.Color.Empty;
            this.gridQualifiers.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridQualifiers.Location = new System.Drawing.Point(0, 0);
            this.gridQualifiers.MaskedFieldNames = null;
            this.gridQualifiers.Name = "gridQualifiers";
            this.gridQualifiers.OddRowColor = System.Drawing.Color.Empty;
            this.gridQualifiers.SearchEnabled = false;
            this.gridQualifiers.SearchText = "";
            this.gridQualifiers.Size = new System.Drawing.Size(336, 160);
            this.gridQualifiers.TabIndex = 1;
            // 
            // tabControlDetails
            // 
            this.tabControlDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlDetails.Location = new System.Drawing.Point(0, 0);
            this.tabControlDetails.Name = "tabControlDetails";
            this.tabControlDetails.SelectedTabPage = this.tabProperties;
            this.tabControlDetails.Size = new System.Drawing.Size(531, 188);
            this.tabControlDetails.TabIndex = 1;
            this.tabControlDetails.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabProperties,
            this.tabAlignment});
            // 
            // tabProperties
            // 
            this.tabProperties.Controls.Add(this.hspDetailsControl);
            this.tabProperties.Name = "tabProperties";
            this.tabProperties.Size = new System.Drawing.Size(525, 160);
            this.tabProperties.Text = "HSP Properties";
            // 
            // hspDetailsControl
            // 
            this.hspDetailsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hspDetailsControl.Location = new System.Drawing.Point(0, 0);
            this.hspDetailsControl.Name = "hspDetailsControl";
            this.hspDetailsControl.Size = new System.Drawing.Size(525, 160);
            this.hspDetailsControl.TabIndex = 1;
            // 
            // tabAlignment
            // 
            this.tabAlignment.Controls.Add(this.textBoxAlignment);
            this.tabAlignment.Name = "tabAlignment";
            this.tabAlignment.Size = new System.Drawing.Size(525, 160);
            this.tabAlignment.Text = "Alignment";
            // 
            // textBoxAlignment
            // 
            this.textBoxAlignment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxAlignment.Location = new System.Drawing.Point(0, 0);
            this.textBoxAlignment.Name = "textBoxAlignment";
            this.textBoxAlignment.Properties.Appearance.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.textBoxAlignment.Properties.Appearance.Options.UseFont = true;
            this.textBoxAlignment.Properties.ReadOnly = true;
            this.textBoxAlignment.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxAlignment.Properties.WordWrap = false;
            this.textBoxAlignment.Size = new System.Drawing.Size(525, 160);
            this.textBoxAlignment.TabIndex = 1;
            // 
            // layoutButtons
            // 
            this.layoutButtons.ColumnCount = 5;
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.Controls.Add(this.splitDetails, 0, 0);
            this.layoutButtons.Controls.Add(this.buttonClose, 4, 1);
            this.layoutButtons.Controls.Add(this.buttonDisplayMap, 1, 1);
            this.layoutButtons.Controls.Add(this.buttonDisplayMapClose, 2, 1);
            this.layoutButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutButtons.Location = new System.Drawing.Point(0, 0);
            this.layoutButtons.Name = "layoutButtons";
            this.layoutButtons.RowCount = 2;
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutButtons.Size = new System.Drawing.Size(884, 662);
            this.layoutButtons.TabIndex = 1;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(806, 636);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "&Close";
            // 
            // buttonDisplayMap
            // 
            this.buttonDisplayMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplayMap.Location = new System.Drawing.Point(576, 636);
            this.buttonDisplayMap.Name = "buttonDisplayMap";
            this.buttonDisplayMap.Size = new System.Drawing.Size(75, 23);
            this.buttonDisplayMap.TabIndex = 2;
            this.buttonDisplayMap.Text = "&Display Map";
            this.buttonDisplayMap.Click += new System.EventHandler(this.buttonDisplayMap_Click);
            // 
            // buttonDisplayMapClose
            // 
            this.buttonDisplayMapClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplayMapClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonDisplayMapClose.Location = new System.Drawing.Point(657, 636);
            this.buttonDisplayMapClose.Name = "buttonDisplayMapClose";
            this.buttonDisplayMapClose.Size = new System.Drawing.Size(133, 23);
            this.buttonDisplayMapClose.TabIndex = 3;
            this.buttonDisplayMapClose.Text = "Display Map and Close";
            this.buttonDisplayMapClose.Click += new System.EventHandler(this.buttonDisplayMapClose_Click);
            // 
            // BlastHitDetailsForm
            // 
            this.AcceptButton = this.buttonDisplayMapClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(884, 662);
            this.Controls.Add(this.layoutButtons);
            this.Name = "BlastHitDetailsForm";
            this.ShowIcon = false;
            this.Text = "Blast hit details";
            this.Load += new System.EventHandler(this.BlastHitDetailsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.splitDetails)).EndInit();
            this.splitDetails.ResumeLayout(false);
            this.layoutTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitBirdsEye)).EndInit();
            this.splitBirdsEye.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitHitSelect)).EndInit();
            this.splitHitSelect.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitSeqHsp)).EndInit();
            this.splitSeqHsp.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlAlignedSeq)).EndInit();
            this.tabControlAlignedSeq.ResumeLayout(false);
            this.tabSequenceProperties.ResumeLayout(false);
            this.tabSequenceSeq.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSequenceSeq.Properties)).EndInit();
            this.tabSequenceQualifiers.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlDetails)).EndInit();
            this.tabControlDetails.ResumeLayout(false);
            this.tabProperties.ResumeLayout(false);
            this.tabAlignment.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAlignment.Properties)).EndInit();
            this.layoutButtons.ResumeLayout(false);
            this.ResumeLayout(false);

		}
	}
}
