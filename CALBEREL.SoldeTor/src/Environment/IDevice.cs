using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Environment
{
	/// <summary>
	/// The interface <see cref="IDevice"/> specifies services of various <see cref="AuthorizationStatus"/> to request.
	/// </summary>
	public interface IDevice
	{
		/// <summary>
		/// Returns authorization status for BindTelecomConnectionService.
		/// </summary>
		AuthorizationStatus BindTelecomConnectionService { get; }

		/// <summary>
		/// Returns authorization status for CallAnnouncement.
		/// </summary>
		AuthorizationStatus CallAnnouncement { get; }

		/// <summary>
		/// Gets call announcement authorization status.
		/// </summary>
		Task<AuthorizationStatus> GetCallAnnouncementStatusAsync();

		/// <summary>
		/// Returns authorization status for Camera.
		/// </summary>
		AuthorizationStatus Camera { get; }

		/// <summary>
		/// Gibt an, ob die Kamera verfügbar ist.
		/// </summary>
		bool CameraAvailable { get; }

		/// <summary>
		/// Returns authorization status for Flashlight.
		/// </summary>
		AuthorizationStatus Flashlight { get; }

		/// <summary>
		/// Returns authorization status for ReadCallLog.
		/// </summary>
		AuthorizationStatus ReadCallLog { get; }

		/// <summary>
		/// Returns authorization status for ReadContacts.
		/// </summary>
		AuthorizationStatus ReadContacts { get; }

		/// <summary>
		/// Returns authorization status for ReadPhoneState.
		/// </summary>
		AuthorizationStatus ReadPhoneState { get; }

		/// <summary>
		/// Returns authorization status for RecordAudio.
		/// </summary>
		AuthorizationStatus RecordAudio { get; }

		/// <summary>
		/// Returns authorization status for WriteContacts.
		/// </summary>
		AuthorizationStatus WriteContacts { get; }

		/// <summary>
		/// Abfrage der Authorisation des Benutzers auf Schreibzugriff über die App.
		/// </summary>
		AuthorizationStatus WriteExternalStorage { get; }

		/// <summary>
		/// Use this method to handle the result as the benefit to request permissions.
		/// </summary>
		/// <param name="authorizationTypes">Used as list of requested <see cref="AuthorizationTypes"/>.</param>
		/// <param name="authorizationStatus">Returns a list of <see cref="AuthorizationStatus"/>.</param>
		/// <param name="requestCode">Specifies the <paramref name="requestCode"/> for authorization requests only.</param>
		void OnRequestAccessResult(IEnumerable<AuthorizationTypes> authorizationTypes, IEnumerable<AuthorizationStatus> authorizationStatus, int requestCode = 0);

		/// <summary>
		/// Use this method to request asyncronous authorized access to a list of <see cref="AuthorizationTypes"/> and 
		/// ignores the result to <see cref="AuthorizationStatus"/>.
		/// </summary>
		/// <param name="authorizationTypes">Specifies a list of <see cref="AuthorizationTypes"/> to request.</param>
		/// <param name="requestCode">Specifies the <paramref name="requestCode"/> for authorization requests only.</param>
		void RequestAccess(IEnumerable<AuthorizationTypes> authorizationTypes, int requestCode = 0);

		/// <summary>
		/// Use this method to request asyncronous authorized access to a list of <see cref="AuthorizationTypes"/>.
		/// </summary>
		/// <param name="authorizationTypes">Specifies a list of <see cref="AuthorizationTypes"/> to request.</param>
		/// <returns>Returns a list of <see cref="AuthorizationStatus"/> to the requests.</returns>
		Task<AuthorizationStatus[]> RequestAccessWithResult(IEnumerable<AuthorizationTypes> authorizationTypes);

		/// <summary>
		/// Überprüft eine vorhandene Systemversion.
		/// </summary>
		/// <param name="major">Specifies a major version to check.</param>
		/// <param name="minor">Specifies a minor version to check.</param>
		bool CheckSystemVersion(int major, int minor);

		/// <summary>
		/// Initializes the version information of the system.
		/// </summary>
		void InitVersionInformation();
	}

    /// <summary>
    /// The enumeration type <see cref="AuthorizationStatus"/> specifies the various states of authorizations.
    /// </summary>
    public enum AuthorizationStatus
	{
		/// <summary>
		/// NotDetermined is the first member and therefore the default value, so an uninitialized
		/// status reads as not yet asked rather than Denied.
		/// </summary>
		NotDetermined,
		Restricted,
		Denied,
		Authorized,
        Unknown
	}

	/// <summary>
	/// The enumeration type <see cref="AuthorizationTypes"/> specifies the various types of authorization rights.
	/// </summary>
	public enum AuthorizationTypes
	{
		/// <summary>
		/// Not every member has a matching status property on IDevice, for example ReorderTasks;
		/// Unknown comes last, so new types go before it to keep existing numeric values.
		/// </summary>
		BindTelecomConnectionService,
		Camera,
		Flashlight,
		ReadCallLog,
		ReadContacts,
		ReadPhoneState,
		RecordAudio,
		WriteContacts,
		WriteExternalStorage,
		ReorderTasks,
		Unknown,

		// Older names of the same values.
		ConnectionService = BindTelecomConnectionService,
		CallLog = ReadCallLog,
		Contacts = ReadContacts,
		PhoneState = ReadPhoneState,
		Microphone = RecordAudio,
		Storage = WriteExternalStorage,
		SwitchChannel = ReorderTasks
	}
}
