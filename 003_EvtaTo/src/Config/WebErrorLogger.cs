/*
 * Adapts the IErrorLogger interface onto a ServiceStack ILog, forwarding each message and optional
 * exception to its Error method.
 */
using System;
using Qualara.IO;
using JetBrains.Annotations;
using ServiceStack.Logging;

namespace EvtaTo.Config
{
    [UsedImplicitly]
    public class WebErrorLogger: IErrorLogger
    {
        /// <summary>
        /// Supplied through the constructor; LogError uses it without a null check.
        /// </summary>
        private readonly ILog Log;

        public WebErrorLogger(ILog log)
        {
            Log = log;
        }

        public void LogError(string message, Exception error = null)
        {
            Log.Error(message, error);
        }
    }
}
