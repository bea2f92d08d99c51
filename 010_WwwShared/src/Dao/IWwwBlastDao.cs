using System.Collections.Generic;
using NorveRel;
using WwwShared.Blast;

namespace WwwShared.Dao
{
    /// <summary>
    /// The BLAST databases that can be searched and the search itself, run here or by a web
    /// service.
    /// </summary>
    public interface IWwwBlastDao : IDao
    {
        IList<BlastDbItem> GetBlastDbListWithChromosomes(int maxMapsItems = 100);

        BlastRunResult RunBlast(string sequence, IList<BlastRequestItem> blastRequestItems, bool sequenceIsProtein,
            bool subjectIsProtein, string additionalParams, bool streamOutput = false);
    }
}
