/*
 * Keeps an observable list of highlight colors and turns it into row coloring on request.
 * GetColorSpec passes the items, extractor, value type and this list to ValueColorProvider, then
 * pairs the provider it gets back with the extractor in a RowColorSpecEx. Saved state is a string
 * that ValueColorProvider both writes and parses.
 */
using Qualara.Collections.Generic;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TorleNex.Grid
{
	/// <summary>List od colors that are used to highlight rows.</summary>
	public class RowColorListEx : ObservableList<Color>, IRowColorSourceEx, ISavedStateProvider
	{
		public RowColorListEx()
			: base()
		{
		}

		public RowColorListEx(IEnumerable<Color> initialColors)
			: this()
		{
			this.AddRange(initialColors);
		}


		public IRowColorSpecEx GetColorSpec(IEnumerable items, Func<object, object> valueExtractor, Type valueType)
		{
			// Fewer than two colors yields null, as does a value type for which no provider is
			// returned, so callers then get no value-based coloring.
			if (this.Count < 2)
				return null;

			var provider = ValueColorProvider.GetProvider(items, valueExtractor, valueType, this);
			if (provider == null)
				return null;

			return new RowColorSpecEx(valueExtractor, provider);
		}

		/// <inheritdoc />
		public bool CollectControlState(out object state)
		{
			state = ValueColorProvider.ToStateString(this);
			return true;
		}

		/// <inheritdoc />
		public void RestoreControlState(object state)
		{
			string stateText = state as string;
			// A null, non-string or empty state leaves the current colors as they are.
			if (string.IsNullOrEmpty(stateText))
				return;

			this.BeginUpdate();
			this.Clear();
			this.AddRange(ValueColorProvider.FromStateString(stateText));
			this.EndUpdate();
		}
	}

	/// <summary>Specification of row coloring differentiating by value.</summary>
	public class RowColorSpecEx : IRowColorSpecEx
	{
		/// <summary>Function returning value from row object for passing to the color provider.</summary>
		public Func<object, object> ValueExtractor { get; internal set; }
		/// <summary>Provider of color for a given value.</summary>
		public IValueColorProvider ValueColorProvider { get; internal set; }

		public RowColorSpecEx(Func<object, object> valueExtractor, IValueColorProvider provider)
		{
			this.ValueExtractor = valueExtractor;
			this.ValueColorProvider = provider;
		}

		public Color? GetRowColor(int rowIndex, object rowItem)
		{
			// The color depends only on the value extracted from the row item; rowIndex plays no
			// part.
			return ValueColorProvider.GetColor(ValueExtractor(rowItem));
		}
	}
}
