using NorveRel.SnpModels;

namespace Garvanor.Elements.Tiles
{
	/// <summary>
	/// Holds all data nedded for DNA sequence rendering 
	/// </summary>
	public class HighResRenderArgs : QuantRenderArgs
	{
		/// <summary>
		/// Per-nucleotide quantitative values for the visible range.
		/// </summary>
		public INucQuantLookup QuantData { get; set; }
	}
}
