/*
 * Formats map positions as text, either from raw doubles with a unit string or from
 * IndistinctPosition values that carry their own unit and an optional less-than or greater-than
 * mark. The nullable overloads choose between a range and a single position: a range only when
 * both ends exist and differ, otherwise whichever end exists, or an empty string. Base-pair values
 * are treated as zero-based and shown one higher, cM values get two decimals, and anything else is
 * a whole number. A unit is appended only when it is recognised, and numbers use the current
 * culture's separators.
 */
using Qualara.Common;
using static NorveRel.CommonModels.Maps;
using System.Globalization;

namespace NorveRel.CommonModels
{
    public static class ModelUtils
    {
        /// <summary>
        /// A position that is either exact or bounded on one side only, together with the unit it
        /// is measured in.
        /// </summary>
        public struct IndistinctPosition
        {
            public readonly double Value;
            public readonly IndistinctPositionType Type;
            public readonly DistanceUnitTypes Unit;
            public IndistinctPosition(double value, IndistinctPositionType type, DistanceUnitTypes unit = DistanceUnitTypes.UNKNOWN_DU)
            {
                Value = value;
                Type = type;
                Unit = unit;
            }
            public override string ToString()
            {
                // LESS prints "<", MORE prints ">", and EXACT prints nothing.
                var signPrefix = (Type == IndistinctPositionType.LESS) ? "<" : (Type == IndistinctPositionType.MORE) ? ">" : "";
                switch (Unit)
                {
                    case DistanceUnitTypes.BP_DU:
                        // Value is zero-based, so 999 prints as "1,000" under an en-US culture; N0
                        // rounds away any fraction.
                        return $"{signPrefix}{Value + 1:N0}";
                    case DistanceUnitTypes.CM_DU:
                        return $"{signPrefix}{Value:N2}";
                    case DistanceUnitTypes.UNKNOWN_DU:
                    default:
                        return $"{signPrefix}{Value:N0}";
                }
            }

            /// <summary>
            /// Compares the raw doubles with Equals, so NaN equals NaN and any tiny difference
            /// counts as unequal.
            /// </summary>
            public bool Equals(IndistinctPosition other)
            {
                return Value.Equals(other.Value) && Type == other.Type && Unit == other.Unit;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                return obj is IndistinctPosition && Equals((IndistinctPosition)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = Value.GetHashCode();
                    // unchecked lets the multiplications wrap instead of throwing in a checked
                    // build.
                    hashCode = (hashCode * 397) ^ (int)Type;
                    hashCode = (hashCode * 397) ^ (int)Unit;
                    return hashCode;
                }
            }
        }

        public enum IndistinctPositionType
        {
            EXACT, LESS, MORE
        }


        public static string GetLocationText(
            double? startPos, double? endPos, string distanceUnit)
        {
            // The range form is used only when both ends are present and DoublesEqual reports them
            // different. Otherwise the call falls through to a single position: (5, null, "bp")
            // prints "6 bp", and (null, null, any unit) prints an empty string.
            if (startPos.HasValue && endPos.HasValue &&
                !QualaraUtil.DoublesEqual(startPos.Value, endPos.Value))
            {
                return GetLocationText(startPos.Value, endPos.Value, distanceUnit);
            }
            return GetLocationText(startPos ?? endPos, distanceUnit);
        }

        public static string GetLocationText(IndistinctPosition? startPos, IndistinctPosition? endPos)
        {
            // Equals here is the static object.Equals on the boxed values, which reaches
            // IndistinctPosition.Equals. Ends with the same Value that differ in Type or Unit
            // therefore still print as a range.
            if (startPos != null && endPos != null && !Equals(startPos.Value, endPos.Value))
            {
                return GetLocationText(startPos.Value, endPos.Value);
            }
            return GetLocationText(startPos ?? endPos);
        }

        public static string GetLocationText(IndistinctPosition? pos)
        {
            return pos == null ? string.Empty : GetLocationText(pos.Value);
        }

        public static string GetLocationText(
            double? pos, string distanceUnit)
        {
            if (pos == null)
            {
                return string.Empty;
            }
            return GetLocationText(pos.Value, distanceUnit);
        }

        /// <summary>
        /// Only the exact strings "bp" and "cM" are appended; any other unit, including other
        /// letter casings, prints the bare number.
        /// </summary>
        public static string GetLocationText(double pos, string distanceUnit, bool isZeroBased = true)
        {
            var locationText = GetPositionString(pos, distanceUnit, isZeroBased);
            if (distanceUnit == "bp" || distanceUnit == "cM")
            {
                locationText += " " + distanceUnit;
            }
            return locationText;
        }

        public static string GetLocationText(double pos, DistanceUnitTypes unitType, bool isZeroBased = true)
        {
            // The unit text that Maps.ToString returns decides whether a suffix is added and
            // whether the bp shift applies.
            return GetLocationText(pos, Maps.ToString(unitType), isZeroBased);
        }

        public static string GetLocationText(
            double startPos, double endPos, string distanceUnit)
        {
            // Both ends use the default zero-based handling, so (0, 99, "bp") prints "1 - 100 bp".
            var locationText =
                GetPositionString(startPos, distanceUnit) + " - " +
                GetPositionString(endPos, distanceUnit);
            if (distanceUnit == "bp" || distanceUnit == "cM")
            {
                locationText += " " + distanceUnit;
            }
            return locationText;
        }

        public static string GetLocationText(IndistinctPosition pos)
        {
            var locationText = pos.ToString();
            if (pos.Unit != DistanceUnitTypes.UNKNOWN_DU)
            {
                locationText += " " + Maps.ToString(pos.Unit);
            }
            return locationText;
        }

        public static string GetLocationText(IndistinctPosition startPos, IndistinctPosition endPos)
        {
            // Each end formats itself with its own sign, but only startPos.Unit decides the
            // suffix; an end in another unit gets no label of its own.
            var locationText = $"{startPos} - {endPos}";
            if (startPos.Unit != DistanceUnitTypes.UNKNOWN_DU)
            {
                locationText += " " + Maps.ToString(startPos.Unit);
            }
            return locationText;
        }

        /// <summary>
        /// Only "bp" is shifted, and only when isZeroBased is true.
        /// </summary>
        private static string GetPositionString(double pos, string distanceUnit, bool isZeroBased = true)
        {
            string formatString;
            switch (distanceUnit)
            {
                case "bp":
                    if (isZeroBased)
                    {
                        pos++;
                    }
                    formatString = "N0";
                    break;
                case "cM":
                    formatString = "N2";
                    break;
                default:
                    formatString = "N0";
                    break;
            }
            formatString = "{0:" + formatString + "}";
            // The composite format becomes, for example, "{0:N2}", and CurrentCulture supplies the
            // group and decimal separators.
            return string.Format(CultureInfo.CurrentCulture, formatString, pos);
        }
    }
}
