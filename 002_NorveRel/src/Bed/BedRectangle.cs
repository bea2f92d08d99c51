using Qualara.Common.Axis;
using Qualara.IO;
using System;

namespace NorveRel.Bed
{
    /// <summary>
    /// rectangle with min max value, use int for start and end value
    /// </summary>
    public struct BedRectangleInt : IEquatable<IQuantRectangle>, IQuantRectangle
    {
        /// <summary> Gets or sets the minimum nuc. </summary>
        /// <value> The minimum nuc. </value>
        public int StartNuc { get; set; }

        /// <summary> Gets or sets the maximum nuc. </summary>
        /// <value> The maximum nuc. </value>
        public int EndNuc { get; set; }

        /// <summary> Gets or sets the value. </summary>
        /// <value> The value. </value>
        public double Value { get; set; }

        /// <summary> Constructor. </summary>
        /// <param name="nucMin"> The minimum nuc. </param>
        /// <param name="nucMax"> The maximum nuc. </param>
        /// <param name="value">  The value. </param>
        public BedRectangleInt(int nucMin, int nucMax, double value) : this()
        {
            Value = value;
            StartNuc = nucMin;
            EndNuc = nucMax;
        }

        /// <summary>
        /// Returns true iff the specified object is an <see cref="BedRectangleInt"/> and
        /// its fields all equal this rectangle's fields.
        /// </summary>
        /// <param name="other">the object to test against for equality</param>
        /// <returns>true iff the specified object is an <see cref="BedRectangle"/> and
        /// its fields all equal this rectangle's fields.</returns>
        public bool Equals(IQuantRectangle other)
        {
            // With a struct `this`, this boxes a copy, so ReferenceEquals is never true; the field
            // comparison decides.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality can hold across rectangle types that implement IQuantRectangle, but the
            // object overload first requires the same runtime type.
            if (StartNuc == other.StartNuc && EndNuc == other.EndNuc)
            {
                // Double.Equals treats NaN as equal to NaN, which keeps it consistent with
                // GetHashCode.
                return Value.Equals(other.Value);
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((IQuantRectangle)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = StartNuc.GetHashCode();
                hashCode = (hashCode * 397) ^ EndNuc.GetHashCode();
                hashCode = (hashCode * 397) ^ Value.GetHashCode();
                return hashCode;
            }
        }
    }

    /// <summary>
    /// rectangle with min max value, use ushort for start and end value
    /// </summary>
    public struct BedRectangle : IEquatable<IQuantRectangle>, IQuantRectangle
    {
        /// <summary> The NUC minimum. </summary>
        public ushort NucMin;

        /// <summary> The NUC maximum. </summary>
        public ushort NucMax;

        public int StartNuc {
            get { return NucMin; }
        }
        public int EndNuc {
            get { return NucMax; }
        }

        /// <summary>
        /// the value of the rectangle
        /// </summary>
        public double Value { get; set; }

        /// <summary> Constructor. </summary>
        /// <param name="nucMin"> The minimum nuc. </param>
        /// <param name="nucMax"> The maximum nuc. </param>
        /// <param name="value">  The value. </param>
        public BedRectangle(int nucMin, int nucMax, double value) : this()
        {
            Value = value;
            // Casts wrap silently; for example 65536 becomes 0, so callers must pass offsets
            // inside the tile.
            NucMin = (ushort)nucMin;
            NucMax = (ushort)nucMax;
        }

        /// <summary>
        /// Construct a new instance of the BedRectangle
        /// <example>
        /// For example:
        /// <code>
        /// BedRectangle gbr = new BedRectangle(tzgr);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="prototype"></param>
        public BedRectangle(BedRectangle prototype) : this()
        {
            NucMin = prototype.NucMin;
            NucMax = prototype.NucMax;
            Value = prototype.Value;
        }

        /// <summary>
        /// contruct a new BedRectangle base on the BedGraphLine
        /// </summary>
        /// <param name="linePrototype"><see cref="BedGraphLine"/></param>
        /// <param name="tileStart">tile start</param>
        public BedRectangle(BedGraphLine linePrototype, int tileStart) : this()
        {
            // A line that starts before the tile is clipped to offset 0.
            if (linePrototype.Start < tileStart)
            {
                NucMin = 0;
            }
            else
            {
                NucMin = (ushort)(linePrototype.Start - tileStart);
            }
            // The end is clipped to the last position of the bin, 65535.
            if (linePrototype.End - tileStart > BedGraphMap.BED_GRAPH_BIN_SIZE - 1)
            {
                NucMax = BedGraphMap.BED_GRAPH_BIN_SIZE - 1;
            }
            else
            {
                NucMax = (ushort)(linePrototype.End - tileStart);
            }

            // The sign is dropped, so which list the rectangle belongs to must be decided by the
            // caller.
            Value = Math.Abs(linePrototype.Value);
        }

        ///<inheritDoc/>
        public override string ToString()
        {
            return string.Format("{0}..{1}: {2}", StartNuc, EndNuc, Value);
        }

        /// <summary>
        /// Returns true iff the specified object is an <see cref="BedRectangle"/> and
        /// its fields all equal this rectangle's fields.
        /// </summary>
        /// <param name="other">the object to test against for equality</param>
        /// <returns>true iff the specified object is an <see cref="BedRectangle"/> and
        /// its fields all equal this rectangle's fields.</returns>
        public bool Equals(IQuantRectangle other)
        {
            // With a struct `this`, this boxes a copy, so ReferenceEquals is never true; the field
            // comparison decides.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (StartNuc == other.StartNuc && EndNuc == other.EndNuc)
            {
                return Value.Equals(other.Value);
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((IQuantRectangle)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = StartNuc.GetHashCode();
                hashCode = (hashCode * 397) ^ EndNuc.GetHashCode();
                hashCode = (hashCode * 397) ^ Value.GetHashCode();
                return hashCode;
            }
        }
    }
}
