/*
 * Collects warm-up actions and runs them once in the background. Each action runs on its own task
 * with this prefetcher passed in, so it can reach the stores set on its properties.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorveRel.DataStore;
using NorveRel.Sequence;
using NorveRel.Tracks;
using EvtaTo.Blast;
using Garvanor.Common;
using Garvanor.Controls.Bookmarks;
using NorveRel.Blast;

namespace Garvanor.Launch
{
	public class GarvanorPrefetcher
	{
		public PropertyStore PropertyStore { get; set; }

		public BlastStore BlastStore { get; set; }

		public TrackStore TrackStore { get; set; }

		public SequenceStore SequenceStore { get; set; }

		public BookmarkMgmtController BookmarkManagementController { get; set; }

		public LocalizationResourceManager LocalizationResourceManager { get; set; }

		public BlastConfigLoader BlastConfigLoader { get; set; }

		readonly IList<Action<GarvanorPrefetcher>> actions;
		bool prefetchStarted;

		readonly object lockObj;

		public GarvanorPrefetcher()
		{
			actions = new List<Action<GarvanorPrefetcher>>();
			prefetchStarted = false;
			lockObj = new object();
		}

		public void AddPrefetchTask(Action<GarvanorPrefetcher> action)
		{
			actions.Add( action );
		}

		public void Prefetch()
		{
			lock (lockObj)
			{
				// Only the first call starts the actions, and later calls return at once.
				if (!prefetchStarted)
					prefetchStarted = true;
				else
					return;
			}

			foreach (var action in actions)
			{
				// The tasks are started but not awaited, so Prefetch returns before any action
				// finishes.
				Task.Factory.StartNew( obj =>
				{
					action(( GarvanorPrefetcher )obj);
				}, this);
			}
		}
	}
}
