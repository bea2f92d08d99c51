using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Garvanor.Controls.NGS;

namespace Garvanor.Forms.NGS
{
    /// <summary>
    /// A window around the VCF manager, for the VCF files opened from the variant comparison.
    /// </summary>
    public class VcfManagerForm : XtraForm
    {
        private readonly VcfManagerControl vcfManagerControl;

        public VcfManagerForm()
        {
            Text = "VCF Files";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(900, 600);
            vcfManagerControl = new VcfManagerControl { Dock = DockStyle.Fill, ShowCloseButton = true, Name = "vcfManagerControl" };
            Controls.Add(vcfManagerControl);
        }

        /// <summary>Adds a VCF file to those managed; the list reloads when the file is stored.</summary>
        public bool AddVcf(string path)
        {
            return vcfManagerControl.AddVcfRecord(path);
        }
    }
}
