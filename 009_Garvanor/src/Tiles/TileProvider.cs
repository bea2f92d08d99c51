/*
 * Caches fixed-size tiles of a track by nucleotide position and loads them on a task queue.
 * GetTiles creates the tiles covering a range and queues their loads once IsPrepared holds;
 * otherwise it first runs PrepareAsync and UpdatePreparedData in a background worker. It also
 * discards ready tiles far from the range. Each load builds a new tile from the old one, and
 * loadTile_Complete swaps it into Tiles and raises AnyTileReady. View ports keep retention counts
 * that shield their tiles from discarding.
 */
using System;
using System.Collections;
using System.Diagnostics;
using JetBrains.Annotations;
using Qualara.Common;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Qualara.Threading;

namespace Garvanor.Tiles
{
	public abstract class TileProvider<T> : IDisposable, ITileProvider<T>, ITileProvider where T : TrackTile
	{
		/// <summary>
		/// Loaded or pending tiles keyed by tile start, a multiple of TileSize.
		/// </summary>
		protected readonly IDictionary<int, T> Tiles;
		/// <summary>
		/// Per tile start, how many view ports retain it; guarded by its own lock rather than
		/// SyncRoot.
		/// </summary>
		protected readonly IDictionary<int, int> tileRetentionCounts;
		protected internal readonly QualaraTaskQueue Queue;
		protected internal readonly IBucket TileBucket;
		protected internal readonly ISynchronizeInvoke UiSyncContext;
		protected Interval PreparedNucRange;
		private BackgroundWorker prepareNucRangeWorker;
		protected internal abstract T CreateTile(Interval nucRange, [CanBeNull] T prototype);
		public int TileSize { get; private set; }
		public readonly object SyncRoot = new object();
		/// <summary>
		/// Margin in nucleotides. MarginTilesCount converts from tiles, so the default of 1 tile
		/// equals TileSize nucleotides.
		/// </summary>
		private int margin;
		protected int MarginTilesCount { get { return margin / TileSize; } set { margin = TileSize * value; } }
		public event EventHandler<TileReadyEventArgs> AnyTileReady;

		protected TileProvider(int tileSize, QualaraTaskQueue queue = null, IBucket tileBucket = null, ISynchronizeInvoke uiSyncContext = null)
		{
			TileSize = tileSize;
			Tiles = new Dictionary<int, T>();
			tileRetentionCounts = new Dictionary<int, int>();
			Queue = queue ?? new QualaraTaskQueue();
			TileBucket = tileBucket;
			UiSyncContext = uiSyncContext ?? QualaraTaskQueue.SyncContext;
			PreparedNucRange = null;
			prepareNucRangeWorker = null;
			MarginTilesCount = 1;
		}
		
		/// <summary>
		/// Example with TileSize 1000: range 2345..4100 gives tile start 2000, tile end 4000,
		/// ClipRange 2000..4999 and CountTiles 3.
		/// </summary>
		protected int GetTileStart(Interval nucRange) { return nucRange.Left / TileSize * TileSize; }
		protected int GetTileEnd(Interval nucRange) { return nucRange.Right / TileSize * TileSize; }
		protected Interval ClipRange(Interval nucRange) { return new Interval(nucRange.Left / TileSize * TileSize, nucRange.Right / TileSize * TileSize + TileSize - 1); }
		public virtual bool IsPrepared(Interval nucRange) { return true; }
		public virtual object PrepareAsync(Interval nucRange) { return null; }
		public virtual void UpdatePreparedData(Interval nucRange, object result) { }

		public int CountTiles(Interval nucRange)
		{
			return nucRange.Right / TileSize - nucRange.Left / TileSize + 1;
		}
		
		/// <summary>
		/// Creates missing tiles while holding SyncRoot and a queue suspension. Loads are queued
		/// only once the range is prepared, and ready tiles far outside the range are discarded.
		/// </summary>
		public IEnumerable<T> GetTiles(Interval nucRange)
		{
			List<T> ret = new List<T>();
			lock (SyncRoot)
			{
				using (Queue.Suspend())
				{
					bool prepared = IsPrepared(nucRange);
					IEnumerable<T> tiles = GetOrCreateTiles(nucRange, true);
					foreach (var t in tiles)
					{
						if (prepared) QueueLoadTileIfNeeded(t);
						if (t.NucRange.Touches(nucRange)) ret.Add(t);
					}
					DiscardTiles(FindObsoleteTiles(nucRange, Tiles.Values));
					// For an unprepared range the tiles stay unqueued; the preparation's
					// completion queues them through QueueLoadTiles.
					if (!prepared) PrepareNucRangeAsync(nucRange);
				}
			}
			return ret;
		}

		protected virtual void PrepareNucRangeAsync(Interval nucRange)
		{
			lock (SyncRoot)
			{
				// Repeated requests for the prepared range do nothing. A new range cancels a busy
				// worker and starts another.
				if (PreparedNucRange != null && PreparedNucRange.Equals(nucRange)) return;
				if (prepareNucRangeWorker != null && prepareNucRangeWorker.IsBusy) prepareNucRangeWorker.CancelAsync();
				prepareNucRangeWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
				prepareNucRangeWorker.DoWork += (s, e) =>
				{
					var bw = (BackgroundWorker)s;
					if (bw.CancellationPending) return;
					e.Result = PrepareAsync(nucRange);
				};
				prepareNucRangeWorker.RunWorkerCompleted += (s, e) =>
				{
					if (e.Cancelled) return;

					lock (SyncRoot)
					{
						// Completions from a replaced worker are ignored, so only the latest
						// requested range updates PreparedNucRange.
						if (prepareNucRangeWorker != s) return;
						UpdatePreparedData(nucRange, e.Result);
						PreparedNucRange = nucRange;
					}

					QueueLoadTiles(nucRange);
					prepareNucRangeWorker = null;
				};

				prepareNucRangeWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Lazy iterator: tiles are created only as the caller enumerates, which in GetTiles
		/// happens inside SyncRoot.
		/// </summary>
		protected virtual IEnumerable<T> GetOrCreateTiles(Interval nucRange, bool create)
		{
			for (int tilePos = GetTileStart(nucRange); tilePos <= nucRange.Right; tilePos += TileSize)
			{
				T tile;
				// The non-short-circuit & always runs TryGetValue, so tile is set (null when
				// missing) before create is tested. With create false, a gap yields nothing.
				if (!Tiles.TryGetValue(tilePos, out tile) & create)
				{
					tile = CreateTile(new Interval(tilePos, tilePos + TileSize - 1), null);
					Tiles[tilePos] = tile;
				}
				if (tile != null) yield return tile;
			}
		}

		internal void QueueLoadTiles(Interval nucRange)
		{
			IEnumerable<T> tiles = GetOrCreateTiles(nucRange, false);
			foreach (var t in tiles) QueueLoadTileIfNeeded(t);
		}
		
		public ITileViewPort CreateViewPort(Interval nucRange = null)
		{
			return new TileViewPort(this) { NucRange = nucRange };
		}
		
		public void DiscardTiles(IEnumerable<T> tilesToDiscard)
		{
			lock (SyncRoot)
			{
				foreach (var t in tilesToDiscard.ToList()) DiscardTile(t);
			}
		}

		public void DiscardTileAt(int nuc)
		{
			lock (SyncRoot)
			{
				var t = GetOrCreateTiles(new Interval(nuc, nuc), false).FirstOrDefault();
				if (t != null) DiscardTile(t);
			}
		}
		
		protected virtual void DiscardTile(T tile)
		{
			Tiles.Remove(tile.NucRange.Left);
		}

		protected virtual void ReplaceTile(T oldTile, T newTile)
		{
			Tiles[GetTileStart(oldTile.NucRange)] = newTile;
		}
		
		/// <summary>
		/// The status check and the LOADING assignment happen under the tile's lock, so a tile
		/// already LOADING or READY is not queued twice. Other statuses, such as ERROR, are queued
		/// again.
		/// </summary>
		protected virtual void QueueLoadTileIfNeeded(T tile)
		{
			lock (tile.SyncRoot)
			{
				if (tile.Status == TileStatus.LOADING || tile.Status == TileStatus.READY) return;
				tile.Status = TileStatus.LOADING;
			}
			QueueLoadTile(tile);
		}
		
		protected virtual void QueueLoadTile(T tile)
		{
			var task = new LoadTileTask<T>(this, tile);
			Queue.EnqueueTask(task, tile, false, TileBucket);
		}
		
		/// <summary>
		/// Only ready tiles are returned: those not touching the range widened by margin on each
		/// side and lacking a positive retention count. Example: TileSize 1000, margin 1000, range
		/// 5000..5999 keeps ready tiles within 4000..6999.
		/// </summary>
		protected virtual IEnumerable<T> FindObsoleteTiles(Interval currentNucRange, IEnumerable<T> allTiles)
		{
			List<T> ret = new List<T>();
			Interval range = new Interval(currentNucRange.Left - margin, currentNucRange.Right + margin);
			lock (tileRetentionCounts)
			{
				var readyOutside = allTiles.Where(t => t.IsReady && !t.NucRange.Touches(range));
				foreach (var t in readyOutside)
				{
					int rc;
					if (!tileRetentionCounts.TryGetValue(t.NucRange.Left, out rc) || rc < 1) ret.Add(t);
				}
			}
			return ret;
		}
		
		internal T loadTile_Work(T oldTile, ITaskStatus status)
		{
			return DoLoadTile(oldTile, status.BucketUserData, status);
		}

		internal void loadTile_Complete(T oldTile, T newTile)
		{
			lock (oldTile.SyncRoot)
			{
				if (oldTile.Status != TileStatus.LOADING && oldTile.Status != TileStatus.COMPRESSED) return;
				// trying to assign as late as possible effectively cancels the async loader if a sync loader
				// is triggered in the meantime on some other thread (which will assign COMPRESSED).
			}
			lock (SyncRoot)
			{
				int start = GetTileStart(oldTile.NucRange);
				Tiles[start] = newTile;
			}
			// Only a READY result raises AnyTileReady; an ERROR tile is stored without an event.
			if (newTile.Status == TileStatus.READY) OnAnyTileReady(new TileReadyEventArgs(newTile));
		}

		protected virtual void OnAnyTileReady(TileReadyEventArgs e) { if (AnyTileReady != null) AnyTileReady(this, e); }
		
		/// <summary>
		/// Goes through DiscardTile for each tile, so subclass cleanup runs before the dictionary
		/// is emptied.
		/// </summary>
		public void Clear()
		{
			lock (SyncRoot)
			{
				foreach (var t in Tiles.Values.ToList()) DiscardTile(t);
				Tiles.Clear();
			}
		}
		
		public virtual void Dispose()
		{
			if (prepareNucRangeWorker != null && prepareNucRangeWorker.IsBusy)
			{
				prepareNucRangeWorker.CancelAsync();
				prepareNucRangeWorker = null;
			}
			
			Queue.Cancel<LoadTileTask<T>>(task => task.Parent == this);
			Clear();
		}
		
		IEnumerable ITileProvider.GetTiles(Interval nucRange)
		{
			return GetTiles(nucRange);
		}
		
		public void DiscardTiles(IEnumerable tilesToDiscard)
		{
			DiscardTiles((IEnumerable<T>)tilesToDiscard);
		}
		
		/// <summary>
		/// Exceptions are traced and turned into ERROR status instead of propagating, so the
		/// completion still stores a tile.
		/// </summary>
		protected T DoLoadTile(T tile, object userData, ICancellableTask token)
		{
			var newTile = CreateTile(tile.NucRange, tile);
			lock (newTile.SyncRoot)
			{
				try
				{
					newTile.Load(this, userData, token);
					newTile.Status = TileStatus.READY;
				}
				catch (Exception e)
				{
					Trace.TraceError("Error loading tile " + tile + ": " + e);
					newTile.Status = TileStatus.ERROR;
				}
			}
			return newTile;
		}

		/// <summary>
		/// Adds one per tile start from the range's first tile up to Right. Example: 2345..4100
		/// with TileSize 1000 bumps 2000, 3000 and 4000.
		/// </summary>
		private void RetainNucRange(Interval range)
		{
			lock (tileRetentionCounts)
			{
				for (int pos = GetTileStart(range); pos <= range.Right; pos += TileSize)
				{
					int rc;
					if (!tileRetentionCounts.TryGetValue(pos, out rc))
					{
						tileRetentionCounts[pos] = 1;
						continue;
					}
					tileRetentionCounts[pos] = rc + 1;
				}
			}
		}

		private void ReleaseNucRange(Interval range)
		{
			lock (tileRetentionCounts)
			{
				for (int pos = GetTileStart(range); pos <= range.Right; pos += TileSize)
				{
					int rc;
					if (!tileRetentionCounts.TryGetValue(pos, out rc))
					{
						rc = 0;
						continue;
					}
					tileRetentionCounts[pos] = rc = rc - 1;
				}
			}
		}

		/// <summary>
		/// Null on either side means a pure retain or release. Otherwise both ranges are clipped to
		/// tile bounds and only the difference changes counts. Example with TileSize 1000: moving
		/// from 0..1999 to 1000..2999 releases 0..999 and retains 2000..2999.
		/// </summary>
		private void MoveRetainedNucRange(Interval fromRange, Interval toRange)
		{
			lock (tileRetentionCounts)
			{
				if (fromRange is null)
				{
					if (toRange is null) return;
					RetainNucRange(toRange);
					return;
				}
				if (toRange is null)
				{
					ReleaseNucRange(fromRange);
					return;
				}

				Interval oldNuc = ClipRange(fromRange);
				Interval newNuc = ClipRange(toRange);
				foreach (var released in oldNuc.Minus(newNuc)) ReleaseNucRange(released);
				foreach (var retained in newNuc.Minus(oldNuc)) RetainNucRange(retained);
			}
		}
		
		/// <summary>
		/// Handle that pins the tiles under NucRange against FindObsoleteTiles until the range
		/// changes or the handle is disposed.
		/// </summary>
		private class TileViewPort : ITileViewPort
		{

			private readonly TileProvider<T> tileProvider;
			private Interval nucRange;

			public TileViewPort(TileProvider<T> provider)
			{
				tileProvider = provider;
			}
			
			public Interval NucRange
			{
				get { return nucRange; }
				set
				{
					if (Equals(nucRange, value)) return;
					MoveRetainedNucRange(nucRange, value);
					nucRange = value;
				}
			}

			/// <summary>
			/// Setting the range to null releases every tile this view port retained.
			/// </summary>
			public void Dispose() { NucRange = null; }
			private Interval ClipRange(Interval range) { int m = range.Left % tileProvider.TileSize; return new Interval(range.Left - m, range.Right - m + tileProvider.TileSize - 1); }
			private void RetainNucRange(Interval range) { tileProvider.RetainNucRange(range); }
			private void ReleaseNucRange(Interval range) { tileProvider.ReleaseNucRange(range); }
			private void MoveRetainedNucRange(Interval fromRange, Interval toRange) { tileProvider.MoveRetainedNucRange(fromRange, toRange); }

			/// <summary>
			/// Centres a window of diameterNucs on nucPosition, shifts it to stay inside seqRange,
			/// and retains it. Example: seqRange 0..9999, position 100 and diameter 1000 give
			/// -400..600, which is shifted to 0..1000.
			/// </summary>
			public Interval RetainTilesAroundNuc(int nucPosition, int diameterNucs, Interval seqRange)
			{
				if (!seqRange.IsValid) return null;

				int rad = diameterNucs / 2;
				int left = nucPosition - rad;
				int right = nucPosition + rad;
				int seqLeft = seqRange.Left;
				int seqRight = seqRange.Right;
				if (left < seqLeft)
				{
					right += seqLeft - left;
					left = seqLeft;
				}
				else if (right > seqRight)
				{
					left -= right - seqRight;
					right = seqRight;
				}
				// The intersection trims a window wider than the sequence. An invalid result is
				// returned without changing NucRange.
				Interval ret = seqRange.Intersection(new Interval(left, right));
				if (ret.IsValid) NucRange = ret;
				return ret;
			}
		}

	}
}
