using System.Threading.Tasks;

namespace SoldeTor.Softphone.Core.Extensions
{
	/// <summary>
	/// Extensions for tasks
	/// </summary>
	public static class TaskExtensions
	{
		/// <summary>
		/// Helper function if calling async methods from non-async methods.
		/// This is more describes intentions then just the calling the task.
		/// </summary>
		public static void Forget(this Task task)
		{
		}
	}
}
