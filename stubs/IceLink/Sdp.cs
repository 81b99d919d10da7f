// Stand-in for the WebRTC media library's SDP model (FM.IceLink.Sdp), written from the app's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using FM.IceLink.Sdp.Ice;

namespace FM.IceLink
{
    public enum SessionDescriptionType
    {
        Offer,
        Answer
    }

    /// <summary>
    /// An offer or answer: its type and its SDP message.
    /// </summary>
    public class SessionDescription
    {
        public SessionDescriptionType Type { get; set; }
        public Sdp.Message SdpMessage { get; set; }
    }
}

namespace FM.IceLink.Sdp
{
    /// <summary>
    /// An "a=" line: a name and an optional value.
    /// </summary>
    public class Attribute
    {
        private readonly string _value;

        internal Attribute(string name, string value = null)
        {
            Name = name;
            _value = value;
        }

        internal string Name { get; }
        internal virtual string Value => _value;

        public override string ToString() => Value == null ? $"a={Name}" : $"a={Name}:{Value}";

        internal static Attribute Parse(string text)
        {
            var colon = text.IndexOf(':');
            var name = colon < 0 ? text : text.Substring(0, colon);
            var value = colon < 0 ? null : text.Substring(colon + 1);
            switch (name)
            {
                case "mid":
                    return new MediaStreamIdAttribute(value ?? string.Empty);
                case "candidate":
                    return CandidateAttribute.ParseValue(value ?? string.Empty) ?? new Attribute(name, value);
                default:
                    return new Attribute(name, value);
            }
        }
    }

    /// <summary>
    /// "a=mid:&lt;id&gt;": the identifier of a media section.
    /// </summary>
    public class MediaStreamIdAttribute : Attribute
    {
        public MediaStreamIdAttribute(string id)
            : base("mid", id)
        {
        }

        internal string Id => Value;
    }

    /// <summary>
    /// A media section: its "m=" line, the lines under it and its attributes.
    /// </summary>
    public class MediaDescription
    {
        private readonly List<string> _fields = new List<string>();
        private readonly List<Attribute> _attributes = new List<Attribute>();

        internal MediaDescription(string media, int port, string protocol, IEnumerable<string> formats)
        {
            Media = media;
            Port = port;
            Protocol = protocol;
            Formats = formats.ToArray();
        }

        internal string Media { get; }
        internal int Port { get; }
        internal string Protocol { get; }
        internal string[] Formats { get; }

        public MediaStreamIdAttribute GetMediaStreamIdentifierAttribute()
        {
            lock (_attributes)
            {
                return _attributes.OfType<MediaStreamIdAttribute>().FirstOrDefault();
            }
        }

        public void AddMediaAttribute(Attribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }
            lock (_attributes)
            {
                _attributes.Add(attribute);
            }
        }

        public bool RemoveMediaAttribute(Attribute attribute)
        {
            lock (_attributes)
            {
                return _attributes.Remove(attribute);
            }
        }

        public Attribute[] GetCandidateAttributes()
        {
            lock (_attributes)
            {
                return _attributes.Where(a => a is CandidateAttribute).ToArray();
            }
        }

        internal Attribute[] GetAttributes(string name)
        {
            lock (_attributes)
            {
                return _attributes.Where(a => a.Name == name).ToArray();
            }
        }

        internal string GetAttributeValue(string name) => GetAttributes(name).FirstOrDefault()?.Value;

        internal string GetField(char type)
        {
            var prefix = type + "=";
            return _fields.FirstOrDefault(f => f.StartsWith(prefix, StringComparison.Ordinal))?.Substring(2);
        }

        internal void AddField(string line) => _fields.Add(line);

        internal void AppendTo(StringBuilder sb)
        {
            sb.Append("m=").Append(Media).Append(' ').Append(Port.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(Protocol);
            foreach (var f in Formats)
            {
                sb.Append(' ').Append(f);
            }
            sb.Append("\r\n");
            foreach (var f in _fields)
            {
                sb.Append(f).Append("\r\n");
            }
            lock (_attributes)
            {
                foreach (var a in _attributes)
                {
                    sb.Append(a).Append("\r\n");
                }
            }
        }
    }

    /// <summary>
    /// An SDP message (RFC 4566): the session lines and attributes, then the media sections.
    /// </summary>
    public class Message
    {
        private readonly List<string> _fields = new List<string>();
        private readonly List<Attribute> _attributes = new List<Attribute>();
        private readonly List<MediaDescription> _media = new List<MediaDescription>();

        public MediaDescription[] MediaDescriptions => _media.ToArray();

        public MediaDescription AudioDescription => _media.FirstOrDefault(m => m.Media == "audio");

        internal Attribute[] SessionAttributes => _attributes.ToArray();

        internal string GetField(char type)
        {
            var prefix = type + "=";
            return _fields.FirstOrDefault(f => f.StartsWith(prefix, StringComparison.Ordinal))?.Substring(2);
        }

        public static Message Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new FormatException("SDP text is empty.");
            }
            var message = new Message();
            MediaDescription current = null;
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.TrimEnd('\r').Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.Length < 2 || line[1] != '=' || !char.IsLetter(line[0]))
                {
                    throw new FormatException($"Invalid SDP line: '{line}'.");
                }
                var type = line[0];
                var value = line.Substring(2);
                if (type == 'm')
                {
                    current = ParseMediaLine(value);
                    message._media.Add(current);
                }
                else if (type == 'a')
                {
                    var attribute = Attribute.Parse(value);
                    if (current == null)
                    {
                        message._attributes.Add(attribute);
                    }
                    else
                    {
                        current.AddMediaAttribute(attribute);
                    }
                }
                else if (current == null)
                {
                    message._fields.Add(line);
                }
                else
                {
                    current.AddField(line);
                }
            }
            if (message.GetField('v') == null)
            {
                throw new FormatException("SDP text has no 'v=' line.");
            }
            return message;
        }

        private static MediaDescription ParseMediaLine(string value)
        {
            var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3)
            {
                throw new FormatException($"Invalid SDP media line: 'm={value}'.");
            }
            var portText = parts[1];
            var slash = portText.IndexOf('/');
            if (slash >= 0)
            {
                portText = portText.Substring(0, slash);
            }
            if (!int.TryParse(portText, NumberStyles.None, CultureInfo.InvariantCulture, out var port))
            {
                throw new FormatException($"Invalid port in SDP media line: 'm={value}'.");
            }
            return new MediaDescription(parts[0], port, parts[2], parts.Skip(3));
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var f in _fields)
            {
                sb.Append(f).Append("\r\n");
            }
            foreach (var a in _attributes)
            {
                sb.Append(a).Append("\r\n");
            }
            foreach (var m in _media)
            {
                m.AppendTo(sb);
            }
            return sb.ToString();
        }
    }
}

namespace FM.IceLink.Sdp.Ice
{
    /// <summary>
    /// "a=candidate:" (RFC 8839): foundation, component, transport, priority, address, port, type
    /// and any extension fields, kept as they were.
    /// </summary>
    public class CandidateAttribute : Attribute
    {
        internal CandidateAttribute(string foundation, int componentId, string protocol, long priority, string connectionAddress, int port, string candidateType, string extensions = null)
            : base("candidate")
        {
            Foundation = foundation;
            ComponentId = componentId;
            Protocol = protocol;
            Priority = priority;
            ConnectionAddress = connectionAddress;
            Port = port;
            CandidateType = candidateType;
            Extensions = extensions;
        }

        internal string Foundation { get; }
        internal int ComponentId { get; }
        internal string Protocol { get; }
        internal long Priority { get; }
        public string ConnectionAddress { get; }
        public int Port { get; }
        public string CandidateType { get; }
        internal string Extensions { get; }

        internal override string Value
        {
            get
            {
                var text = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} typ {6}",
                    Foundation, ComponentId, Protocol, Priority, ConnectionAddress, Port, CandidateType);
                return string.IsNullOrEmpty(Extensions) ? text : text + " " + Extensions;
            }
        }

        internal static CandidateAttribute ParseValue(string value)
        {
            var p = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 8 || p[6] != "typ"
                || !int.TryParse(p[1], NumberStyles.None, CultureInfo.InvariantCulture, out var component)
                || !long.TryParse(p[3], NumberStyles.None, CultureInfo.InvariantCulture, out var priority)
                || !int.TryParse(p[5], NumberStyles.None, CultureInfo.InvariantCulture, out var port))
            {
                return null;
            }
            var extensions = p.Length > 8 ? string.Join(" ", p.Skip(8)) : null;
            return new CandidateAttribute(p[0], component, p[2], priority, p[4], port, p[7], extensions);
        }
    }
}
