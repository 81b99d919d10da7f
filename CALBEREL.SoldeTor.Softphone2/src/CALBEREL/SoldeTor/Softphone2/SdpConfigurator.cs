/*
 * Rewrites the local ICE candidates in an SDP's audio section. Configure reads every candidate
 * attribute and keeps those of the requested IP versions. It then drops 192.0.0.x and fe-prefixed
 * addresses and removes any address listed for exclusion. Finally it deletes all original
 * candidates and adds the survivors back. The candidate addresses are logged before and after
 * filtering.
 */
using System.Collections.Generic;
using System.Linq;
using CALBEREL.SoldeTor.Logging;
using FM.IceLink;
using FM.IceLink.Sdp.Ice;

namespace CALBEREL.SoldeTor.Softphone2
{
    public class SdpConfigurator : ISdpConfigurator
    {
        protected ILogWithLevel Logger;

        public SdpConfigurator(ILogWithLevel logger)
        {
            this.Logger = logger;
        }

        public virtual void Configure(SessionDescription sdp, AddressType[] ipVersions, IEnumerable<string> candidatesToBeFilteredOut=null)
        {
            FilterLocalCandidates(sdp, ipVersions, candidatesToBeFilteredOut);
        }

        private void FilterLocalCandidates(SessionDescription sdp, AddressType[] ipVersions, IEnumerable<string> candidatesToBeFilteredOut = null)
        {

            var candidates = GetCandidates(sdp);
            Logger.Info2("candidates before filtering: " + string.Join(';', candidates.Select(x=>x.ConnectionAddress)));

            var filteredCandidates = FilterCandidates(candidates, ipVersions, candidatesToBeFilteredOut);
            Logger.Info2("candidates after filtering: " + string.Join(';', filteredCandidates.Select(x => x.ConnectionAddress)));

            // All originals are removed before the filtered ones are added back, so the section
            // ends with exactly the filtered list, with IPv4 grouped before IPv6.
            candidates.ForEach(c => sdp.SdpMessage.AudioDescription.RemoveMediaAttribute(c));
            filteredCandidates.ForEach(c => sdp.SdpMessage.AudioDescription.AddMediaAttribute(c));
        }

        /// <summary>
        /// Runs the filters in order: IP version, then dummy addresses, then the caller's
        /// exclusions. It is protected, so subclasses can call it.
        /// </summary>
        protected List<CandidateAttribute> FilterCandidates(List<CandidateAttribute> candidates, AddressType[] ipVersions, IEnumerable<string> candidatesToBeFilteredOut = null)
        {
            var filteredCandidatesWithIPType = GetCandidatesWithIpTypes(candidates, ipVersions);
            var filteredCandidatesWithoutDummyIP = RemoveDummyAddresses(filteredCandidatesWithIPType);
            var result = RemoveFilteredCandidates(filteredCandidatesWithoutDummyIP, candidatesToBeFilteredOut);
            return result;
        }

        private List<CandidateAttribute> RemoveFilteredCandidates(List<CandidateAttribute> candidates, IEnumerable<string> candidatesToBeFilteredOut=null)
        {
            // A null or empty exclusion list returns the input list itself. Otherwise a candidate
            // survives only if its address equals no entry, using exact, case-sensitive string
            // comparison.
            if (candidatesToBeFilteredOut?.Any() == true)
            {
                Logger.Info2("filtering out " +string.Join(';', candidatesToBeFilteredOut));
                return candidates.Where(x => candidatesToBeFilteredOut.All(y => !x.ConnectionAddress.Equals(y)))
                    .ToList();
            }

            return candidates;
        }

        private List<CandidateAttribute> RemoveDummyAddresses(List<CandidateAttribute> candidates)
        {
            return candidates.Where(a =>
                {
                    // Addresses starting with 192.0.0 are dropped, as are addresses beginning with
                    // "fe", which covers IPv6 link-local fe80:: addresses.
                    if (a.ConnectionAddress.StartsWith("192.0.0"))
                    {
                        Logger.Info2(
                            $"Candidate {a.ConnectionAddress}:{a.Port} type {a.CandidateType} is filtered out as dummy IP address");
                        return false;
                    }

                    if (a.ConnectionAddress.StartsWith("fe"))
                    {
                        Logger.Info2(
                            $"Candidate {a.ConnectionAddress}:{a.Port} type {a.CandidateType} is filtered out as link local ipv6 address");
                        return false;
                    }

                    return true;
                }
            ).ToList();
        }

        private static List<CandidateAttribute> GetCandidatesWithIpTypes(List<CandidateAttribute> candidates, AddressType[] ipVersions)
        {
            var shouldIncludeIPv4 = ipVersions.Contains(AddressType.IPV4);
            var shouldIncludeIPv6 = ipVersions.Contains(AddressType.IPV6);
            var filteredCandidates = new List<CandidateAttribute>();
            if (shouldIncludeIPv4)
            {
                filteredCandidates.AddRange(candidates.Where(x => x.ConnectionAddress.Contains(".")));
            }

            if (shouldIncludeIPv6)
            {
                filteredCandidates.AddRange(candidates.Where(x => x.ConnectionAddress.Contains(":")));
            }

            return filteredCandidates;
        }

        protected static List<CandidateAttribute> GetCandidates(SessionDescription sdp)
        {
            // Only the audio media description is read; other sections are left untouched.
            return sdp.SdpMessage.AudioDescription.GetCandidateAttributes()
                .Select(a => a as CandidateAttribute).ToList();
        }
    }
}
