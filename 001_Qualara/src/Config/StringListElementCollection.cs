/*
 * Collection of string elements keyed by Name that can report its distinct names. Every element
 * the base class creates is also recorded in a private list. GetKeys reads the collection itself.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Qualara.Config
{
	public class StringListElementCollection : ConfigurationElementCollection, IStringKeyCollection
	{
		private readonly ICollection<StringElement> elements;

		public StringListElementCollection()
		{
			elements = new List<StringElement>();
		}

		protected override ConfigurationElement CreateNewElement()
		{
			StringElement stringElement = new StringElement();
			// Recorded before returning, so elements also holds instances the base class creates
			// for parsing.
			elements.Add(stringElement);
			return stringElement;
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((StringElement)element).Name;
		}

		public IEnumerable<string> GetKeys()
		{
			return this.Cast<StringElement>().Select(el => el.Name).Distinct();
		}
	}
}
