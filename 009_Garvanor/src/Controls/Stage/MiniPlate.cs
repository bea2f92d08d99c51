using System;
using Qualara.Db;
using NorveRel.CommonModels;

namespace Garvanor.Controls.Stage
{
    /// <summary>
    /// One plate as the mini map draws it: its id, its bounds on the stage, its distance unit
    /// (which picks the title colour) and its selection index (0 when not selected).
    /// </summary>
    public struct MiniPlate : IEquatable<MiniPlate>
    {
        public MiniPlate(NumId plateId, RectangleD bounds, Maps.DistanceUnitTypes distanceUnit, int selectionIndex = 0)
        {
            PlateId = plateId;
            Bounds = bounds;
            DistanceUnit = distanceUnit;
            SelectionIndex = selectionIndex;
        }

        public bool Equals(MiniPlate other)
        {
            return PlateId.Equals(other.PlateId) && Bounds.Equals(other.Bounds)
                && DistanceUnit == other.DistanceUnit && SelectionIndex == other.SelectionIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is MiniPlate plate && Equals(plate);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = PlateId.GetHashCode();
                hashCode = (hashCode * 397) ^ Bounds.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)DistanceUnit;
                return (hashCode * 397) ^ SelectionIndex;
            }
        }

        public readonly NumId PlateId;
        public readonly RectangleD Bounds;
        public readonly Maps.DistanceUnitTypes DistanceUnit;
        public readonly int SelectionIndex;
    }
}
