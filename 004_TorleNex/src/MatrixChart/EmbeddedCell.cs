/*
 * Pairs a plot cell with its column and row position.
 */
namespace TorleNex.MatrixChart
{
	public struct EmbeddedCell
	{
		public readonly int Column; 
		public readonly int Row; 
		public readonly IPlotCell Cell; 
		
		public EmbeddedCell(int column, int row, IPlotCell cell)
		{
			Column = column; 
			Row = row;
			Cell = cell;
		}

		public bool IsEmpty => Cell == null;

		/// <summary>
		/// Sentinel with no cell at -1, -1, so IsEmpty is true for it.
		/// </summary>
		public static readonly EmbeddedCell EMPTY = new EmbeddedCell(-1, -1, null);
	}
}
