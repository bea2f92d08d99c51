/*
 * Event data that carries only the id of one map set.
 */
using Qualara.Db;
using System;

namespace NorveRel.Ngs
{
	public class MapSetInvalidatedEventArgs : EventArgs
	{
		public readonly NumId MapSetId;

		public MapSetInvalidatedEventArgs(NumId mapSetId)
		{
			this.MapSetId = mapSetId;
		}
	}
}
