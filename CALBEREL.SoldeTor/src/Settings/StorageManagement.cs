/*
 * Exposes the static Settings store through two storage-management interfaces using one lazily
 * created shared instance, and forwards each call to Settings.
 */
using CALBEREL.SoldeTor.Base;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Settings
{
    public class StorageManagement: IStorageManagement, global::SoldeTor.Utility.Storage.IStorageManagement
    {
        private static StorageManagement _instance;
        
        public static StorageManagement Instance
        {
            get
            {
                // The instance is created on first access, and later reads return that same
                // object.
                if (_instance == null)
                    _instance = new StorageManagement();
                return _instance;
            }
        }        

        public Task SaveSecureAsync<T>(T value, string key)
        {
            return Settings.SetValueSecureAsync<T>(value, default(T), key);
        }

        public T GetValueSecure<T>(T defaultValue, string key)
        {
            return Settings.GetValueSecure<T>(defaultValue, key);
        }

        public Task SaveWebServiceUrl(string newValue)
        {
            Settings.WebServiceUrl = newValue;
            // The assignment finishes synchronously, so an already-completed task satisfies the
            // Task-returning signature.
            return Task.CompletedTask;
        }

        public string GetWebServiceUrl()
        {
            return Settings.WebServiceUrl;
        }
    }
}
