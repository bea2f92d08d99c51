using System;

namespace TorleNex.Grid
{
	/// <summary>Provides additional context for processing the ItemChanged event.</summary>
	public class ListItemChangedEventArgs : EventArgs
	{
		/// <summary>Holds the item in the list.</summary>
		public readonly object Item;

		/// <summary>Holds the name of the property of the item that has changed.</summary>
		public readonly string PropertyName;

		/// <summary>
		/// Item and property name are passed as given; neither is checked for null.
		/// </summary>
		public ListItemChangedEventArgs(object item, string propertyName)
		{
			Item = item;
			PropertyName = propertyName;
		}
	}
}
