/*
 * Checks a Xamarin.Essentials runtime permission and asks the user for it if it is not yet
 * granted. The result is logged, and the method returns whether the permission ends up granted.
 */
using CALBEREL.SoldeTor.Logging;
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace CALBEREL.SoldeTor.Environment
{
    public class PermissionSettings
    {
        #region Methods 
        /// <summary>
        /// Erfragen der Berechtigung zum Nutzer mit der side policy "Nachfragen"
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static async Task<bool> CheckPermissionAsync<T>() where T : BasePermission, new()
        {
            // Every step runs on the main thread, because Xamarin.Essentials permission requests
            // must run on the UI thread.
            return await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                PermissionStatus status = await CheckStatusAsync<T>();
                if (status != PermissionStatus.Granted)
                {
                    await RequestAsync<T>();
                }

                // The status is read again instead of using the result of RequestAsync. This way
                // the logged and returned value reflects the state after any prompt.
                status = await CheckStatusAsync<T>();

                LogUncategorized.Instance.Write(() => $"CheckPermissionAsync {typeof(T).Name} {status}");
                return status == PermissionStatus.Granted;
            });
        }
        #endregion
    }
}
