/*
 * Exposes qualifiers as a dictionary from name to T.
 */
using System.Collections.Generic;

namespace Qualara.Db.Query
{
	public interface IQualifierEnabled<T>
	{
		IDictionary<string, T> Qualifiers { get; }
	}
}
