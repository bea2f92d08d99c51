/*
 * Holds gene label details for one 128000-position tile in three forms: compressed bytes, a
 * decoded dictionary keyed by annotation id, or neither. A new tile created from a prototype
 * inherits the prototype's bytes or dictionary, and the requested status is adjusted to match the
 * data it actually holds. Load fills the dictionary from the bytes, fetching them from the
 * provider's plate store if missing, and GetLabel answers queries with a name-only fallback.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.Plate;
using Qualara.Common;
using NorveRel.Annot;
using Garvanor.Tiles;
using Qualara.Db;
using Qualara.Threading;
using EvvoLia.Annotation;
using JetBrains.Annotations;
using Garvanor.Tracks;

namespace Garvanor.Tracks.Annot.Label
{
   public class AnnotLabelTile : TrackTile
   {
      public const int TILE_SIZE = 128000;

      // Only used when Status >= COMPRESSED.
      private byte[] compressedBytes;

      // Only used when Status = READY.
      IDictionary<NumId, AnnotLabelDetails> labelDetails;

      public AnnotLabelTile(
         [NotNull] Interval nucRange,
         [CanBeNull] TrackTile prototype,
         TileStatus newStatus)
         : base(nucRange, prototype, newStatus)
      {
         // Without a prototype of this type there is no data to copy, so the requested status is
         // replaced by EMPTY.
         var prototypeTile = prototype as AnnotLabelTile;
         if (prototypeTile == null)
         {
            Status = TileStatus.EMPTY;
            return;
         }

         switch (newStatus)
         {
            case TileStatus.EMPTY:
            case TileStatus.LOADING:
            // The bytes and dictionary are shared with the prototype, not copied.
            case TileStatus.READY:
               // Copy any raw bytes from progenitor.
               compressedBytes = prototypeTile.compressedBytes;

               // Copy interpreted data from progenitor.
               labelDetails = prototypeTile.labelDetails;

               // Correct the newStatus, if the provided newStatus is incompatible with caller and bytes.
               if (labelDetails != null)
               {
                  // The status follows the data: a decoded dictionary gives READY, bytes alone
                  // give COMPRESSED, and nothing gives EMPTY, whatever was requested.
                  Status = TileStatus.READY;
               }
               else
               {
                  Status = compressedBytes == null ? TileStatus.EMPTY : TileStatus.COMPRESSED;
               }

               break;
            // Here Status keeps the value set by the base constructor.
            case TileStatus.DISCARDED:
               // Copy any raw bytes from progenitor, in case we use it later.
               compressedBytes = prototypeTile.compressedBytes;

               // Release memory.
               labelDetails = null;

               break;
            case TileStatus.COMPRESSED:
               // Reuse any bytes from the prototype, or create them from interpreted data.
               compressedBytes = prototypeTile.compressedBytes;
               // A ready prototype without bytes is compressed now, so its labels survive after
               // the dictionary is dropped.
               if (compressedBytes == null && prototypeTile.labelDetails != null)
               {
                  compressedBytes = AnnotLabelCompressor.CompressBytes(prototypeTile.labelDetails.Values);
               }

               // Release memory.
               labelDetails = null;
               break;
         }
      }

      /// <summary>
      /// Always ends READY, with an empty dictionary if no bytes could be obtained.
      /// </summary>
      public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token)
      {
         labelDetails = new Dictionary<NumId, AnnotLabelDetails>();

         if (compressedBytes == null)
         {
            // A provider of another type or a null PlateStore leaves the bytes null through the
            // null-conditional calls.
            var sequenceTileProvider = provider as AnnotLabelTileProvider;
            compressedBytes =
               sequenceTileProvider?.PlateStore?.LoadAnnotLabelsBlock(
                  sequenceTileProvider.GenomeDnaId,
                  sequenceTileProvider.Method,
                  this.NucRange,
                  sequenceTileProvider.TrackId);
         }

         if (compressedBytes != null)
         {
            foreach (AnnotLabelDetails details in 
               AnnotLabelCompressor.DecompressBytes(compressedBytes, false))
            {
               // Details are keyed by AnnotId; a later entry with the same id replaces the earlier
               // one.
               labelDetails[details.AnnotId] = details;
            }
         }

         Status = TileStatus.READY;
      }

      public AnnotLabelDetails GetLabel(GeneCoords gene)
      {
         if (this.Status == TileStatus.READY &&
             this.labelDetails != null &&
             this.labelDetails.TryGetValue(gene.GeneNo, out var details))
         {
            return details;
         }

         // When the tile is not ready or has no entry, a label carrying only the span's name is
         // built instead.
         if (gene.Span.Name != null)
         {
            return new AnnotLabelDetails
            {
               AnnotId = gene.GeneNo,
               GeneName = gene.Span.Name
            };
         }

         return null;
      }
   }
}
