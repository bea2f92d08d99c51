/*
 * Binds tile providers to the task queue resolved from IoC.Hades and to
 * QualaraTaskQueue.SyncContext, so subclasses pass only a tile size and optionally a bucket.
 */
using Qualara.Threading;

namespace Garvanor.Tiles
{
	public abstract class GarvanorTileProvider<T> : TileProvider<T> where T : TrackTile
	{
		protected GarvanorTileProvider(int tileSize) 
			: base(tileSize, IoC.Hades.Get<QualaraTaskQueue>(), IoC.Hades.GetDbBucket(), QualaraTaskQueue.SyncContext)
		{ }

		/// <summary>
		/// A call with a tile size alone picks the one-argument constructor, because C# prefers an
		/// overload needing no default argument. That constructor uses the database bucket, while
		/// this one passes the given bucket.
		/// </summary>
		protected GarvanorTileProvider(int tileSize, IBucket tileBucket = null) 
			: base(tileSize, IoC.Hades.Get<QualaraTaskQueue>(), tileBucket, QualaraTaskQueue.SyncContext)
		{ }
	}
	
	public abstract class GarvanorBatchedTileProvider<T> : BatchedTileProvider<T> where T : TrackTile
	{
		protected GarvanorBatchedTileProvider(int tileSize) 
			: base(tileSize, IoC.Hades.Get<QualaraTaskQueue>(), IoC.Hades.GetDbBucket(), QualaraTaskQueue.SyncContext)
		{ }

		protected GarvanorBatchedTileProvider(int tileSize, IBucket tileBucket = null) 
			: base(tileSize, IoC.Hades.Get<QualaraTaskQueue>(), tileBucket, QualaraTaskQueue.SyncContext)
		{ }
	}
}
