/*
 * One chart data point: an id that ChartModel requires to be valid and unique, a value and an
 * optional label.
 */
using Qualara.Db;

namespace TorleNex.Chart
{
	public class ChartModelValue<TData>
	{
		/// <summary>
		/// Unique key
		/// </summary>
		public readonly NumId Id;
		public readonly TData Value;
		public readonly string Label;

		public ChartModelValue(NumId id, TData value, string label = null)
		{
			Id = id;
			Value = value;
			Label = label;
		}
	}
}
