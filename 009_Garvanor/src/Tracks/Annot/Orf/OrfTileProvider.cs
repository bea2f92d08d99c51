/*
 * Creates OrfTile instances on the QualaraTaskQueue from the container, using 512000-position
 * tiles by default. IsPrepared ignores the range and reports ready only once Model is loaded.
 */
using Qualara.Common;
using Qualara.Threading;

namespace Garvanor.Tracks.Annot.Orf
{
   public class OrfTileProvider : Garvanor.Tiles.TileProvider<OrfTile>
   {
      public const int DEFAULT_TILE_SIZE = 512000;

      public AnnotTrackModel Model { get; private set; }

      public OrfTileProvider(AnnotTrackModel model, int tileSize = DEFAULT_TILE_SIZE)
         : base(tileSize, IoC.Hades.Get<QualaraTaskQueue>(), null, QualaraTaskQueue.SyncContext)
      {
         Model = model;
      }

      protected internal override OrfTile CreateTile(Interval nucRange, OrfTile prototype)
      {
         return new OrfTile(nucRange, prototype);
      }

      public override bool IsPrepared(Interval nucRange)
      {
         return Model.IsLoaded;
      }

   }
}
