using System;

namespace CALBEREL.SoldeTor.Chats
{
	/// <summary>
	/// Specifies user defined <see cref="EventArgs"/> that want to return a <see cref="CALBEREL.SoldeTor.Chats.EventArgsAttachmentData.Data"/>.
	/// </summary>
	public class EventArgsAttachmentData : EventArgs
	{
		#region EventArgsAttachmentData con-/destructors

		/// <summary>
		/// Creates <see cref="EventArgsAttachmentData"/>
		/// </summary>
		/// <param name="data">Specifies the <see cref="CALBEREL.SoldeTor.Chats.EventArgsAttachmentData.Data"/>.</param>
		public EventArgsAttachmentData(string data)
		{
			// Data is set only here, so handlers receive the attachment exactly as the raiser
			// passed it, including null.
			Data = data;
		}
		#endregion

		/// <summary>
		/// The attachment data to return.
		/// </summary>
		public string Data { get; private set;  }
	}
}
