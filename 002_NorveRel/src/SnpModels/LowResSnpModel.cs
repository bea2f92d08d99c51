/*
 * Wraps a list of SNP tiles with a flag for whether they are high-resolution.
 */
using System.Collections.Generic;

namespace NorveRel.SnpModels
{
    public class LowResSnpModel
    {
        public IList<SnpTile> Tiles { get; set; }                          
        public bool IsHighRes { get; set; }

        public LowResSnpModel(IList<SnpTile> tiles, bool isHighRes)
        {
            Tiles = tiles;
            IsHighRes = isHighRes;
        }

        /// <summary>
        /// Defaults to an empty tile list marked high-resolution.
        /// </summary>
        public LowResSnpModel() : this(new List<SnpTile>(), true)
        {
        }
    }
}
