/*
 * Keyed configuration collection whose elements are NamedObject entries holding a typed value
 * under a string key. The collection uses add/remove/clear map semantics. Lookups by name return
 * the bare value, or default(T) when the key is absent. Setting a name replaces the stored entry
 * or adds a new one. ToList returns the values in index order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration;

namespace Qualara.Config
{
	[ConfigurationCollection(typeof(NamedObject<>), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
	public class NameValueObjectCollection<T> : ConfigurationElementCollection
	{
		public NameValueObjectCollection()
		{
		}

		public NameValueObjectCollection(IComparer comparer) : base(comparer)
		{
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new NamedObject<T>();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((NamedObject<T>)element).Key;
		}

		public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.AddRemoveClearMap;

		public NamedObject<T> this[int index]
		{
			get
			{
				return (NamedObject<T>)BaseGet(index);
			}
			set
			{
				// Replacing by index removes the old element first, so the new one takes the same
				// position.
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}

		public new T this[string name]
		{
			get
			{
				NamedObject<T> value = (NamedObject<T>)BaseGet(name);
				if (value != null)
				{
					return value.Value;
				}
				// An absent key and a stored default value cannot be told apart here.
				return default(T);
			}
			set
			{
				NamedObject<T> namedObject = (NamedObject<T>)BaseGet(name);
				if (namedObject != null)
				{
					// The existing element is removed and added back with the new value, not
					// edited in place.
					BaseRemove(namedObject.Key);
					namedObject.Value = value;
					BaseAdd(namedObject);
				}
				else
				{
					BaseAdd(new NamedObject<T>
					{
						Key = name,
						Value = value
					});
				}
			}
		}

		public IList<T> ToList()
		{
			List<T> list = new List<T>();
			for (int i = 0; i < Count; i++)
			{
				list.Add(this[i].Value);
			}
			return list;
		}
	}
}
