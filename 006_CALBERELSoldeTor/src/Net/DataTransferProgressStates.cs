namespace CALBEREL.SoldeTor.Net {
	/// <summary>
	/// Result state of an upload or download.
	/// </summary>
	public enum DataTransferProgressStates {
		Error,
		Running,
		Success
	}
}
