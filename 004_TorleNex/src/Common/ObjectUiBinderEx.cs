using Qualara.GUI;
using System.ComponentModel;

namespace TorleNex.Common
{
    /// <summary>
    /// Provides default binding for DevExpress.XtraEditors.CheckEdit in addition to the
    /// standard binding that is provided by ObjectUiBinder.
    /// </summary>
    [Description("Binds arbitrary objects to UI controls, including DevExpress controls.")]
    [ProvideProperty("DataPropertyName", typeof(System.Windows.Forms.Control))]
    public class ObjectUiBinderEx : ObjectUiBinder
    {
        /// <summary>
        /// Swapping the controller makes this binder handle CheckEdit along with the standard
        /// controls.
        /// </summary>
        protected override ObjectUiBindController CreateController()
        {
            return new ObjectUiBindControllerEx();
        }
    }
}
