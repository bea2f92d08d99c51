/*
 * Static checks that decide whether a map item has every field a plate needs, and whether a plate
 * load request names something to load.
 */
using NorveRel.CommonModels;
using System;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Plate {
    public static class PlateDaoExtensions {
        public static bool IsValidMapItem(NorveRel.CommonModels.IMapItem item) {
            if (item == null)
                return false;

            // Only bp maps also need a valid genome DNA id. string.Equals here is ordinal and
            // case-sensitive, so a unit of "BP" skips this check.
            if ("bp".Equals(item.DistanceUnit)) {
                if (!item.GenomeDnaId.IsValid)
                    return false;
            }

            // Every listed field must be present. A null Start or End, an empty name or unit, or
            // MapType.Unknown makes the item invalid.
            if (item.MapId.IsValid &&
                    item.MapSetId.IsValid &&
                    !String.IsNullOrEmpty(item.MapName) &&
                    !String.IsNullOrEmpty(item.MapSetName) &&
                    item.Start.HasValue && item.End.HasValue &&
                    !String.IsNullOrEmpty(item.DistanceUnit) &&
                    item.MapType != MapType.Unknown) {
                return true;
            }

            return false;
        }

        public static bool IsValidMapItem(this IPlateDao plateDao, NorveRel.CommonModels.IMapItem item) {
            return IsValidMapItem(item);
        }

        /// <summary>
        /// A request with LoadPlateOptions.None is rejected, as is one with no map item or an
        /// invalid map id. A map item that fails IsValidMapItem still passes here; RefinePlateData
        /// reloads such an item by its map id.
        /// </summary>
        public static bool ValidateLoadPlateRequest(this IPlateDao plateDao, PlateData data, LoadPlateOptions requiredItems) {
            if (requiredItems == LoadPlateOptions.None)
                return false;

            if (data == null || data.MapItem == null)
                return false;

            if (!data.MapItem.MapId.IsValid)
                return false;

            return true;
        }
    }
}
