/*
 * Abstract base for one map shown in a bird's-eye control. It wraps an IMapItem, derives an
 * ordered numeric span from the item's start and end, and holds a float rectangle that is exposed
 * as integer screen bounds. It also keeps a selection flag that calls a change hook only when the
 * value really changes. Subclasses supply the track models.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Qualara.Common;
using NorveRel.CommonModels;
using Garvanor.Tracks;

namespace Garvanor.Controls.BirdEye
{
    public abstract class BirdEyeMapDx
    {
        private bool isSelected;
        private float x, y, width, height;

        public abstract IList<TrackModel> CreateTrackModels();

        public IMapItem Map { get; }

        public string Name => Map.MapName;

        public virtual string DistanceUnit => Map?.DistanceUnit;

        public IntervalD MapSpan { get; }
        
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Assigning the current value returns early, so OnIsSelectedChanged runs only on a
                // real change.
                if (isSelected == value)
                {
                    return;
                }
                isSelected = value;

                OnIsSelectedChanged();
            }
        }

        public virtual bool CanContainChildren => false;

        public BirdEyeMapsControlDx ParentControl { get; set; }

        public bool IsHighlighted { get; set; }

        /// <summary>
        /// Position of Map in BirdEyeContol
        /// </summary>
        public Rectangle ScreenRect => new Rectangle((int) x, (int) y, (int) width, (int) height);

        /// <summary>
        /// The int casts in ScreenRect truncate toward zero before this widening, so X = 10.7 gives
        /// 10.
        /// </summary>
        public RectangleF RectInParent => ScreenRect;

        public float X
        {
            get => x;
            set => x = value;
        }

        public float Y
        {
            get => y;
            set => y = value;
        }

        public float Width
        {
            get => width;
            set => width = value;
        }

        public float Height
        {
            get => height;
            set => height = value;
        }

        protected BirdEyeMapDx(IMapItem map)
        {
            Map = map;
            // A missing Start becomes 1 and a missing End copies the start, so an item with
            // neither gets the span [1, 1].
            double start = map.Start ?? 1;
            double end = map.End ?? start;
            // Min and Max order the bounds, so Start 500 and End 100 gives [100, 500].
            MapSpan = new IntervalD(Math.Min(start, end), Math.Max(start, end));
        }

        protected void OnIsSelectedChanged()
        {
        }
    }
}
