using Qualara.Threading;

namespace Garvanor.Tiles
{
    /// <summary>
    /// Loads one tile of a provider on its task queue: the work builds the loaded tile off the UI
    /// thread and the completion puts it in place of the queued one. A task cancelled before it ran
    /// puts its tile back to EMPTY, so that the next request queues it again.
    /// </summary>
    internal class LoadTileTask<T> : WorkTaskInfo<T, T> where T : TrackTile
    {
        public readonly TileProvider<T> Parent;

        public LoadTileTask(TileProvider<T> parent, T tile)
            : base(parent.loadTile_Work, null, parent.loadTile_Complete, null, parent.UiSyncContext, false, ResetTile)
        {
            Parent = parent;
            DisplayName = "Loading tile " + tile;
        }

        private static void ResetTile(T tile)
        {
            lock (tile.SyncRoot)
            {
                if (tile.Status == TileStatus.LOADING) tile.Status = TileStatus.EMPTY;
            }
        }
    }
}
