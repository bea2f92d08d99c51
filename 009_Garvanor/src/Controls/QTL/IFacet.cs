/*
 * Faceted filtering over items. A facet extracts keys from an item, gives the key of a facet
 * entry, and filters items or facets by a set of keys. The generic interface adds typed versions;
 * only ExtractKeysFromItem is redeclared with new, and the other methods overload by parameter
 * type.
 */
using System.Collections;
using System.Collections.Generic;

namespace Garvanor.Controls.QTL
{
    public interface IFacet
    {
        IEnumerable ExtractKeysFromItem(object item);

        object GetKey(object facetItem);

        IEnumerable FilterItems(IEnumerable items, IEnumerable facetKeys);

        IEnumerable FilterFacets(IEnumerable items, IEnumerable facetKeys);
    }

    public interface IFacet<TItem, TKey, TFacet> : IFacet
    {
        // Wrap Base Methods
        new IEnumerable<TKey> ExtractKeysFromItem(TItem item);

        TKey GetKey(TFacet facet);

        IEnumerable<TItem> FilterItems(IEnumerable<TItem> items, IEnumerable<TKey> facetKeys);

        IEnumerable<TFacet> FilterFacets(IEnumerable<TFacet> facets, IEnumerable<TKey> facetKeys);
    }
}
