using System.Windows.Forms;

namespace GeneCompactView
{
	/// <summary>
	/// Takes the keys that a view hands on: the view passes every key in InputKeys to
	/// ProcessKeyDown instead of handling it itself.
	/// </summary>
	public interface KeyListener
	{
		Keys[] InputKeys { get; }

		void ProcessKeyDown(KeyEventArgs e);
	}
}
