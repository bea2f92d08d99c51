/*
 * Connects a search field and a result view to one background search at a time. A button click
 * starts a search or, while busy, cancels it; SearchAsync builds the query from the view, starts
 * performance tracking and hands both to the executor. The worker validates and runs the query,
 * and the completion shows results or a cancelled message and ends tracking. The controller
 * cancels and detaches from the field when its form closes or its control is disposed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Search;
using NorveRel.Session;
using Garvanor.IoC;

namespace Garvanor.Controls.Search
{
    public class SearchController<TC> : IDisposable
        where TC : class, ISearchResultView
    {
        private readonly TC control;
        private readonly Func<TC, SearchQuery> queryBuilder;
        private readonly SearchField searchField;
        private readonly bool idThenKeyword;
        private readonly string tag;
        private readonly SingleTaskExecutor<QueryArgs, SearchResult> searchExecutor;

        public SearchManager SearchManager { get; set; }
        public ISessionLogger Logger { get; set; }

        public SearchController(TC control, Func<TC, SearchQuery> queryBuilder, SearchField searchField, bool idThenKeyword = false, string tag = null)
        {
            Hades.AutoWire(this);

            this.control = control;
            this.queryBuilder = queryBuilder;
            this.searchField = searchField;
            // The tag labels the performance tracking started in SearchAsync.
            this.tag = tag ?? "Search";

            if (null != searchField)
            {
                searchField.SearchButtonClicked += searchField_SearchButtonClicked;
                searchField.AutoSetButtonText = true;
                searchField.AllowShowSpinner = false;
            }

            this.idThenKeyword = idThenKeyword;
            // A Form is watched through FormClosing; any other Control through Disposed.
            Form form = control as Form;
            if (null != form)
            {
                form.FormClosing += form_Closing;
            }
            else
            {
                var c = control as Control;
                if (null != c)
                {
                    c.Disposed += control_Disposed;
                }
            }

            searchExecutor = new SingleTaskExecutor<QueryArgs, SearchResult>(
                search_Execute, search_Complete, search_Busy, control as IComponent, null);
            // A cancellation is reported to the view and the busy state is cleared on both field
            // and view.
            searchExecutor.Cancelled += (s, e) =>
            {
                control.DisplaySearchCancelled();
                search_Busy(false);
            };
        }

        private struct QueryArgs
        {
            public readonly PerformanceTracker Tracker;
            public readonly SearchQuery Query;

            public QueryArgs(SearchQuery query, PerformanceTracker tracker)
            {
                Tracker = tracker;
                Query = query;
            }
        }

        private SearchResult search_Execute(QueryArgs args)
        {
            // Returning null here makes search_Complete show the search as cancelled.
            if (searchExecutor.IsCancelled())
            {
                return null;
            }

            if (!SearchUtils.Validate(args.Query))
            {
                // An invalid query is returned as an unsuccessful result and never sent to
                // SearchManager.
                return new SearchResult { Query = args.Query, Success = false };
            }

            // The flag is written onto the query object built by queryBuilder.
            args.Query.IdThenKeywords = idThenKeyword;
            return SearchManager.ExecuteSearch(args.Query, null, 10000);
        }

        private void search_Busy(bool busy)
        {
            if (null != searchField)
            {
                searchField.Busy = busy;
            }
            control.Busy = busy;
        }

        private void search_Complete(QueryArgs args, SearchResult result)
        {
            if (null == result)
            {
                control.DisplaySearchCancelled();
            }
            else
            {
                control.UpdateResults(result);
            }

            // The tracker is null when TrackPerformance threw in SearchAsync.
            SessionLogger.EndTrackPerformance(Logger, args.Tracker);
        }

        private void searchField_SearchButtonClicked(object sender, EventArgs e)
        {
            // The same button acts as cancel while a search is running.
            if (searchField.Busy)
            {
                CancelAsync();
                return;
            }

            SearchAsync();
        }

        public void SearchAsync()
        {
            SearchQuery query = queryBuilder(control);
            // A null query from the builder means no search starts.
            if (null != query)
            {
                PerformanceTracker tracker;
                try
                {
                    // Try / catch here in case something on the query is null - like the query keywords
                    tracker = SessionLogger.TrackPerformance(Logger, tag, query.Keywords.TrimVarcharExt());
                }
                catch
                {
                    tracker = null;
                }
                searchExecutor.Execute(new QueryArgs(query, tracker), false, null);
            }
        }

        public void CancelAsync()
        {
            searchExecutor.Cancel();
        }

        private void form_Closing(object sender, FormClosingEventArgs e)
        {
            var form = control as Form;
            if (null != form)
            {
                // The handler removes itself before Dispose so it is not left on the form.
                form.FormClosing -= form_Closing;
            }
            Dispose();
        }

        private void control_Disposed(object sender, EventArgs e)
        {
            var c = control as Control;
            if (null != c)
            {
                c.Disposed -= control_Disposed;
            }
            Dispose();
        }

        #region IDisposable
        public void Dispose()
        {
            // Dispose cancels any running search and detaches the button handler; the form and
            // control handlers detach themselves.
            CancelAsync();

            if (null != searchField)
            {
                searchField.SearchButtonClicked -= searchField_SearchButtonClicked;
            }
        }
        #endregion IDisposable
    }
}
