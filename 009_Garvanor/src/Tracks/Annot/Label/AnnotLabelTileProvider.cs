/*
 * Serves annotation label tiles of AnnotLabelTile.TILE_SIZE positions for one genome, method and
 * track. New tiles are created empty and fill their data through AnnotLabelTile.Load, using the
 * ids and plate store held here. Discarded tiles are swapped for compressed copies, and
 * GetGeneLabel finds the tile at a gene's left edge and reads its label.
 */
using Qualara.Db;
using Garvanor.IoC;
using NorveRel.Plate;
using System.Linq;
using NorveRel.Annot;
using JetBrains.Annotations;
using System;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Threading;
using Garvanor.Tiles;

namespace Garvanor.Tracks.Annot.Label
{
   public class AnnotLabelTileProvider : GarvanorTileProvider<AnnotLabelTile>
   {
      public PlateStore PlateStore { get; set; }

      /// <summary>
      /// Read by AnnotLabelTile.Load to build the plate store request.
      /// </summary>
      internal NumId GenomeDnaId;
      internal string Method;
      internal NumId TrackId;

      public AnnotLabelTileProvider(NumId genomeDnaId, string method, NumId trackId)
         : this(genomeDnaId, method, trackId, null)
      {
      }

      public AnnotLabelTileProvider(NumId genomeDnaId, string method, NumId trackId, IBucket tileBucket = null)
         : base(AnnotLabelTile.TILE_SIZE, tileBucket)
      {
         GenomeDnaId = genomeDnaId;
         Method = method;
         TrackId = trackId;

         Hades.AutoWire(this);
      }

      protected internal override AnnotLabelTile CreateTile(Interval nucRange, AnnotLabelTile prototype)
      {
         return new AnnotLabelTile(nucRange, prototype, TileStatus.EMPTY);
      }

      protected override void DiscardTile(AnnotLabelTile tile)
      {
         // The compressed copy keeps the bytes but drops the decoded dictionary, so a later Load
         // decodes again instead of re-reading the store.
         ReplaceTile(tile, new AnnotLabelTile(tile.NucRange, tile, TileStatus.COMPRESSED));
      }

      /// <summary>
      /// Snaps the left edge down to a tile boundary: Left 130500 gives 128000 to 255999; only the
      /// tile holding the left edge is returned, even if the range extends further.
      /// </summary>
      public AnnotLabelTile GetTile(Interval nucRange)
      {
         // Fix left edge.
         int left = (nucRange.Left / AnnotLabelTile.TILE_SIZE) * AnnotLabelTile.TILE_SIZE;
         int right = left + AnnotLabelTile.TILE_SIZE - 1;

         return GetTiles(new Interval(left, right)).FirstOrDefault();
      }

      public AnnotLabelDetails GetGeneLabel(GeneCoords gene)
      {
         Interval region = gene.Span;

         // A null or invalid span and a tile that is not ready both yield null.
         if (region != null && region.IsValid)
         {
            var tile = GetTile(region);
            if (tile != null && tile.IsReady)
            {
               return tile.GetLabel(gene);
            }
         }

         return null;
      }
   }
}
