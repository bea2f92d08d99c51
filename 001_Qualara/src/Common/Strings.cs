/*
 * Small holders for binding lists: a comparable string wrapper, a list that takes plain strings,
 * and name-with-id pairs.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace Qualara.Common
{
	[PublicAPI]
	[TypeConverter (typeof (StringItemConverter))]
	public class StringItem : IComparable<StringItem>
	{
		public StringItem (string theString)
		{
			Value = theString;
		}

		public string Value { get; set; }

		public int CompareTo (StringItem other)
		{
			// other must not be null; a null Value sorts before any non-null one.
			return string.CompareOrdinal (Value, other.Value);
		}
	}

	[PublicAPI]
	public class BindingStringList : BindingList<StringItem>
	{
		public void Add (string str)
		{
			Add (new StringItem (str));
		}
	}

	[PublicAPI]
	public class StringInt
	{
		public StringInt (string name, int id)
		{
			Name = name;
			Id = id;
		}

		public string Name { get; set; }
		public int Id { get; set; }
	}

	[PublicAPI]
	public class StringId
	{
		public StringId (string name, Db.NumId id)
		{
			Name = name;
			Id = id;
		}

		public string Name { get; set; }
		public Db.NumId Id { get; set; }

		public string IdName
		{
			get
			{
				// Only a positive id is put before the name, joined by a space; a zero or negative
				// id shows the name alone.
				if (Id.Value > 0)
				{
					return Id + " " + Name;
				}
				return Name;
			}
		}
	}
}
