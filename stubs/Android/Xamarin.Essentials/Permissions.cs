// Stand-in for Xamarin.Essentials' permissions (its served net10.0 build throws for everything platform-bound).
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum PermissionStatus
	{
		Unknown,
		Denied,
		Disabled,
		Granted,
		Restricted
	}

	public static class Permissions
	{
		static readonly ConcurrentDictionary<Type, PermissionStatus> statuses = new ConcurrentDictionary<Type, PermissionStatus>();

		/// <summary>What the user answers when the system asks for a permission (the host may change it).</summary>
		public static PermissionStatus RequestAnswer { get; set; } = PermissionStatus.Granted;

		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();

		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();

		public abstract class BasePermission
		{
			/// <summary>Never prompts: a permission not yet asked for is Unknown.</summary>
			public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(statuses.TryGetValue(GetType(), out var status) ? status : PermissionStatus.Unknown);

			/// <summary>Asks the user once; the answer is kept, so later requests return it without asking.</summary>
			public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(statuses.GetOrAdd(GetType(), _ => RequestAnswer));
		}
	}

	public class PermissionException : UnauthorizedAccessException
	{
		public PermissionException(string message) : base(message) { }
	}

	public class FeatureNotSupportedException : NotSupportedException
	{
		public FeatureNotSupportedException() { }
		public FeatureNotSupportedException(string message) : base(message) { }
	}
}
