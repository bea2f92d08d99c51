using Qualara;
using Garvanor.Controls;

namespace Garvanor
{
	/// <summary>
	/// The main window's QTL tab: searches run in the QTL graph that the window puts there on load.
	/// </summary>
	public partial class MainForm
	{
		/// <summary>
		/// Shows the QTL tab and opens its search with the arguments; does nothing while no main
		/// window is open.
		/// </summary>
		public static void ActivateQtlSearch(SearchArgs searchArgs)
		{
			MainForm form = MainFormInstance;
			if (form == null)
				return;
			form.UIThread(() =>
			{
				ActivateQtlTab(true);
				form.qtlGraphControl?.ActivateSearch(searchArgs);
			});
		}
	}
}
