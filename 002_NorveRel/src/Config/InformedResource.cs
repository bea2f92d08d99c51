/*
 * Wraps one resource config with its last poll result and runs polls on background threads. A
 * waiting thread starts a polling thread and gives it PollTimeoutMillis to finish; otherwise it
 * aborts that thread and records a Timeout. Every result goes through SetPollResult, which calls
 * OnPollComplete only when the result differs from the previous one. Without a poll handler, the
 * resource is reported online with a latency of 1 ms.
 */
using System;
using System.Threading;
using JetBrains.Annotations;

namespace NorveRel.Config {
	public class InformedResource : IDisposable {
        public const int DEFAULT_POLL_TIMEOUT_MILLIS = 10000;

        private Thread waitThread;
        private Thread pollThread;

        public string GroupName { get; private set; }

        [NotNull]
        public IResourceConfig Resource { get; private set; }

        public bool Enabled { get; set; }


        public ResourcePollResult LastPollResult { get; internal set; }
        public PollHandler PollHandler { get; set; }
        public int PollTimeoutMillis { get; set; }

        public Action<InformedResource> OnPollComplete { get; set; }

        public string Name
        {
            get { return Resource?.Name; }
        }

        public InformedResource(string groupName, [NotNull] IResourceConfig resource, PollHandler pollHandler = null, int pollTimeoutMillis = DEFAULT_POLL_TIMEOUT_MILLIS) 
        {
            GroupName = groupName;
            Resource = resource;

            Enabled = true;
            LastPollResult = ResourcePollResult.UNKNOWN;
            PollHandler = pollHandler;
            PollTimeoutMillis = pollTimeoutMillis;
            OnPollComplete = null;
        }

        public bool IsOnline
        {
            get { return Enabled && LastPollResult.IsOnline; }
        }

        public bool IsOffline
        {
            get { return !Enabled || LastPollResult.IsOffline; }
        }

        /// <summary>
        /// Returns early while a wait thread exists, so a second call during a poll does not start
        /// another one. The check is made outside the lock, and waitThread is cleared when the wait
        /// ends.
        /// </summary>
        public void PollAsync()
        {
            if (PollHandler == null)
            {
                SetPollResult(new ResourcePollResult(ResourcePollResult.Status.Online, null, 1L));
                return;
            }

            if (waitThread != null)
            {
                return;
            }

            lock (this)
            {
                waitThread = new Thread(WaitForResult) { Name = "ConnectionGroupManager.InformedResource.Wait(" + Resource.Name + ")", IsBackground = true };
                waitThread.Start();
            }
        }

        private void WaitForResult()
        {
            try
            {
                pollThread = new Thread(DoPoll) { Name = "ConnectionGroupManager.InformedResource.Poll(" + Resource.Name + ")", IsBackground = true };
                pollThread.Start();

                // A timed-out poll records the timeout as its latency, for example 10000 ms with
                // the default.
                if (!pollThread.Join(PollTimeoutMillis))
                {
                    pollThread.Abort();
                    SetPollResult(new ResourcePollResult(ResourcePollResult.Status.Timeout, null, PollTimeoutMillis));
                }
            }
            catch (ThreadAbortException)
            {
                // Reached when this thread is aborted, as Dispose does; it records Unknown, which
                // the group ignores.
                SetPollResult(new ResourcePollResult(ResourcePollResult.Status.Unknown, null, long.MaxValue));
            }
            catch (Exception e)
            {
                SetPollResult(new ResourcePollResult(ResourcePollResult.Status.Error, e, long.MaxValue));
            }
            finally
            {
                waitThread = null;
            }
        }

        private void DoPoll()
        {
            ResourcePollResult pollResult;
            try
            {
                pollResult = PollHandler.Invoke(Resource);
            }
            catch (ThreadAbortException)
            {
                pollResult = new ResourcePollResult(ResourcePollResult.Status.Unknown, null, long.MaxValue);
            }
            catch (Exception e)
            {
                pollResult = new ResourcePollResult(ResourcePollResult.Status.Error, e, long.MaxValue);
            }

            SetPollResult(pollResult);
        }

        private void SetPollResult(ResourcePollResult result)
        {
            bool statusChanged = false;

            lock (this)
            {

                // The comparison covers status, latency and exception but not Warning, so a new
                // latency alone counts as a change and fires the callback.
                statusChanged = !Equals(LastPollResult, result);
                LastPollResult = result;
            }

            if (statusChanged)
            {
                // The callback runs outside the lock, on whichever thread produced the result.
                OnPollComplete?.Invoke(this);
            }
        }

        public void GoOffline()
        {
            // Records Offline with latency long.MaxValue, so ToString shows only the status.
            SetPollResult(new ResourcePollResult(ResourcePollResult.Status.Offline));
        }

        /// <summary>
        /// Clears the handler first, so a later PollAsync reports online at once instead of
        /// polling. It then aborts any running threads and drops the callback.
        /// </summary>
        public void Dispose()
        {
            PollHandler = null;
            pollThread?.Abort();
            waitThread?.Abort();
            pollThread = null;
            waitThread = null;
            OnPollComplete = null;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}: {2}", GroupName, Resource?.Name, LastPollResult);
        }
    }
}
