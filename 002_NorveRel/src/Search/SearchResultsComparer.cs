/*
 * A sortable binding list of marker hits that sorts through SearchResultComparer, whose Compare
 * maps grid column names to hit properties and defers to the base property comparer for any other
 * column.
 */
using System;
using System.ComponentModel;
using Qualara.Collections.Generic;

namespace NorveRel.Search
{
    public class SearchResultBindingList : SortableBindingList<MarkerSearchHit>
    {
        public override PropertyComparer<MarkerSearchHit> CreatePropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            return new SearchResultComparer(property, direction);
        }
    }

    public class SearchResultComparer : PropertyComparer<MarkerSearchHit>
    {
        public SearchResultComparer(PropertyDescriptor property, ListSortDirection direction) : base(property, direction)
        {
        }

        public override int Compare(MarkerSearchHit firstItem, MarkerSearchHit secondItem)
        {
            switch (Property.Name)
            {
                // Positions are compared numerically only within one distance unit; mixed units
                // are ordered by the unit string, so bp hits group apart from hits in any other
                // unit.
                case "Position" when firstItem.DistanceUnit == secondItem.DistanceUnit:
                    return CompareByDirection(firstItem.Start, secondItem.Start);
                case "Position":
                    return CompareByDirection(firstItem.DistanceUnit, secondItem.DistanceUnit);
                case "Organism":
                    return CompareByDirection(firstItem.OrganismName, secondItem.OrganismName);
                case "MapSetName":
                    return CompareByDirection(firstItem.MapSetName, secondItem.MapSetName);
                case "MapName":
                    return CompareByDirection(firstItem.MapName, secondItem.MapName);
                case "DisplayName":
                    // The DisplayName column sorts by the hit's Name property.
                    return CompareByDirection(firstItem.Name, secondItem.Name);
                case "Type":
                    return CompareByDirection(firstItem.Type, secondItem.Type);
                default:
                    // Any other column falls back to the base comparer's property-based
                    // comparison.
                    return base.Compare(firstItem, secondItem);
            }
        }
    }
}
