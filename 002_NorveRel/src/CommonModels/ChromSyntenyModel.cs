/*
 * Pairs two chromosomes, one per axis, with the points joining them; each side records name,
 * length, map type, map id and map-set id.
 */
using System.Collections.Generic;
using System.Drawing;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.CommonModels
{
    public class ChromSyntenyModel
    {
        public OneChromSyntenyModel ChromX;
        public OneChromSyntenyModel ChromY;

        public List<Point> ConnectPoints;
    }

    public class OneChromSyntenyModel
    {
        public string Name;
        public int Length;
        public MapType MapType;
        public int MapId;
        public int MapSetId;
    }
}
