using System;

namespace Qualara.IO
{
    /// <summary>
    /// Receives the errors that a job reports and goes on from.
    /// </summary>
    public interface IErrorLogger
    {
        void LogError(string message, Exception error = null);
    }
}
