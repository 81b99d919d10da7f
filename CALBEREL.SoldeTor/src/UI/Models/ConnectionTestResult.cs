/*
 * Outcome of a connection test: still running, failed, or succeeded.
 */
namespace CALBEREL.SoldeTor.UI.Models
{
    public enum ConnectionTestResult
    {
        Running,
        Failed,
        Succeeded
    }
}
