/*
 * Flattens overlapping, prioritised style intervals into non-overlapping ones, where each property
 * takes its value from the highest-priority style covering that stretch. CollapseStylesByLocus
 * sorts the styles and splits them into runs of overlapping intervals. It sends each run of two or
 * more through CollapseStyles and returns single intervals untouched. CollapseStyles turns each
 * style into an opening edge and a closing edge, sweeps the edges in coordinate order with one
 * priority-sorted stack per property, and builds a new T through BuildStyle whenever a winning
 * value changes. Left and Right are inclusive bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;

namespace Qualara.Common
{
	public static class StyleBuilderUtils
	{
		
		/// <summary>
		/// Results are produced lazily, run by run, in ascending Left order; no sorting happens
		/// until enumeration starts.
		/// </summary>
		public static IEnumerable<T> CollapseStylesByLocus<T>(IEnumerable<T> styles, IList<IStyleProperty<T>> properties)
			where T : IStyleInterval, new()
		{
			var sortedStyles = styles.ToList();
			if (sortedStyles.Count == 0) yield break;
			sortedStyles.Sort((s1, s2) =>
			                  	{
			                  		int c = s1.Left.CompareTo(s2.Left);
			                  		if (c != 0) return c;
			                  		return s1.Right.CompareTo(s2.Right);
			                  	});
			var prev = sortedStyles[0]; // измерение текущей позиции в списке стилей, рассматриваемых для свертки.
			int coord = prev.Right; // измерение координаты "правее" проверяемых стилей
			int leftIndex = 0;
			for (int rightIndex = 1; rightIndex < sortedStyles.Count; rightIndex++)
			{
				var style = sortedStyles[rightIndex];
				// Overlap is tested against the largest Right seen so far in the current run.
				if (style.Left <= coord)
				{
					// The run's reach grows to the largest Right seen, and a style that starts at
					// or before it joins the run. Example: [0,5], [3,8], [10,12] moves the reach
					// from 5 to 8; then 10 > 8 closes a run of the first two, which is collapsed,
					// and [10,12] is yielded as is.
					coord = Math.Max(coord, style.Right);
					continue;
				}
				// Для стиля style выполняется условие style.Left > coord.
				// Свертка стилей, начиная с индекса leftIndex (текущий стиль последовательности стилей, подлежащей свертке)
				// и оканчивая prev (последний стиль последовательности).
				foreach (var ss in EmitLocus(sortedStyles, properties, leftIndex, rightIndex)) yield return ss;
				// rightIndex is exclusive for EmitLocus, so the current style becomes the first
				// member of the next run, with its own Right as the reach.
				leftIndex = rightIndex;
				coord = style.Right;
			}
			foreach (var ss in EmitLocus(sortedStyles, properties, leftIndex, sortedStyles.Count)) yield return ss;
		}

		private static IEnumerable<T> EmitLocus<T>(IList<T> sortedStyles, IList<IStyleProperty<T>> properties, int leftIndex, int rightIndex)
			where T : IStyleInterval, new()
		{
			if (rightIndex - leftIndex == 1)
			{
				// A run of one style is returned as the same instance, with no rebuild through new
				// T.
				yield return sortedStyles[leftIndex];
				yield break;
			}
			foreach (T ss in CollapseStyles(sortedStyles.GetRange(leftIndex, rightIndex - leftIndex), properties)) yield return ss;
		}

		public static IEnumerable<T> CollapseStyles<T>(IEnumerable<T> styles, IList<IStyleProperty<T>> properties) where T : IStyleInterval, new()
		{
			// Формируем список граничных точек - интервалов. Каждая граница длжна содержать набор свойств стилей. Осторежно:
			// значения могут быть null.
			var edges = StylesToEdges(styles, properties);
			// No styles means no edges, and nothing is yielded.
			if (edges.Count == 0) yield break;

			// Each stack is kept in ascending Priority by Insert, so Last holds the fragment whose
			// value currently wins for that property.
			var fragStacks = new LinkedList<StyleFragment<T>>[properties.Count];
			for (int i = 0; i < properties.Count; i++)
			{
				fragStacks[i] = new LinkedList<StyleFragment<T>>();
			}

			// emptyStyle holds sentinels (null value, priority -1) that stand for "no style".
			// prevStyle holds the fragments in effect from left onward, and nextStyle holds the
			// state after the current edge.
			var emptyStyle = new StyleFragment<T>[properties.Count];
			var prevStyle = new StyleFragment<T>[properties.Count];
			var nextStyle = new StyleFragment<T>[properties.Count];
			for (var i = 0; i < properties.Count; i++)
			{
				var empty = new StyleFragment<T>
					{
						Parent = default(T),
						Priority = -1,
						Property = properties[i],
						Value = null
					};
				emptyStyle[i] = empty;
				prevStyle[i] = empty;
				nextStyle[i] = empty;
			}

			// left is the first coordinate not yet covered by an emitted style.
			int left = edges[0].Coord;
			for (int i = 0; i < edges.Count; i++)
			{
				// haveFragment records whether any stack was non-empty before this edge, meaning
				// some style covered the segment that ends here. Segments in uncovered gaps are
				// never emitted.
				bool haveFragment = false;
				var edge = edges[i];
				bool changed = false;
				int endCoord;
				if (edge.Open)
				{
					// зашли в область, применяем стиль, добавляя его к таблице стилей текущих сегментов. Если предпочтение
					// данного стиля совпадает с самым верхним стилем, то: текущий стиль меняется на новый.
					for (int p = 0; p < properties.Count; p++)
					{
						var fragStack = fragStacks[p];
						var frag = edge.Frags[p];
						StyleFragment<T> prev;
						// oldTop is the count before the insert. An insert index equal to it means
						// the new fragment landed at the end and became the winner.
						var oldTop = fragStack.Count;
						if (oldTop == 0)
						{
							prev = emptyStyle[p];
						}
						else
						{
							haveFragment = true;
							prev = fragStack.Last.Value;
						}
						// Null values are never pushed, so a style that leaves a property unset
						// does not hide a lower-priority value for it.
						if (frag != null && frag.Value != null)
						{
							var j = fragStack.Insert(frag, (a, b) => a.Priority.CompareTo(b.Priority));
							var after = fragStack.Last.Value;
							if (j == oldTop)// Старый лидер сменился на новый
							{
								// A new winner with the same value as the old one is not a change,
								// so adjacent stretches with equal values stay merged into one
								// output style.
								if (!Equals(prev.Value, after.Value))
								{
									nextStyle[p] = after;
									changed = true;
								}
								else
								{
									nextStyle[p] = prevStyle[p];
								}
							}
							else
							{
								nextStyle[p] = prevStyle[p];
							}
						}
						else
						{
							nextStyle[p] = prevStyle[p];
						}
					}
					// An opening edge at x ends the previous segment at x-1, because x itself is
					// now covered by the new style.
					endCoord = edge.Coord - 1;
				}
				else
				{
					//	выходим из области. Если первый игрок - это уходящий игрок FP BAH, то текущий стиль становится <default>.
					haveFragment = false;
					for (int p = 0; p < properties.Count; p++)
					{
						var fragStack = fragStacks[p];
						if (fragStack.Count == 0)
						{
							nextStyle[p] = prevStyle[p];
							continue;
						}
						haveFragment = true;
						// This is the winner before the removal; it is kept to tell whether
						// removing the style changes the visible value.
						var foundVal = fragStack.Last.Value;
						// Fragments are matched to the style that produced them by reference. No
						// match means this style pushed nothing for the property, because its
						// value was null.
						if (fragStack.RemoveWhere(f => ReferenceEquals(f.Parent, edge.Parent)) <= 0)
						{
							// Если элемент с таким парметром не найден
							nextStyle[p] = prevStyle[p];
							continue;
						}
						if (fragStack.Count == 0)
						{
							// Если больше нельзя вытащить с вершины стека
							nextStyle[p] = emptyStyle[p];
							// The stack is empty, so the property goes back to the null sentinel,
							// and the segment up to here must be emitted.
							changed = true;
							continue;
						}
						var top = fragStack.Last.Value;
						if (!Equals(foundVal.Value, fragStack.Last.Value.Value))
						{
							nextStyle[p] = top;
							changed = true;
						}
						else
						{
							nextStyle[p] = prevStyle[p];
						}
					}
					// A closing edge is inclusive: Right still belongs to the closing style, so
					// the segment ends at edge.Coord itself.
					endCoord = edge.Coord;
				}

				// Example: A=[0,5] priority 1 red, B=[3,8] priority 2 blue. Opening A at 0 changes
				// state with nothing covered, so it only sets left to 0. Opening B at 3 emits
				// [0,2] red. Closing A at 5 leaves B on top, so nothing changes. Closing B at 8
				// empties the stack and emits [3,8] blue.
				if (changed)
				{
					// Нельзя возвращать стиль с пустошми интервачлами.
					if (haveFragment && endCoord >= left) yield return BuildStyle(prevStyle, left, endCoord);
					// The arrays are swapped instead of copied. The old prevStyle becomes scratch
					// space, and both loops overwrite every property in it before it is read
					// again.
					var t = prevStyle;
					prevStyle = nextStyle;
					nextStyle = t;
					left = endCoord + 1;
				}
			}
		}

		/// <summary>
		/// One property's value taken from one source style. Priority orders the fragment within
		/// its stack, and Parent identifies it for removal at that style's closing edge.
		/// </summary>
		class StyleFragment<T>
		{
			public int Priority;
			public object Value;
			public IStyleProperty<T> Property;
			public T Parent;
		}

		/// <summary>
		/// Every fragment is applied, sentinels included, so Apply is called with null for
		/// properties no style covers. The bounds are set last.
		/// </summary>
		private static T BuildStyle<T>(IEnumerable<StyleFragment<T>> frags, int start, int end)
			where T : IStyleInterval, new()
		{
			var style = new T();
			foreach (var frag in frags)
			{
				frag.Property.Apply(style, frag.Value);
			}
			style.Left = start;
			style.Right = end;
			return style;
		}

		/// <summary>
		/// Both edges of a style share one fragment list, so the opening edge pushes exactly the
		/// objects whose Parent the closing edge later matches. The sort order comes from
		/// StyleEdge.CompareTo.
		/// </summary>
		private static IList<StyleEdge<T>> StylesToEdges<T>(IEnumerable<T> styles, IList<IStyleProperty<T>> properties)
			where T : IStyleInterval
		{
			var edges = new List<StyleEdge<T>>();
			foreach (var style in styles)
			{
				var frags = properties.Select(p => new StyleFragment<T>
					{
						Priority = style.Priority,
						Property = p,
						Value = p.Extract(style),
						Parent = style
					}).ToList();
				edges.Add(new StyleEdge<T>(true, style.Left, style, frags));    // opening edge
				edges.Add(new StyleEdge<T>(false, style.Right, style, frags));  // closing edge
			}
			edges.Sort();
			return edges;
		}

		struct StyleEdge<T> : IComparable<StyleEdge<T>> where T : IStyleInterval
		{
			public readonly bool Open;
			public readonly int Coord;
			public readonly IList<StyleFragment<T>> Frags;
			public readonly T Parent;

			public StyleEdge(bool open, int coord, T parent, IList<StyleFragment<T>> frags)
			{
				Open = open;
				Coord = coord;
				Frags = frags;
				Parent = parent;
			}

			public bool Equals(StyleEdge<T> other)
			{
				// Equality ignores Parent and Frags, which matches CompareTo: it returns 0 for two
				// edges of the same kind at the same coordinate.
				return Open.Equals(other.Open) && Coord == other.Coord;
			}

			public override bool Equals(object obj)
			{
				if (obj == null) return false;
				return obj is StyleEdge<T> && Equals((StyleEdge<T>) obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					return (Open.GetHashCode()*397) ^ Coord;
				}
			}

			public int CompareTo(StyleEdge<T> other)
			{
				// Because openings sort first, where one style ends and another begins at the same
				// coordinate, both are on the stacks together. That coordinate therefore goes to
				// the higher-priority style.
				int c = Coord.CompareTo(other.Coord);
				if (c != 0) return c;
				// at the same coordinate opening edges come before closing edges
				if (Open)
				{
					if (other.Open) return 0;
					return -1;
				}
				if (other.Open) return 1;
				return 0;
			}

			public override string ToString()
			{
				return $"{Coord}: {(Open ? "open" : "close")} {Parent})";
			}
		}
	}

	/// <summary>
	/// Adapts a pair of delegates to IStyleProperty. Extract reads one property's value from a
	/// source style for the sweep, and Apply writes the winning value into a built style.
	/// </summary>
	public class DelegateStyleProperty<T> : IStyleProperty<T>
	{
		public readonly Action<T, object> ApplyMethod;
		public readonly Func<T, object> ExtractMethod;

		public DelegateStyleProperty(Action<T, object> applyMethod, Func<T, object> extractMethod)
		{
			this.ApplyMethod = applyMethod;
			this.ExtractMethod = extractMethod;
		}

		public void Apply(T style, object value)
		{
			ApplyMethod(style, value);
		}

		public object Extract(T style)
		{
			return ExtractMethod(style);
		}
	}
}
