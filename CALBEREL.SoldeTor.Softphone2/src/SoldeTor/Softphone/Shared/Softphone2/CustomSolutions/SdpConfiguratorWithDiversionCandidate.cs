using System.Collections.Generic;
using System.Linq;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Softphone2;
using FM.IceLink;

namespace SoldeTor.Softphone.Shared.Softphone2.CustomSolutions
{
    /// <summary>
    /// Candidate filter for servers that need a route to divert to: of the candidates the caller's
    /// list would remove, the first one stays, after all kept candidates, as the diversion candidate.
    /// The IP-version and special-address rules apply as in the plain filter.
    /// </summary>
    public class SdpConfiguratorWithDiversionCandidate : SdpConfigurator
    {
        public SdpConfiguratorWithDiversionCandidate(ILogWithLevel logger)
            : base(logger)
        {
        }

        public override void Configure(SessionDescription sdp, AddressType[] ipVersions, IEnumerable<string> candidatesToBeFilteredOut = null)
        {
            var candidates = GetCandidates(sdp);
            var keptCandidates = FilterCandidates(candidates, ipVersions, candidatesToBeFilteredOut);
            var diversionCandidate = FilterCandidates(candidates, ipVersions).FirstOrDefault(c => !keptCandidates.Contains(c));

            if (diversionCandidate != null)
            {
                Logger.Info2($"Candidate {diversionCandidate.ConnectionAddress}:{diversionCandidate.Port} type {diversionCandidate.CandidateType} is kept as diversion candidate");
                keptCandidates.Add(diversionCandidate);
            }

            Logger.Info2("candidates after filtering: " + string.Join(';', keptCandidates.Select(x => x.ConnectionAddress)));

            candidates.ForEach(c => sdp.SdpMessage.AudioDescription.RemoveMediaAttribute(c));
            keptCandidates.ForEach(c => sdp.SdpMessage.AudioDescription.AddMediaAttribute(c));
        }
    }
}
