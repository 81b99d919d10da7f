/*
 * Reply pairing a GetParallelRingingResult code with the current parallel-ringing flag.
 */
using SoldeTor.Utility.ClientApiDtos;

namespace SoldeTor.Utility.Server.Models
{
    public class GetParallelRingingReply
    {
        public GetParallelRingingResult Result { get; set; }

        public bool ParallelRingingEnabled { get; set; }
    }
}
