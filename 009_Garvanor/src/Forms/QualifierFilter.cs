using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ServiceStack.Text;

namespace Garvanor.Forms
{
	/// <summary>
	/// A filter on one qualifier: the values it must take. "-- Any --" stands for any value, and a
	/// filter given no values takes it. Filters with the same qualifier are equal. The grid shows
	/// the qualifier and its values.
	/// </summary>
	public class QualifierFilter : ICloneable, IEquatable<QualifierFilter>
	{
		public const string ANY_VALUE = "-- Any --";

		public QualifierFilter()
		{
			Values = new List<string>();
		}

		public QualifierFilter(string qualifier, IEnumerable<string> values) : this()
		{
			Qualifier = qualifier;
			if (values != null) Values.AddRange(values);
			if (Values.Count == 0) Values.Add(ANY_VALUE);
		}

		public string Qualifier { get; set; }

		[DisplayName("Values")]
		public string ValuesText => Values == null ? string.Empty : string.Join(", ", Values);

		/// <summary>The qualifier's definition, shown as its tooltip.</summary>
		[Browsable(false)]
		public string QualifierText { get; set; }

		[Browsable(false)]
		public List<string> Values { get; set; }

		public object Clone()
		{
			return new QualifierFilter(Qualifier, Values) { QualifierText = QualifierText };
		}

		public bool Equals(QualifierFilter other) => other != null && string.Equals(Qualifier, other.Qualifier);

		public override bool Equals(object obj) => Equals(obj as QualifierFilter);

		public override int GetHashCode() => Qualifier?.GetHashCode() ?? 0;

		public override string ToString() => Qualifier + ": " + ValuesText;

		/// <summary>The filters as text (JSON), for saving a control's state.</summary>
		public static string QualifierFiltersToString(IEnumerable<QualifierFilter> filters)
		{
			var saved = (filters ?? Enumerable.Empty<QualifierFilter>()).Where(f => f != null)
				.Select(f => new KeyValuePair<string, List<string>>(f.Qualifier, f.Values?.ToList() ?? new List<string>())).ToList();
			return JsonSerializer.SerializeToString(saved);
		}

		/// <summary>The filters saved by QualifierFiltersToString; none for empty text.</summary>
		public static IEnumerable<QualifierFilter> QualifierFiltersFromString(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) return Enumerable.Empty<QualifierFilter>();
			var saved = JsonSerializer.DeserializeFromString<List<KeyValuePair<string, List<string>>>>(text);
			return saved?.Where(s => s.Key != null).Select(s => new QualifierFilter(s.Key, s.Value)).ToList()
			       ?? Enumerable.Empty<QualifierFilter>();
		}
	}
}
