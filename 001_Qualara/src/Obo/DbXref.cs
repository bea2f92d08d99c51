/*
 * A named cross-reference whose identity is its Name alone. Equality and the hash code ignore
 * Description and Modifiers, so two entries with the same name but different descriptions count as
 * equal in sets and dictionaries. The static strings are key names.
 */
using System;
using System.Collections.Generic;

namespace Qualara.Obo
{
    public class DbXref : IEquatable<DbXref>
    {
        public static readonly string HOME_URL_DB_KEY_NAME = "DbXref.HomeUrl";
        public static readonly string LINK_URL_PATTERN_DB_KEY_NAME = "DbXref.LinkUrlPattern";
        public static readonly string LINK_URL_SAMPLE_DB_KEY_NAME = "DbXref.LinkUrlSample";

        public string Name { get; set; }

        public string Description { get; set; }

        public IList<KeyValuePair<string, string>> Modifiers { get; set; }

        /// <summary>
        /// Passing null throws, because other.Name is read directly. Two null Names compare equal,
        /// because the static object.Equals is used.
        /// </summary>
        public bool Equals(DbXref other)
        {
            return Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is DbXref && Equals(obj as DbXref);
        }

        public override int GetHashCode()
        {
            // Name must be set before hashing; a null Name throws here.
            return Name.GetHashCode();
        }
    }
}
