namespace Garvanor.Controls.QTL
{
	/// <summary>
	/// A facet whose keys are the values that an OGNL property path reads from each item; the
	/// values are their own facets. An item may hold several values at the path, and it passes
	/// a filter when any of them is chosen.
	/// </summary>
	public class MultiValueOgnlFacet<TItem, TValue> : Facet<TItem, TValue, TValue>
	{
		public MultiValueOgnlFacet(string propertyPath) : base(propertyPath, null) {}
	}

	/// <summary>
	/// A facet whose key is the single value that an OGNL property path reads from each item;
	/// the values are their own facets.
	/// </summary>
	public class SingleValueOgnlFacet<TItem, TValue> : Facet<TItem, TValue, TValue>
	{
		public SingleValueOgnlFacet(string propertyPath) : base(propertyPath, null) {}
	}
}
