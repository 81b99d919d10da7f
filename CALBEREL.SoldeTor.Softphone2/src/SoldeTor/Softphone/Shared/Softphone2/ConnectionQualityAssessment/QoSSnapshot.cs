/*
 * Holds one set of call-quality measurements: codec, MOS, jitter, round-trip time, send and
 * receive rates, receive packet loss, and host, reflexive and relayed stream flags. When the
 * caller passes a MOS of -1, it computes the MOS from those values. ApplyMedianFilter smooths a
 * snapshot against neighbouring snapshots into a new one, and ToString renders the values for
 * logs. A valid snapshot can also act as a collector: AddNextSample stores it together with later
 * valid snapshots, and AnalyseSamples sums that list up as MOS band shares, averages, minima and
 * maxima.
 */
using FM.IceLink;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SoldeTor.Softphone.Shared.Softphone2.ConnectionQualityAssessment
{
	using SoldeTor.Softphone.Core;
	using SoldeTor.Softphone.Core.Logging;

	public class QoSSnapshot
	{
		/// <summary>
		/// Null until the first accepted AddNextSample; after that it holds this snapshot first,
		/// followed by each added sample in call order.
		/// </summary>
		List<QoSSnapshot> _samples;

		public QoSSnapshot(DateTime timestamp, string codecName, double mos, int jitter, int rtt, int txByteRate, int txPacketRate, int rxByteRate, int rxPacketRate, double rxPacketLossRate, (bool host, bool reflexive, bool relayed) streamInfo, bool txDisabled = false)
		{
			Timestamp = timestamp;
			CodecName = codecName;
			MOS = mos;
			Jitter = jitter;
			RoundTripTime = rtt;
			ByteRateTX = txByteRate;
			PacketRateTX = txPacketRate;
			ByteRateRX = rxByteRate;
			PacketRateRX = rxPacketRate;
			PacketLossRateRX = rxPacketLossRate;
			TXDisabled = txDisabled;
			// A MOS of -1 asks for a computed score. TXDisabled, RTT, jitter, loss and CodecName
			// must already be set here because CalculateMOS reads them, and CodecName must be
			// non-null or IndexOf throws. If CalculateMOS declines (jitter of 0, or a negative RTT
			// while sending), MOS stays -1.
			if (MOS == -1)
			{
				CalculateMOS();
			}
			IsHost = streamInfo.host;
			IsReflexive = streamInfo.reflexive;
			IsRelayed = streamInfo.relayed;
		}

		/// <summary>
		/// Returns a new snapshot in which each numeric field is the ToMedian of this value and the
		/// non-null snapshots given. It keeps this snapshot's timestamp, codec, stream flags and
		/// TXDisabled. With no non-null input it returns this same instance.
		/// </summary>
		public QoSSnapshot ApplyMedianFilter(params QoSSnapshot[] sequence)
		{
			if (sequence != null && sequence.Any(x => x != null))
			{
				var seq = sequence.Where(x => x != null).ToList();
				return new QoSSnapshot(Timestamp,
					CodecName,
					ToMedian(this.MOS, seq.Select(x => x.MOS)),
					ToMedian(this.Jitter, seq.Select(x => x.Jitter)),
					ToMedian(this.RoundTripTime, seq.Select(x => x.RoundTripTime)),
					ToMedian(this.ByteRateTX, seq.Select(x => x.ByteRateTX)),
					ToMedian(this.PacketRateTX, seq.Select(x => x.PacketRateTX)),
					ToMedian(this.ByteRateRX, seq.Select(x => x.ByteRateRX)),
					ToMedian(this.PacketRateRX, seq.Select(x => x.PacketRateRX)),
					ToMedian(this.PacketLossRateRX, seq.Select(x => x.PacketLossRateRX)), (IsHost, IsReflexive, IsRelayed), TXDisabled);
			}
			return this;
		}

		/// <summary>
		/// Adds value to the sequence, sorts it and averages the middle: the middle element for odd
		/// counts up to 3, two elements for even counts up to 4, three for odd counts over 4 and
		/// four for even counts over 4. For example, value 5 with 3,7,1,9 sorts to 1,3,5,7,9, idx
		/// is 2, and the result is (7+5+3)/3 = 5. Six values 1..6 give (5+4+3+2)/4 = 3 after
		/// integer division.
		/// </summary>
		private static int ToMedian(int value, IEnumerable<int> sequence)
		{
			if (sequence != null && sequence.Any())
			{
				var seq = sequence.ToList();
				seq.Add(value);
				seq.Sort();
				if (seq.Count % 2 == 0)
				{
					var idx = seq.Count / 2;
					if (seq.Count > 4)
					{
						return (seq[idx + 1] + seq[idx] + seq[idx - 1] + seq[idx - 2]) / 4;
					}
					else
					{
						return (seq[idx] + seq[idx - 1]) / 2;
					}
				}
				else
				{
					var idx = seq.Count / 2;
					if (seq.Count > 4)
					{
						return (seq[idx + 1] + seq[idx] + seq[idx - 1]) / 3;
					}
					else
					{
						return seq[idx];
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Uses the same selection as the int overload, but the division keeps fractions, so 1..6
		/// gives 3.5.
		/// </summary>
		private static double ToMedian(double value, IEnumerable<double> sequence)
		{
			if (sequence != null && sequence.Any())
			{
				var seq = sequence.ToList();
				seq.Add(value);
				seq.Sort();
				if (seq.Count % 2 == 0)
				{
					var idx = seq.Count / 2;
					if (seq.Count > 4)
					{
						return (seq[idx + 1] + seq[idx] + seq[idx - 1] + seq[idx - 2]) / 4;
					}
					else
					{
						return (seq[idx] + seq[idx - 1]) / 2;
					}
				}
				else
				{
					var idx = seq.Count / 2;
					if (seq.Count > 4)
					{
						return (seq[idx + 1] + seq[idx] + seq[idx - 1]) / 3;
					}
					else
					{
						return seq[idx];
					}
				}
			}
			return value;
		}

		public bool IsEmpty
		{
			get
			{
				// First a reference check against the shared Empty instance. Otherwise the
				// snapshot is empty only when Timestamp is MinValue, the codec is null or empty
				// and every numeric field is zero; TXDisabled and the stream flags are not
				// checked.
				if (this == Empty)
				{
					return true;
				}
				return this.Timestamp == DateTime.MinValue &&
					string.IsNullOrEmpty(this.CodecName) &&
					this.MOS == 0 &&
					this.Jitter == 0 &&
					this.RoundTripTime == 0 &&
					this.ByteRateTX == 0 &&
					this.PacketRateTX == 0 &&
					this.ByteRateRX == 0 &&
					this.PacketRateRX == 0 &&
					this.PacketLossRateRX == 0;
			}
		}

		public bool IsValid
		{
			get
			{
				if (this == Empty)
				{
					return false;
				}
				// Any positive measurement or a codec name makes the snapshot valid. Timestamp
				// doesn't count, and a MOS of -1 on its own doesn't either.
				return !string.IsNullOrEmpty(this.CodecName) ||
					this.MOS > 0 ||
					this.Jitter > 0 ||
					this.RoundTripTime > 0 ||
					this.ByteRateTX > 0 ||
					this.PacketRateTX > 0 ||
					this.ByteRateRX > 0 ||
					this.PacketRateRX > 0 ||
					this.PacketLossRateRX > 0;
			}
		}

		/// <summary>
		/// MOS is 0, not -1, so building Empty never runs CalculateMOS.
		/// </summary>
		public static readonly QoSSnapshot Empty = new QoSSnapshot(DateTime.MinValue, string.Empty, 0, 0, 0, 0, 0, 0, 0, 0.0, (false, false, false));

		public DateTime Timestamp { get; private set; }
		public string CodecName { get; private set; }
		public bool TXDisabled { get; private set; }
		public bool IsHost { get; }
		public bool IsReflexive { get; }
		public bool IsRelayed { get; }
		public int ByteRateTX { get; private set; }
		public int PacketRateTX { get; private set; }
		public int RoundTripTime { get; private set; }
		public int ByteRateRX { get; private set; }
		public int PacketRateRX { get; private set; }
		public int Jitter { get; private set; }
		public double PacketLossRateRX { get; private set; }
		public double MOS { get; private set; }

		public string MOSDescription
		{
			get { return MOSToDescription(this.MOS); }
		}

		public override string ToString()
		{
			return ToString(true);
		}

		public string ToString(bool singleLineFormat)
		{
			var sb = new System.Text.StringBuilder();
			string BreakFormat()
			{
				return singleLineFormat ? ";\t" : System.Environment.NewLine;
			}

			sb.AppendFormat("QoS-Snapshot({0}, {1}){2}", this.Timestamp.ToString("HH:mm:ss.fff"), this.CodecName, BreakFormat());
			sb.AppendFormat("MOS: {0:0.0}/{1}{2}", this.MOS, this.MOSDescription, BreakFormat());
			sb.AppendFormat("Jitter-ms: {0}{1}", this.Jitter, BreakFormat());
			sb.AppendFormat("RTT-ms: {0}{1}", this.RoundTripTime, BreakFormat());
			sb.AppendFormat("TX-kbit/s: {0}{1}", this.ByteRateTX, BreakFormat());
			sb.AppendFormat("TX-Packets/s: {0}{1}", this.PacketRateTX, BreakFormat());
			sb.AppendFormat("RX-Kbit/s: {0}{1}", this.ByteRateRX, BreakFormat());
			sb.AppendFormat("RX-Packets/s: {0}{1}", this.PacketRateRX, BreakFormat());
			sb.AppendFormat("RX-PacketLoss%: {0:0.0}{1}", this.PacketLossRateRX, BreakFormat());
			// Stream flags print in uppercase when set and in lowercase when not, so a host-only
			// stream prints Hxr.
			sb.AppendFormat("StreamInfo: {0}{1}", TraceFlags(('h', IsHost), ('x', IsReflexive), ('r', IsRelayed)), BreakFormat());
			sb.AppendFormat("TX-disabled: {0}{1}", TXDisabled, BreakFormat());
			return sb.ToString();
		}

		static string TraceFlags(params (char flag, bool isSet)[] flags)
		{
			if (flags == null || flags.Length == 0)
			{
				return "";
			}
			var sb = new StringBuilder();
			foreach (var flag in flags)
			{
				if (flag.isSet)
				{
					sb.Append(char.ToUpperInvariant(flag.flag));
				}
				else
				{
					sb.Append(char.ToLowerInvariant(flag.flag));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// MOS calculation for G711, G722 and Opus classes
		/// for details see https://gi.grandstream.com/resources/documentation-center/how-calculate-mos
		/// </summary>
		bool CalculateMOS()
		{
			var rtt = this.RoundTripTime;
			if (rtt < 0 && TXDisabled)
			{
				//fix for unidirectional ('read-only', with no possible transmit to determine rtt) qos - PT RX
				rtt = 0;
			}

			// Jitter must be strictly positive; with zero jitter, MOS keeps the value it came in
			// with.
			if (rtt >= 0 && this.PacketLossRateRX >= 0 && this.Jitter > 0)
			{
				var R0 = 93.2;
				var Is = 0.0;
				var MOSLQmax = 4.7;

				// A codec name containing opus, in any case, raises the cap to 5.0 and the base R
				// to 100, and adds 0.25 to the score. Other codecs use 93.2 and cap at 4.7.
				if (this.CodecName.IndexOf("opus", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					MOSLQmax = 5.0;
					R0 = 100.0;
					Is = 0.25;
				}

				var R = 0.0;
				// Effective delay is 10 ms plus RTT plus twice the jitter, and the penalty gets
				// steeper from 160 on. Example for a non-opus codec with RTT 40, jitter 10 and
				// loss 1.0: d = 70, R = 93.2 - 1.75 - 2.5 = 88.95, and MOS = 1 + 3.113 + 0.199 ≈
				// 4.31, which is under the 4.7 cap.
				var d = 10.0 + rtt + (Jitter * 2.0);
				if (d < 160)
				{
					R = R0 - (d / 40);
				}
				else
				{
					R = R0 - ((d - 120) / 10);
				}
				//Packet loss is additional impairment factor that impacts the score. 
				//The minus factor of - 2.5 is just a working example factor.
				//It should be tuned accordingly depending on codec Robustness and Packet Loss Concealment(PLC) ability.
				R = R - (2.5 * this.PacketLossRateRX);

				//Truncating the score between 0 and 100
				if (R < 0.0) R = 0.0;
				if (R > 100.0) R = 100.0;

				this.MOS = Is + 1.0 + (0.035 * R) + (0.000007 * R) * (R - 60.0) * (100.0 - R);
				if (this.MOS > MOSLQmax)
				{
					this.MOS = MOSLQmax;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// These bands match the ones AnalyseSamples counts. Zero or below, including an uncomputed
		/// -1, reads as an error, and anything above 5.9 reads as overflow.
		/// </summary>
		public static string MOSToDescription(double MOS)
		{
			if (MOS <= 0)
			{
				return "<err>";
			}
			if (MOS > 5.9)
			{
				return "<overflow>";
			}
			else if (MOS < 1.5)
			{
				return "bad";
			}
			else if (MOS < 2.5)
			{
				return "poor";
			}
			else if (MOS < 3.5)
			{
				return "fair";
			}
			else if (MOS < 4.5) //G722 5.0 Opus 5.0
			{
				return "good";
			}
			return "excellent";
		}

		/// <summary>
		/// Throws if this snapshot isn't valid. Null samples, invalid samples and this snapshot
		/// itself are ignored, but the same other snapshot added twice is stored twice. The first
		/// accepted sample makes SampleCount jump from 0 to 2, because this snapshot is stored as
		/// well.
		/// </summary>
		public void AddNextSample(QoSSnapshot sample)
		{
			if (!IsValid)
			{
				throw new InvalidOperationException();
			}
			if (sample?.IsValid != true)
			{
				return;
			}
			if (sample == this)
			{
				return;
			}
			if (_samples == null)
			{
				_samples = new List<QoSSnapshot> { this };
			}
			_samples.Add(sample);
		}

		public int SampleCount => _samples?.Count ?? 0;
		public (int samples, string codec, (double MOSh, double MOSa, double MOSw, double MOSb, double MOSv) MOSStats, (double MOSavg, int jitterAvg, int rttAvg, double pplAvg) averages, (double MOSmin, int jitterMin, int rttMin, double pplMin) min, (double MOSmax, int jitterMax, int rttMax, double pplMax) max)? AnalyseSamples()
		{
			// Returns null until a sample has been accepted, so the Average, Min and Max calls
			// below never see an empty list.
			if (this.SampleCount == 0)
			{
				return null;
			}
			var seq = _samples.ToList();
			// The codec reported comes from the list's head, which is this snapshot. Band shares
			// split MOS at 4.5, 3.5, 2.5 and 1.5 and are given as fractions of the count. Jitter,
			// RTT and packet-loss averages are rounded to ints with Math.Round, while the MOS
			// average keeps its fraction.
			return (seq.Count,
				seq[0].CodecName,
				(seq.Count(x => x.MOS >= 4.5) / (double)seq.Count,
					seq.Count(x => x.MOS < 4.5 && x.MOS >= 3.5) / (double)seq.Count,
					seq.Count(x => x.MOS < 3.5 && x.MOS >= 2.5) / (double)seq.Count,
					seq.Count(x => x.MOS < 2.5 && x.MOS >= 1.5) / (double)seq.Count,
					seq.Count(x => x.MOS < 1.5) / (double)seq.Count),
				(seq.Select(x => x.MOS).Average(),
					(int)Math.Round(seq.Select(x => x.Jitter).Average()),
					(int)Math.Round(seq.Select(x => x.RoundTripTime).Average()),
					(int)Math.Round(seq.Select(x => x.PacketLossRateRX).Average())),
				(seq.Select(x => x.MOS).Min(),
					seq.Select(x => x.Jitter).Min(),
					seq.Select(x => x.RoundTripTime).Min(),
					seq.Select(x => x.PacketLossRateRX).Min()),
				(seq.Select(x => x.MOS).Max(),
					seq.Select(x => x.Jitter).Max(),
					seq.Select(x => x.RoundTripTime).Max(),
					seq.Select(x => x.PacketLossRateRX).Max()));
		}
	}
}
