/*
 * Base class for round-trip-time filters. ProcessReportBlock turns an RTCP report block into a raw
 * RTT sample and passes it to the subclass's Update. No more than once per ten seconds, it then
 * logs the filtered RoundTripTime against warning and critical thresholds. Construct picks the
 * subclass for a FilterType and sets its Type and SynchronizationSource.
 */
using FM.IceLink;
using System;
using System.Collections.Generic;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Shared.Softphone2.ConnectionQualityAssessment
{
	internal abstract class RoundTripTimeFilter
	{
		private NetworkTimeProtocol _NetworkTimeProtocol = new NetworkTimeProtocol(0);
		private int _RoundTripTimeReportDelayTicks = 10 * (int)Constants.TicksPerSecond;
		private long _LastRoundTripTimeReportSystemTimestamp = -1;
		/// <summary>
		/// Thresholds in ms: above 750 logs the critical line and above 300 the warning line, so a
		/// filtered 500 logs the warning.
		/// </summary>
		private int _RoundTripTimeWarning = 300;
		private int _RoundTripTimeCritical = 750;

		//--diagnostic
		readonly List<(long rtt, long sflRAW, long sflReportBlock, long sflUnpacked, long sflDiagRender, long sflDiagDecode, long transportTimestamp)> _diagnostic = new List<(long, long, long, long, long, long, long)>();

		public enum FilterType
		{
			CALBEREL,
			IceLink
		}

		public FilterType Type { get; private set; }

		public long SynchronizationSource { get; private set; }

		/// <summary>
		/// IceLink filters are named with a "CALBEREL." prefix; any undefined enum value throws.
		/// </summary>
		public static RoundTripTimeFilter Construct(FilterType type = FilterType.CALBEREL, long synchronizationSource = 0)
		{
			// Type and SynchronizationSource are set by object initializers, which run after the
			// subclass constructor, so that constructor can't read them.
			switch (type)
			{
				case FilterType.CALBEREL:
					return new CALBERELRoundTripTimeFilter { Type = type, SynchronizationSource = synchronizationSource };
				case FilterType.IceLink:
					return new IceLinkRoundTripTimeFilter($"CALBEREL.{type}") { Type = type, SynchronizationSource = synchronizationSource };
				default:
					throw new ArgumentOutOfRangeException(nameof(type));
			}
		}

		public abstract int RoundTripTime { get; }

		/// <summary>
		/// must be called by FilterType.CALBEREL
		/// </summary>
		public abstract void Update(int roundTripTime);

		internal void ProcessReportBlock(ReportBlock reportBlock, long transportSystemTimestamp)
		{
			// A zero LSR means no sender report has been seen yet, per RTCP, so there is nothing
			// to measure against; 0xFFFF is skipped as well.
			if (reportBlock.LastSenderReportTimestamp > 0 &&
				reportBlock.LastSenderReportTimestamp != 0xFFFF)
			{
				//get round-trip time
				var sflRAW = (long)_NetworkTimeProtocol.CompactNtpToTicks(reportBlock.LastSenderReportTimestamp);
				var sflReportBlock = reportBlock.DelaySinceLastSenderReport * Constants.TicksPerSecond / 65536;//convert ntp time into ticks[0, 2147483647]
				var sflUnpacked = _NetworkTimeProtocol.CompactNtpToTicks(_NetworkTimeProtocol.TicksToCompactNtp(transportSystemTimestamp));
				var sflDiagRender = sflUnpacked;
				//correct value overflow to get round-trip time (must be in ms so 1 second = 1000 ms so maximum value to fit in 16-bit unsigned short value is 65535000 
				if (sflUnpacked < sflRAW)
				{
					sflUnpacked += 65536 * (long)Constants.TicksPerSecond;
				}
				// RTT = arrival - LSR - DLSR, all in ticks, with DLSR counted in 1/65536-second
				// units. For example, arrival at 1000.25 s, LSR at 1000.00 s and a DLSR of 13107
				// (about 0.2 s) give about 50 ms. If the arrival time has wrapped below LSR, one
				// 65536-second wrap is added first.
				var r = (sflUnpacked - sflRAW - sflReportBlock);
				var rtt = r / Constants.TicksPerMillisecond;

				// Negative results are clamped to 0 before the subclass sees them.
				Update((int)MathAssistant.Max(0, rtt));

				//diag trace
				_diagnostic.Add((rtt, sflRAW, reportBlock.LastSenderReportTimestamp, sflReportBlock, sflUnpacked, sflDiagRender, transportSystemTimestamp));

				var nowTimestamp = ManagedStopwatch.GetTimestamp();

				// The first accepted block only starts the timer, so the first log comes from a
				// block that arrives more than ten seconds later. The value logged is the filtered
				// RoundTripTime after this Update, not the raw sample.
				if (_LastRoundTripTimeReportSystemTimestamp == -1)
				{
					_LastRoundTripTimeReportSystemTimestamp = nowTimestamp;
				}
				if ((nowTimestamp - _LastRoundTripTimeReportSystemTimestamp) > _RoundTripTimeReportDelayTicks)
				{
					if (RoundTripTime > _RoundTripTimeCritical)
					{
						LogSoftphone.Instance.Info2($"{Type}: Critical network conditions detected! Round trip time is estimated to be {RoundTripTime}ms, exceeding critical threshold of {_RoundTripTimeCritical}ms.");
					}
					else if (RoundTripTime > _RoundTripTimeWarning)
					{
						LogSoftphone.Instance.Info2($"{Type}: Poor network conditions detected! Round trip time is estimated to be {RoundTripTime}ms, exceeding warning threshold {_RoundTripTimeWarning}ms.");
					}
					else
					{
						LogSoftphone.Instance.Info2($"{Type}: Round trip time is estimated to be {RoundTripTime}ms.");
					}
					_LastRoundTripTimeReportSystemTimestamp = nowTimestamp;
				}
			}
		}
	}
}
