using System;
using System.Collections.Generic;
using Qualara.Db;

namespace Garvanor.Controls.SearchHitSummary
{
	/// <summary>
	/// The map sets whose maps have just been loaded for the hit summary.
	/// </summary>
	public class SearchHitDetailsLoadedEventArgs : EventArgs
	{
		public ICollection<NumId> LoadedMapSetIds { get; }

		public SearchHitDetailsLoadedEventArgs(ICollection<NumId> loadedMapSetIds)
		{
			LoadedMapSetIds = loadedMapSetIds;
		}
	}
}
