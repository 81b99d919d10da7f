// Stand-in of the company server: the media side's SDP (RFC 4566/8866 text), an offer for incoming calls and an answer built from the client's offer.
using System.Security.Cryptography;
using System.Text;

namespace SoldeTor.StubServer
{
    public static class Sdp
    {
        /// <summary>Audio codecs the server's media side takes, by rtpmap encoding name.</summary>
        static readonly string[] Codecs = { "opus", "PCMU", "PCMA", "G722", "telephone-event" };

        /// <summary>Static payload types that may come without an rtpmap line.</summary>
        static readonly Dictionary<string, string> StaticTypes = new() { ["0"] = "PCMU/8000", ["8"] = "PCMA/8000", ["9"] = "G722/8000" };

        /// <summary>SHA-256 fingerprint of the server certificate, used as the DTLS fingerprint of the media side.</summary>
        public static string Fingerprint { get; set; } = Format(SHA256.HashData(RandomNumberGenerator.GetBytes(32)));

        public static string Format(byte[] hash) => string.Join(":", hash.Select(b => b.ToString("X2")));

        public static bool IsValid(string sdp) =>
            sdp != null && sdp.TrimStart().StartsWith("v=0") && Lines(sdp).Any(l => l.StartsWith("m="));

        static string[] Lines(string sdp) => sdp.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        static string Random(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(RandomNumberGenerator.GetItems<char>(chars, length));
        }

        static void Header(StringBuilder sb)
        {
            sb.Append("v=0\r\n").Append($"o=- {RandomNumberGenerator.GetInt32(int.MaxValue)} 2 IN IP4 127.0.0.1\r\n").Append("s=-\r\n").Append("t=0 0\r\n");
        }

        static void Transport(StringBuilder sb, int port, string setup)
        {
            sb.Append("c=IN IP4 127.0.0.1\r\n")
              .Append($"a=ice-ufrag:{Random(8)}\r\n").Append($"a=ice-pwd:{Random(24)}\r\n")
              .Append($"a=fingerprint:sha-256 {Fingerprint}\r\n").Append($"a=setup:{setup}\r\n");
            Candidate(sb, port);
        }

        static void Candidate(StringBuilder sb, int port) =>
            sb.Append($"a=candidate:1 1 udp 2130706431 127.0.0.1 {port} typ host\r\n");

        /// <summary>An audio offer (Opus, PCMA, PCMU, DTMF events) as the server sends it for an incoming call.</summary>
        public static string Offer()
        {
            int port = 40000 + RandomNumberGenerator.GetInt32(20000);
            var sb = new StringBuilder();
            Header(sb);
            sb.Append("a=group:BUNDLE 0\r\n").Append($"m=audio {port} UDP/TLS/RTP/SAVPF 111 8 0 101\r\n");
            Transport(sb, port, "actpass");
            sb.Append("a=mid:0\r\n").Append("a=sendrecv\r\n").Append("a=rtcp-mux\r\n")
              .Append("a=rtpmap:111 opus/48000/2\r\n").Append("a=fmtp:111 minptime=10;useinbandfec=1\r\n")
              .Append("a=rtpmap:8 PCMA/8000\r\n").Append("a=rtpmap:0 PCMU/8000\r\n")
              .Append("a=rtpmap:101 telephone-event/8000\r\n").Append("a=fmtp:101 0-15\r\n")
              .Append($"a=ssrc:{RandomNumberGenerator.GetInt32(int.MaxValue)} cname:{Random(16)}\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// The answer to an offer: each m= section mirrored with the codecs both sides have (rejected with port 0
        /// when none), the answerer's direction and DTLS role, own ICE credentials and fingerprint, and a loopback host candidate.
        /// </summary>
        public static string Answer(string offer)
        {
            var lines = Lines(offer);
            int port = 40000 + RandomNumberGenerator.GetInt32(20000);
            var sb = new StringBuilder();
            Header(sb);
            var bundle = lines.TakeWhile(l => !l.StartsWith("m=")).FirstOrDefault(l => l.StartsWith("a=group:"));
            if (bundle != null)
            {
                sb.Append(bundle).Append("\r\n");
            }
            for (int i = 0; i < lines.Length; i++)
            {
                if (!lines[i].StartsWith("m="))
                {
                    continue;
                }
                var section = lines.Skip(i + 1).TakeWhile(l => !l.StartsWith("m=")).ToList();
                var m = lines[i][2..].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string media = m[0], proto = m.Length > 2 ? m[2] : "RTP/AVP";
                var maps = section.Where(l => l.StartsWith("a=rtpmap:") && l.Contains(' ')).GroupBy(l => l[9..l.IndexOf(' ')])
                    .ToDictionary(g => g.Key, g => g.First()[(g.First().IndexOf(' ') + 1)..]);
                var formats = m.Skip(3).Where(pt =>
                {
                    string map = maps.TryGetValue(pt, out var v) ? v : StaticTypes.GetValueOrDefault(pt);
                    return media == "audio" && map != null && Codecs.Any(c => map.StartsWith(c + "/", StringComparison.OrdinalIgnoreCase));
                }).ToList();
                string mid = section.FirstOrDefault(l => l.StartsWith("a=mid:"));
                if (formats.Count == 0)
                {
                    sb.Append($"m={media} 0 {proto} {(m.Length > 3 ? m[3] : "0")}\r\n");
                    if (mid != null)
                    {
                        sb.Append(mid).Append("\r\n");
                    }
                    sb.Append("a=inactive\r\n");
                    continue;
                }
                sb.Append($"m={media} {port} {proto} {string.Join(" ", formats)}\r\n");
                string offeredSetup = section.FirstOrDefault(l => l.StartsWith("a=setup:"))?[8..] ?? "actpass";
                Transport(sb, port, offeredSetup == "active" ? "passive" : "active");
                if (mid != null)
                {
                    sb.Append(mid).Append("\r\n");
                }
                string direction = section.FirstOrDefault(l => l is "a=sendrecv" or "a=sendonly" or "a=recvonly" or "a=inactive") ?? "a=sendrecv";
                sb.Append(direction switch { "a=sendonly" => "a=recvonly", "a=recvonly" => "a=sendonly", _ => direction }).Append("\r\n");
                if (section.Contains("a=rtcp-mux"))
                {
                    sb.Append("a=rtcp-mux\r\n");
                }
                foreach (var pt in formats)
                {
                    if (maps.TryGetValue(pt, out var map))
                    {
                        sb.Append($"a=rtpmap:{pt} {map}\r\n");
                    }
                    foreach (var fmtp in section.Where(l => l.StartsWith($"a=fmtp:{pt} ")))
                    {
                        sb.Append(fmtp).Append("\r\n");
                    }
                }
                sb.Append($"a=ssrc:{RandomNumberGenerator.GetInt32(int.MaxValue)} cname:{Random(16)}\r\n");
            }
            return sb.ToString();
        }
    }
}
