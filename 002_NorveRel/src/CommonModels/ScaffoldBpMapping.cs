/*
 * Scaffold mapping in integer base positions. Start and End may come in either order, and Left,
 * Right, Length and IsDir normalise that. Example: Start 500 and End 200 give IsDir false, Left
 * 200, Right 500 and Length 300.
 */
using System;
using System.Linq;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public struct ScaffoldBpMapping : IScaffoldMapping
    {
        public NumId TrackId { get; set; }
        public NumId MappingId { get; set; }
        public int Start { get; set; }
        public int End { get; set; }

        public int Length => Math.Abs(End - Start);

        public string Name { get; set; }

        public bool IsDir => End > Start;

        public int Left => Math.Min(Start, End);

        public int Right => Math.Max(Start, End);

        public int GetIntStart()
        {
            return Start;
        }

        public int GetIntEnd()
        {
            return End;
        }

        public float GetFloatStart()
        {
            return Start;
        }

        public float GetLength()
        {
            return Length;
        }

        /// <summary>
        /// Orders mappings by their lower coordinate regardless of direction. It fits
        /// Comparison&lt;ScaffoldBpMapping&gt;, so it can be passed to List.Sort.
        /// </summary>
        public static int CompareByLeft(ScaffoldBpMapping s1, ScaffoldBpMapping s2)
        {
            return s1.Left.CompareTo(s2.Left);
        }
    }
}
