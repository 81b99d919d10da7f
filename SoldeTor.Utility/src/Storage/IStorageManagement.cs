/*
 * Saves and reads typed values by string key, plus a web service URL; saves are asynchronous,
 * reads synchronous.
 */
using System.Threading.Tasks;

namespace SoldeTor.Utility.Storage
{
    public interface IStorageManagement
    {
        Task SaveSecureAsync<T>(T value, string key);

        T GetValueSecure<T>(T defaultValue, string key);

        Task SaveWebServiceUrl(string newValue);

        string GetWebServiceUrl();
    }
}
