/*
 * Plain container for a named map's MinCoord, an optional CentroPos and its marker intervals; List
 * starts empty.
 */
using System.Collections.Generic;

namespace NorveRel.CommonModels
{
    public class MarkerPositions
    {
        public string Name;

        public float MinCoord;

        public float? CentroPos;

        public List<MarkerIntervalModel> List = new List<MarkerIntervalModel>();
    }
}
