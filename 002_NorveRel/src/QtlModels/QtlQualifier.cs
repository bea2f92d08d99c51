/*
 * Immutable qualifier name, display text and value; a null display text falls back to the name.
 */
using System.ComponentModel;

namespace NorveRel.QtlModels
{
	public class QtlQualifier
	{
		public QtlQualifier(string name, string displayText, string value)
		{
			Name = name;
			DisplayText = displayText ?? Name;
			Value = value;
		}

		[DisplayName("Name")]
		public string DisplayText { get; private set; }
		public string Value { get; private set; }
		[Browsable(false)]
		public string Name { get; private set; }
	}
}
