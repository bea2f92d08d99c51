/*
 * Immutable value types carry the data for plot cell events: a cell change with the mouse
 * position, and mouse moves and clicks with their cell and model location. LayoutOptions pairs a
 * layout weight and name with an inversion flag.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.Statistics.Clustering;

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// OldCell and NewCell hold the cells as passed to the constructor; either may be null.
    /// </summary>
    public struct PlotCellEventArgs
    {
        public readonly EmbeddedCell OldCell;
        public readonly EmbeddedCell NewCell;
        public readonly Point MouseLocation;

        public PlotCellEventArgs(EmbeddedCell oldCell, EmbeddedCell newCell,
            Point mouseLocation)
        {
            OldCell = oldCell;
            NewCell = newCell;
            MouseLocation = mouseLocation;
        }
    }

    public struct CellMouseMoveEventArgs
    {
        public readonly EmbeddedCell Cell;
        public readonly Point MouseLocation;
        /// <summary>
        /// The mouse position expressed in the cell's model coordinates.
        /// </summary>
        public readonly PlotPoint CellModelLocation;

        public CellMouseMoveEventArgs(EmbeddedCell cell, Point mouseLocation, PlotPoint cellModelLocation)
        {
            Cell = cell;
            MouseLocation = mouseLocation;
            CellModelLocation = cellModelLocation;
        }
    }

    public struct CellMouseClickEventArgs
    {
        public readonly EmbeddedCell Cell;
        /// <summary>
        /// Holds the original event, so the button, click count and screen location stay available.
        /// </summary>
        public readonly MouseEventArgs MouseEventArgs;
        public readonly PlotPoint CellModelLocation;

// ReSharper disable once SuggestBaseTypeForParameter
        public CellMouseClickEventArgs(EmbeddedCell cell, MouseEventArgs mouseEventArgs, PlotPoint cellModelLocation)
        {
            Cell = cell;
            MouseEventArgs = mouseEventArgs;
            CellModelLocation = cellModelLocation;
        }
    }

    /// <summary>
    /// Weight, name and inverted flag of a layout entry.
    /// </summary>
    public struct LayoutOptions : System.IEquatable<LayoutOptions>
    {
        public readonly double Weight;
        public readonly string Name;
        public readonly bool Inverted;

        public LayoutOptions(double weight, string name, bool inverted = false)
        {
            Weight = weight;
            Name = name;
            Inverted = inverted;
        }

        /// <summary>
        /// Returns a copy with the flag flipped, so the original stays unchanged.
        /// </summary>
        public LayoutOptions Invert()
        {
            return new LayoutOptions(Weight, Name, !Inverted);
        }

        /// <summary>
        /// Inverted takes no part in equality or the hash, so a value and its Invert() result
        /// compare equal.
        /// </summary>
        public bool Equals(LayoutOptions other)
        {
            return Weight.Equals(other.Weight) && string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;

            return obj is LayoutOptions && Equals((LayoutOptions) obj);
        }

        public override int GetHashCode()
        {
            // 397 spreads the weight's hash before the XOR; a null name adds 0.
            return unchecked((Weight.GetHashCode() * 397) ^ (Name != null ? Name.GetHashCode() : 0));
        }
    }
}
