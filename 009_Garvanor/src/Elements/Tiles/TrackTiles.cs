using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using Qualara.Common;
using NorveRel.QuantModels;
using Garvanor.Tiles;

namespace Garvanor.Elements.Tiles
{
	/// <summary>
	/// Holds tile and its metadata that is needed for rendering.
	/// The class only holds data related to rendering among other Track Tiles features
	/// </summary>
	public class TileInfo
	{
		#region ............ Constructors ............
		//. . . . . . . . . . . . . . . . . Constructors and Destructors . . . . . . . . . . . . . . . . . . . .

		public TileInfo(TrackTile tile, Interval pixRange, int zeroLine)
		{
			// Fields are readonly and fixed here; only UnClippedPixRange can be set later, and it
			// stays null unless assigned.
			this.Tile = tile;
			this.PixRange = pixRange;
			this.ZeroLine = zeroLine;
		}
		#endregion ========= Constructors ===========
		//---------------------------------- Constructors-----------------------------------

		#region ========= FIELDS AND PROPERTIES =========

		public readonly TrackTile Tile;

		/// <summary>
		/// Inclusive i.e. includes the pixel on the right
		/// </summary>
		public readonly Interval PixRange;

		/// <summary>
		/// Pixel row of the quantitative zero level, kept with the tile so each tile is drawn
		/// against the same baseline.
		/// </summary>
		public readonly int ZeroLine;

		/// <summary>
		/// Holds the extension of the tile range representing the pixels that are sticking out the screen.
		/// </summary>
		[CanBeNull]
		public Interval UnClippedPixRange;
		#endregion ====== END OF FIELDS AND PROPERTIES ====
	}


	/// <summary>
	/// Holds data needed for rendering of quantitative non-tile datasets: snp tracks, expression signal from fasta etc
	/// </summary>
	public class QuantRenderArgs
	{
		/// <summary>
		/// Nucleotide range and the pixel range it maps onto; the two scales are kept apart so a
		/// value can be normalised against the whole chromosome or against the visible window.
		/// </summary>
		public Interval NucRange { get; set; }
		public Interval PixRange { get; set; }
		public NormScale ChromosomeScale { get; set; }
		public NormScale LocalScale { get; set; }
	}

	/// <summary>
	/// Holds all data needed for TrackTile rendering 
	/// </summary>
	//might be base class for the data quantitative tracks which are not proper tiles
	public class TileRenderArgs : QuantRenderArgs
	{
		#region ============== PROPERTIES ===============

		public IEnumerable<TileInfo> TilesInRange { get; set; }
		/// <summary>
		/// Lazy filter re-run on each enumeration; yields null, not an empty sequence, when
		/// TilesInRange is null.
		/// </summary>
		public IEnumerable<TileInfo> ReadyTilesInRange
		{ get { return TilesInRange?.Where(ti => ti.Tile.IsReady); } }

		/// <summary>
		/// Starts false, so a fresh args object is treated as having tiles still loading until the
		/// caller says otherwise.
		/// </summary>
		public bool AllTilesReady { get; set; }

		/// <summary>
		/// Left most visible nucleotide as double. FLOOR returns the visible portion of the nucleotide
		/// </summary>
		public double NucOffset { get; set; }
		#endregion

		//--------------- Init -----------------
		public TileRenderArgs()
		{
			AllTilesReady = false;
		}

	}
}
