/*
 * Groups tile loads so that tiles a subclass agrees to batch are loaded by one queued task rather
 * than one task each. QueueLoadTileIfNeeded collects them in batch. A full batch, or whatever is
 * waiting when the single-shot timer fires, moves to busyBatch and is enqueued as a LoadBatchTask.
 * loadBatch_Work loads fresh copies on the queue. loadBatch_Complete swaps them into Tiles, clears
 * their busyBatch entries, and raises AnyBatchReady followed by one AnyTileReady per tile. batch
 * and busyBatch are changed only under SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara.Threading;

namespace Garvanor.Tiles
{
	public abstract class BatchedTileProvider<T> : TileProvider<T>, ITimerEventHost where T : TrackTile
	{
		private const int DEFAULT_BATCH_TIMEOUT_MILLIS = 55;
		
		/// <summary>
		/// Number of waiting tiles that triggers an immediate flush; the constructor sets it to 10.
		/// </summary>
		protected int BatchSize;
		private readonly QualaraTimer timer;

		protected long BatchTimeoutMillis { get { return timer.Interval; } set { timer.Interval = value; } }
		
		private readonly IDictionary<int, T> batch;
		/// <summary>
		/// Tiles already enqueued in a batch task and not yet completed. A start found here or in
		/// batch is not added again.
		/// </summary>
		private readonly IDictionary<int, T> busyBatch;
		
		/// <summary>
		/// Span of nucleotides covered by the tiles of one completion. It is held at
		/// MaxValue/MinValue while empty, so the first tile's Start and End always replace it.
		/// </summary>
		private int dirtyRangeStartNuc = int.MaxValue;
		private int dirtyRangeEndNuc = int.MinValue;

		public event EventHandler<BatchReadyEventArgs> AnyBatchReady;

		protected BatchedTileProvider(int tileSize, QualaraTaskQueue queue = null, IBucket tileBucket = null, ISynchronizeInvoke uiSyncContext = null) : base(tileSize, queue, tileBucket, uiSyncContext)
		{
			BatchSize = 10;
			timer = new QualaraTimer(DEFAULT_BATCH_TIMEOUT_MILLIS, "Tiles " + typeof(T).Name);
			timerEvent = new WeakTimerEventAdapter(timer, this);
			// Single-shot: each elapse fires once, and the timer runs again only when
			// QueueLoadTileIfNeeded starts it.
			timer.AutoReset = false;
			batch = new Dictionary<int, T>();
			busyBatch = new Dictionary<int, T>();
		}

		/// <summary>
		/// Returning false sends every tile down the single-tile path, so batching is off unless a
		/// subclass overrides this.
		/// </summary>
		protected virtual bool CanBatch(T tile) { return false; }
		
		protected virtual IList<T> LoadBatch(ITileProvider<T> provider, IEnumerable<T> tileBatch, object userData, ICancellableTask status)
		{
			List<T> l = new List<T>();
			foreach (var tile in tileBatch)
			{
				tile.Load(this, userData, status);
				// Cancellation drops the whole batch: null is returned, and loadBatch_Complete
				// then replaces no tiles.
				if (status.IsCancelled()) return null;
				l.Add(tile);
			}
			return l;
		}
		
		private void DoLoadBatch(ICollection<T> batchedTiles)
		{
			var task = new LoadBatchTask<T>(this, batchedTiles);
			Queue.EnqueueTask(task, batchedTiles, false, TileBucket);
		}

		/// <summary>
		/// Each tile serves as prototype for a new tile over the same range, so the tiles stored in
		/// Tiles are not loaded in place.
		/// </summary>
		public ICollection<T> loadBatch_Work(ICollection<T> a, ITaskStatus s)
		{
			var newTiles = a.Select(tile => CreateTile(tile.NucRange, tile));
			return LoadBatch(this, newTiles, s.BucketUserData, s);
		}

		public void loadBatch_Complete(ICollection<T> a, ICollection<T> r)
		{
			IList<T> readyTiles = new List<T>();
			bool allBatchesReady;
			BatchReadyEventArgs eventArgs = null;
			lock (SyncRoot)
			{
				if (r != null)
				{
					foreach (var newTile in r)
					{
						int start = GetTileStart(newTile.NucRange);
						T oldTile;
						// A tile is swapped in only if the stored tile is still LOADING or
						// COMPRESSED. If the tile was discarded or replaced meanwhile, its loaded
						// copy goes unused, but its busyBatch entry is still cleared.
						if (!Tiles.TryGetValue(start, out oldTile) || !(oldTile.Status == TileStatus.LOADING || oldTile.Status == TileStatus.COMPRESSED))
						{
							busyBatch.Remove(start);
							continue;
						}
						Tiles[start] = newTile;
						readyTiles.Add(newTile);
						busyBatch.Remove(start);
					}
				}
				// Checked after this batch's entries were removed, so it is true only when nothing
				// waits in batch and no other batch is in flight.
				allBatchesReady = batch.Count == 0 && busyBatch.Count == 0;
				if (readyTiles.Count > 0)
				{
					foreach (var rt in readyTiles)
					{
						// Example: ready tiles 0..999 and 2000..2999 give Start 0 and End 2999,
						// including the gap between them.
						if (rt.NucRange.Start < dirtyRangeStartNuc) dirtyRangeStartNuc = rt.NucRange.Start;
						if (rt.NucRange.End > dirtyRangeEndNuc) dirtyRangeEndNuc = rt.NucRange.End;
					}
					eventArgs = new BatchReadyEventArgs(dirtyRangeStartNuc, dirtyRangeEndNuc, allBatchesReady);
					dirtyRangeStartNuc = int.MaxValue;
					dirtyRangeEndNuc = int.MinValue;
				}
			}
		
			if (readyTiles.Count > 0)
			{
				OnAnyBatchReady(eventArgs);
				foreach (var rt in readyTiles) OnAnyTileReady(new TileReadyEventArgs(rt));
			}
		}

		protected override void QueueLoadTileIfNeeded(T tile)
		{
			lock (tile.SyncRoot)
			{
				if (tile.Status == TileStatus.LOADING || tile.Status == TileStatus.READY) return;
				tile.Status = TileStatus.LOADING;
			}
			
			if (!CanBatch(tile))
			{
				base.QueueLoadTile(tile);
				return;
			}
			
			IList<T> filled = null;
			lock (SyncRoot)
			{
				var start = GetTileStart(tile.NucRange);
				if (!batch.ContainsKey(start) && !busyBatch.ContainsKey(start))
				{
					batch[start] = tile;
					// With BatchSize 10, the tenth distinct tile start moves all ten into
					// busyBatch and clears batch; they are enqueued after the lock is left.
					if (batch.Count >= BatchSize)
					{
						filled = batch.Values.ToList();
						foreach (var t in filled)
						{
							busyBatch[GetTileStart(t.NucRange)] = t;
						}
						batch.Clear();
					}
				}
				// The timer runs only while tiles wait, so a batch below BatchSize is flushed
				// after BatchTimeoutMillis.
				if (batch.Count > 0) timer.Start(); else timer.Stop();
			}
			
			if (filled != null) DoLoadBatch(filled);
		}

		/// <summary>
		/// Both overrides also drop the tile's start from batch, so a pending flush no longer
		/// carries it. busyBatch is left for loadBatch_Complete to clear.
		/// </summary>
		protected override void ReplaceTile(T oldTile, T newTile)
		{
			lock (SyncRoot)
			{
				base.ReplaceTile(oldTile, newTile);
				batch.Remove(GetTileStart(newTile.NucRange));
			}
		}

		protected override void DiscardTile(T tile)
		{
			lock (SyncRoot)
			{
				base.DiscardTile(tile);
				batch.Remove(GetTileStart(tile.NucRange));
			}
		}
		
		/// <summary>
		/// Flushes whatever is waiting even below BatchSize; these tiles are recorded in
		/// busyBatch like a full batch.
		/// </summary>
		public void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			IList<T> doLoad;
			lock (SyncRoot)
			{
				doLoad = batch.Values.ToList();
				foreach (var t in doLoad)
				{
					busyBatch[GetTileStart(t.NucRange)] = t;
				}
				batch.Clear();
			}
			if (doLoad.Count > 0) DoLoadBatch(doLoad);
		}

		protected virtual void OnAnyBatchReady(BatchReadyEventArgs e) { if (AnyBatchReady != null) AnyBatchReady(this, e); }
		
		/// <summary>
		/// Stops the timer so nothing more is flushed, and cancels this provider's queued batch
		/// tasks before the base class cancels single-tile tasks and clears the tiles.
		/// </summary>
		public override void Dispose()
		{
			timer.Stop();
			Queue.Cancel<LoadBatchTask<T>>(task => task.Parent == this);
			timerEvent.Dispose();
			base.Dispose();
		}

		private readonly WeakTimerEventAdapter timerEvent;
	}

	public class LoadBatchTask<T> : WorkTaskInfo<ICollection<T>, ICollection<T>>, IEquatable<LoadBatchTask<T>> where T : TrackTile
	{
		private readonly WeakReference parent;
		
		public TileProvider<T> Parent
		{
			// Null once the provider has been collected; Dispose uses this to cancel only its own
			// tasks.
			get { return !parent.IsAlive ? null : (TileProvider<T>)parent.Target; }
		}
		
		public LoadBatchTask(BatchedTileProvider<T> parent, ICollection<T> tiles) :
			base(parent.loadBatch_Work, null, parent.loadBatch_Complete, null, parent.UiSyncContext, true)
		{
			this.parent = new WeakReference(parent);
			this.tiles = tiles;
		}

		public bool Equals(LoadBatchTask<T> other)
		{
			if (other is null) return false;
			if (ReferenceEquals(this, other)) return true;
			return Equals(tiles, other.tiles) && Equals(parent, other.parent);
		}
		
		private readonly ICollection<T> tiles;
	}
	
	/// <summary>
	/// Start and End span the tiles made ready by one completion. AllBatchesReady tells whether
	/// nothing was waiting or in flight once that completion was processed.
	/// </summary>
	public class BatchReadyEventArgs : EventArgs
	{
		public readonly int Start;
		public readonly int End;
		public readonly bool AllBatchesReady;
		public BatchReadyEventArgs(int start, int end, bool allBatchesReady) { Start = start; End = end; AllBatchesReady = allBatchesReady; }
	}
}
