using System.ComponentModel;
using DevExpress.XtraEditors;

namespace LandaNor.ExportEngine.UI.Controls
{
    /// <summary>
    /// Base of the controls that edit the parameters of one export data column.
    /// </summary>
    public class ExportDataColumnParameterControl : XtraUserControl
    {
        /// <summary>
        /// The column's parameters as this control shows them.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual object Parameters { get; set; }
    }
}
