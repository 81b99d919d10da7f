/*
 * One STUN/TURN server entry for the client: its kind, id, name, URLs and login fields, whose use
 * depends on ServerType as the trailing comments mark.
 */
using System;

namespace WebClientApi.Dto.Configuration.ReplyDtos
{
    public enum StunTurnServerType
    {
        /// <summary>
        /// Stun is 0, so an unset ServerType reads as Stun.
        /// </summary>
        Stun = 0,
        Turn,
        TurnSecure,
        Xirsys
    }

    public class StunTurnServerReplyDto
    {
        public StunTurnServerType ServerType { get; set; }
        public Guid ServerGuid { get; set; }
        public string ServerName { get; set; }
        public string[] Urls { get; set; }
        public string UserName { get; set; }
        public string Credential { get; set; }      // for Stun/Turn
        public string Ident { get; set; }           // for XirSys
        public string Secret { get; set; }          // for XirSys
        public string Channel { get; set; }         // for XirSys

    }
}
