using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Tuple = System.Tuple;

namespace CALBEREL.SoldeTor.Environment
{
    /// <summary>
    /// Enthält Device Funktionen
    /// </summary>
    public abstract class Device : IDevice
    {
        /// <summary>
        /// Ruft die Gerät-GUID ab.
        /// </summary>
        public Guid DeviceGuid
        {
            // Read from the settings on every access, so the value matches whatever is stored
            // there.
            get { return Settings.Settings.DeviceGuid; }
        }

        /// <summary>
        /// Ruft die Instance ab oder stellt diese ein
        /// </summary>
        public static IDevice Instance { get; set; }

        /// <summary>
        /// Öffentliche Zustände erstellen Telekom-Verbindungsdienst
        /// </summary>
        public abstract AuthorizationStatus BindTelecomConnectionService { get; }

        /// <summary>
        /// Zustände erstellen Anrufansage öffentlich
        /// </summary>
        public abstract AuthorizationStatus CallAnnouncement { get; }

        /// <summary>
        /// Async counterpart of CallAnnouncement, supplied by the derived class.
        /// </summary>
        public abstract Task<AuthorizationStatus> GetCallAnnouncementStatusAsync();

        /// <summary>
        /// Öffentliche Zustände erstellen Camera öffentlich
        /// </summary>
        public abstract AuthorizationStatus Camera { get; }

        /// <summary>
        /// Ruft ab, wenn CameraAvailable
        /// </summary>
        public abstract bool CameraAvailable { get; }

        /// <summary>
        /// Erstellen öffentlicher Zustände-Taschenlampe
        /// </summary>
        public abstract AuthorizationStatus Flashlight { get; }

        /// <summary>
        /// Jetzt Anrufliste lesen.
        /// </summary>
        public abstract AuthorizationStatus ReadCallLog { get; }

        /// <summary>
        /// Öffentlich lesbare Kontakte erstellen Zustände
        /// </summary>
        public abstract AuthorizationStatus ReadContacts { get; }

        /// <summary>
        /// Öffentliche Zustände lesen Telefon Zustand
        /// </summary>
        public abstract AuthorizationStatus ReadPhoneState { get; }

        /// <summary>
        /// Öffentliche Eigenschaft RecordAudio
        /// </summary>
        public abstract AuthorizationStatus RecordAudio { get; }

        /// <summary>
        /// Öffentliche Kontakte in Zuständen schreibt
        /// </summary>
        public abstract AuthorizationStatus WriteContacts { get; }

        /// <summary>
        /// Öffentliche Zustände schreibt in externen Speicher
        /// </summary>
        public abstract AuthorizationStatus WriteExternalStorage { get; }

        /// <summary>
        /// Formt öffentliche CheckSystemVersion
        /// </summary>
        public abstract bool CheckSystemVersion(int major, int minor);

        /// <summary>
        /// Formt öffentliche InitVersionInformation
        /// </summary>
        public abstract void InitVersionInformation();

        /// <summary>
        /// Formt öffentliche RequestAccess
        /// </summary>
        public abstract void RequestAccess(IEnumerable<AuthorizationTypes> authorizationTypes, int requestCode = 0);

        /// <summary>
        /// Fordert Zugriff an und liefert das Ergebnis
        /// </summary>
        public abstract Task<AuthorizationStatus[]> RequestAccessWithResult(IEnumerable<AuthorizationTypes> authorizationTypes);

        /// <summary>
        /// Anforderung Zugriff VerarbeitungResult
        /// </summary>
        public virtual void OnRequestAccessResult(IEnumerable<AuthorizationTypes> authorizationTypes, IEnumerable<AuthorizationStatus> authorizationStatus, int requestCode = 0)
        {
            // Any exception from sending is swallowed. The caller never learns whether the result
            // was delivered.
            try
            {
                // Subscribers must register with sender type IDevice, this exact tuple type and
                // MESSAGE_REQUESTACCESSRESULT. A different generic signature does not receive the
                // message. The tuple holds the types, their statuses and the request code, which
                // is 0 by default.
                MessagingCenter.Send<IDevice, Tuple<IEnumerable<AuthorizationTypes>, IEnumerable<AuthorizationStatus>, int>>(this, Messages.MESSAGE_REQUESTACCESSRESULT, new Tuple<IEnumerable<AuthorizationTypes>, IEnumerable<AuthorizationStatus>, int>(authorizationTypes, authorizationStatus, requestCode));
            }
            catch
            {
            }
        }
    }
}
