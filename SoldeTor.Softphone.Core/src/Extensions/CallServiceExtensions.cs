/*
 * Turns a show flag into a message call: true sets the message code with 0 as the second argument,
 * false removes it, and a null service throws.
 */
using CALBEREL.SoldeTor.Localization;
using SoldeTor.Softphone.Core.Engine;

namespace SoldeTor.Softphone.Core.Extensions
{
    internal static class CallServiceExtensions
	{
		public static void SetMessage(this ICallService service, bool show, MessageCode messageCode)
		{
			if (service == null)
			{
				throw new System.ArgumentNullException(nameof(service));
			}

			if (show)
			{
				service.SetMessage(messageCode, 0);
			}
			else
			{
				service.RemoveMessage(messageCode);
			}
		}
	}
}
