/*
 * Result codes for a version-info request: zero succeeded, one failed.
 */
namespace SoldeTor.Utility.Server.ClientApiDtos
{
    public enum GetVersionInfoResult
    {
        Succeeded = 0,

        Failed = 1
    }
}
