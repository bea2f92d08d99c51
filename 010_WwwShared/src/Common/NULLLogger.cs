/*
 * Logger that discards everything. Log and LogError forward to LogMessage at INFO and ERROR level,
 * which is empty here, so a subclass only needs to override LogMessage to produce output.
 */
using System;
using Qualara.IO;

namespace WwwShared.Common
{
  public class NULLLogger: ILogger, IErrorLogger
  {
    public LoggerMessageType MaxLogType { get; set; }

    public NULLLogger(LoggerMessageType maxType = LoggerMessageType.DEBUG) {
      MaxLogType = maxType;
    }
    
    public virtual void Log(string message = "", bool writeNewLine = true)
    {
      LogMessage(LoggerMessageType.INFO, message, null, writeNewLine);
    }

    public virtual void LogError(string message, Exception exception = null)
    {
      LogMessage(LoggerMessageType.ERROR, message, exception);
    }

    public virtual void LogMessage(LoggerMessageType type, string message, Exception exception = null, bool writeNewLine=true) {
    }
  }
}
