using System;

namespace CALBEREL.SoldeTor.DataBase.Logging
{
	/// <summary>
	/// Defines the EventArgs that will get in an event.
	/// </summary>
	public class EventArgsLogItem : EventArgs
	{
		/// <summary>
		/// Creates <see cref="EventArgsLogItem"/>.
		/// </summary>
		/// <param name="logItem">Specifies logitem to hand over.</param>
		public EventArgsLogItem(Log logItem)
		{
			// Set only here, so every handler of an insert event sees the same Log instance.
			LogItem = logItem;
		}

		/// <summary>
		/// The <see cref="Log"/> to hand over via <see cref="EventArgs"/>.
		/// </summary>
		public Log LogItem { get; private set; }
	}
}
