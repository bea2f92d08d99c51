using System.Linq;
using System.Windows.Forms;
using Qualara;
using Garvanor.Controls;

namespace Garvanor
{
	/// <summary>
	/// The main window's QTL tab: its graph control, made when a search first asks for it.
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
				var qtlGraphControl = form.tabPageQtl.Controls.OfType<QtlGraphControl>().FirstOrDefault();
				if (qtlGraphControl == null)
				{
					qtlGraphControl = new QtlGraphControl { Dock = DockStyle.Fill, Name = "qtlGraphControl", MapStage = MapStage };
					form.tabPageQtl.Controls.Add(qtlGraphControl);
				}
				ActivateQtlTab(true);
				qtlGraphControl.ActivateSearch(searchArgs);
			});
		}
	}
}
