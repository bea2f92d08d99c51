using Qualara.GUI.QuickSearchGrid;
using System;

namespace TorleNex.Grid
{
	/// <summary>Provides additional context for processing the FieldsChanged event.</summary>
	public class FieldsChangedEventArgs : EventArgs
	{
		/// <summary>Holds the fields before the change.</summary>
		public readonly FieldList OldFields;

		/// <summary>Holds the fields after the change.</summary>
		public readonly FieldList NewFields;

		/// <summary>
		/// Both field lists are kept as given, so handlers can compare the set before and after the
		/// change.
		/// </summary>
		public FieldsChangedEventArgs(FieldList oldFields, FieldList newFields)
		{
			OldFields = oldFields;
			NewFields = newFields;
		}
	}
}
