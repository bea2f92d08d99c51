using System;
using System.Collections.Generic;
using System.Drawing;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks.Snp;
using LandaNor;
using LandaNor.EngineLib;
using Qualara.Db;
using Garvanor.Elements.Bitmaps;
using Qualara.Common;

namespace Garvanor.Controls.Snp
{
    /// <summary>
    /// Base class for BaseLaneElement classes.
    /// Each BaseLaneElement has a BitmapStack corresponding to the data it represents.
    /// </summary>
    public abstract class BaseLaneElement : IRepaintableBitmapLane, IHasScreenRect
    {
        /// <summary>
        /// Render to a grey bitmap, for instance with lower-quality or older data
        /// </summary>
        public bool IsGray;

        /// <summary>
        /// Construct a new BaseLaneElement
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="laneModel"></param>
        protected BaseLaneElement(SnpChromElement parent, SnpChromLaneModel laneModel)
        {
            LaneModel = laneModel;
            Parent = parent;
        }

        /// <summary>
        /// Width of the lane in pixels: if 1, then SnpLane and SnpAssocLane use the combined width of 2 lanes
        /// </summary>
        public abstract int LaneWidth { get; }

        /// <summary>
        /// Get bitmap config for this item
        /// </summary>
        /// <returns></returns>
        public abstract BitmapConfig GetBitmapConfig();

        /// <summary>
        /// Core render function
        /// </summary>
        /// <param name="bmpInfo"></param>
        /// <returns></returns>
        public abstract bool RenderBitmap(BitmapInfo bmpInfo);

        /// <summary>
        /// Return the the BitmapStack backing this BaseLaneElement
        /// </summary>
        public BitmapStack BitmapStack
        {
            get
            {
                // The stack is created lazily under the lock so concurrent callers share a single
                // instance.
                lock (SyncRoot)
                {
                    if (bitmapStack == null)
                    {
                        var config = GetBitmapConfig();

                        // The stack renders through RenderBitmap on demand; the config is read
                        // once, at creation.
                        bitmapStack = new DelegateBitmapStack(config.NumLayers, config.BitmapWidth, config.BitmapHeight ?? 100, config.ScaleFactor, RenderBitmap){Name = config.Name};
                    }
                    return bitmapStack;
                }
            }
        }

        /// <summary>
        /// The bitmap stack backing this lane element
        /// </summary>
        protected internal BitmapStack bitmapStack;

        /// <summary>
        /// The parent LaneModel
        /// </summary>
        public readonly SnpChromLaneModel LaneModel;

        /// <summary>
        /// Id of library for this BaseLaneElement
        /// </summary>
        public NumId DnaLibId { get { return LaneModel.DnaLibId; } }

        /// <summary>
        /// this lane's name
        /// </summary>
        public string Name { get { return LaneModel.Name; } }

        /// <summary>
        /// this lane's full name
        /// </summary>
        public string FullName { get { return LaneModel.FullName; } }

        /// <summary>
        /// X coordinate
        /// </summary>
        public int X;

        /// <summary>
        /// Y coordinate
        /// </summary>
        public int Y;

        /// <summary>
        /// Create a screenbounds rectangle corresponding to the current zoom level, unscaled.
        /// </summary>
        /// <returns>A rectangle in screen coordinates describing the current dimensions of 
        /// this SNP lane.
        /// </returns>
        public Rectangle ScreenRect
        {
            get 
            {
                if (Parent == null || Parent.Parent == null)
                {
                    // Returns an empty rectangle when the parent chain is missing, so callers must
                    // handle a zero-sized area.
                    return Rectangle.Empty; //this may happen during a repopulate, if a lane is paint with old dimensions afa Parent.Parent 
                }
                var pixPerNuc = Parent.Parent.PixPerNuc;
                // The height covers the full chromosome at the current zoom, e.g. 2,000,000 bases
                // at 0.001 pixels per base is 2000 pixels. Parent.X is added so the rectangle
                // lands in parent coordinates.
                return new Rectangle(X + Parent.X, Y, LaneWidth, (int)(LaneModel.ChromModel.Length * pixPerNuc));
            }
        }

        /// <summary>
        /// Return true if this lane element is already painted at zero-level zoom (i.e. is no longer at 
        /// initial \"Loading\" level). 
        /// </summary>
        public bool IsPainted
        { 
            // Only level 0 is checked, because the stack holds a single bitmap.
            get
            { lock (SyncRoot) { return bitmapStack != null && bitmapStack.GetBitmapAt(0).IsReady; } }
        }

        /// <summary>
        /// Queue a asynchronous render to the bitmap stack of the specified level
        /// </summary>
        /// <param name="level">The zoom level (1 == zero level zoom).</param>
        /// <param name="completeHandler">Method to callback when complete</param>
        /// <param name="inBackground">If true, use the background render thread to queue to; else use the fetch thread.</param>
        /// <returns>True if queued or re-rendering; false if not queued (because already ready or because there is no
        /// callback object available)</returns>
        public bool QueueRenderBitmap(int level, bool inBackground, BitmapRenderedHandler completeHandler = null)
        {
            // Never queues work; callers always get false.
            return false; //Single bitmap only
        }

        /// <summary>
        /// Forget the displayed bitmap
        /// </summary>
        public void DiscardBitmap()
        {
            lock (SyncRoot)
            {
                if (bitmapStack != null)
                {
                    // The stack is disposed and cleared, so the next BitmapStack access builds a new
                    // one.
                    bitmapStack.Dispose();
                    bitmapStack = null;
                }
            }
        }

        /// <summary>
        /// Parent element 
        /// </summary>
        public readonly SnpChromElement Parent;

        /// <summary>
        /// Should only lock a SyncRoot object when making independent changes to yourself and to a subsidiary manager and you trust that all other
        /// operations on both objects will be locked too. i.e. Do not do external command on the manager while holding a lock on yourself.
        /// </summary>
        public readonly object SyncRoot = new object();

        /// <summary>
        /// Free my resources
        /// </summary>
        public void Dispose()
        {
            DiscardBitmap();
        }
    }
}
