/*
 * Holds the ORFs of one nucleotide range, read from a PropertyStore taken from the Hades
 * container. A tile built from an OrfTile prototype with ORFs reuses its dictionary and indices
 * and starts READY; otherwise Load fetches ORFs for the track and map of the provider's model.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using JetBrains.Annotations;
using Garvanor.Tiles;

namespace Garvanor.Tracks.Annot.Orf
{
   public class OrfTile : TrackTile
   {
      public IDictionary<NumId, OrfInfo> Orfs { get; private set; }

      public int LeftIndex { get; private set; }
      public int RightIndex { get; private set; }
      public PropertyStore PropertyStore { get; set; }


      public OrfTile(
         [NotNull] Interval nucRange,
         [CanBeNull] TrackTile prototype)
         : base(nucRange, prototype, TileStatus.EMPTY)
      {
         PropertyStore = IoC.Hades.Get<PropertyStore>();

         Orfs = new Dictionary<NumId, OrfInfo>();
         var orfTile = prototype as OrfTile;

         // The prototype's dictionary is shared, not copied.
         if (orfTile?.Orfs != null)
         {
            LeftIndex = orfTile.LeftIndex;
            RightIndex = orfTile.RightIndex;
            Orfs = orfTile.Orfs;

            Status = TileStatus.READY;
         }
      }

      public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token)
      {
         // The provider must be an OrfTileProvider; the cast fails for any other type.
         AnnotTrackModel model = ((OrfTileProvider)provider).Model;
         if (model.TrackId.HasValue)
         {
            if (model.TrackId.Value.IsValid)
            {
               // A model with no map uses NumId.INVALID_ID as the map id.
               NumId mapId = model.MapModel?.MapId ?? NumId.INVALID_ID;
               Orfs = PropertyStore.GetOrfs(mapId, model.TrackId.Value, NucRange);
            }
         }
      }
   }
}
