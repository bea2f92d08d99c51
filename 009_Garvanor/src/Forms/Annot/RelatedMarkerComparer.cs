/*
 * Orders related markers by the property named in the sort descriptor, with the list's sort
 * direction applied through CompareByDirection.
 */
using Qualara.Collections.Generic;
using NorveRel.CommonModels;
using System.ComponentModel;

namespace Garvanor.Forms.Annot
{
	public class RelatedMarkerComparer : PropertyComparer<RelatedMarker>
	{
		public RelatedMarkerComparer(PropertyDescriptor property, ListSortDirection direction)
			: base(property, direction) { }

		public override int Compare(RelatedMarker firstItem, RelatedMarker secondItem)
		{
			switch (Property.Name)
			{
				case "Position":
					// StartPos is compared only when both markers share a distance unit; otherwise
					// DistanceUnit decides, so markers group by unit regardless of their start
					// positions.
					if (firstItem.DistanceUnit == secondItem.DistanceUnit)
					{
						return CompareByDirection(firstItem.StartPos, secondItem.StartPos);
					}
					else
					{
						return CompareByDirection(firstItem.DistanceUnit, secondItem.DistanceUnit);
					}
				case "Organism":
					return CompareByDirection(firstItem.Organism, secondItem.Organism);
				case "MapSetName":
					return CompareByDirection(firstItem.MapSetName, secondItem.MapSetName);
				case "MapName":
					return CompareByDirection(firstItem.MapName, secondItem.MapName);
				case "DisplayName":
					return CompareByDirection(firstItem.DisplayName, secondItem.DisplayName);
				case "PValue":
					return CompareByDirection(firstItem.PValue, secondItem.PValue);
				// Any other property name falls back to the base comparer's ordering.
				default:
					return base.Compare(firstItem, secondItem);
			}
		}
	}
}
