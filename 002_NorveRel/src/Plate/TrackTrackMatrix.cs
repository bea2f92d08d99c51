/*
 * Records which tracks of one map are checked against the tracks of another in a two-dimensional
 * cell bag, with the tracks of the map with the lower id as rows. SetCells writes the checks of
 * TrackLinkItem objects into the cells, and SetChecksInGrid reads them back into items, choosing a
 * row or a column by comparing map ids. Equality ignores the order of the two map items, and
 * ToKeyString gives the same lower-id-first key as the TrackLinkInfo token.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.DataStore;
using NorveRel.CommonModels;

namespace NorveRel.Plate {
    public class TrackTrackMatrix :IItemKey
    {
        public readonly CellBag2D<string, string, bool> Cells;
        public readonly IMapItem MapItem1, MapItem2;

        public TrackTrackMatrix(IMapItem mapItem1, IMapItem mapItem2)
        {
            MapItem1 = mapItem1;
            MapItem2 = mapItem2;
            Cells = new CellBag2D<string, string, bool>();
        }

        public void SetCells(IEnumerable<TrackLinkItem> items)
        {
            foreach (var linkItem in items) {
                foreach (var check in linkItem.TrackChecks) {
                    // Null checks are skipped, so an unset flag leaves any existing cell
                    // unchanged.
                    if (check.Value != null) {
                        // Example: with map ids 3 and 7 the item's track is the row key, and with
                        // 7 and 3 it is the column key; equal ids take the column branch.
                        if (MapItem1.MapId < MapItem2.MapId) {
                            Cells.Set(linkItem.TrackName, check.Key, check.Value.Value);
                        } else {
                            Cells.Set( check.Key,linkItem.TrackName, check.Value.Value);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// This mirrors SetCells. When the clicked map has the higher or equal id, its tracks are columns,
        /// so the column is read back.
        /// </summary>
        public void SetChecksInGrid(IEnumerable<TrackLinkItem> items, TrackLinkInfo execInfo)
        {
            foreach (var linkItem in items) {
                if (execInfo.ClickedMapItem1.MapId >= execInfo.MapItem2.MapId) {
                    foreach (var cell in Cells.GetColumn(linkItem.TrackName)) {
                        // Each cell is written back with notification, so a listener sees one
                        // PropertyChanged event per cell.
                        linkItem.SetCheck(cell.Key,cell.Value,true);
                    }
                } else {
                    foreach (var cell in Cells.GetRow(linkItem.TrackName)) {
                        linkItem.SetCheck(cell.Key, cell.Value, true);
                    }
                }
            }
        }

        protected bool Equals(TrackTrackMatrix other)
        {
            return (MapItem1.MapId.Equals(other.MapItem1.MapId) && MapItem2.MapId.Equals(other.MapItem2.MapId)) || (MapItem1.MapId.Equals(other.MapItem2.MapId) && MapItem2.MapId.Equals(other.MapItem1.MapId));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((TrackTrackMatrix)obj);
        }

        public override int GetHashCode()
        {
            unchecked{
                // Addition does not depend on order, so swapping the two items gives the same
                // hash, in line with the order-free Equals.
                return (MapItem1.GetHashCode() + MapItem2.GetHashCode());
            }
        }

        public string ToKeyString()
        {
            if (MapItem1.MapId < MapItem2.MapId) {
                return MapItem1.MapId.ToString() + "_" + MapItem2.MapId.ToString();
            }
            return MapItem2.MapId.ToString() + "_" + MapItem1.MapId.ToString();
        }
    }
}
