/*
 * Reads and writes the parallel ringing setting asynchronously.
 */
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    public interface ISettingsProcessService
    {
        Task<bool> GetParallelRinging();
        Task SetParallelRinging(bool enabled);
    }
}
