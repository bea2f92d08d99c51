/*
 * Tests SolrSearchDao against a LocalHttpServer that answers every request with canned Solr select
 * JSON and records the requests it receives. Each test points a SolrSearchConfigLoader at the
 * server with core "garvanor" and runs an annotation name search for "waxy". Around each test,
 * CrsDbSearchDao.SearchHandlers is saved, filled by a new CrsDbSearchDao only if it is null, and
 * restored. The tests cover reading a document into a hit, another select request made during the
 * wait, and the choice between throwing and returning an empty result when nothing is found.
 */
using System;
using EvtaTo.Search.SolrSearch;
using EvtaTo.Search.SolrSearch.SolrServices;
using NorveRel;
using NorveRel.Search;
using NorveRel.Search.SolrSearch;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class SolrSearchDaoTests
    {
        [Fact]
        public void AnAnnotationNameSearchAsksTheSolrCoreAndReadsItsAnnotationDocuments()
        {
            // The field names come from the item classes' constants, so the document uses the
            // names the reader looks for. Start 100 and end 200 are in the index's one-based
            // positions.
            var doc = "{\"" + BaseSolrItem.FIELD_NAME_ITEM_TYPE + "\": 1, \"" + BaseSolrItem.FIELD_NAME_ITEM_ID + "\": \"42\", \""
                      + BaseSolrItem.FIELD_NAME_NAMES + "\": [\"waxy\"], \"" + BaseSolrItem.FIELD_NAME_MAP_ID + "\": \"7\", \""
                      + BaseSolrItem.FIELD_NAME_MAP_NAME + "\": \"chr1\", \"" + AnnotSolrItem.FIELD_NAME_START + "\": 100, \""
                      + AnnotSolrItem.FIELD_NAME_END + "\": 200}";
            // numFound becomes TotalHits. The one entry in docs becomes the one hit.
            var answer = "{\"responseHeader\": {\"status\": 0}, \"response\": {\"numFound\": 1, \"start\": 0, \"docs\": [" + doc + "]}}";
            // The database search DAO, which the search chain holds beside it, registers the subject
            // and topic pairs that queries are validated against, bound to the first DAO made; the
            // pairs are put back afterwards so that a later test's DAO registers its own.
            var handlers = CrsDbSearchDao.SearchHandlers;
            try
            {
                if (handlers == null)
                    new CrsDbSearchDao();
                // The handler ignores the request it is given and returns status 200, the content
                // type and the body for every call.
                using (var server = new LocalHttpServer(r => Tuple.Create(200, "application/json", answer)))
                {
                    var loader = new SolrSearchConfigLoader();
                    // CoreName becomes the first path segment of the request, which is checked
                    // below as "/garvanor/select".
                    loader.SetConfig(new SolrSearchResourceConfig { Name = "Solr.local", ServerUrl = server.BaseUrl, CoreName = "garvanor" });
                    var dao = new SolrSearchDao { ConfigLoader = loader };

                    var result = dao.ExecuteSearch(new SearchQuery { Subject = SearchSubject.ANNOT, Topic = SearchTopic.NAME, Keywords = "waxy" });

                    // If the search fails, the assertion message carries the DAO's message and any
                    // error details.
                    Assert.True(result.Success, result.Message + " " + result.ErrorDetails?.FullMessage);
                    Assert.Equal(1, result.TotalHits);
                    var hit = Assert.IsType<AnnotSearchHit>(Assert.Single(result.Hits));
                    Assert.Equal("waxy", hit.Name);
                    // The index holds one-based positions; the hit is zero-based.
                    Assert.Equal(99, hit.Start);
                    Assert.Equal("/garvanor/select", server.Requests[0].PathAndQuery);
                    // The path has no query string, and the keyword appears in the request body.
                    Assert.Contains("waxy", server.Requests[0].Body);
                }
            }
            finally
            {
                CrsDbSearchDao.SearchHandlers = handlers;
            }
        }

        /// <summary>
        /// Another select request made while a search waits for its reply (as a second search makes
        /// one, before its serializer is given) leaves that reply's documents read as hits.
        /// </summary>
        [Fact]
        public void ASelectRequestMadeWhileASearchWaitsForItsReplyLeavesItsHitsRead()
        {
            // This document has no map name field. It otherwise matches the first test's document.
            var doc = "{\"" + BaseSolrItem.FIELD_NAME_ITEM_TYPE + "\": 1, \"" + BaseSolrItem.FIELD_NAME_ITEM_ID + "\": \"42\", \""
                      + BaseSolrItem.FIELD_NAME_NAMES + "\": [\"waxy\"], \"" + BaseSolrItem.FIELD_NAME_MAP_ID + "\": \"7\", \""
                      + AnnotSolrItem.FIELD_NAME_START + "\": 100, \"" + AnnotSolrItem.FIELD_NAME_END + "\": 200}";
            var answer = "{\"responseHeader\": {\"status\": 0}, \"response\": {\"numFound\": 1, \"start\": 0, \"docs\": [" + doc + "]}}";
            var handlers = CrsDbSearchDao.SearchHandlers;
            try
            {
                if (handlers == null)
                    new CrsDbSearchDao();
                using (var server = new LocalHttpServer(r =>
                {
                    // This request is constructed inside the handler, so it is made while the DAO
                    // is still waiting for the reply. The test checks that the reply's hit is read
                    // anyway.
                    new SolrSelectRequest { SearchQuery = "other" };
                    return Tuple.Create(200, "application/json", answer);
                }))
                {
                    var loader = new SolrSearchConfigLoader();
                    loader.SetConfig(new SolrSearchResourceConfig { Name = "Solr.local", ServerUrl = server.BaseUrl, CoreName = "garvanor" });
                    var dao = new SolrSearchDao { ConfigLoader = loader };

                    var result = dao.ExecuteSearch(new SearchQuery { Subject = SearchSubject.ANNOT, Topic = SearchTopic.NAME, Keywords = "waxy" });

                    Assert.True(result.Success, result.Message + " " + result.ErrorDetails?.FullMessage);
                    Assert.Equal("waxy", Assert.IsType<AnnotSearchHit>(Assert.Single(result.Hits)).Name);
                }
            }
            finally
            {
                CrsDbSearchDao.SearchHandlers = handlers;
            }
        }

        [Fact]
        public void ASearchWithNoHitsStopsWithNoResultExceptionUnlessTheCallerAsksToGoOn()
        {
            // A successful answer with numFound 0 and an empty docs array.
            var answer = "{\"responseHeader\": {\"status\": 0}, \"response\": {\"numFound\": 0, \"start\": 0, \"docs\": []}}";
            var handlers = CrsDbSearchDao.SearchHandlers;
            try
            {
                if (handlers == null)
                    new CrsDbSearchDao();
                using (var server = new LocalHttpServer(r => Tuple.Create(200, "application/json", answer)))
                {
                    var loader = new SolrSearchConfigLoader();
                    loader.SetConfig(new SolrSearchResourceConfig { Name = "Solr.local", ServerUrl = server.BaseUrl, CoreName = "garvanor" });
                    var dao = new SolrSearchDao { ConfigLoader = loader };

                    // With the default arguments, no hits throws NoResultException. Passing
                    // stopOnNoResults: false to the same server gives a successful result with no
                    // hits.
                    Assert.Throws<NoResultException>(() => dao.ExecuteSearch(new SearchQuery { Subject = SearchSubject.ANNOT, Topic = SearchTopic.NAME, Keywords = "waxy" }));
                    var result = dao.ExecuteSearch(new SearchQuery { Subject = SearchSubject.ANNOT, Topic = SearchTopic.NAME, Keywords = "waxy" }, stopOnNoResults: false);
                    Assert.True(result.Success);
                    Assert.Empty(result.Hits);
                }
            }
            finally
            {
                CrsDbSearchDao.SearchHandlers = handlers;
            }
        }
    }
}
