namespace CALBEREL.SoldeTor.Chats
{
	/// <summary>
	/// Handles events that return attachment data via <see cref="EventArgsAttachmentData"/>.
	/// </summary>
	/// <param name="sender">The event source.</param>
	/// <param name="e">The event arguments holding the attachment data.</param>
	public delegate void EventHandlerAttachmentData(object sender, EventArgsAttachmentData e);
}
