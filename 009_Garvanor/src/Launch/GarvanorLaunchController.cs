/*
 * Runs one search at a time on a task queue and keeps every attached view informed of its state.
 * ExecuteSearch cancels this controller's earlier queued search, records the new arguments, marks
 * the search as running and pushes a status snapshot to the views before enqueueing. The queue's
 * callbacks then store a result, error details or an exception under SyncRoot and push another
 * snapshot. SearchManager, Queue and Logger must be set before a search runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.Common;
using NorveRel.Search;
using NorveRel.Session;
using JetBrains.Annotations;

namespace Garvanor.Launch
{
	// controller for all views showing search status
	public class GarvanorLaunchController : IDisposable
	{
		/// <summary>
		/// Guards the view list and all search state, and the callbacks from the queue take it too.
		/// </summary>
		readonly object SyncRoot = new object();
		readonly IList<IGarvanorLaunchView> views;

		bool searchRunning;
		SearchArgs lastSearch;
		private SearchResult searchResult;

		private Exception lastError;
		private ErrorDetails lastErrorDetails;

		[UsedImplicitly]
		public SearchManager SearchManager { get; set; }

		[UsedImplicitly]
		public ITaskQueue Queue { get; set; }

		[UsedImplicitly]
		public ISessionLogger Logger { get; set; }

		public GarvanorLaunchController()
		{
			views = new List<IGarvanorLaunchView>();

			searchRunning = false;
			lastSearch = null;
			lastError = null;
			lastErrorDetails = null;
		}

		public void Dispose()
		{
			lock (SyncRoot)
			{
				DoCancelSearch();
				views.Clear();
			}
		}

		public void AttachView([NotNull] IGarvanorLaunchView view)
		{
			// A view belongs to at most one controller at a time.
			if (view.ParentController != null)
				throw new ArgumentException( $"View {view} is already attached to controller {view.ParentController}" );
			// The view receives the current status right away, so it does not wait for the next
			// change.
			var status = CollectSearchStatus();
			lock (SyncRoot)
			{
				views.Add( view );
				view.ParentController = this;
			}
			view.Update( status );
		}

		public void DetachView([NotNull] IGarvanorLaunchView view)
		{
			if (view.ParentController != this)
				throw new ArgumentException( $"View {view} is not attached to controller {this}" );
			lock (SyncRoot)
			{
				views.Remove( view );
				view.ParentController = null;
			}
		}

		private void ClearError()
		{
			lastError = null;
			lastErrorDetails = null;
		}

		public void ExecuteSearch( string rawArgumentsString,
			IList<KeyValuePair<string, string>> parsedArguments,
			SearchQuery query )
		{
			lock (SyncRoot)
			{
				// Any earlier search from this controller is cancelled before its state is
				// overwritten.
				DoCancelSearch();

				lastSearch = new SearchArgs( this, rawArgumentsString, parsedArguments, query );
				searchResult = null;
				searchRunning = true;

				ClearError();
				UpdateViews();

				var task = new WorkTaskInfo<SearchArgs, SearchResult>( ( a, _ ) =>
				{
					var msg = $"{a.Query}; MAP_SET_ACCESSION: {a.Query.MapSetAccession ?? "[Empty]"}; MAP_SET_ID: {a.Query.MapSetId}";
					using (SessionLogger.TrackPerformance( Logger, "Launch.Search", msg ))
						return SearchManager.ExecuteSearch( a.Query, null, 10000 );
				}, null,
				( a, r ) =>
				{
					lock (SyncRoot)
					{
						searchRunning = false;
						// A null or unsuccessful result is reported through the result's error
						// details, with no exception stored.
						if (r?.Success == true)
						{
							searchResult = r;
							ClearError();
						}
						else
						{
							searchResult = null;
							lastError = null;
							lastErrorDetails = r?.ErrorDetails;
						}
						UpdateViews();
					}
				}, ( a, ex ) =>
				{
					lock (SyncRoot)
					{
						searchRunning = false;
						searchResult = null;
						lastError = ex;
						lastErrorDetails = null;
						UpdateViews();
					}
					// The stored and displayed error is the outer exception, and only the log uses
					// the innermost one.
					ex = ex.GetInnermostException();
					SessionLogger.LogExceptionAsync( Logger, ex, $"Error running search for {a.ParsedArguments}: {ex.FullMessage()}" );
				}, null,
				true, a =>
				{
					// Resets to idle, with no result and no error.
					lock (SyncRoot)
					{
						searchRunning = false;
						searchResult = null;
						ClearError();
						UpdateViews();
					}
				} );
				Queue.EnqueueTask( task, new SearchArgs( this, rawArgumentsString, parsedArguments, query ) );
			}
		}

		public void CancelSearch()
		{
			lock (SyncRoot)
			{
				DoCancelSearch();
				UpdateViews();
			}
		}

		private void DoCancelSearch()
		{
			// Matches tasks by the controller in their arguments, so searches queued by other
			// controllers are left untouched.
			Queue.CancelByArgs<SearchArgs>( a => a.Controller == this );
		}

		private void UpdateViews()
		{
			var status = CollectSearchStatus();
			// Callers hold SyncRoot, so views are updated while the lock is held.
			foreach (var view in views)
				view.Update( status );
		}

		private LaunchSearchStatus CollectSearchStatus()
		{
			// The parsed arguments are copied into a new list, so the snapshot does not share the
			// stored list.
			var parsedArgs = lastSearch?.ParsedArguments?.ToList();
			return new LaunchSearchStatus( searchRunning, lastSearch?.RawArguments, parsedArgs, lastSearch?.Query, searchResult, lastError, lastErrorDetails );
		}

		private class SearchArgs : IEquatable<SearchArgs>
		{
			[NotNull] public readonly GarvanorLaunchController Controller;
			[NotNull] public readonly string RawArguments;
			[NotNull] public readonly IList<KeyValuePair<string, string>> ParsedArguments;
			[NotNull] public readonly SearchQuery Query;

			public SearchArgs( [NotNull] GarvanorLaunchController controller, [NotNull] string rawArguments, [NotNull] IList<KeyValuePair<string,string>> parsedArguments, [NotNull] SearchQuery query )
			{
				Controller = controller;
				RawArguments = rawArguments;
				ParsedArguments = parsedArguments;
				Query = query;
			}

			/// <summary>
			/// Equality uses only the controller and the raw argument string. Two searches with the
			/// same text are therefore equal even if their queries differ.
			/// </summary>
			public bool Equals( SearchArgs other ) => Controller.Equals( other.Controller ) && RawArguments == other.RawArguments;

			public override bool Equals( object obj ) => obj is SearchArgs other && Equals( other );

			public override int GetHashCode()
			{
				unchecked
				{
					// Unchecked lets the multiplication wrap on overflow instead of throwing.
					return ( Controller.GetHashCode() * 397 ) ^ RawArguments.GetHashCode();
				}
			}
		}
	}
}
