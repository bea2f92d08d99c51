using System;
using DevExpress.XtraEditors;

namespace Garvanor.Forms
{
    /// <summary>
    /// The Marker Track display options dialog
    /// </summary>
    public partial class MarkerTrackSelection : XtraForm
    {
        /// <summary>
        /// BiDir must be set before the dialog is shown, because Load copies it into the radio
        /// buttons.
        /// </summary>
        public MarkerTrackSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The display type that has been selected
        /// </summary>
        public bool BiDir { get; set; }

        /// <summary>
        /// Only OK writes BiDir back, so Cancel leaves the caller's value unchanged.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            BiDir = checkEditBi.Checked;
        }

        private void MarkerTrackSelection_Load(object sender, EventArgs e)
        {
            checkEditBi.Checked = BiDir;
            checkEditUni.Checked = !BiDir;
        }
    }
}
