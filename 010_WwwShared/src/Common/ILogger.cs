using System;

namespace WwwShared.Common
{
  /// <summary>
  /// Progress and error messages of the command line tools of the web side (such as the BLAST
  /// database export).
  /// </summary>
  public interface ILogger
  {
    void Log(string message = "", bool writeNewLine = true);

    void LogError(string message, Exception exception = null);

    void LogMessage(LoggerMessageType type, string message, Exception exception = null, bool writeNewLine = true);
  }
}
