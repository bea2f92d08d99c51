/*
 * Holds a position and gives the absolute distance to another position or guide, e.g. 3 to 7 is 4.
 */
using System;

namespace Qualara.Common {
    public class Guide {
        public int Position { get; set; }

        public int GetDistance(Guide other) {
            return GetDistance(other.Position);
        }

        public int GetDistance(int position) {
            return Math.Abs(Position - position);
        }
    }
}
