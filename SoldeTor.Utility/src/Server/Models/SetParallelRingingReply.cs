/*
 * Reply holding only a SetParallelRingingResult code.
 */
using SoldeTor.Utility.ClientApiDtos;

namespace SoldeTor.Utility.Server.Models
{
    public class SetParallelRingingReply
    {
        public SetParallelRingingResult Result { get; set; }
    }
}
