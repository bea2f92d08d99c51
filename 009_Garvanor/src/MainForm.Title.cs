using NorveRel.Session;
using Qualara;

namespace Garvanor
{
	public partial class MainForm
	{
		/// <summary>
		/// Titles the main window with the program's name and the type of the licence in use
		/// (after the licence is updated); the name alone when there is no licence.
		/// </summary>
		public void SetWindowTitle(LicenseInfo license)
		{
			string title = license == null
				? "Garvanor"
				: $"Garvanor ({license.LicenseType} licence)";
			this.UIThread(() => this.Text = title);
		}
	}
}
