/*
 * Shows the raw text of the loaded BLAST file in a searchable monospaced box, with a spinner over
 * it while the file is loading. When a data change includes the File flag, it takes the text from
 * the controller and passes it through ConvertToDos. It then tells the controller to clear its
 * copy.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TorleNex.Common;
using TorleNex.DevEx;
using DevExpress.XtraEditors;
using Qualara.GUI;
using Garvanor.Config;
using Garvanor.IoC;
using log4net;
using Qualara.Common;

namespace Garvanor.Forms.BlastRun {
	[Description("Displays the full text of the BLAST file (if any)")]
	public class BlastFileTextControl : XtraUserControl, IBlastView {
		public const string PLACEHOLDER_TEXT = "(not available)";

		private FeatureManager featureManager;          // injected dependency

		private IContainer components;
		private QuickSearchTextBoxEx textBox;
		private TransparentSpinnerControl spinner;

		public BlastFileTextControl() {
			InitializeComponent();

			featureManager = Hades.Get<FeatureManager>();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HasText {
			get {
				string curText = textBox.EditText;
				// An empty box and the placeholder both count as having no text.
				return !string.IsNullOrEmpty(curText) && !Equals(BlastFileTextControl.PLACEHOLDER_TEXT, curText);
			}
		}

		public void ClearFileText() {
			textBox.EditText = PLACEHOLDER_TEXT;
		}

		#region IBlastView implementation

		/// <summary>
		/// Retrieves sequence text from the controller and sets it
		/// </summary>
		public void HandleDataChanged(BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems) {
			if(!loadedItems.HasFlag(BlastHitDetailsController.Items.File)) {
				return;
			}

			string fileText = Controller.GetBlastFileText();
			// A null file text is shown as empty, not as the placeholder; HasText is false in both
			// cases.
			textBox.EditText = fileText == null ? string.Empty : fileText.ConvertToDos();
			Controller.ClearBlastFileText();
		}

		public void HandleBusyChanged(BlastHitDetailsController.Items busyItems) {
			// Show spinner if anything is busy
			spinner.Visible = (busyItems & BlastHitDetailsController.Items.File) != 0;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BlastHitDetailsController Controller { get; set; }

		#endregion

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The spinner is added before the text box, so while visible it sits in front of the text
		/// box.
		/// </summary>
		private void InitializeComponent() {
			spinner = new TransparentSpinnerControl();
			textBox = new QuickSearchTextBoxEx();
			SuspendLayout();
			// 
			// spinner
			// 
			spinner.AutoCenter = false;
			spinner.BackColor = Color.Transparent;
			spinner.Dock = DockStyle.Fill;
			spinner.FirstBladeColor = Color.Black;
			spinner.LastBladeColor = Color.WhiteSmoke;
			spinner.Location = new Point(0, 0);
			spinner.Name = "spinner";
			spinner.Size = new Size(553, 351);
			spinner.TabIndex = 1;
			spinner.Text = "spinner";
			spinner.Visible = false;
			// 
			// textBox
			// 
			textBox.Dock = DockStyle.Fill;
			textBox.EditFont = new Font("Consolas", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			textBox.EditText = "";
			textBox.Location = new Point(0, 0);
			textBox.Name = "textBox";
			textBox.SearchText = "";
			textBox.Size = new Size(553, 351);
			textBox.TabIndex = 0;
			// 
			// BlastFileTextControl
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(spinner);
			Controls.Add(textBox);
			Name = "BlastFileTextControl";
			Size = new Size(553, 351);
			ResumeLayout(false);
		}
	}
}
