using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Collections.Specialized;
using Qualara.Exceptions;
using Qualara.Common;
using System.ComponentModel;
using Qualara.Db;
using JetBrains.Annotations;

namespace Qualara.IO
{
	/// <summary>
	/// Holds one section of the INI file and returns the value as the required type
	/// </summary>
	public class IniSection : OrderedDictionary
    {
        public string Name { get; }

	    public IniSection(string name)
			: base(StringComparer.InvariantCulture)
        {
	        Name = name;
        }

		/// <summary>
		/// Get the entry pair <key,value>, convert value to given type T and return it
		/// Return null if there is no mapping for key or value is null
		/// The converter is as follows:
		///  try to convert, which works for bool, double, int, ...,
		///  try to convert from string, which works for Point, ...
		///  try to split into string[] and and convert those elements for arrays (e.g.uint[], NumId[], string[], DateTime[])
		///  split string in key comparison failed
		///  invalid conversion exception
		/// The key-value pair with value [string] "value1,value2" (note, for json it is ",") can be converted to string array
		/// Further, because String is a character array, you can use adjacent quotes to specify the Nx1 char array too
		/// "Value1","Value2"
		/// </summary>
		/// <typeparam name="T">Expected return type</typeparam>
		/// <param name="key">key from section to lookup</param>
		/// <returns>The value cast as correct type</returns>
		[CanBeNull]
        public T GetValue<T>(string key)
        {
			// Declared outside the try so that the conversion-error messages can include the raw
			// value.
			object value = null;
			try
            {
                // OrderedDictionary returns null for a missing key and does not throw, so a
                // missing key gives default(T) here, just like a null value.
                value = this[key];

                // Silently return null (or default if Type is a value type, e.g. int, double)
                if (value == null)
                {
                    return default;
                }

                // The first attempt is IConvertible. If that throws InvalidCastException, a
                // TypeConverter is tried next, and arrays are tried last.
                return (T) Convert.ChangeType(value, typeof(T));
            }
            catch (KeyNotFoundException ex)
            {
                throw new QualaraException("Cannot find key ♦" + key + "♦.", ex);
            }
			// These exceptions are candidates for an InvalidConversionException
			catch (InvalidCastException)  // Raised if the cast is invalid, ex string t int
			{
				string message = $"Cannot convert ♦{key}♦ value ♦{value}♦ into {typeof(T)}.";  // basic exception in case we cannot convert
				try
				{
					// Support conversions with Converter
					// ConvertFrom parses the ini from the format used INI file,
					// ToString is tehe JSON format.
					TypeConverter tconv = TypeDescriptor.GetConverter(typeof(T));
					return (T)tconv.ConvertFrom(value);  // This will raise exception for an invalid value
				}
				catch (NotSupportedException nse)
                {
	                // Could be an array
					// http://stackoverflow.com/questions/7044249/how-can-i-determine-if-a-type-is-an-array-and-get-the-array-types
					if (typeof(T).IsArray)
					{
						try
						{
							// split [name]="value1, value2" by ','. Empty entries eliminated
							// Convert these to the correct T
							string[] names = ((string)value).Split(',', StringSplitOptions.RemoveEmptyEntries);

							// Create an array of the given type
							Type t = typeof(T).GetElementType();

							if (t == null)
                            {
                                throw new QualaraException("Cannot get type of elements for array type: ♦" + typeof(T).Name + "♦");
                            }
							Array ret = Array.CreateInstance(t, names.Length);
							var elements = (t.IsEnum) ? names.Select(x => Enum.Parse(t, x.Trim())).ToArray() : names.Select(x => Convert.ChangeType(x.Trim(), t)).ToArray();
							elements.CopyTo(ret, 0);
							return (T)(object)ret;
						}
						catch (InvalidCastException ice)
                        {
							throw new QualaraException(message, ice);
						}
					}
					// Exception if there are multiple entries for a string type
					if (typeof(T) == typeof(string))
                    {
	                    if (value?.GetType() == typeof(string[]))
                        {
                            // The string parsing may not have returned a nicely delimited
                            message = "Error:\nValue for ♦" + key + "♦ has more than one entry, try plural (" + key
	                                + "s?) key instead or leave a single value";
                        }
                    }
                    throw new QualaraException(message, nse);
                }
                catch (Exception e)
                {
                    throw new QualaraException("Error:\nINI file parsing error for key ♦" + key + "♦:\n" + e.FullMessage());
                }
            }
            catch (FormatException formatException) // Cannot parse string into primitive
            {
	            // A FormatException from the first conversion is rethrown with the key added.
	            // Failures from later stages come out as QualaraException instead.
	            throw new FormatException("Error:\nINI file parsing error for key " + key + "\n  " + formatException.FullMessage());
            }
        }

        /// <summary>
        /// Returns the value of the first of the keys that has a non-null value
        /// </summary>
        /// <param name="keys"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        [CanBeNull]
        public T GetValue<T>(string[] keys)
        {
	        ValidateDuplicatedKeyEntries(keys);
	        foreach (string key in keys)
	        {
		        if (this[key] == null)
			        continue;
		        T value = GetValue<T>(key);
		        if (value != null)
			        return value;
	        }

	        return default;
        }

        /// <summary>
        /// Get the entry pair <key,value>, convert ",' (JSON format) separated value to an array of given type T and return it
        /// Return null if  there is no mapping for key or value is null
        /// The converter is as follows:
        ///  for primitive types, the type is parsed and an array is returned
        ///  for enum types, the entry is parsed and an  array of that enum type is returned
        ///  for arrays, the individual elements are parsed and the values formed into an array of the element type
        /// The key-value pair with value [string] "value1,value2" (note, for json it is ",") can be converted to string array
        /// Further, because String is a character array, you can use adjacent quotes to specify the Nx1 char array too
        /// "Value1","Value2"
        /// This raises exception if the entry has a type that fails
        /// </summary>
        /// <typeparam name="T">example string, NumId, TransNumId</typeparam>
        /// <param name="key"></param>
        /// <returns>array of valid T entries</returns>
        [CanBeNull]
        public T[] GetArray<T>(string key)
        {
            try
            {
                Object o = this[key];
                if (o == null) return null;

                // Handle the existing array
                T[] array = o as T[];
                if (array != null)
                {
                    // Handle string[] entries specified plurally
                    // If the file has both - to prevent this, can use ValidateKeyEntries
                    string[] stringArray = array as string[];  // compiler must convert this
                    if (stringArray != null)
                    {
                        // Used the plural key
                        // Convert the entries into their own elements
                        var list = new HashSet<string>();
                        foreach (string s in stringArray)
                        {
                            string[] values = s.Split(',', StringSplitOptions.RemoveEmptyEntries);
                            foreach (string v in values)
                            {
                                if (!list.Add(v.Trim()))
                                    throw new QualaraException("The key '" + key + "' has duplicate values '" + v + "'");
                            }
                        }

                        T[] ret = new T[list.Count];
                        list.Select(x => Convert.ChangeType(x.Trim(), typeof(T))).ToArray().CopyTo(ret, 0);
                        return ret;
                    }

                    return array;
                }

                // convert from a string
                string stringEntry = o as string;
                if (stringEntry != null)
                {
                    string[] names = stringEntry.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    Array ret = new T[names.Length];
                    (typeof(T).IsEnum ? names.Select(x => Enum.Parse(typeof(T), x.Trim())).ToArray() : names.Select(x => Convert.ChangeType(x.Trim(), typeof(T))).ToArray()).CopyTo(ret, 0);
                    return (T[])(object)ret;
                }
                return null;
            }
            catch (KeyNotFoundException ex)
            {
                throw new QualaraException("Cannot find key " + key + ".", ex);
            }
        }

        /// <summary>
        /// Looks up the singular key and the same key appended with 's'
        /// and returns the array of the one that has a value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="singularKey"></param>
        /// <returns></returns>
        [CanBeNull]
        public T[] GetArrayFromPluralKeys<T>(string singularKey)
        {
	        string pluralKey = singularKey + "s";
	        return GetArrayFromPluralKeys<T>(new[] { singularKey, pluralKey });
        }

        /// <summary>
        /// Returns the array of the first of the keys that has a value.
        /// The keys must not be used simultaneously in the section.
        /// Like GetArray(), this tolerates using either commas or JSON to split the arrays into entries
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="keys"></param>
        /// <returns>Null if a mapping with key does not exist</returns>
        [CanBeNull]
        public T[] GetArrayFromPluralKeys<T>(string[] keys)
        {
            ValidateDuplicatedKeyEntries(keys);
            foreach (string key in keys)
            {
                T[] value = GetArray<T>(key);
                if (value != null)
                    return value;
            }

            return null;
        }

        /// <summary>
        /// Try to get a value associated to a key and return it.  Result is out param
        /// It fails if the key can't be found, or it's associated value can't be converted
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue<T>(string key, out T value)
        {
        	// Any exception, including a missing key or a failed conversion, becomes false with
        	// value = default(T).
        	try
	        {
                value = GetValue<T>(key);
                return true;
	        }
	        catch
	        {
                value = default(T);
                return false;
	        }
        }

        public NumId GetNumId(string key)
        {
            try
            {
                // A null or missing value maps to NumId.INVALID_ID rather than throwing.
                return this[key] == null ? NumId.INVALID_ID : new NumId(this[key]);
            }
            catch (Exception ex)
            {
                throw new FormatException("INI file parsing error for key " + key + "\n  " + ex.FullMessage());
            }
        }

        public NumId? GetNullableNumId(string key)
        {
            // Assumes the stored value is a string. A missing key or a blank value gives null.
            var value = (string)this[key];
            if (string.IsNullOrWhiteSpace(value))
                return null;
            try
            {
                return new NumId(value);
            }
            catch (Exception exc)
            {
                throw new Exception("Key " + key + ": " + exc.FullMessage());
            }
        }

        public bool IsNull(string key)
        {
            return this[key] == null;
        }

        /// <summary>
        /// Returns this section in INI format
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            StringBuilder ret = new StringBuilder();
            ret.AppendFormat("[{0}]{1}", Name, Environment.NewLine);

            foreach (Object key in this.Keys)
                ret.AppendFormat("{0}={1}{2}", key, this[key], Environment.NewLine);

            return ret.ToString();
        }

        public int? GetNullableInt(string key)
        {
	        try
	        {
                var value = this[key];
                if (value == null)
                {
                    return null;
                }
                // Only string values are parsed, using the current culture. Any other stored type
                // throws InvalidCastException, and that is not wrapped.
                if (int.TryParse((string)value, out int i))
                {
                    return i;
                }

                throw new QualaraException($"Cannot convert {value} to int");
	        }
	        catch (KeyNotFoundException ex)
	        {
		        throw new QualaraException($"Parsing INI: cannot find key {key}. ", ex);
	        }
        }

        /// <summary>
        /// Throws if any two of the keys exist at the same time. A single key or an absent key is
        /// fine. Runs in O(n²) over the keys.
        /// </summary>
        public void ValidateDuplicatedKeyEntries(params string[] keys)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                for (int j = i + 1; j < keys.Length; j++)
                {
                    if (Contains(keys[i]) && Contains(keys[j]))
                    {
                        throw new QualaraException("'" + keys[i] + "' and '" + keys[j] + "' keys " +
                                               " were found in the [" + Name + "] section. They cannot be used simultaneously.");
                    }
                }
            }
        }

    }  // IniSection

    public class Ini
    {
        public IList<IniSection> Sections { get; }

        public IniSection this[int index]
        {
            get
            {
                if (index < 0 || index >= Sections.Count)
                    throw new IndexOutOfRangeException("Cannot find INI " + (index + 1).ToOrdinalString() + " section.");
                return Sections[index];
            }
            set
            {
                if (index < 0 || index >= Sections.Count)
                    throw new IndexOutOfRangeException("Cannot find INI " + (index + 1).ToOrdinalString() + " section.");
                Sections[index] = value;
            }
        }

        public IniSection this[string name]
        {
            get
            {
                int index = IndexOfSection(name);
                if (index == -1)
                    throw new KeyNotFoundException("Cannot find [" + name + "] INI section.");
                return Sections[index];
            }

            set
            {
                int index = IndexOfSection(name);
                if (index == -1)
                    throw new KeyNotFoundException("Cannot find [" + name + "] INI section.");
                Sections[index] = value;
            }
        }

        public IniSection GetSectionOrNull(string name)
        {
            int index = IndexOfSection(name);
            return index != -1 ? Sections[index] : null;
        }

        public Ini()
        {
	        Sections = new List<IniSection>();
        }

        public int IndexOfSection(string name)
        {

            for (int i = 0; i < Sections.Count; i++)
            {
                // Section names are compared ignoring case, so "Main" and "main" are the same
                // section.
                if (StringComparer.InvariantCultureIgnoreCase.Compare(Sections[i].Name, name) == 0)
                    return i;
            }
            return -1;
        }

        public void AddSection(IniSection section)
        {
            if (IndexOfSection(section.Name) != -1)
                throw new ArgumentException("A section with the same name already exists in the Ini.");
            Sections.Add(section);
        }

        /// <summary>
        /// Creates the section when it is missing. OrderedDictionary.Add throws if the property
        /// already exists in the section.
        /// </summary>
        public void AddProperty(string sectionName, string propertyName, Object propertValue)
        {
            int sectionIndex = this.IndexOfSection(sectionName);
            IniSection section;
            if (sectionIndex == -1)
            {
                section = new IniSection(sectionName);
                Sections.Add(section);
            }
            else
            {
                section = Sections[sectionIndex];
            }
            section.Add(propertyName, propertValue);
        }

        public void RemoveSection(string name)
        {
            // An unknown name gives -1, so RemoveAt throws ArgumentOutOfRangeException.
            Sections.RemoveAt(IndexOfSection(name));
        }

        public void RemoveProperty(string sectionName, string propertyName)
        {
            int sectionIndex = IndexOfSection(sectionName);
            if (sectionIndex == -1)
                return;

            Sections[sectionIndex].Remove(propertyName);
        }

        /// <summary>
        /// The string is written with StreamWriter's default UTF-8 encoding and then rewound before
        /// parsing. The reader's using block disposes the stream.
        /// </summary>
        public static Ini FromString(string value)
        {
	        MemoryStream ms = new MemoryStream();
	        StreamWriter writer = new StreamWriter(ms);
            writer.Write(value);
            writer.Flush();
            ms.Position = 0;
            using (var reader = new IniReader(ms))
            {
	            return reader.Read();
            }
        }

        /// <summary>
        /// Reconstruct this Ini object into Text per Wiki documentation on INI
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Sections are joined through their own ToString, which gives INI text with a [name]
            // header for each section.
            return String.Join(Environment.NewLine, Sections);
        }
    } //INI
}
