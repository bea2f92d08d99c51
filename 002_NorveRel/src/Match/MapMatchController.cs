/*
 * Runs map matches synchronously or through a SingleTaskExecutor and raises MatchesFound with each
 * outcome. SyncRoot guards the last request, last result and busy flag. Each run gets the previous
 * result, so DoFindMatches can carry earlier matches forward when the same map set is matched
 * again. The async path hands a MatchArgs snapshot to the executor, which calls back UpdateMatches
 * with the result and SetBusy with the busy state.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara.Collections.Generic;
using Qualara.Threading;
using NorveRel.Tree;
using JetBrains.Annotations;

namespace NorveRel.Match
{
	public class MapMatchController : IDisposable
	{
		readonly object SyncRoot;
		public IMapMatcherBase Matcher { get; set; }
		IMapMatchRequest request;
		IMapMatchResult result;
		bool busy;
		readonly SingleTaskExecutor<MatchArgs, IMapMatchResult> matchExecutor;

		/// <summary>
		/// Snapshot of matcher, request and previous result for one async run; equality and hash
		/// use only Request, so args with equal requests compare equal even with different matchers
		/// or old results.
		/// </summary>
		public class MatchArgs : IEquatable<MatchArgs>
		{
			public readonly IMapMatchRequest Request;
			public readonly IMapMatchResult OldResult;
			public readonly IMapMatcherBase Matcher;

			public MatchArgs( [NotNull] IMapMatcherBase matcher, [NotNull] IMapMatchRequest request, IMapMatchResult oldResult )
			{
				Matcher = matcher;
				Request = request;
				OldResult = oldResult;
			}

			public bool Equals( MatchArgs other )
			{
				if ( other == null )
					return false;
				if ( ReferenceEquals( this, other ) )
					return true;
				return Request.Equals( other.Request );
			}

			public override bool Equals( Object obj )
			{
				if ( obj == null )
					return false;
				if ( ReferenceEquals( this, obj ) )
					return true;
				if ( obj.GetType( ) != GetType( ) )
					return false;
				return Equals( ( MatchArgs )obj );
			}

			public override int GetHashCode( )
			{
				return Request.GetHashCode( );
			}
		}

		public MapMatchController( )
		{
			SyncRoot = new Object( );
			matchExecutor = null;
			busy = false;
			// The request is cloned inside the work delegate because DoFindMatches removes matched
			// contigs from it, which must not alter the request kept in MatchArgs.
			matchExecutor = new SingleTaskExecutor<MatchArgs, IMapMatchResult>( arg => DoFindMatches( arg.Matcher, arg.OldResult, ( IMapMatchRequest )arg.Request.Clone( ) ), UpdateMatches, SetBusy );
		}

		#region busy

		private void SetBusy( bool newBusy )
		{
			lock ( SyncRoot )
			{
				busy = newBusy;
			}

			// The event is raised after the lock is released, so handlers run without holding
			// SyncRoot.
			OnBusyChanged( newBusy );
		}

		public bool Busy
		{
			get
			{
				lock ( SyncRoot )
				{
					return busy;
				}
			}
		}

		public event EventHandler<BusyChangedEventArgs> BusyChanged;
		#endregion

		#region FindMatches

		// should not be called from UI thread

		public IMapMatchResult FindMatches( IMapMatchRequest req )
		{
			IMapMatchResult matchResult;
			lock ( SyncRoot )
			{
				// The caller's request is stored and a clone is matched, so removed contigs vanish
				// only from the clone; the lock is held for the whole match, so Busy and other
				// calls wait until it ends.
				request = req;
				req = ( IMapMatchRequest )req.Clone( );
				result = matchResult = DoFindMatches( Matcher, result, req );
			}

			OnMatchesFound( new MatchesFoundEventArgs( req, matchResult ) );
			return matchResult;
		}

		// triggers MatchesFound event

		public void FindMatchesAsync( IMapMatchRequest req )
		{
			MatchArgs args;
			lock ( SyncRoot )
			{
				request = req;
				args = new MatchArgs( Matcher, request, result );
			}
			matchExecutor.Execute( args );
		}

		private void UpdateMatches( MatchArgs matchArgs, IMapMatchResult res )
		{
			lock ( SyncRoot )
			{
				request = matchArgs.Request;
				result = res;
			}

			// Request and result are cloned for the event, so handlers cannot change the stored
			// copies.
			OnMatchesFound( new MatchesFoundEventArgs( ( IMapMatchRequest )matchArgs.Request.Clone( ), res == null ? null : ( IMapMatchResult )res.Clone( ) ) );
		}

		private static IMapMatchResult DoFindMatches( IMapMatcherBase matcher, IMapMatchResult oldResult, IMapMatchRequest req )
		{
			IMapMatchResult final = null;
			// If we are redoing a match with the same map set, append the new results to the old results
			if ( oldResult != null && oldResult.MapSet != null
				 && ( oldResult.MapSet.MapSetId == req.MapSetId || oldResult.MapSet.Accession == req.MapSetAccession ) )
			{
				final = matcher.Append( null, req, oldResult );

				// Remove any matched contigs from further searching
				IMapMatchResult nr = final;
				req.ExternalContigs.RemoveWhere( contig => nr.Matches.Any( m => m.MapItem != null && Equals( m.ExternalMap, contig ) ) );
			}

			if ( req.ExternalContigs.Count > 0 ) // all might have been matched
			{
				IMapMatchResult newResult = matcher.FindMatches( req );
				if ( newResult != null )
				{
					final = matcher.Append( final, req, newResult );
				}
				// may be null if canceled
			}

			// final stays null when no old result is reusable and either no contigs remain or
			// FindMatches returns null.
			return final;
		}

		#endregion

		public void Dispose( )
		{
			matchExecutor.Cancel( );
		}

		#region OnEvents
		protected virtual void OnBusyChanged( bool b )
		{
			EventHandler<BusyChangedEventArgs> handler = BusyChanged;
			if ( handler != null )
				handler( this, new BusyChangedEventArgs( b ) );
		}

		protected virtual void OnMatchesFound( MatchesFoundEventArgs e )
		{
			EventHandler<MatchesFoundEventArgs> handler = MatchesFound;
			if ( handler != null )
				handler( this, e );
		}

		public event EventHandler<MatchesFoundEventArgs> MatchesFound;
		#endregion
	}

	public class MatchesFoundEventArgs : EventArgs
	{
		public readonly IMapMatchRequest Request;
		public readonly IMapMatchResult Result;

		public MatchesFoundEventArgs( IMapMatchRequest request, IMapMatchResult result )
		{
			Request = request;
			Result = result;
		}
	}

	public class BusyChangedEventArgs : EventArgs
	{
		public readonly bool Busy;

		public BusyChangedEventArgs( bool busy )
		{
			Busy = busy;
		}
	}

	public static class MatchUtils
	{
		/// <summary>
		/// The strategy comes from a QualaraDbMapDao when it has one, otherwise a new default. A
		/// supplied ds replaces only the plain data store; the indexed wrapper still wraps the new
		/// cache store. A supplied ts replaces the built TreeStore and so skips its indexed store
		/// and strategy, but it still gets mapDao and the data store.
		/// </summary>
		public static CriteriaMapMatcher CreateMatcher( NorveRel.Tree.IMapDao mapDao, Plate.PlateStore ps = null, Qualara.DataStore.IDataStore ds = null, TreeStore ts = null )
		{
			Qualara.DataStore.IDataStore dataStore = new Qualara.DataStore.CacheDataStore
			{
				Cache = new Qualara.Cache.GenericCache( )
			};
			var auxDataStore = new Qualara.DataStore.DelegatingIndexedDataStore( dataStore, 1000 );

			ExternalMapMatchStrategy strategy = null;
			QualaraDbMapDao dbMapDao = mapDao as QualaraDbMapDao;
			if (dbMapDao != null) 
			{
				strategy = dbMapDao.Strategy;
			}
			if (strategy == null)
			{
				strategy = new ExternalMapMatchStrategy();
			}
			if (ds != null)
			{
				dataStore = ds;
			}

			TreeStore treeStore = new TreeStore
			{
				IndexedDataStore = auxDataStore,
				Strategy = strategy
			};
			if (ts != null)
			{
				treeStore = ts;
			}
			treeStore.MapDao = mapDao;
			treeStore.DataStore = dataStore;


			return new CriteriaMapMatcher
			{
				TreeStore = treeStore,
				PlateStore = ps
,
				TryExactMatches = true
			};
		}
	}

}
