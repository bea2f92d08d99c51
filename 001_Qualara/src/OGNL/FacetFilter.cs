/*
 * Filters a fixed list of items by named facets, where each facet maps an item to zero or more
 * values, usually read through an OGNL property path. A facet must be registered with AddFacet
 * before any filter or extraction uses its path, because those methods look the extractor up by
 * path in the facet dictionary. Each filter method stores one predicate per path, replacing any
 * earlier one for that path, and returns the filter for chaining. ApplyFilter keeps the items that
 * satisfy every stored predicate, and ExtractFacets collects the distinct values each facet yields
 * over a set of items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.OGNL
{
    public class FacetFilter<TItem>
    {
        /// <summary>
        /// Built from the constructor argument by CastList. Every ApplyFilter call starts from this
        /// list, so filters combine only through filterTerms, not through earlier results.
        /// </summary>
        private IList<TItem> items;
        private readonly IDictionary<string, FacetExtractor<TItem>> facets;
        /// <summary>
        /// Holds one predicate per property path, and ApplyFilter joins all of them with logical
        /// AND.
        /// </summary>
        private readonly IDictionary<string, Func<TItem, Boolean>> filterTerms;

        public FacetFilter(IEnumerable<TItem> itemsToFilter)
        {
            facets = new Collections.Generic.LinkedDictionary<string, FacetExtractor<TItem>>();
            filterTerms = new Collections.Generic.LinkedDictionary<string, Func<TItem, Boolean>>();
            this.items = Common.QualaraUtil.CastList<TItem>(itemsToFilter);
        }

        public void AddFacet<TValue>(string propertyPath, FacetExtractor<TItem> extractor = null)
        {
            // An explicit extractor takes precedence; otherwise one is built from the OGNL path.
            // Adding the same path again replaces its extractor.
            facets[propertyPath] = extractor ?? CreateExtractor<TValue>(propertyPath);
        }

        private static FacetExtractor<TItem> CreateExtractor<TValue>(string propertyPath)
        {
            var ognl = new OgnlExpression(typeof(TItem), propertyPath);
            // The extractor's shape follows the OGNL value type. A collection of TValue is
            // returned as is, and a single TValue is wrapped in a one-element array. For example,
            // with TValue string, a List<string> property takes the first branch and a string
            // property takes the second.
            if (typeof(IEnumerable<TValue>).IsAssignableFrom(ognl.ValueType))
            {
                return item => (IEnumerable<TValue>)ognl.Get(item);
            }
            else if(typeof(TValue).IsAssignableFrom(ognl.ValueType))
            {
                return item => new[] { ognl.Get(item) };
            }
            else
            {
                throw new ArgumentException(String.Format("Unexpected return type for {0}.{1}: {2}; expected {3} or IEnumerable<{3}>", typeof(TItem).FullName, propertyPath, ognl.ValueType.FullName, typeof(TValue).FullName));
            }
        }

        /// <summary>
        /// Clears the applied filter
        /// </summary>
        public FacetFilter<TItem> ClearFilter()
        {
            filterTerms.Clear();
            return this;
        }

        public IEnumerable<TValue> GetFacet<TValue>(TItem item, string propertyPath)
        {
            // A null facet result is treated as empty, and OfType drops values that are not
            // TValue, including nulls.
            var enumerable = facets[propertyPath](item) ?? Enumerable.Empty<object>();
            return enumerable.OfType<TValue>();
        }

        public FacetFilter<TItem> FilterSingleExact<TValue>(string propertyPath, TValue value)
        {
            filterTerms[propertyPath] = item => GetFacet<TValue>(item, propertyPath).Any((v) => Object.Equals(value, v));
            return this;
        }

        public FacetFilter<TItem> FilterSingleContains(string propertyPath, string subString)
        {
            // The search text is trimmed and lowercased once, and each facet value is lowercased
            // when tested, so matching ignores case. GetFacet has already dropped nulls, so v is
            // never null here.
            var lower = subString.Trim().ToLowerInvariant();
            filterTerms[propertyPath] = item => GetFacet<Object>(item, propertyPath).Any((v) => v.ToString().ToLowerInvariant().Contains(lower));
            return this;
        }

        public FacetFilter<TItem> FilterManyExact<TValue>(string propertyPath, IEnumerable<TValue> values)
        {
            // An empty value set adds no term and leaves any earlier term for this path in place,
            // so an empty selection does not filter out every item.
            var valueSet = values as HashSet<TValue> ?? new HashSet<TValue>(values);
            if (valueSet.Count > 0)
            {
                filterTerms[propertyPath] = item => GetFacet<TValue>(item, propertyPath).Any(valueSet.Contains);
            }
            return this;
        }

        public FacetFilter<TItem> FilterManyExact(string propertyPath, IEnumerable values)
        {
            // This overload compares values as Object, so matching relies on each value's own
            // Equals and GetHashCode. For example, a boxed 1 and a boxed 1L do not match.
            var valueSet = values as HashSet<Object> ?? new HashSet<Object>(values.OfType<Object>());
            if (valueSet.Count > 0)
            {
                filterTerms[propertyPath] = item => GetFacet<Object>(item, propertyPath).Any(valueSet.Contains);
            }
            return this;
        }

        public FacetFilter<TItem> FilterManyPredicate<TValue>(string propertyPath, Func<IEnumerable<TValue>, bool> predicate)
        {
            filterTerms[propertyPath] = item => predicate(GetFacet<TValue>(item, propertyPath));
            return this;
        }

        /// <summary>
        /// Applies the currently accumulated filters and returns the filtered list
        /// </summary>
        public IEnumerable<TItem> ApplyFilter()
        {
            // With no terms, the stored list itself is returned.
            if (filterTerms.Count == 0) return items;

            // The result is lazy: predicates run only when it is enumerated, so terms added or
            // cleared before enumeration still take effect.
            return items.Where(item => filterTerms.All(kvp => kvp.Value(item)));
        }

        /// <summary>
        /// Extracts all facets of the given items
        /// </summary>
        public IDictionary<string, IEnumerable> ExtractFacets(IEnumerable<TItem> sourceItems, params string[] propertyPaths)
        {
            // When no paths are given, every registered facet is extracted.
            if(propertyPaths.Length == 0)
            {
                propertyPaths = facets.Keys.ToArray();
            }
            var result = new Dictionary<String, IEnumerable>();
            foreach (var propertyPath in propertyPaths)
            {
                // Every requested path gets a set even if no item yields a value, so callers see
                // empty sets rather than missing keys.
                result[propertyPath] = new HashSet<Object>();
            }
            foreach (var item in sourceItems)
            {
                foreach(var propertyPath in propertyPaths)
                {
                    var facet = (HashSet<Object>)result[propertyPath];
                    var itemValues = facets[propertyPath](item);
                    if (itemValues != null)
                    {
                        foreach (var itemValue in itemValues)
                        {
                            facet.Add(itemValue);
                        }
                    }
                }
            }
            return result;
        }

        public IEnumerable ExtractFacets(IEnumerable<TItem> sourceItems, string propertyPath)
        {
            var extractor = facets[propertyPath];            
            var result = new HashSet<Object>();
            foreach (var item in sourceItems)
            {
                var itemValues = extractor(item);
                if (itemValues != null)
                {
                    foreach (var itemValue in itemValues)
                    {
                        result.Add(itemValue);
                    }
                }
            }
            return result;
        }

        public IDictionary<string, IEnumerable> ExtractFacets()
        {
            // Facet values are taken only from the items that pass the current filter.
            return ExtractFacets(ApplyFilter(), facets.Keys.ToArray());
        }
    }
}
