/*
 * Represents an inclusive integer range on a named map, with equality and hashing that combine the
 * inherited interval with the map name, and a "name:start-end" text form.
 */
using System;
using Qualara.Common;

namespace Qualara.BrowserExtensibleData
{
    public class MapRegion : Interval<int>, IRegion
    {
        public string MapName { get; set; }

        /// <summary>
        /// Both ends count, so Start 5 and End 9 give a length of 5.
        /// </summary>
        public int Length => End - Start + 1;

        public MapRegion(string mapName, int start, int end)
            : base(start, end)
        {
            // A null name is rejected because Equals and GetHashCode call methods on it.
            if (mapName == null)
            {
                throw new ArgumentNullException("mapName");
            }
            MapName = mapName;
            Start = start;
            End = end;
        }

        public bool Equals(MapRegion other)
        {
            if (ReferenceEquals(other, null)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }

            return base.Equals(other) && MapName.Equals(other.MapName);
        }
        public override bool Equals(object other)
        {
            return Equals(other as MapRegion);
        }

        public override int GetHashCode() => base.GetHashCode() ^ MapName.GetHashCode();

        public override string ToString() => $@"{MapName}:{Start}-{End}";
    }
}
