using System.Windows.Forms;
using DevExpress.XtraEditors;
using Garvanor.Controls.SyntenyMatrix;

namespace Garvanor.Forms
{
    public partial class SyntenyMatrixForm : DevExpress.XtraEditors.XtraForm
    {
        public SyntenyMatrixForm()
        {
            InitializeComponent();
            // Escape closes the form through the control's own close button, which the designer
            // cannot wire because it lives inside the control.
            CancelButton = syntenyMatrixControl.ButtonClose;
        }
    }
}
