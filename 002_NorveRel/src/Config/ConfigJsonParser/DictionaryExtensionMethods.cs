/*
 * Copies every entry of one dictionary into another, overwriting values whose keys already exist.
 */
using System.Collections.Generic;

namespace NorveRel.Config.ConfigJsonParser
{
	public static class DictionaryExtensionMethods
	{
		public static void Merge<TKey, TValue>(this Dictionary<TKey, TValue> me, Dictionary<TKey, TValue> merge)
		{
			foreach (var item in merge)
			{
				me[item.Key] = item.Value;
			}
		}
	}
}
