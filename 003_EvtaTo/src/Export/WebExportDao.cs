/*
 * Implements the export data-access contract over a web service. Counts, dynamic columns, rows and
 * name lookups go to the server through Send, while fixed, mapping, primary-key and internal
 * columns come from a local row exporter that RowExporterFactory supplies. SplitRequests cuts a
 * map request that has an identifier list into sub-requests, and each sub-request is sent on its
 * own; the results are then summed, merged into a set or concatenated. Rows are streamed:
 * BeginRetrieveRows returns a stream id, BlockInputStream pulls chunks by index as the serializer
 * reads, and the server run is cancelled when reading ends. The three properties are never created
 * here, so they must be assigned before the methods that read them run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Qualara.Db;
using Qualara.Threading;
using Qualara.Collections.Generic;
using Qualara.IO.Block;
using Qualara.IO;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using EvtaTo.ExportEngine.Web;

namespace EvtaTo.Export
{
    public class WebExportDao : QualaraWebDao, NorveRel.Export.IExportDao
    {
        /// <summary>
        /// Upper bound on identifiers or names in one web call, used for map identifier lists and
        /// for ResolveIds name lists. For example, 1,200,000 identifiers become three calls of
        /// 500,000, 500,000 and 200,000.
        /// </summary>
        private const int MAX_WEB_ID_LIST = 500000;

        /// <summary>
        /// Supplies the local row exporters behind the column methods; GetExporter throws
        /// InvalidOperationException while it is null.
        /// </summary>
        public IRowExporterFactory RowExporterFactory { get; set; }

        public IExportSerializer ExportSerializer { get; set; }

        /// <summary>
        /// Chooses the deserializer for a ResolveIds response from the version number carried in
        /// that request.
        /// </summary>
        public INameValueSerializerFactory NameValueSerializerFactory { get; set; }

        public int CountRows(TrackType trackType, IExportRequest request, ICancellableTask status = null)
        {
            // Sub-requests are sent one after another, and each call blocks until its count
            // returns. Cancellation is checked only after a sub-request completes.
            int count = 0;
            foreach (IExportRequest subRequest in SplitRequests(request))
            {
                count += Send<CountRowsResponse, CountRows>(new CountRows
                {
                    ExportRequest = new ExportRequestWebWrapper(subRequest),
                    TrackType = trackType
                }).Result;
                // A cancelled status makes the method return -1 instead of a partial count, so the
                // sum gathered so far is discarded.
                if (status != null && status.IsCancelled())
                    return -1;
            }
            return count;
        }

        public ICollection<IExportDataColumn> GetDynamicColumns(TrackType trackType, IExportRequest request, ICancellableTask status = null)
        {
            // A set, so that a column reported by more than one sub-request is kept once;
            // duplicates are detected through the column type's equality.
            HashSet<IExportDataColumn> columns = new HashSet<IExportDataColumn>();
            foreach (IExportRequest subRequest in SplitRequests(request))
            {
                columns.AddRange(Send<RetrieveDynamicColumnsResponse, RetrieveDynamicColumns>(new RetrieveDynamicColumns
                {
                    ExportRequest = new ExportRequestWebWrapper(subRequest),
                    TrackType = trackType
                }).Result);
            }
            return columns;
        }

        public ICollection<IExportDataColumn> GetFixedColumns(TrackType trackType, IExportSourceInfo sourceInfo)
        {
            // fixed columns are all local, so we only need one instance of it
            return GetExporter(trackType).GetFixedColumns(sourceInfo);
        }

        public IExportDataColumn GetMappingColumn(TrackType trackType)
        {
            // mapping columns are all local, so we only need one instance of it
            return GetExporter(trackType).GetMappingColumn();
        }

        public IEnumerable<ExportRow> GetRows(TrackType trackType, IExportRequest request, ICancellableTask status = null)
        {
            // Rows are yielded lazily. Each sub-request's stream opens only after the previous one
            // is exhausted, and if the consumer stops early, the finally block of the open
            // ReceiveExportStream still runs.
            foreach (IExportRequest subRequest in SplitRequests(request))
            {
                foreach (ExportRow row in ReceiveExportStream(subRequest, trackType, status: status))
                {
                    yield return row;
                }
            }
        }


        public ICollection<KeyValuePair<string, object>> ResolveIds(TrackType trackType, ICollection<string> names, ICancellableTask status = null)
        {
            // Each group of names is resolved on a thread-pool task, so the web calls run
            // concurrently. Results are then gathered in task order, which follows the order of
            // the input groups.
            List<Task<List<KeyValuePair<string, object>>>> tasks = new List<Task<List<KeyValuePair<string, object>>>>();
            // start the I/O operation on a background thread asynchronously
            foreach (IEnumerable<string> subList in names.SplitSequence(MAX_WEB_ID_LIST, true))
            {
                // The group is materialised with ToList inside the task. Because a foreach
                // variable is fresh on each iteration, every task captures its own group.
                Task<List<KeyValuePair<string, object>>> task = Task.Run(() => new List<KeyValuePair<string, object>>(ReceiveResolvedIdsStream(new ResolveIds
                {
                    Names = subList.ToList(),
                    TrackType = trackType
                })));
                tasks.Add(task);
            }
            // wait on all the tasks and execute the rest of the code
            List<KeyValuePair<string, object>> output = new List<KeyValuePair<string, object>>();
            foreach (Task<List<KeyValuePair<string, object>>> task in tasks)
            {
                // If any task failed, Wait throws an AggregateException and the whole call fails,
                // even though the remaining tasks keep running.
                task.Wait();
                if (task.IsCompleted)
                {
                    output.AddRange(task.Result);
                }
            }
            return output;
        }

        public IExportDataColumn GetPrimaryKeyColumn(TrackType trackType)
        {
            // primary key columns are all local, so we only need one instance of it
            return GetExporter(trackType).GetPrimaryKeyColumn();
        }

        public IList<IExportDataColumn> GetAllInternalColumns(TrackType trackType)
        {
            // actual ExportDataColumn instances are never passed back and forth,
            // so we don't have to get them from the server
            return GetExporter(trackType).GetAllInternalColumns();
        }

        #region helpers

        private IRowExporter GetExporter(TrackType trackType)
        {
            if (RowExporterFactory == null)
                throw new System.InvalidOperationException("RowExporterFactory has not been initialized.");
            return RowExporterFactory.GetExporter(trackType);
        }

        private ICollection<KeyValuePair<string, object>> ReceiveResolvedIdsStream(ResolveIds request)
        {
            // The version is taken from the request before it is sent, so the decoder matches the
            // format the request asked for. ToList forces the full read while the stream is still
            // open.
            var nameValueSerializer = NameValueSerializerFactory.CreateSerializer(request.NamevalueSerializerVersion);
            using (var stream = Send<Stream, ResolveIds>(request))
            {
                return nameValueSerializer.Deserialize(stream).ToList();
            }
        }

        private IEnumerable<ExportRow> ReceiveExportStream(IExportRequest request, TrackType trackType, int expectedRowCount = -1, ICancellableTask status = null)
        {
            // As an iterator, this method sends nothing until enumeration starts. It then works in
            // three stages: start the server run and take its stream id, let the serializer pull
            // chunks through the block stream, then cancel the run in finally.
            var streamId = Send<BeginRetrieveRowsResponse, BeginRetrieveRows>(new BeginRetrieveRows
            {
                ExportRequest = new ExportRequestWebWrapper(request),
                TrackType = trackType
            }).StreamId;

            var stream = new BlockInputStream((blockIndex, deleteAfterReading) =>
            {
                // Each block request carries the stream id and the index the reader wants. The
                // response's bytes, compression flag and MaxChunkIndex become a LoadedBlockInfo
                // for the block stream.
                var response = Send<GetRowsStreamChunkResponse, GetRowsStreamChunk>(new GetRowsStreamChunk
                {
                    StreamId = streamId,
                    ChunkIndex = blockIndex
                }, 100);
                return new LoadedBlockInfo(response.Bytes, response.IsCompressed, response.MaxChunkIndex);
            }, false);
            try
            {
                IList<IExportDataColumn> dynamicColumns;
                // The wrapped status ties any cancel made through it to this stream id, so
                // cancelling the read also stops the server run.
                foreach (ExportRow row in ExportSerializer.ReadRows(stream, out dynamicColumns, expectedRowCount, WrapStatus(this, streamId, status)))
                {
                    yield return row;
                }
            }
            finally
            {
                // The finally block runs on completion, on an exception, and when the consumer
                // disposes the enumerator early. A failed cancel is only traced, so it cannot hide
                // an exception that is already propagating.
                stream.Dispose();
                try
                {
                    CancelRetrieveRows(streamId);
                }
                catch (System.Exception e)
                {
                    System.Diagnostics.Trace.TraceError("Error deleting old file: " + e);
                }
            }
        }

        private ICancellableTask WrapStatus(WebExportDao parent, NumId streamId, ICancellableTask status)
        {
            // With a caller status, cancellation state and progress are delegated to that status.
            // Without one, a standalone status is created, so the serializer still has an object
            // to report progress to and cancel through.
            if (status != null)
                return new ComboExportRowsStatus(this, streamId, status);
            return new ExportRowsStatus(this, streamId);
        }

        /// <summary>
        /// Internal so that the status classes can stop the server run; returns the server's
        /// Success flag.
        /// </summary>
        internal bool CancelRetrieveRows(NumId streamId)
        {
            return Send<CancelRetrieveRowsResponse, CancelRetrieveRows>(new CancelRetrieveRows
            {
                StreamId = streamId
            }).Success;
        }

        /// <summary>Splits the request into multiple requests with at most MAX_WEB_ID_LIST identifiers per request</summary>
        /// <param name="originalRequest">IExportRequest</param>
        /// <returns>IEnumerable of IExportRequest</returns>
        private IEnumerable<IExportRequest> SplitRequests(IExportRequest originalRequest)
        {
            // Only map sources with a non-null identifier list are split. Any other source, or a
            // null list, passes through unchanged as a single request.
            if (originalRequest.ExportSourceInfo.SourceType == ExportSourceType.MAP)
            {
                var list = originalRequest.ExportSourceInfo.IdentifierList;
                if (list == null)
                    yield return originalRequest;
                else
                {
                    foreach (IEnumerable<object> subList in list.SplitSequence(MAX_WEB_ID_LIST))
                    {
                        IExportSourceInfo newSourceInfo = originalRequest.ExportSourceInfo.ReplaceIdentifierList(subList.ToList());
                        // Only the fields set below are carried over into each piece. A field
                        // added to the request would default in split requests unless it is copied
                        // here too.
                        yield return new ExportRequest
                        {
                            StartId = originalRequest.StartId,
                            IsStartIdInclusive = originalRequest.IsStartIdInclusive,
                            ExportSourceInfo = newSourceInfo,
                            Columns = originalRequest.Columns,
                            MaxStringColumnValueLength = originalRequest.MaxStringColumnValueLength
                        };
                    }
                }
            }
            else
            {
                yield return originalRequest;
            }
        }
        #endregion helpers
    }

    /// <summary>
    /// Status used when the caller supplies none. The first Cancel sets the flag and asks the
    /// server to stop the stream; later calls return false and send nothing more.
    /// </summary>
    internal class ExportRowsStatus : CancellableTaskImpl
    {
        /// <summary>
        /// Volatile, so that a Cancel made on another thread is seen by IsCancelled on the reading
        /// thread.
        /// </summary>
        private volatile bool cancelled;
        private readonly WebExportDao parent;
        private readonly NumId streamId;

        public ExportRowsStatus(WebExportDao parent, NumId streamId)
        {
            this.parent = parent;
            this.streamId = streamId;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return cancelled;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            if (!cancelled)
            {
                cancelled = true;
                parent.CancelRetrieveRows(streamId);
                return true;
            }
            return false;
        }

        public override ProgressInfo Progress { get; set; }
    }

    /// <summary>
    /// Delegates cancellation state and progress to the caller's status and adds the server-side
    /// stop: when the inner Cancel returns true, CancelRetrieveRows is sent for the stream. A
    /// cancel made directly on the inner status shows in IsCancelled but sends no server request.
    /// </summary>
    internal class ComboExportRowsStatus : CancellableTaskImpl
    {
        private readonly WebExportDao parent;
        private readonly NumId streamId;
        private readonly ICancellableTask status;

        public ComboExportRowsStatus(WebExportDao parent, NumId streamId, ICancellableTask status)
        {
            this.parent = parent;
            this.streamId = streamId;
            this.status = status;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return status.IsCancelled();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            if (status.Cancel())
            {
                parent.CancelRetrieveRows(streamId);
                return true;
            }
            return false;
        }

        public override ProgressInfo Progress
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] get { return status.Progress; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] set { status.Progress = value; }
        }

    }
}
