/*
 * Immutable record of a user's login and device registration: user name, password, service URL,
 * two push subscription ids and a device GUID. Values are set only by the constructor and read
 * through getter-only properties. It carries two serialization routes that use the same six key
 * names: DataContract members on the private fields, and ISerializable.GetObjectData, which writes
 * the property values under those names.
 */
using System;
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Settings
{
	[DataContract]
	public class UserCredential : ISerializable
	{
		public UserCredential(string userName, string password, string serviceUrl, string pushNotificationsSubscriptionId, string pushNotificationsBackgroundSubscriptionId, Guid deviceGuid)
		{
			_userName = userName;
			_password = password;
			_serviceUrl = serviceUrl;
			_pushNotificationsSubscriptionId = pushNotificationsSubscriptionId;
			_pushNotificationsBackgroundSubscriptionId = pushNotificationsBackgroundSubscriptionId;
			_deviceGuid = deviceGuid;
		}

		/// <summary>
		/// The explicit Name fixes the serialized key, so renaming the field leaves the stored
		/// format unchanged.
		/// </summary>
		[DataMember(Name = "UserName")]
		string _userName;

		[DataMember(Name = "Password")]
		string _password;

		[DataMember(Name = "ServiceUrl")]
		string _serviceUrl;

		[DataMember(Name = "PushNotificationsSubscriptionId")]
		string _pushNotificationsSubscriptionId;

		[DataMember(Name = "PushNotificationsBackgroundSubscriptionId")]
		string _pushNotificationsBackgroundSubscriptionId;

        [DataMember(Name = "DeviceGuid")]
		Guid _deviceGuid;
		
        /// <summary>
        /// Every string is String.Empty and DeviceGuid is Guid.Empty.
        /// </summary>
        public static UserCredential Empty = new UserCredential(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, Guid.Empty);

		public string UserName { get { return _userName; } }

		public string Password { get { return _password; } }

		public string ServiceUrl { get { return _serviceUrl; } }

		public string PushNotificationsSubscriptionId { get { return _pushNotificationsSubscriptionId; } }

		public string PushNotificationsBackgroundSubscriptionId { get { return _pushNotificationsBackgroundSubscriptionId; } }

        public Guid DeviceGuid { get { return _deviceGuid; } }

		#region ISerializable implementation

		/// <summary>
		/// The keys here must stay identical to the DataMember names above, or the two
		/// serialization routes would produce different key sets.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("UserName", UserName);
			info.AddValue("Password", Password);
			info.AddValue("ServiceUrl", ServiceUrl);
			info.AddValue("PushNotificationsSubscriptionId", PushNotificationsSubscriptionId);
			info.AddValue("PushNotificationsBackgroundSubscriptionId", PushNotificationsBackgroundSubscriptionId);
			info.AddValue("DeviceGuid", DeviceGuid);
		}

		#endregion
	}
}
