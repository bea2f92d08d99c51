/*
 * Event data pairing a caller-chosen key with lane ids in order; the constructor sets both fields
 * once.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;

namespace Garvanor.Tiles.Snp {
    public class LanesOrderedEventArgs : EventArgs {
        public readonly object Key;
        public readonly IList<NumId> OrderedLaneIds;

        public LanesOrderedEventArgs(object key, IList<NumId> orderedLaneIds) {
            Key = key;
            OrderedLaneIds = orderedLaneIds;
        }
    }
}
