namespace CALBEREL.SoldeTor
{
	/// <summary>
	/// Enumeration type <see cref="CALBEREL.SoldeTor.ShareActions"/> specifies the possible menu actions to present context menus to share journal or call history.
	/// </summary>
	public enum ShareActions
	{
		/// <summary>
		/// Copy, Save and Share are the context menu choices; Unknown is last, so adding a new
		/// action before it shifts its numeric value.
		/// </summary>
		Copy,
		Save,
		Share,
		Unknown
	}
}
