/*
 * Converts IceLink session descriptions to and from SDP text. Parsing also gives each media
 * section a stream id if it lacks one, then wraps the message as an offer or an answer.
 */
using FM.IceLink;
using FM.IceLink.Sdp;

namespace CALBEREL.SoldeTor.Softphone2
{
    public static class SessionDescriptionExtensions
    {
        public static string SerializeSdp(this SessionDescription sdp)
        {
            return sdp.SdpMessage.ToString();
        }


        public static SessionDescription DeserializeSdp(this string sdp, bool offer)
        {
            var message = Message.Parse(sdp);
            AddMediaStreamIds(message);
            
            var retVal = new SessionDescription
            {
                Type = offer ? SessionDescriptionType.Offer : SessionDescriptionType.Answer,
                SdpMessage = message
            };
            return retVal;
        }
        
        private static void AddMediaStreamIds(this Message message)
        {
            // Any exception while adding ids is swallowed, so DeserializeSdp still returns the
            // parsed message with whatever ids were added.
            try {
                if (message == null || message.MediaDescriptions == null)
                {
                    return;
                }
                // Ids follow position among non-null sections, and a section that already has an
                // id still advances the counter. With three sections where the second already has
                // one, the first gets "0" and the third gets "2".
                var i = 0;
                foreach (var md in message.MediaDescriptions)
                {
                    if (md != null)
                    {
                        if (md.GetMediaStreamIdentifierAttribute() == null)
                        {
                            md.AddMediaAttribute(new MediaStreamIdAttribute(i.ToString()));
                        }
                        i += 1;
                    }
                }
            } catch {}
        }

    }
}
