namespace CALBEREL.SoldeTor.Net {
	/// <summary>
	/// Result state of an upload or download.
	/// </summary>
	public enum DataTransferProgressStates {
		Error,
		Running,
		Success,

		// Older name of the same value.
		Completed = Success
	}
}
