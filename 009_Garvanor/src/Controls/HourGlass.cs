using System;
using System.Windows.Forms;

namespace Garvanor.Controls
{
	/// <summary>
	/// Shows the wait cursor until disposed, then puts the previous cursor back.
	/// </summary>
	public sealed class HourGlass : IDisposable
	{
		private readonly Cursor previous;

		public HourGlass()
		{
			previous = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Dispose()
		{
			Cursor.Current = previous;
		}
	}
}
