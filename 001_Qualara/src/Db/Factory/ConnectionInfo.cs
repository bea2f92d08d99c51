/*
 * Takes a diagnostic snapshot of one connection. It looks up the process thread whose Id matches
 * the given id to record that thread's priority and state, copies the connection's state, and
 * copies a stack trace when the connection provides one.
 */
using System.Linq;
using System.Diagnostics;
using System.Data;

namespace Qualara.Db.Factory {
    public class ConnectionInfo {

        public int ThreadId { get; private set; }
        public ThreadPriorityLevel ThreadPriorityLevel { get; private set; }
        public ThreadState ThreadState { get; private set; }
        public ConnectionState ConnectionState { get; private set; }
        public string StackTrace { get; set; }

        public ConnectionInfo(int threadId, IQualaraDbConnection connection) {
            var thread = Process.GetCurrentProcess().Threads.Cast<ProcessThread>()
                .FirstOrDefault(t => t.Id == threadId);
            ThreadId = threadId;
            // With no matching process thread, priority and state keep their default values.
            if (thread != null) {
                ThreadPriorityLevel = thread.PriorityLevel;
                ThreadState = thread.ThreadState;
            }
            // A null connection is reported as Broken instead of throwing.
            ConnectionState = connection == null ? ConnectionState.Broken : connection.Db.State;
            var nonDisposingConnection = connection as NonDisposingQualaraDbConnection;
            if (nonDisposingConnection != null)
                StackTrace = nonDisposingConnection.StackTrace.ToString();
        }
    }
}
