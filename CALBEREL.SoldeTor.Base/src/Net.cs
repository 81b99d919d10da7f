/*
 * Holds network values. These are cookie names for the app build, client credentials and client
 * identifier, and a mail address for logs. They also set request timing: three retries with a
 * one-second pause, a 30-second general timeout, and separate timeouts for model initialization,
 * event requests and event errors.
 */
using System;

namespace CALBEREL.SoldeTor.Base
{
	public static class Net
	{
		public static readonly string COOKIE_NAME_APPLICATIONBUILD = "CALBEREL_SoldeTor_App_Build";
		public static readonly string COOKIE_NAME_CLIENTCREDENTIALS = "CALBEREL_SoldeTor_Auth_ClientCredentials";
		public static readonly string COOKIE_NAME_CLIENTIDENTIFICATOR = "CALBEREL_SoldeTor_Auth_ClientIdentificator";

		public static readonly string EMAIL_LOG = "apps@vendor.example";

		public static readonly TimeSpan REQUEST_RELEASE_CONVERSATION_DELAY = TimeSpan.FromSeconds(1);

		public static readonly int REQUEST_RETRIES = 3;
		public static readonly TimeSpan REQUEST_RETRY_DELAY = TimeSpan.FromSeconds(1);
		public static readonly TimeSpan REQUEST_TIMEOUT = TimeSpan.FromSeconds(30);
		public static readonly TimeSpan REQUEST_TIMEOUT_MODEL_INITIALIZATION = TimeSpan.FromSeconds(5);
		public static readonly TimeSpan REQUEST_TIMEOUT_EVENTS = TimeSpan.FromSeconds(60);
		public static readonly TimeSpan REQUEST_TIMEOUT_EVENTS_ERROR = TimeSpan.FromSeconds(5);
	}
}
