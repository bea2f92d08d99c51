using Qualara.Db;

namespace NorveRel.Ngs
{
    /// <summary>
    /// The arguments of a queued load of a map set's contigs with the genotypes chosen in its
    /// chromosome config.
    /// </summary>
    internal class LoadGenotypesArgs
    {
        public readonly NumId MapSetId;
        public readonly ChromosomeConfig Config;

        public LoadGenotypesArgs(NumId mapSetId, ChromosomeConfig config)
        {
            MapSetId = mapSetId;
            Config = config;
        }
    }
}
