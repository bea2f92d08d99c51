using System;
using System.ComponentModel;
using DevExpress.XtraEditors;
using Garvanor.Controls.BirdEye;

namespace Garvanor.Forms.BlastRun {
    /// <summary>
    /// This is a wrapper class for the Alignment View that displays the match and mismatched labels when comparing
    /// an external blast file with a selected reference/label map.
    /// </summary>
    public partial class ExternalNucleotideBlastProcessResultsControl : XtraUserControl {

        /// <summary>
        /// Controller is not set here; it must be assigned before the control loads.
        /// </summary>
        public ExternalNucleotideBlastProcessResultsControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the controller for this control
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MapMatchingController Controller { get; set; }

        /// <summary>
        /// Attaching on Load ties the controller to the comparison view only once the control is
        /// placed on a form; a null Controller throws at this point.
        /// </summary>
        private void ExternalNucleotideBlastProcessResultsControl_Load(object sender, EventArgs e) {
            Controller.AttachView(nameCompareControl);
        }
    }
}
