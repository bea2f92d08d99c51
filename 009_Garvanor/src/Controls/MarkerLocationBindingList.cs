using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using NorveRel.CommonModels;

namespace Garvanor.Controls
{
    /// <summary>
    /// A sortable binding list that allows users to sort selected markers.
    /// </summary>
    public class MarkerLocationBindingList : SortableBindingList<MarkerLocation>
    {
        /// <summary>Create a list of MarkerLocations that has comparer functionality.</summary>
        public MarkerLocationBindingList(IEnumerable<MarkerLocation> items)
        {
            // A null sequence is rejected up front rather than failing inside the loop.
            if (items == null) { throw new ArgumentNullException("items"); }
            foreach (var item in items) { Add(item); }
        }

        /// <summary>Create a comparer object for sorting the marker locations. We pass in a parameter
        /// with the column heading to sort on.</summary>
        /// <param name="property">the column heading property</param>
        /// <param name="direction">ListSortDirection : Ascending or Descending</param>
        public override PropertyComparer<MarkerLocation> CreatePropertyComparer(System.ComponentModel.PropertyDescriptor property, System.ComponentModel.ListSortDirection direction)
        {
            return new MarkerLocationComparer(property, direction);
        }
    }

    /// <summary>
    /// Provides sorting functionality for the grid that displays selected markers.
    /// </summary>
    public class MarkerLocationComparer : PropertyComparer<MarkerLocation>
    {
        /// <summary>Create the the comparer</summary>
        /// <param name="property">Column Heading we are sorting on</param>
        /// <param name="direction">Increasing or Decreasing sort</param>
        public MarkerLocationComparer(System.ComponentModel.PropertyDescriptor property, System.ComponentModel.ListSortDirection direction) : base(property, direction) { }

        /// <summary>Compare two MarkerLocations.</summary>
        /// <param name="firstItem">The first object to compare.</param>
        /// <param name="secondItem">The second object to compare.</param>
        public override int Compare(MarkerLocation firstItem, MarkerLocation secondItem)
        {             
            // The case labels must match the bound property names exactly; a renamed property
            // silently falls through to the default branch.
            switch (Property.Name) //Since we are using the same defaults as the autoDisplay, we can use the same names.
            {
                case ("Organism"):
                    return CompareByDirection(firstItem.Organism, secondItem.Organism);
                case ("MapSetName"):
                    return CompareByDirection(firstItem.MapSetName, secondItem.MapSetName);
                case ("MapName"):
                    return CompareByDirection(firstItem.MapName, secondItem.MapName);
                case ("Position"):
                    // Positions are only comparable within one distance unit; mixing units would
                    // order values that measure different things. Items with matching units sort
                    // by start, so each unit forms its own block.
                    if (firstItem.DistanceUnit == secondItem.DistanceUnit)
                    {
                        return CompareByDirection(firstItem.StartPos, secondItem.StartPos);
                    }
                    else
                    {
                        // Items in different units are ordered by the unit alone, which keeps the
                        // blocks apart. For example, a start of 5 in one unit and 100 in another
                        // sort by their unit names, not by 5 and 100.
                        return CompareByDirection(firstItem.DistanceUnit, secondItem.DistanceUnit);
                    }
                    
                case ("Score"):
                    return CompareByDirection(firstItem.Score, secondItem.Score);
                default:
                    // Any other column still sorts through the base comparison, but the warning
                    // shows that no ordering for it is defined here.
                    System.Diagnostics.Trace.TraceWarning("Unhandled property comparison.");
                    return base.Compare(firstItem, secondItem);
            }
        }

    }
}
