/*
 * Base for containers that turn intervals found in ready tiles into screen elements. Subclasses
 * supply tile lookup, interval extraction and element creation. Rebuild caches on the parent's
 * screen rectangle and the all-tiles-ready flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using LandaNor.EngineLib;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles;

namespace Garvanor.Elements.Tracks
{
    public abstract class TileElementBuilder<TE, TM, TC, TT> : ScreenElementContainer<TE, TM>
        where TE : ScreenElement<TM>
        where TM : ILightInterval<TC>
        where TC : IComparable<TC>
        where TT : TrackTile
    {
        private Rectangle lastParentScreenRect;
        private bool lastAllTilesReady;

        protected TileElementBuilder()
        {
            lastParentScreenRect = Rectangle.Empty;
            lastAllTilesReady = false;
        }

        public Interval VisibleNucRange { get; protected set; }

        public virtual bool Rebuild(PaintEventArgs e, Rectangle parentScreenRect)
        {
            // Same rectangle as last time: returns the cached flag without rebuilding.
            if (Equals(lastParentScreenRect, parentScreenRect))
            {
                return lastAllTilesReady;
            }

            // Stored before tiles are fetched, so after a null GetTiles the same rectangle keeps
            // returning false until Clear.
            lastParentScreenRect = parentScreenRect;

            var tArgs = GetTiles(e);
            if (tArgs != null)
            {
                VisibleNucRange = tArgs.NucRange;
                lastAllTilesReady = tArgs.AllTilesReady;
                // Intervals from all ready tiles are merged in order with duplicates dropped, so
                // an interval spanning two tiles yields one element.
                var models = tArgs.ReadyTilesInRange.SelectMany(t => GetIntervals((TT)t.Tile, tArgs.NucRange)).OrderedDistinct();
                Rebuild(models.Select(m => CreateElement(e.Graphics, m)));
            }
            else
            {
                VisibleNucRange = null;
                lastAllTilesReady = false;
            }

            return lastAllTilesReady;
        }
        protected abstract TE CreateElement(Graphics g, TM model);
        protected abstract IEnumerable<TM> GetIntervals(TT tile, Interval nucRange);
        protected abstract TileRenderArgs GetTiles(PaintEventArgs e);

        public override void Clear()
        {
            base.Clear();
            // Resets the cached rectangle so the next Rebuild runs in full.
            lastParentScreenRect = Rectangle.Empty;
        }

        public bool ZoomedOut { get; set; }

        public void Clear(bool zoomedOut)
        {
            // ZoomedOut is set before clearing.
            ZoomedOut = zoomedOut;
            Clear();
        }
    }

}
