using System;

namespace Garvanor.Forms
{
	/// <summary>
	/// Event args sent when a SNP is found
	/// </summary>
	public class SnpFoundEventArgs : EventArgs
	{
		/// <summary>
		/// Readonly, so the position is fixed at construction and handlers cannot change it for
		/// later handlers.
		/// </summary>
		public readonly int ClickedSnpNuc;

		/// <summary>
		/// Standard ctor
		/// </summary>
		/// <param name="clickedSnpNuc">Nucleotide number of clicked SNP</param>
		public SnpFoundEventArgs(int clickedSnpNuc) 
		{ 
			ClickedSnpNuc = clickedSnpNuc;
		}
	}
}
