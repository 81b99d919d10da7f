/*
 * Request to set the language of the user given by Guid.
 */
using System;

namespace WebClientApi.Dto.User
{
    public class SetUserLanguageRequestDto
    {
        public Guid UserGuid { get; set; }

        public string Language { get; set; }
    }
}
