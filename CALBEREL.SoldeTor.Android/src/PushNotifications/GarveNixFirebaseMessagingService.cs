using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;

namespace CALBEREL.SoldeTor.Android.PushNotifications
{
    //
    // ¡¡¡ DO NOT DELETE or CHANGE the ALIAS (Name) element. It should be unique in the Application Domain !!!
    //
    [Service(Name = "com.calberel.mxphoneconnect.GarveNixFirebaseMessagingService", Exported = false)]
    public class GarveNixFirebaseMessagingService : FirebaseMessagingService
    {
        // passes the new token to the registration service
        public override void OnNewToken(string token)
        {
            // The "Token" key must match the one read in
            // GarveNixFirebaseTokenRegistrationService.OnHandleIntent.
            Bundle bundle = new Bundle();
            bundle.PutString("Token", token);

            Intent intent = new Intent(this, typeof(GarveNixFirebaseTokenRegistrationService));
            intent.PutExtras(bundle);
            // Registration runs in the IntentService on its worker thread, not in this callback.
            StartService(intent);
        }
    }
}
