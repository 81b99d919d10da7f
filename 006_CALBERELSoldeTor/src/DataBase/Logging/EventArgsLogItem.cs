using System;

namespace CALBEREL.SoldeTor.DataBase.Logging
{
  /// <summary>
  /// Event payload carrying a single Log item.
  /// </summary>
  public class EventArgsLogItem : EventArgs
  {

    public EventArgsLogItem(Log log)
    {
      LogItem = log;
    }

    public Log LogItem { get; private set; }
  }
}
