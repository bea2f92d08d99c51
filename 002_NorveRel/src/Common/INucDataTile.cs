/*
 * Describes a tile holding a settable list of nucleotide data items.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.Tiles;

namespace NorveRel.Common {
    public interface INucDataTile<T>  where T : INucData {
        IList<T> DataList { get; set; } 
    }
}
