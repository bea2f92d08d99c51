/*
 * Appends formatted lines to a log file in the executable's directory when the LowLevelLog setting
 * is on; one lock serializes the writes and the closing of the file.
 */
using System;
using System.IO;
using Qualara.Common;
using Garvanor.Properties;

namespace Garvanor.IoC
{
    public class LowLevelLog : IDisposable
    {
        public const string FILE_NAME = "garvanor.lowlevel.log";

        private readonly StreamWriter log;
        private readonly object SyncRoot = new object();

        public LowLevelLog()
        {
            // The setting is read once at construction; when it is off, log stays null and every
            // WriteLine and Dispose call does nothing.
            if (Settings.Default.LowLevelLog)
            {
                lock (SyncRoot)
                {
                    log = new StreamWriter(QualaraUtil.GetExeDirectory() + "/garvanor.lowlevel.log");
                    log.AutoFlush = true;
                }
            }
        }
        public void WriteLine(string s, params object[] p)
        {
            if (log != null)
            {
                lock (SyncRoot)
                {
                    // s is a composite format string, so e.g. WriteLine("{0} rows", 5) writes "5
                    // rows".
                    log.WriteLine(s, p);
                    log.Flush();
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (log != null)
            {
                lock (SyncRoot)
                {
                    log.Close();
                    log.Dispose();
                }
            }
        }

        #endregion
    }
}
