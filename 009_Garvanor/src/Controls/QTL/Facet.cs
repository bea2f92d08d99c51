using System;
using System.Collections.Generic;
using System.Linq;

using Qualara.Common;
using Qualara.OGNL;


namespace Garvanor.Controls.QTL {
	///<summary>
	/// A type-safe implementation of LazyMapView.IFacet<TItem, TKey>.
	///</summary>
	///
	/// <typeparam name="TItem">The data type of the item that has facet keys.
	///   For example, if a Mapset item has a PreferredFacetId property,
	///   TItem would be 'Mapset'.</typeparam>
	///
	/// <typeparam name="TKey">The data type (class or primitive) of each facet key. For example,
	///   if each Mapset item has a PreferredFacetId property,
	///   TKey would be 'NumId'. The TKey data type could also be a primitive
	///   like 'long' or 'string'.
	///   Keep in mind that TKey is used in context dictionaries, so it must
	///   properly implement System.Object.GetHashCode and System.Object.Equals.</typeparam>
	///
	/// <typeparam name="TFacet">The data type associated with a facet key.
	///   For example, if FacetId is the facet key in the Mapset class,
	///   TFacet would be 'MapsetFacet'.</typeparam>
	public class Facet<TItem, TKey, TFacet> : FacetImpl<TItem, TKey, TFacet> {
		private readonly Func<TItem, IEnumerable<TKey>> itemKeysExtractor;
		private readonly Func<TFacet, TKey> facetKeyExtractor;


		///<param name="itemKeysExtractor">A function that extracts a set of facet keys from an item.</param>
		///
		///<param name="facetKeyExtractor">A function that extracts a facet key from a facet.</param>
		protected Facet(Func<TItem, IEnumerable<TKey>> itemKeysExtractor, Func<TFacet, TKey> facetKeyExtractor) {
			this.itemKeysExtractor = itemKeysExtractor;
			this.facetKeyExtractor = facetKeyExtractor;
		}


		///<param name="itemFacetKeysPropertyName">Specifies a property of TItem
		///  (using the OGNL expression language) that returns facet keys.</param>
		///
		///<param name="facetKeyPropertyName">Specifies a property of TFacet
		///  (using the OGNL expression language) that returns a facet key.
		///  If null, the TFacet type is actually the facet key data type.</param>
		public Facet(string itemFacetKeysPropertyName, string facetKeyPropertyName)
			: this(CreateMultiExtractor(itemFacetKeysPropertyName), CreateSingleExtractor(facetKeyPropertyName)) {}


		public override TKey GetKey(TFacet facet) {
			return facetKeyExtractor(facet);
		}


		public override IEnumerable<TKey> ExtractKeysFromItem(TItem item) {
			return itemKeysExtractor(item);
		}


		/// <summary>
		/// An item passes when any one of its keys is in the set; items whose extractor returns
		/// null never pass. An empty key set therefore yields no items.
		/// </summary>
		public override IEnumerable<TItem> FilterItems(IEnumerable<TItem> items, IEnumerable<TKey> facetKeys) {
			// The keys are turned into a set once so each membership test is a lookup rather than
			// a rescan of the caller's sequence.
			var facetKeysSet = facetKeys.CastSet<TKey>();
			return items
				.Select(item => new { item, keys = ExtractKeysFromItem(item) })
				.Where(a => (a.keys != null) && a.keys.Any(facetKeysSet.Contains))
				.Select(a => a.item);
		}

		/// <summary>
		/// A facet passes only when its single key is in the set, so an empty key set yields no
		/// facets.
		/// </summary>
		public override IEnumerable<TFacet> FilterFacets(IEnumerable<TFacet> facets, IEnumerable<TKey> facetKeys) {
			var facetKeysSet = facetKeys.CastSet<TKey>();
			return facets
				.Select(facet => new { facet, key = facetKeyExtractor(facet) })
				.Where(a => facetKeysSet.Contains(a.key))
				.Select(a => a.facet);
		}

		/// <summary>
		/// A null path means the item is itself the key and is wrapped as a one-element sequence.
		/// Otherwise the OGNL result may be a key collection or a single key; any other result type
		/// fails here, at construction, rather than on the first item.
		/// </summary>
		private static Func<TItem, IEnumerable<TKey>> CreateMultiExtractor(string propertyPath) {
			if(propertyPath == null)
				return item => new TKey[] { (TKey)(object)item };

			var ognl = new OgnlExpression(typeof(TItem), propertyPath);
			if(typeof(IEnumerable<TKey>).IsAssignableFrom(ognl.ValueType))
				return item => (IEnumerable<TKey>)ognl.Get(item);
			if(typeof(TKey).IsAssignableFrom(ognl.ValueType))
				return item => new TKey[] { (TKey)ognl.Get(item) };

			throw new ArgumentException(String.Format(
				"Unexpected return type for {0}.{1}: {2}; expected {3} or IEnumerable<{3}>",
				typeof(TItem).FullName,
				propertyPath,
				ognl.ValueType.FullName,
				typeof(TKey).FullName)
			);
		}

		/// <summary>
		/// A null path means the facet is its own key. A path whose type is not assignable to TKey
		/// fails at construction.
		/// </summary>
		private static Func<TFacet, TKey> CreateSingleExtractor(string propertyPath) {
			if(propertyPath == null)
				return item => (TKey)(object)item;

			var ognl = new OgnlExpression(typeof(TFacet), propertyPath);
			if(typeof(TKey).IsAssignableFrom(ognl.ValueType))
				return item => (TKey)ognl.Get(item);

			throw new ArgumentException(String.Format(
				"Unexpected return type for {0}.{1}: {2}; expected {3}",
				typeof(TFacet).FullName,
				propertyPath,
				ognl.ValueType.FullName,
				typeof(TKey).FullName)
			);
		}
	}
}
