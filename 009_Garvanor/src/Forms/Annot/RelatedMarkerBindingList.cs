/*
 * Binding list of related markers that sorts through RelatedMarkerComparer rather than the default
 * property comparer.
 */
using Qualara.Collections.Generic;
using NorveRel.CommonModels;
using System.ComponentModel;

namespace Garvanor.Forms.Annot
{
	public class RelatedMarkerBindingList : SortableBindingList<RelatedMarker>
	{
		public override PropertyComparer<RelatedMarker> CreatePropertyComparer(PropertyDescriptor property, ListSortDirection direction)
		{
			return new RelatedMarkerComparer(property, direction);
		}
	}
}
