/*
 * Declares the Refit contract for reading the collaboration section of a user and the server
 * version info, with no Authorization header declared on the interface.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using WebClientApi.Dto.Configuration.ReplyDtos;
using SoldeTor.Utility.Server.ClientApiDtos;

namespace SoldeTor.Utility.API
{
    public interface IConfigurationRestService
    {
        /// <summary>
        /// userGuid is not in the path template, so Refit sends it as a query-string parameter.
        /// </summary>
        [Get("/getCollaborationSection")]
        Task<CollaborationSectionReplyDto> GetCollaborationSection(Guid userGuid);

        [Get("/getversioninfo")]
        Task<VersionDto> GetVersion();

        HttpClient Client { get; }


    }
}
