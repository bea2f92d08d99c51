/*
 * Maps float chart values onto a normalized scale and keeps the extremes in both scales.
 * NormalizeAndSetItems first lets the subclass derive its mapping through CalculateNormalization,
 * then converts every item with OriginalValueToNormalized, records min and max, and validates ids
 * via SetItems. The linear subclass divides by the largest absolute value, giving values in [-1,
 * 1]. RulerSuggestedValuesList maps evenly spaced normalized ticks back to rounded original values
 * for the axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using Qualara.GUI;

namespace TorleNex.Chart
{
	public class ChartModelValueNormalized : ChartModelValue<float>
	{
		/// <summary>
		/// A value in range [-1, 1]
		/// </summary>
		public readonly float NormalizedValue;

		public ChartModelValueNormalized(NumId id, float value, float normalizedValue, string label = null)
			: base(id, value, label)
		{
			NormalizedValue = normalizedValue;
		}
	}

	public abstract class ChartModelNormalized : ChartModel<ChartModelValueNormalized, float>
	{
		public abstract float OriginalValueToNormalized(float value);
		public abstract float NormalizedValueToOriginal(float normalizedValue);

		public float ValueMin
		{
			get;
			protected set;
		}

		public float ValueMax
		{
			get;
			protected set;
		}

		public float NormalizedValueMin
		{
			get;
			protected set;
		}

		public float NormalizedValueMax
		{
			get;
			protected set;
		}

		public virtual IList<float> RulerSuggestedValuesList(int valuesNum, bool getIntValues = false)
		{
			// The set drops duplicate rounded values and always holds 0; its order is undefined,
			// so callers sort the result.
			HashSet<float> list = new HashSet<float>();

			list.Add(0);

			// Example: normalized min -0.5, max 1 and valuesNum 6 give spacing 0.25; the first
			// loop yields -0.5 and -0.25, stopping within half a step of zero, and the second
			// yields 0.25, 0.5 and 0.75.
			float spacing = (NormalizedValueMax - Math.Min(0, NormalizedValueMin)) / valuesNum;

			float valueTick;

			for (valueTick = NormalizedValueMin; valueTick < -spacing / 2; valueTick += spacing)
			{
				float suggestion = NormalizedValueToOriginal(valueTick);
				// In integer mode negative ticks are floored and positive ones ceiled, rounding
				// both away from zero.
				if (getIntValues)
				{
					suggestion = (float) Math.Floor(suggestion);
				}
				list.Add((float) GraphUtil.ClosestHumanNumber(suggestion));
			}

			float tick = spacing;
			while (tick < NormalizedValueMax)
			{
				float suggestion = NormalizedValueToOriginal(tick);
				if (getIntValues)
				{
					suggestion = (float) Math.Ceiling(suggestion);
				}
				list.Add((float) GraphUtil.ClosestHumanNumber(suggestion));
				tick += spacing;
			}
			list.Add((float) GraphUtil.ClosestHumanNumber((int) ValueMax)); // for cases when value is out of spectre in the config

			return list.ToList();
		}

		#region protected

		/// <summary>
		/// Starts with an empty, validated item list so Items is not null before a subclass
		/// normalizes.
		/// </summary>
		protected ChartModelNormalized()
		{
			SetItems(new List<ChartModelValueNormalized>());
		}

		protected void NormalizeAndSetItems(ICollection<ChartModelValue<float>> collection)
		{
			// Must run first, since OriginalValueToNormalized below depends on what it computes.
			// Null or empty input leaves all four extremes at 0.
			CalculateNormalization(collection);

			var normalizedItems = new List<ChartModelValueNormalized>();

			if (collection != null && collection.Count > 0)
			{
				normalizedItems.AddRange(collection.Select(value => new ChartModelValueNormalized(
					id: value.Id,
					value: value.Value,
					normalizedValue: OriginalValueToNormalized(value.Value),
					label: value.Label)));

				ValueMin = normalizedItems.Min(x => x.Value);
				ValueMax = normalizedItems.Max(x => x.Value);
				NormalizedValueMin = normalizedItems.Min(x => x.NormalizedValue);
				NormalizedValueMax = normalizedItems.Max(x => x.NormalizedValue);
			}
			else
			{
				ValueMin = 0;
				ValueMax = 0;
				NormalizedValueMin = 0;
				NormalizedValueMax = 0;
			}

			SetItems(normalizedItems);
		}

		protected abstract void CalculateNormalization(ICollection<ChartModelValue<float>> collection);

		#endregion
	}

	public class ChartModelLinearNormalized : ChartModelNormalized
	{
		public ChartModelLinearNormalized(ICollection<ChartModelValue<float>> collection)
			: base()
		{
			NormalizeAndSetItems(collection);
		}

		public override float OriginalValueToNormalized(float value)
		{
			return value * normalizeCoefficient;
		}

		public override float NormalizedValueToOriginal(float normalizedValue)
		{
			return normalizedValue / normalizeCoefficient;
		}

		protected override void CalculateNormalization(ICollection<ChartModelValue<float>> collection)
		{
			if (collection == null || collection.Count == 0)
			{
				normalizeCoefficient = 1;
				return;
			}

			float max = collection.Max(x => Math.Abs(x.Value));
			// With no items or only zeros the coefficient is 1; otherwise, for example, values -50
			// and 200 give 0.005, mapping them to -0.25 and 1.
			normalizeCoefficient = max == 0 ? 1 : 1 / max;
		}

		private float normalizeCoefficient;
	}
}
