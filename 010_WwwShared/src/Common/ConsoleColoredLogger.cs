/*
 * Console logger that colors each message by level: magenta for fatal errors, red for errors,
 * yellow for warnings, and gray for info and debug, or dark gray on a white background. It drops
 * null messages and any type above MaxLogType in enum order. It prints the exception after the
 * message and then restores the previous color.
 */
using System;

namespace WwwShared.Common
{
  public class ConsoleColoredLogger: Common.NULLLogger
  {
    public override void LogMessage(LoggerMessageType type, string message, Exception exception = null, bool writeNewLine=true)
    {
      if (type > MaxLogType) return; // skip messages above the maximum level
      if (message == null) return;

      var oldColor = Console.ForegroundColor;

      switch (type)
      {
        case LoggerMessageType.FATAL_ERROR:
          Console.ForegroundColor = ConsoleColor.Magenta;
          break;
        case LoggerMessageType.ERROR:
          Console.ForegroundColor = ConsoleColor.Red;
          break;
        case LoggerMessageType.WARNING:
          Console.ForegroundColor = ConsoleColor.Yellow;
          break;
        case LoggerMessageType.INFO:
        case LoggerMessageType.DEBUG:
          if (Console.BackgroundColor == ConsoleColor.White )
          {
            Console.ForegroundColor = ConsoleColor.DarkGray;
          }
          else
          {
            Console.ForegroundColor = ConsoleColor.Gray;
          }
          break;
      }

      if (writeNewLine)
      {
        Console.WriteLine(message);
      }
      else
      {
        Console.Write(message);
      }

      if (exception != null) Console.WriteLine(exception);
      Console.ForegroundColor = oldColor;
    }
  }
}
