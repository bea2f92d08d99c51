namespace WwwShared.Common
{
  /// <summary>
  /// Message levels, from the most severe to the most verbose: a logger with a maximum level drops
  /// the levels that compare greater than it.
  /// </summary>
  public enum LoggerMessageType
  {
    FATAL_ERROR,
    ERROR,
    WARNING,
    INFO,
    DEBUG
  }
}
