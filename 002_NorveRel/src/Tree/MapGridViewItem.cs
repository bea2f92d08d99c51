/*
 * Holds one map's row in a grid, formats its length for display, and supplies comparers for
 * sorting rows by column. The full constructor copies positions and map-set details and fills the
 * length fields at once; the other constructors leave the length empty, so the `LengthValue`
 * getter computes it on first read. `SetLengthValue` and the `LengthValue` setter apply the same
 * formatting rule, which depends on whether the distance unit is "bp". The nested comparers are
 * shared static instances with no fields, and each one orders rows by a single key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorveRel.CommonModels;
using Qualara.Db;
using Qualara.Common;

namespace NorveRel.Tree
{
    public class MapGridViewItem : MapItem
    {
        /// <summary>
        /// Positions arrive as decimal and are stored as double, and the length is computed before
        /// the constructor returns.
        /// </summary>
        public MapGridViewItem(NumId mapId, string mapName, NumId mapSetId, string mapSetName, string distanceUnit, decimal startPos, decimal? endPos)
        {
            this.MapId = mapId;
            this.MapName = mapName;
            this.MapSet = new MapSetItem { MapSetId = mapSetId, DisplayName = mapSetName, DistanceUnit = distanceUnit };
            this.Start = (double) startPos;
            this.End = endPos != null ? (double?) endPos.Value : null;
            SetLengthValue();
        }

        private void SetLengthValue()
        {
            // With no end position the length is treated as zero rather than left unset, so later
            // reads of `LengthValue` do not recompute it.
            if ((End == null) || (Start == null))
            {
                Length = "0";
                lengthValue = 0;
                return;
            }

            // Base-pair lengths count both end positions and show no decimals; for Start 1 and End
            // 1000, the length is 1000 and the text is "1,000".
            if (DistanceUnit == "bp")
            {
                lengthValue = (decimal) (End.Value - Start.Value + 1);
                Length = string.Format("{0:#,0}", lengthValue);
            }
            else
            {
                // Lengths in other units are plain differences shown with the culture's default
                // number format; for Start 2.5 and End 15, the length is 12.5 and the text is
                // "12.50" under a culture with two decimals.
                lengthValue = (decimal) (End.Value - Start.Value);
                Length = string.Format("{0:N}", lengthValue);
            }
        }

        /// <summary>
        /// Sets only the ID, so `Length` stays empty and `lengthValue` stays null until
        /// `LengthValue` is first read.
        /// </summary>
        public MapGridViewItem(NumId mapId) : base(mapId, null)
        {
        }

        /// <summary>
        /// Construct a maplet used as a placeholder for reorder UI
        /// </summary>
        public MapGridViewItem()
        {
        }

        // We don't use a property change event because sometimes we need to update the bound list without showing the changes
        public bool IsPinned { get; set; }

        /// <summary>
        /// The map length as a formatted string. Called Length because we don't have a Column property to rename for legacy compatibility.
        /// </summary>
        public string Length { get; set; }

        /// <summary>
        /// When `Length` is empty, only the unit is returned; otherwise the text looks like "1,000
        /// bp".
        /// </summary>
        public string LengthText
        {
            get
            {
                return (string.IsNullOrEmpty(Length))
                           ? DistanceUnit
                           : Length + " " + DistanceUnit;
            }
        }

        public decimal? LengthValue
        {
            get
            {
                // This is a lazy fill: after `SetLengthValue` runs, `lengthValue` is no longer
                // null, so the getter computes the length at most once.
                if (lengthValue == null)
                    SetLengthValue();
                return lengthValue;
            }

            set
            {
                // A null value is stored as zero with text "0", the same as a map with no end
                // position.
                if (value == null)
                {
                    Length = "0";
                    lengthValue = 0;
                }
                else
                {
                    lengthValue = value.Value;
                    const string NUM_FORMAT_BP = "{0:#,0}";
                    const string NUM_FORMAT_CM = "{0:N}";

                    // Uses the same two formats as `SetLengthValue`, so the displayed text matches
                    // whichever path last set the length.
                    Length = string.Format(DistanceUnit == "bp" ? NUM_FORMAT_BP : NUM_FORMAT_CM, lengthValue);
                }
            }
        }

        private decimal? lengthValue;

        //
        // Column name constants
        //
        public const string LENGTH      = "Length";
        /// <summary>
        /// Each value equals the name of a property on this class.
        /// </summary>
        public const string MAP_NAME    = "MapName";
        public const string IS_PINNED   = "IsPinned";

        public static readonly IComparer<MapGridViewItem> PIN_COMPARER               = new PinComparer();

        public static readonly IComparer<MapGridViewItem> MAP_SET_NAME_COMPARER      = new MapSetNameComparer();
        public static readonly IComparer<MapGridViewItem> MAP_SET_ACCESSION_COMPARER = new MapSetAccessionComparer();
        public static readonly IComparer<MapGridViewItem> NAME_COMPARER              = new NameComparer();
        public static readonly IComparer<MapGridViewItem> ORDER_NAME_COMPARER        = new OrderNameComparer();
        public static readonly IComparer<MapGridViewItem> LENGTH_COMPARER            = new LengthComparer();
        public static readonly IComparer<MapGridViewItem> MAP_ID_COMPARER            = new MapIdComparer();

        /// <summary>
        /// The non-generic `Compare` casts both arguments, so passing any other object type throws
        /// `InvalidCastException`.
        /// </summary>
        abstract internal class ComparerBase : IComparer<MapGridViewItem>, IComparer
        {
            public int Compare(object x, object y)
            {
                return Compare((MapGridViewItem) x, (MapGridViewItem) y);
            }

            public abstract int Compare(MapGridViewItem x, MapGridViewItem y);
        }

        internal class OrderNameComparer : ComparerBase
        {
            public override int Compare(MapGridViewItem x, MapGridViewItem y)
            {
                // Rows are ordered by `OrderNo` first, and map names in natural order only break
                // ties.
                int result = x.OrderNo.CompareTo(y.OrderNo);
                return (result != 0) ? result : QualaraUtil.NaturalCompare(x.MapName, y.MapName);
            }
        }

        internal class PinComparer : ComparerBase
        {
            public override int Compare(MapGridViewItem x, MapGridViewItem y)
            {
                // Sorts unpinned rows (false) before pinned rows (true) in ascending order.
                return x.IsPinned.CompareTo(y.IsPinned);
            }
        }

        internal class NameComparer : ComparerBase
        {
            public override int Compare(MapGridViewItem x, MapGridViewItem y)
            {
                return QualaraUtil.NaturalCompare(x.MapName, y.MapName);
            }
        }

        internal class LengthComparer : ComparerBase
        {
            public override int Compare(MapGridViewItem x, MapGridViewItem y)
            {
                // Reading `LengthValue` computes any length not yet set, so rows are compared by
                // the same number that backs the displayed `Length` text.
                return x.LengthValue.HasValue ? x.LengthValue.Value.CompareTo(y.LengthValue) 
                      : y.LengthValue.HasValue ? 1 
                      : 0;
            }
        }

        internal class MapIdComparer : ComparerBase
        {
            public override int Compare(MapGridViewItem x, MapGridViewItem y)
            {
                return x.MapId.CompareTo(y.MapId);
            }
        }

        internal class MapSetNameComparer : ComparerBase
        {
            public override int Compare(MapGridViewItem x, MapGridViewItem y)
            {
                return QualaraUtil.NaturalCompare(x.MapSetName, y.MapSetName);
            }
        }

        internal class MapSetAccessionComparer : ComparerBase
        {
            public override int Compare(MapGridViewItem x, MapGridViewItem y)
            {
                return QualaraUtil.NaturalCompare(x.MapSetAccession, y.MapSetAccession);
            }
        }

        public override string ToString()
        {
            return string.Format("MapGridViewItem: ID {0}, MAP_SET_ID {1}, Name {2}", MapId, MapSetId, MapName);
        }
    }
}
