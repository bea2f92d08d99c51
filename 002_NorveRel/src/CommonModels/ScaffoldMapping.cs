/*
 * Scaffold mapping placed around a floating anchor. It stores two integer distances and derives
 * Start, End and Length by dividing them by FACTOR. Example: GenAnchor 10, DistToStart 1000000 and
 * DistToEnd 500000 give Start 8, End 11 and Length 3. The static helpers do the same arithmetic
 * without a struct instance.
 */
using Qualara;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public struct ScaffoldMapping : IScaffoldMapping
    {
        private const float FACTOR = 500000f;

        public NumId MappingId { get; set; }

        /// <summary>
        /// True when End is above Start, as for ordinary non-negative offsets around the anchor.
        /// </summary>
        public bool IsDir => End > Start;

        public double GenAnchor { get; set; }
        public int DistToStart { get; set; }
        public int DistToEnd { get; set; }

        /// <summary>
        /// Start, End and Length are computed on every read, so changing GenAnchor or a distance
        /// updates them at once.
        /// </summary>
        public float Start => GetStart(GenAnchor, DistToStart);
        public float End => GetEnd(GenAnchor, DistToEnd);
        public float Length => GetLength(DistToStart, DistToEnd);
        public string Name { get; set; }

        public static float GetStart(double genAnchor, int distanceToStart)
        {
            return (float) (genAnchor - (distanceToStart / FACTOR));
        }

        public static float GetEnd(double genAnchor, int distanceToEnd)
        {
            return (float) (genAnchor + (distanceToEnd / FACTOR));
        }

        /// <summary>
        /// Both distances are added as ints before the division, and only then converted to float.
        /// </summary>
        public static float GetLength(int distanceToStart, int distanceToEnd)
        {
            return (distanceToStart + distanceToEnd) / FACTOR;
        }

        /// <summary>
        /// The cast truncates toward zero, so 8.9 becomes 8 and -0.5 becomes 0.
        /// </summary>
        public int GetIntStart()
        {
            return (int)Start;
        }

        public int GetIntEnd()
        {
            return (int) End;
        }

        public float GetFloatStart()
        {
            return Start;
        }

        public float GetLength()
        {
            return Length;
        }
    }
}
