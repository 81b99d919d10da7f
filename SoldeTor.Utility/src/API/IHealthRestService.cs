/*
 * Declares Refit health endpoints: a ping that sends the session Guid as a query parameter and a
 * parameterless check, both with the Bearer header.
 */
using System;
using Refit;
using System.Threading.Tasks;
using System.Net.Http;

namespace SoldeTor.Utility.API
{
    [Headers("Authorization: Bearer")]
    public interface IHealthRestService
    {
        [Get("/ping")]
        Task Ping(Guid sessionGuid);

        [Get("/check")]
        Task HealthCheck();

        HttpClient Client { get; }
    }
}
