using System.Windows.Forms;
using NorveRel.MultiMap;
using Qualara.GUI;

namespace Garvanor.Controls.MultiMap
{
	/// <summary>
	/// Opens the one multi-map export form, bound to the controller whose lines it exports.
	/// </summary>
	public class MultiMapExportFormLauncher : SingletonFormController<MultiMapExportForm>
	{
		private static readonly object SINGLETON_KEY = new object();

		public MultiMapExportFormLauncher() : base(null, MainForm.MainFormInstance)
		{
		}

		/// <summary>
		/// Shows the export of the controller's lines: of the reference line's selected span only
		/// when <paramref name="useReferenceSpan"/> is set, else of the whole lines.
		/// </summary>
		public MultiMapExportForm Show(IMultiMapControllerBase controller, Control parent, bool useReferenceSpan, FormInitHandler init = null)
		{
			return Show(SINGLETON_KEY, null, (form, isNew) =>
			{
				controller.AddView(form);
				form.UseReferenceSpan = useReferenceSpan;
				init?.Invoke(form, isNew);
			}, parent);
		}
	}
}
