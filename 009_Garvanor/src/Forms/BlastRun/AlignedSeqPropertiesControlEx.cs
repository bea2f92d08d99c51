/*
 * Shows the selected aligned sequence: name, accession, length and description come through the
 * binder from the controller's object, and the sequence is shown as FASTA text in a read-only
 * memo. The owner sets Controller, then HandleDataChanged calls ShowSequence, which rebinds,
 * enables or disables the control and sizes the splitters. FormatSeqText rebuilds the FASTA text
 * from the cached seqText, and runs again whenever the memo's width changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.Blast;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using Garvanor.Config;
using Garvanor.IoC;
using Garvanor.Properties;
using TorleNex.Common;
using log4net;

namespace Garvanor.Forms.BlastRun {
	[Description("Displays aligned sequence properties and FASTA text")]
	public class AlignedSeqPropertiesControlEx : XtraUserControl, IBlastView {
		/** full sequence text of original control */
		private string seqText;

		/** stores width of text box in pixels for calculation of line wrap */
		private int oldTextBoxWidth;

		private FeatureManager featureManager;          // injected dependency

		private IContainer components;
		private TableLayoutPanel layoutMain;
		private LabelControl labelSeqName;
		private TextEdit textBoxName;
		private TextEdit textBoxAccession;
		private LabelControl labelSeqAccession;
		private LabelControl labelLength;
		private TextEdit textBoxLength;
		private SplitContainerControl splitterSeqText;
		private SplitContainerControl splitterDescription;
		private GroupControl groupBoxDescription;
		private MemoEdit textBoxDescription;
		private GroupControl groupBoxFasta;
		private MemoEdit textBoxFasta;
		private PictureBox spinnerLoading;
		private ObjectUiBinder binder;

		public AlignedSeqPropertiesControlEx() {
			InitializeComponent();

			featureManager = Hades.Get<FeatureManager>();

			seqText = null;
			// -1 matches no real width, so the first SizeChanged always reformats.
			oldTextBoxWidth = -1;
		}

		#region IBlastView implementation

		public void HandleDataChanged(BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems) {
			// Any change to aligned sequences, metadata or HSPs, whether loaded or newly selected,
			// can alter the shown sequence, so all three trigger a refresh. Sequence metadata
			// arrives with the hits.
			if(((loadedItems | selectedItems) & (BlastHitDetailsController.Items.AlignedSeqs | BlastHitDetailsController.Items.Hits | BlastHitDetailsController.Items.Hsps)) != 0) {
				ShowSequence();
			}
		}

		private void ShowSequence() {
			BlastAlignedSeqInfo sequenceInfo = Controller.GetSelectedAlignedSeqText();

			if(sequenceInfo != null) {
				sequenceInfo.Metadata.Name = sequenceInfo.Metadata.Name;
				sequenceInfo.Metadata.Accession = sequenceInfo.Metadata.Accession;
			}

			// Set the binder data source to the whole sequence info object (null included)
			binder.DataSource = sequenceInfo;

			// The binder gets the new object before this branch, so the metadata boxes refresh
			// even when the early return below skips reformatting and splitter sizing.
			if(sequenceInfo == null) {
				// Nothing selected - disable the object and get rid of it
				Enabled = false;
				textBoxFasta.Text = "";
				splitterSeqText.Collapsed = true;
				seqText = null;
			} else {
				if(Equals(seqText, sequenceInfo.SeqText)) {
					// Text hasn't changed - no need to do anything
					return;
				}

				seqText = sequenceInfo.SeqText;
				Enabled = true;

				splitterDescription.Collapsed = string.IsNullOrEmpty(textBoxDescription.Text);

				if(sequenceInfo.SeqText == null) {
					textBoxFasta.Text = "";
					splitterSeqText.Collapsed = true;
				} else {
					// FormatSeqText reads the seqText field, so the field has to be assigned
					// first.
					FormatSeqText();
					splitterSeqText.Collapsed = false;
				}
			}

			// Auto shrink the fasta control if needed
			if(!splitterSeqText.Collapsed) {
				// With no description only the two header rows need room: rows of 26 and 27 px put
				// the splitter at 61, including the 8 px margin. Otherwise the splitter goes to
				// half the height, 157 px for the default 315 px control.
				if(splitterDescription.Collapsed) {
					// Too small
					int rowHeight = layoutMain.GetRowHeights().Take(2).Sum();
					splitterSeqText.SplitterPosition = rowHeight + 8;
				} else {
					splitterSeqText.SplitterPosition = splitterSeqText.Height / 2;
				}
			}
		}

		private void FormatSeqText() {
			if(string.IsNullOrEmpty(seqText)) {
				return;
			}

			// The header is the accession when there is one, otherwise the name. Wrap, block and
			// group settings are fixed here, so only the line length computed from the memo
			// changes between calls.
			int lineLength = textBoxFasta.CalculateLineLength(textBoxFasta.Font, 3);
			bool wrap = false;
			int blockLength = 0;
			int groupsPerLine = 0;
			int lineCount = 1;

			textBoxFasta.Text = Seq.FormatFasta(
					string.IsNullOrEmpty(textBoxAccession.Text) ? textBoxName.Text : textBoxAccession.Text,
					seqText, true, lineLength,
					wrap, blockLength, groupsPerLine, lineCount);
		}

		/// <summary>
		/// The spinner follows only the AlignedSeqs flag of the busy items.
		/// </summary>
		public void HandleBusyChanged(BlastHitDetailsController.Items busyItems) {
			// Show spinner if anything is busy
			spinnerLoading.Visible = (busyItems & BlastHitDetailsController.Items.AlignedSeqs) != 0;
		}

		/// <summary>
		/// The owner must set this before any data event arrives. The getter is private.
		/// </summary>
		public BlastHitDetailsController Controller { private get; set; }

		#endregion


		private void textBoxFasta_SizeChanged(object sender, EventArgs e) {
			// A change in height alone leaves the cached width equal, so nothing is reformatted.
			if(oldTextBoxWidth != textBoxFasta.Width) {
				// Only update if the width changes
				oldTextBoxWidth = textBoxFasta.Width;
				FormatSeqText();
			}
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The upper panel of splitterSeqText holds splitterDescription, with the header table
		/// above the description; its lower panel holds the FASTA memo. Panel2 is the collapsing
		/// panel in both splitters.
		/// </summary>
		private void InitializeComponent() {
			layoutMain = new TableLayoutPanel();
			labelSeqName = new LabelControl();
			textBoxName = new TextEdit();
			textBoxAccession = new TextEdit();
			labelSeqAccession = new LabelControl();
			labelLength = new LabelControl();
			textBoxLength = new TextEdit();
			splitterSeqText = new SplitContainerControl();
			splitterDescription = new SplitContainerControl();
			textBoxDescription = new MemoEdit();
			groupBoxDescription = new GroupControl();
			groupBoxFasta = new GroupControl();
			textBoxFasta = new MemoEdit();
			spinnerLoading = new PictureBox();
			binder = new ObjectUiBinder();
			layoutMain.SuspendLayout();
			((ISupportInitialize)textBoxName.Properties).BeginInit();
			((ISupportInitialize)textBoxAccession.Properties).BeginInit();
			((ISupportInitialize)textBoxLength.Properties).BeginInit();
			((ISupportInitialize)splitterSeqText).BeginInit();
			splitterSeqText.SuspendLayout();
			((ISupportInitialize)splitterDescription).BeginInit();
			splitterDescription.SuspendLayout();
			((ISupportInitialize)textBoxDescription.Properties).BeginInit();
			((ISupportInitialize)groupBoxDescription).BeginInit();
			groupBoxDescription.SuspendLayout();
			((ISupportInitialize)groupBoxFasta).BeginInit();
			groupBoxFasta.SuspendLayout();
			((ISupportInitialize)textBoxFasta.Properties).BeginInit();
			((ISupportInitialize)spinnerLoading).BeginInit();
			SuspendLayout();
			// 
			// layoutMain
			// 
			layoutMain.ColumnCount = 4;
			layoutMain.ColumnStyles.Add(new ColumnStyle());
			layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			layoutMain.ColumnStyles.Add(new ColumnStyle());
			layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			layoutMain.Controls.Add(labelSeqName, 0, 0);
			layoutMain.Controls.Add(textBoxName, 1, 0);
			layoutMain.Controls.Add(textBoxAccession, 3, 0);
			layoutMain.Controls.Add(labelSeqAccession, 2, 0);
			layoutMain.Controls.Add(labelLength, 0, 1);
			layoutMain.Controls.Add(textBoxLength, 1, 1);
			layoutMain.Controls.Add(spinnerLoading, 3, 1);
			binder.SetDataPropertyName(layoutMain, null);
			layoutMain.Dock = DockStyle.Fill;
			layoutMain.Location = new Point(0, 0);
			layoutMain.Name = "layoutMain";
			layoutMain.RowCount = 3;
			layoutMain.RowStyles.Add(new RowStyle());
			layoutMain.RowStyles.Add(new RowStyle());
			layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			layoutMain.Size = new Size(703, 53);
			layoutMain.TabIndex = 1;
			// 
			// labelSeqName
			// 
			labelSeqName.Anchor = AnchorStyles.Right;
			binder.SetDataPropertyName(labelSeqName, null);
			labelSeqName.Location = new Point(9, 6);
			labelSeqName.Name = "labelSeqName";
			labelSeqName.Size = new Size(31, 13);
			labelSeqName.TabIndex = 0;
			labelSeqName.Text = "Name:";
			// 
			// textBoxName
			// 
			binder.SetDataPropertyName(textBoxName, "Metadata.Name");
			textBoxName.Dock = DockStyle.Fill;
			textBoxName.Location = new Point(46, 3);
			textBoxName.Name = "textBoxName";
			textBoxName.Properties.ReadOnly = true;
			textBoxName.Size = new Size(295, 20);
			textBoxName.TabIndex = 1;
			// 
			// textBoxAccession
			// 
			binder.SetDataPropertyName(textBoxAccession, "Metadata.Accession");
			textBoxAccession.Dock = DockStyle.Fill;
			textBoxAccession.Location = new Point(404, 3);
			textBoxAccession.Name = "textBoxAccession";
			textBoxAccession.Properties.ReadOnly = true;
			textBoxAccession.Size = new Size(296, 20);
			textBoxAccession.TabIndex = 3;
			// 
			// labelSeqAccession
			// 
			labelSeqAccession.Anchor = AnchorStyles.Right;
			binder.SetDataPropertyName(labelSeqAccession, null);
			labelSeqAccession.Location = new Point(347, 6);
			labelSeqAccession.Name = "labelSeqAccession";
			labelSeqAccession.Size = new Size(51, 13);
			labelSeqAccession.TabIndex = 2;
			labelSeqAccession.Text = "Accession:";
			// 
			// labelLength
			// 
			labelLength.Anchor = AnchorStyles.Right;
			binder.SetDataPropertyName(labelLength, null);
			labelLength.Location = new Point(3, 32);
			labelLength.Name = "labelLength";
			labelLength.Size = new Size(37, 13);
			labelLength.TabIndex = 4;
			labelLength.Text = "Length:";
			// 
			// textBoxLength
			// 
			binder.SetDataPropertyName(textBoxLength, "Metadata.Length");
			textBoxLength.Dock = DockStyle.Fill;
			textBoxLength.Location = new Point(46, 29);
			textBoxLength.Name = "textBoxLength";
			textBoxLength.Properties.ReadOnly = true;
			textBoxLength.Size = new Size(295, 20);
			textBoxLength.TabIndex = 5;
			// 
			// splitterSeqText
			// 
			splitterSeqText.CollapsePanel = SplitCollapsePanel.Panel2;
			binder.SetDataPropertyName(splitterSeqText, null);
			splitterSeqText.Dock = DockStyle.Fill;
			splitterSeqText.Horizontal = false;
			splitterSeqText.Location = new Point(0, 0);
			splitterSeqText.Name = "splitterSeqText";
			splitterSeqText.Panel1.Controls.Add(splitterDescription);
			splitterSeqText.Panel1.Text = "Panel1";
			splitterSeqText.Panel2.Controls.Add(groupBoxFasta);
			splitterSeqText.Panel2.Text = "Panel2";
			splitterSeqText.Size = new Size(703, 315);
			splitterSeqText.SplitterPosition = 140;
			splitterSeqText.TabIndex = 2;
			splitterSeqText.Text = "splitContainerControl1";
			// 
			// splitterDescription
			// 
			splitterDescription.CollapsePanel = SplitCollapsePanel.Panel2;
			binder.SetDataPropertyName(splitterDescription, null);
			splitterDescription.Dock = DockStyle.Fill;
			splitterDescription.Horizontal = false;
			splitterDescription.Location = new Point(0, 0);
			splitterDescription.Name = "splitterDescription";
			splitterDescription.Panel1.Controls.Add(layoutMain);
			splitterDescription.Panel1.Text = "Panel1";
			splitterDescription.Panel2.Controls.Add(groupBoxDescription);
			splitterDescription.Panel2.Text = "Panel2";
			splitterDescription.Size = new Size(703, 140);
			splitterDescription.SplitterPosition = 53;
			splitterDescription.TabIndex = 2;
			splitterDescription.Text = "splitContainerControl1";
			// 
			// textBoxDescription
			// 
			binder.SetDataPropertyName(textBoxDescription, "Metadata.Description");
			textBoxDescription.Dock = DockStyle.Fill;
			textBoxDescription.Location = new Point(2, 21);
			textBoxDescription.Name = "textBoxDescription";
			textBoxDescription.Properties.ReadOnly = true;
			textBoxDescription.Size = new Size(699, 59);
			textBoxDescription.TabIndex = 8;
			// 
			// groupBoxDescription
			// 
			groupBoxDescription.Controls.Add(textBoxDescription);
			binder.SetDataPropertyName(groupBoxDescription, null);
			groupBoxDescription.Dock = DockStyle.Fill;
			groupBoxDescription.Location = new Point(0, 0);
			groupBoxDescription.Name = "groupBoxDescription";
			groupBoxDescription.Size = new Size(703, 82);
			groupBoxDescription.TabIndex = 9;
			groupBoxDescription.Text = "Description:";
			// 
			// groupBoxFasta
			// 
			groupBoxFasta.Controls.Add(textBoxFasta);
			binder.SetDataPropertyName(groupBoxFasta, null);
			groupBoxFasta.Dock = DockStyle.Fill;
			groupBoxFasta.Location = new Point(0, 0);
			groupBoxFasta.Name = "groupBoxFasta";
			groupBoxFasta.Size = new Size(703, 170);
			groupBoxFasta.TabIndex = 0;
			groupBoxFasta.Text = "Sequence:";
			// 
			// textBoxFasta
			// 
			binder.SetDataPropertyName(textBoxFasta, null);
			textBoxFasta.Dock = DockStyle.Fill;
			textBoxFasta.Location = new Point(2, 21);
			textBoxFasta.Name = "textBoxFasta";
			textBoxFasta.Properties.Appearance.Font = new Font("Consolas", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			textBoxFasta.Properties.Appearance.Options.UseFont = true;
			textBoxFasta.Properties.ReadOnly = true;
			textBoxFasta.Properties.WordWrap = false;
			textBoxFasta.Size = new Size(699, 147);
			textBoxFasta.TabIndex = 9;
			textBoxFasta.SizeChanged += new EventHandler(textBoxFasta_SizeChanged);
			// 
			// spinnerLoading
			// 
			spinnerLoading.Anchor = AnchorStyles.Right;
			binder.SetDataPropertyName(spinnerLoading, null);
			spinnerLoading.Image = Resources.spinner_small;
			spinnerLoading.Location = new Point(683, 30);
			spinnerLoading.Name = "spinnerLoading";
			spinnerLoading.Size = new Size(17, 17);
			spinnerLoading.TabIndex = 6;
			spinnerLoading.TabStop = false;
			spinnerLoading.Visible = false;
			// 
			// AlignedSeqPropertiesControlEx
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(splitterSeqText);
			binder.SetDataPropertyName(this, null);
			Name = "AlignedSeqPropertiesControlEx";
			Size = new Size(703, 315);
			layoutMain.ResumeLayout(false);
			layoutMain.PerformLayout();
			((ISupportInitialize)textBoxName.Properties).EndInit();
			((ISupportInitialize)textBoxAccession.Properties).EndInit();
			((ISupportInitialize)textBoxLength.Properties).EndInit();
			((ISupportInitialize)splitterSeqText).EndInit();
			splitterSeqText.ResumeLayout(false);
			((ISupportInitialize)splitterDescription).EndInit();
			splitterDescription.ResumeLayout(false);
			((ISupportInitialize)textBoxDescription.Properties).EndInit();
			((ISupportInitialize)groupBoxDescription).EndInit();
			groupBoxDescription.ResumeLayout(false);
			((ISupportInitialize)groupBoxFasta).EndInit();
			groupBoxFasta.ResumeLayout(false);
			((ISupportInitialize)textBoxFasta.Properties).EndInit();
			((ISupportInitialize)spinnerLoading).EndInit();
			ResumeLayout(false);
		}
	}
}
