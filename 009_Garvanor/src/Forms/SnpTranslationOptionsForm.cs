/*
 * Options dialog for SnpTranslationForm whose four checkboxes hold display flags that are seeded
 * from the caller's previous values. Each checkbox change is passed to parentForm.Model, but only
 * once restoreSessionControl has raised StateRestored. RestoreData forces that restore if it has
 * not happened yet. Escape or Close closes the dialog, and the clear button resets every SNP in
 * the model.
 */
using System;
using System.Windows.Forms;

namespace Garvanor.Forms
{
	public partial class SnpTranslationOptionsForm : DevExpress.XtraEditors.XtraForm
	{
		/// <summary>
		/// Until this is true the CheckedChanged handlers return at once, so any change before the
		/// session restore never reaches the model.
		/// </summary>
		bool stateRestored;
		/// <summary>
		/// Set only by the second constructor.
		/// </summary>
		SnpTranslationForm parentForm;

		public bool HideSwitcher => checkBoxHideSwitcher.Checked;
		public bool HideHomeSnps => checkBoxExHideHomeSnps.Checked;
		public bool ShowFullName => checkBoxExShowFullName.Checked;
		public bool HighlightPhaseSet => checkBoxExHighlightPhaseSet.Checked;

		public SnpTranslationOptionsForm()
		{
			this.InitializeComponent();
			this.restoreSessionControl.StateRestored += (sender, args) => { stateRestored = true; };
		}

		/// <summary>
		/// The checkboxes are seeded before their handlers are attached, so seeding makes no model
		/// calls; the clear button starts enabled only if the model is already modified.
		/// </summary>
		public SnpTranslationOptionsForm(SnpTranslationForm parentForm, bool prevHideSwitchers, bool prevHideHomoSnp,
			bool prevShowFullName, bool prevHighlightPhaseSet) : this()
		{
			this.parentForm = parentForm;
			this.checkBoxHideSwitcher.Checked = prevHideSwitchers;
			this.checkBoxExHideHomeSnps.Checked = prevHideHomoSnp;
			this.checkBoxExShowFullName.Checked = prevShowFullName;
			this.checkBoxExHighlightPhaseSet.Checked = prevHighlightPhaseSet;

			this.checkBoxHideSwitcher.CheckedChanged += checkBoxHideSwitcher_CheckedChanged;
			this.checkBoxExHideHomeSnps.CheckedChanged += checkBoxExHideHomeSnps_CheckedChanged;
			this.checkBoxExShowFullName.CheckedChanged += checkBoxExShowFullName_CheckedChanged;
			this.checkBoxExHighlightPhaseSet.CheckedChanged += checkBoxExHighlightPhaseSet_CheckedChanged;
			this.clearChangesButton.Enabled = parentForm.Model.IsModified;
		}

		/// <summary>
		/// Calls the control's load handler directly to restore state when StateRestored has not
		/// fired on its own.
		/// </summary>
		public void RestoreData()
		{
			if (!stateRestored)
			{
				this.restoreSessionControl.RestoreSessionControl_Load(null, null);
			}
		}

		void checkBoxHideSwitcher_CheckedChanged(object sender, EventArgs e)
		{
			if (!this.stateRestored) return;
			parentForm.Model.HideSwitchers(this.checkBoxHideSwitcher.Checked);
		}

		void checkBoxExHideHomeSnps_CheckedChanged(object sender, EventArgs e)
		{
			if (!this.stateRestored) return;
			parentForm.Model.HideHomeSnps(this.checkBoxExHideHomeSnps.Checked);
		}

		void checkBoxExShowFullName_CheckedChanged(object sender, EventArgs e)
		{
			if (!this.stateRestored) return;
			parentForm.Model.ShowFullNames(this.checkBoxExShowFullName.Checked);
		}

		private void checkBoxExHighlightPhaseSet_CheckedChanged(object sender, EventArgs e)
		{
			if (!this.stateRestored) return;
			parentForm.Model.HighlightVisiblePhaseSet(this.checkBoxExHighlightPhaseSet.Checked);
		}

		void clearChangesButton_Click(object sender, EventArgs e)
		{
			parentForm.Model.ResetAllSnps();
			// Disabled after a reset since there are no changes left to clear.
			clearChangesButton.Enabled = false;
		}

		void closeButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		void SnpTranslationOptionsForm_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Character 27 is Escape; KeyPreview lets the form see it even when a child control
			// has focus.
			if (e.KeyChar == 27)
				this.closeButton_Click(sender, e);
		}


	}
}
