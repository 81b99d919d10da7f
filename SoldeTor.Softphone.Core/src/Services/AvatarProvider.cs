/*
 * Holds one process-wide IAvatarProvider that any code can set; it is null until assigned.
 */
namespace SoldeTor.Softphone.Core.Services
{
    public static class AvatarProvider
    {
        public static IAvatarProvider Instance { get; set; }
    }
}
