/*
 * Base types for tiles. Each tile has a status and a fixed nucleotide range, and a tile built from
 * a prototype takes the prototype's range, which is how reloads keep their position. Multi-lane
 * tiles add lookup of sub-lanes by NumId.
 */
using Qualara.Common;
using Qualara.Db;
using JetBrains.Annotations;
using Qualara.Threading;

namespace Garvanor.Tiles
{
	
	public abstract class TrackTile
	{
		public readonly object SyncRoot = new object();
		
		protected TrackTile([NotNull] Interval nucRange, [CanBeNull] TrackTile prototype, TileStatus status)
		{
			Status = status;
			NucRange = (prototype == null) ? nucRange : prototype.NucRange;
		}

		public abstract void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token) where T : TrackTile;

		/// <summary>
		/// The internal setter limits status changes to this assembly, such as the providers.
		/// </summary>
		public TileStatus Status { get; internal set; }
		public bool IsReady { get { return Status == TileStatus.READY; } }
		public Interval NucRange { get; private set; }
		public override string ToString() { return string.Format("{0}..{1}: {2}", NucRange.Left, NucRange.Right, Status); }
	}
	
	public abstract class MultiLaneTrackTile : TrackTile
	{
		protected MultiLaneTrackTile([NotNull] Interval nucRange, [CanBeNull] TrackTile prototype, TileStatus status)
			: base(nucRange, prototype, status)
		{	}
		
		public abstract TileSubLane GetLane(NumId laneId);
	}

	public abstract class TileSubLane
	{
		public virtual NumId LaneId { get; private set; }
		public string Name { get; private set; }

		protected TileSubLane(NumId laneId, string name) { LaneId = laneId; Name = name; }
	}
}
