/*
 * Wraps a failed Solr request and exposes the HTTP details of a WebServiceException found as the
 * inner exception or one level deeper, adding its response body to Message.
 */
using System;
using System.Net;
using Qualara.Common;
using Qualara.Exceptions;
using ServiceStack;

namespace EvtaTo.Search.SolrSearch
{
    public class SolrCoreRequestException : QualaraException
    {
        public SolrCoreRequestException(Exception ex) : base(ex.FullMessage(), ex)
        {
        }

        public WebServiceException WebServiceException =>
            InnerException as WebServiceException ?? InnerException?.InnerException as WebServiceException;

        public override string Message => base.Message + ResponseBody;
        public string ResponseBody => WebServiceException?.ResponseBody;
        /// <summary>
        /// Without a WebServiceException, StatusCode is 0 and IsNotFound is false.
        /// </summary>
        public int StatusCode => WebServiceException?.StatusCode ?? 0;
        public bool IsNotFound => StatusCode == 404;

        public WebExceptionStatus WebStatus =>
            (InnerException?.InnerException as WebException)?.Status ?? WebExceptionStatus.UnknownError;
    }
}
