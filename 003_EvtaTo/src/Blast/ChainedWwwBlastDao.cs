/*
 * Implements IWwwBlastDao by passing each call through ChainedDao.Execute over the DAOs given to
 * the constructor. The database-list call passes 5 as Execute's second argument, and a BLAST run
 * passes 0.
 */
using NorveRel;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Blast;
using WwwShared.Blast;
using WwwShared.Dao;

namespace EvtaTo.Blast {
	public class ChainedWwwBlastDao : ChainedDao<IWwwBlastDao>, IWwwBlastDao {
		public ChainedWwwBlastDao(params IWwwBlastDao[] daos)
			: base(daos) { }

		public IList<BlastDbItem> GetBlastDbListWithChromosomes(int maxMapsItems = 100) {
			return Execute(d => d.GetBlastDbListWithChromosomes(maxMapsItems), 5);
		}

		public BlastRunResult RunBlast(string sequence, IList<BlastRequestItem> blastRequestItems,
			bool sequenceIsProtein, bool subjectIsProtein, string additionalParams, bool streamOutput = false) {
			return Execute(d => d.RunBlast(sequence, blastRequestItems, sequenceIsProtein, subjectIsProtein,
				additionalParams, streamOutput), 0);
		}
	}
}
