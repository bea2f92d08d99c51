/*
 * Value type pairing an alignment's text line with its start and end.
 */
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Tiles;

namespace NorveRel.Bam {
    public struct AlignmentLine
    {
        public int Start;
        public int End;
        public string Line;
    }
}
