using System.Windows.Forms;
using Qualara;
using Garvanor.Controls;

namespace Garvanor
{
	/// <summary>
	/// The main window's QTL tab: searches run in the QTL graph that the tab holds.
	/// </summary>
	public partial class MainForm
	{
		/// <summary>Shows the QTL tab and runs the search in its QTL graph.</summary>
		public static void ActivateQtlSearch(SearchArgs searchArgs)
		{
			ActivateQtlTab(true);
			MainForm form = MainFormInstance;
			if (form == null)
				return;
			form.UIThread(() =>
			{
				foreach (Control c in form.tabPageQtl.Controls)
					(c as QtlGraphControl)?.ActivateSearch(searchArgs);
			});
		}
	}
}
