using NorveRel.SnpModels;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.Tracks;
using Garvanor.Controls.Snp;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;

namespace Garvanor.Controls.NGS
{
    /// <summary>
    /// Draws association scores for one chromosome as a single lane 10 pixels wide and 300 pixels
    /// high; the lane methods take no account of the lane id.
    /// </summary>
    public class SnpChromAssociationElement : BaseLaneElement, ILaneManager
    {
        private const int SNP_SCORE_BITMAP_WIDTH = 10;
        private const int SNP_SCORE_BITMAP_HEIGHT = 300;

        public readonly IInterpolatedScoreModel Model;

        /// <summary>
        /// The number of nucleotides spanned by the chromosome.
        /// </summary>
        public readonly int MapLength;

        public bool IsAssociationLoading
        {
            get
            {
                // Counts as loading until the model has loaded and a bitmap stack exists, so a
                // discarded bitmap reads as loading again.
                return !Model.IsLoaded || bitmapStack == null;
            }
        }

        /// <summary>
        /// Never active unless something else makes it active.
        /// </summary>
        public bool AlwaysActive { get { return false; } }

        public SnpChromAssociationElement(SnpChromElement parent, IInterpolatedScoreModel model, int mapLength)
            : base(parent, null)
        {
            Model = model;
            MapLength = mapLength;
        }

        /// <summary>
        /// This is not implemented and will do nothing.
        /// </summary>
        public void AddLane(SnpChromLaneModel laneModel)
        {
        }

        /// <summary>
        /// This is not implemented and will do nothing.
        /// </summary>
        public void RemoveLane(NumId laneId)
        {
        }

        /// <summary>
        /// This is not implemented and will always return an empty enumerable of ID's.
        /// </summary>
        public IEnumerable<NumId> LaneIds()
        {
            // The element is its own single lane, so it reports no separate lane ids.
            return Enumerable.Empty<NumId>();
        }

        /// <summary>
        /// Delete the currently rendered bitmap.
        /// </summary>
        public void InvalidateLaneBitmap(NumId laneId)
        {
            // The lane id is ignored; the one bitmap is discarded whichever lane is named.
            DiscardBitmap();
        }

        /// <summary>
        /// Get the bitmap's stack.
        /// </summary>
        public BitmapStack GetLaneBitmapStack(NumId laneId)
        {
            return BitmapStack;
        }

        /// <summary>
        /// Refresh the whole widget.
        /// </summary>
        public void RefreshLane(NumId laneId)
        {
            // The lane id is ignored and the whole association bitmap of the grandparent is
            // refreshed.
            Parent.Parent.RefreshAssociationBitmap();
        }

        /// <summary>
        /// Discards any bitmaps and refreshes the association bitmap.
        /// </summary>
        public void Clear()
        {
            DiscardBitmap();
            // Unlike RefreshLane, this passes the parent chromosome element and a flag to the
            // grandparent's refresh.
            Parent.Parent.RefreshAssociationBitmap(Parent, true);
        }

        public override int LaneWidth
        {
            get
            {
                return SNP_SCORE_BITMAP_WIDTH;
            }
        }

        public override BitmapConfig GetBitmapConfig()
        {
            // One layer at scale 1, so each of the 10 by 300 pixels is exactly one bitmap pixel.
            var bmpConfig = new BitmapConfig
            {
                NumLayers = 1,
                BitmapHeight = SNP_SCORE_BITMAP_HEIGHT,
                BitmapWidth = SNP_SCORE_BITMAP_WIDTH,
                FallThrough = true,
                ScaleFactor = 1.0f
            };
            return bmpConfig;
        }

        public override bool RenderBitmap(BitmapInfo bmpInfo)
        {
            // Scores are placed along the bitmap in proportion to MapLength, the chromosome length
            // in nucleotides.
            SnpRenderUtils.RenderSnpAssociationBitmap(bmpInfo.Bitmap, Model, MapLength);
            // Always reports success; nothing here checks whether the model has loaded.
            return true;
        }
    }
}
