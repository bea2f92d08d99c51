/*
 * Defines the request that carries a batch of buffered log items for one session, and its reply.
 * The batch is held as one list of mixed ILogItem objects, and three typed adapters built over
 * that list expose it to serialization as separate user, performance and error lists. The typed
 * setters hand incoming lists to the existing adapter instead of replacing it, and all three
 * adapters are rebuilt whenever the Batch list itself is swapped.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Collections.Generic;
using NorveRel.Session;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Session
{
    /// <summary>
    /// A client-assembled batch of messages which were not sent separately
    /// due to disconnection or other issues. On the server side, messages become separate classified objects.
    /// </summary>
    [Api("Saves a batch of log requests to the database.")]
    [Route("/log/batch")]
    [Route("/log/batch/{SessionId}")]
    [DataContract]
    public class SaveLogBatch
    {
        /// <summary>
        /// Browse properties and make sure they are initialized.
        /// </summary>
        public SaveLogBatch()
        {
            // Assigning through the Batch property rather than the field is what creates the three
            // adapters; without it the typed property setters would call ReplaceWith on null
            // adapters.
            Batch = new List<ILogItem>();
        }

        [DataMember(Order = 1)]
        public NumId SessionId { get; set; }

        private HeteroListAdapter<ILogItem, UserEvent> userEvents;
        private HeteroListAdapter<ILogItem, PerformanceItem> performanceEvents;
        private HeteroListAdapter<ILogItem, ExceptionLogItem> errorEvents;

        [DataMember(Order = 2)]
        public IList<UserEvent> UserEvents
        {
            get { return userEvents;}
            set { userEvents.ReplaceWith(value); }
        }

        [DataMember(Order = 3)]
        public IList<PerformanceItem> PerformanceEvents
        {
            get { return performanceEvents; }
            set { performanceEvents.ReplaceWith(value); }
        }

        [DataMember(Order = 4)]
        public IList<ExceptionLogItem> ErrorEvents
        {
            get { return errorEvents; }
            set { errorEvents.ReplaceWith(value); }
        }

        private IList<ILogItem> batch;
        
        [IgnoreDataMember]
        public IList<ILogItem> Batch
        {
            get { return batch; }
            set
            {
                // Each adapter is constructed over one specific list, so swapping Batch rebuilds
                // all three over the new list, keeping the typed views in step with it.
                batch = value;
                // re-initialize custom fields.
                userEvents = new HeteroListAdapter<ILogItem, UserEvent>(batch);
                performanceEvents = new HeteroListAdapter<ILogItem, PerformanceItem>(batch);
                errorEvents = new HeteroListAdapter<ILogItem, ExceptionLogItem>(batch);
            }
        }

    }

    [DataContract]
    public class SaveLogBatchResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public bool Success { get; set; }
    }



}
