using Qualara.GUI;

namespace TorleNex.Common
{
    /// <summary>
    /// Extends ObjectUiBindController with a binder for DevExpress.XtraEditors.CheckEdit.
	/// </summary>
    public class ObjectUiBindControllerEx : ObjectUiBindController
    {
        protected override void RegisterDefaultBinders()
        {
            // The CheckEdit binder is registered ahead of the base class's default binders.
            RegisterBinder(typeof(DevExpress.XtraEditors.CheckEdit), new CheckEditPropertyBinder());

            base.RegisterDefaultBinders();
        }
    }
}
