/*
 * Answers version queries by handing each call to ChainedDao's Execute over the IVersionDao
 * instances given, passing the value 5 with it.
 */
namespace NorveRel.Version
{
	public class ChainedVersionDao : ChainedDao<IVersionDao>, IVersionDao
	{
		public ChainedVersionDao(params IVersionDao[] daos) : base(daos)
		{
		}

		public ChainedVersionDao()
		{
		}

		public VersionInfo GetLatestVersion()
		{
			return Execute(d => d.GetLatestVersion(), 5);
		}

		public DataVersionInfo GetLatestDataVersion()
		{
			return Execute(d => d.GetLatestDataVersion(), 5);
		}
	}
}
