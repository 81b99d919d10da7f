/*
 * Holds default values for user settings. These cover contact search, hiding the call
 * announcement, the logging switches per area (all off) and the push notification message types
 * (all on). They also include empty subscription ids and credentials, a client identifier, and web
 * app and web service URLs.
 */
using System;

namespace CALBEREL.SoldeTor.Base
{
	public static class Settings
	{
		public static readonly bool DEFAULTS_CONTACTS_SEARCHCONTACTS							= true;
		public static readonly bool DEFAULTS_HIDEINFOCALLANNOUONCEMENT						= false;
		public static readonly bool DEFAULTS_LOGGING_ENABLEDFORLOGIN							= false;
		public static readonly bool DEFAULTS_LOGGING_ENABLEDFORNETWORKREACHABILITY			= false;
		public static readonly bool DEFAULTS_LOGGING_ENABLEDFORSOFTPHONE						= false;
		public static readonly bool DEFAULTS_LOGGING_ENABLEDFORPUSHNOTIFICATIONS				= false;
		public static readonly bool DEFAULTS_LOGGING_ENABLEDFORSERVEREVENTS						= false;
		public static readonly bool DEFAULTS_LOGGING_ENABLEDFORUNCATEGORIZED					= false;
		public static readonly bool DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_CALL_ENABLED		= true;
		public static readonly bool DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_FAX_ENABLED		= true;
		public static readonly bool DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_IM_ENABLED		= true;
		public static readonly bool DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_MEETING_ENABLED	= true;
		public static readonly bool DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_REMINDER_ENABLED	= true;
		public static readonly bool DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_VOICEMAIL_ENABLED	= true;
		public static readonly string DEFAULTS_PUSHNOTIFICATIONS_SUBSCRIPTIONID				= String.Empty;
		public static readonly string DEFAULTS_PUSHNOTIFICATIONS_BACKGROUND_SUBSCRIPTIONID	= String.Empty;
		/// <summary>
		/// Computed once when the class is first initialized, so every read in one process gets the
		/// same GUID as 32 hex digits without hyphens (the "N" format). Another process run
		/// computes a different value.
		/// </summary>
		public static readonly string DEFAULTS_WEBAPP_CLIENTIDENTIFICATOR					= Guid.NewGuid().ToString("N");
		public static readonly string DEFAULTS_WEBAPP_CREDENTIAL_PASSWORD					= String.Empty;
		public static readonly string DEFAULTS_WEBAPP_CREDENTIAL_USERNAME					= String.Empty;
		public static readonly bool DEFAULTS_WEBAPP_CREDENTIAL_VALID						= false;
		public static readonly string DEFAULTS_WEBAPP_URL									= String.Empty;
		/// <summary>
		/// A composite format string in which {0} is the slot for the host.
		/// </summary>
		public static readonly string DEFAULTS_WEBAPP_URL_PATTERN							= @"https://{0}/xphoneconnect/mobile/";
		public static readonly string DEFAULTS_WEBSERVICE_URL								= "https://192.168.100.5/WebClientApi";
	}
}
