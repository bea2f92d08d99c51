/*
 * Bundles the map stage and plate needed to load a plate with some optional settings, and gives
 * instances value equality over just the stage and plate so they can act as dictionary or set
 * keys.
 */
using System;
using Qualara.Common;
using NorveRel.Plate;
using JetBrains.Annotations;
using Garvanor.Elements;
namespace Garvanor.Controls.Stage
{
    internal class LoadPlateArgs : IEquatable<LoadPlateArgs>
    {
        [NotNull]
        public readonly MapStage MapStage;
        [NotNull]
        public readonly Plate Plate;
        /// <summary>
        /// These three settable fields are left out of Equals and GetHashCode, so changing them
        /// never alters equality or a stored hash.
        /// </summary>
        public PlateData PreviousPlateData;
        public ShowMapInfo ShowMapInfo;
        public Interval NucRange;
        public LoadPlateArgs([NotNull] MapStage mapStage, [NotNull] Plate plate)
        {
            if (mapStage is null) throw new ArgumentNullException(nameof(mapStage));
            if (plate is null) throw new ArgumentNullException(nameof(plate));
            MapStage = mapStage;
            Plate = plate;
        }
        public bool Equals(LoadPlateArgs other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return MapStage.Equals(other.MapStage) && Plate.Equals(other.Plate);
        }
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires an exact runtime type match, so through this overload a LoadPlateArgs never
            // equals a LoadTrackArgs.
            if (obj.GetType() != GetType())
                return false;

            return Equals((LoadPlateArgs)obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = MapStage.GetHashCode();
                // Multiplication binds before XOR, giving (stage hash * 397) ^ plate hash, and
                // unchecked lets the product wrap on overflow.
                hashCode = hashCode * 397 ^ Plate.GetHashCode();
                return hashCode;
            }
        }
    }
}
