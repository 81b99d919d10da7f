/*
 * Gets contact avatars either by Request with the AvatarResolved event, or by GetAvatarAsync,
 * optionally from the cache only or within a cache age.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Services;

public interface IAvatarProvider
{
    event EventHandler<AvatarData> AvatarResolved;

    void Request(string contactId);
    Task<AvatarData> GetAvatarAsync(string contactId,
        bool fromCacheOnly = false,
        TimeSpan? acceptableCacheAge = default,
        CancellationToken ct = default);
}
