/*
 * Presents several IBlastDetailsDao instances as one, passing LoadBlastDetails through the base
 * class's Execute.
 */
using Qualara.Db;

namespace NorveRel.Blast
{
	public class ChainedBlastDetailsDao : ChainedDao<IBlastDetailsDao>, IBlastDetailsDao
	{
		public ChainedBlastDetailsDao()
			: base()
		{}

		public ChainedBlastDetailsDao(params IBlastDetailsDao[] daos)
			: base(daos)
		{}

		public BlastDetailsUpdate LoadBlastDetails(BlastDetailsRequest request)
		{
			return this.Execute<BlastDetailsUpdate>(d => d.LoadBlastDetails(request));
		}
	}
}
