using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Garvanor.Controls;

namespace Garvanor.Forms.Annot
{
    public partial class AnnotDetailsForm : XtraForm
    {
        private void comboBoxGeneSort_SelectedValueChanged(object sender, EventArgs e)
        {
            var sortStatus = geneSortDropdown.EnumValue;
            // The collapse button applies only to sorting by coding-region length, so it is hidden
            // for every other sort.
            simpleButtonCollapseCds.Visible = sortStatus == TranscriptView.GeneSortStatus.ByCdsLength;
            // Alphabetical sorting moves gene names from Right to Left; any other location is kept
            // as the user chose it.
            if (sortStatus == TranscriptView.GeneSortStatus.Alphabet)
            {
                if (showGeneNameDropdown.EnumValue == TranscriptView.NameLocation.Right)
                {
                    // Suppress the name-location handler while switching to Left, so the change
                    // made here does not trigger a second view update before
                    // UpdateTranscriptViewOptions runs below.
                    fireNameVisibility = false;
                    showGeneNameDropdown.EnumValue = TranscriptView.NameLocation.Left;
                    fireNameVisibility = true;
                }
            }
            UpdateTranscriptViewOptions();
        }

        private void simpleButtonCollapseCds_Click(object sender, EventArgs e)
        {
            transcriptView.CollapseCdsRegion();
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
