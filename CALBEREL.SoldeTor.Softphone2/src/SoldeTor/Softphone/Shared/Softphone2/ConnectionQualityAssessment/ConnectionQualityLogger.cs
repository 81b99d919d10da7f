/*
 * Samples call statistics every three seconds while started, and writes two log lines per sample:
 * a connection quality snapshot and a speaker buffer snapshot. Start arms a timer whose callback
 * asks the connection for its stats. The result arrives asynchronously in LogConnectionStats,
 * which drops samples without usable audio figures and turns the rest into a QoSSnapshot. That
 * snapshot has rates computed against the previous accepted sample and is smoothed against the
 * last three snapshots. Round-trip time comes from the filter manager when it has a filter for the
 * sender's stream, otherwise from the raw stats. The previous stats, speaker stats and snapshot
 * history live in fields, so each sample depends on the one accepted before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FM.IceLink;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Shared.Softphone2.ConnectionQualityAssessment
{
    /// <summary>
    /// Every log line it writes carries both the call id and the short call id, between a BEGIN and
    /// an END marker.
    /// </summary>
    internal class ConnectionQualityLogger : IConnectionQualityLogger
    {
        /// <summary>
        /// Serves as both the delay before the first read and the period between reads; rates still
        /// use the stats' own timestamps, so a late read widens the interval instead of skewing the
        /// numbers.
        /// </summary>
        private static readonly TimeSpan _MOSValuesReadInterval = TimeSpan.FromSeconds(3);

        private readonly Connection _connection;
        private readonly CALBEREL.SoldeTor.Softphone2.RemoteMedia _remoteMedia;
        private readonly CALBEREL.SoldeTor.Logging.ILogWithLevel _logger;
        /// <summary>
        /// Created disarmed, with due time and period -1 (Timeout.Infinite); Start and Stop only
        /// change its schedule.
        /// </summary>
        private readonly Timer _MOSValuesTimer;
        /// <summary>
        /// Makes repeated Start or Stop calls do nothing, so BEGIN and END are each logged once per
        /// start/stop pair.
        /// </summary>
        private bool _MOSValuesTimerStarted;
        /// <summary>
        /// Last stats that passed IsValidForQoS; null until the first accepted sample, so the first
        /// snapshot has no send or receive rates.
        /// </summary>
        private ConnectionStats _previousStats;
        /// <summary>
        /// Null until the first logged sample, which makes both speaker deltas -1 on that line.
        /// </summary>
        private CALBEREL.SoldeTor.Softphone2.SpeakerStats _previousSpeakerStats;
        private readonly Guid _callId;
        private readonly long _shortCallId;
        /// <summary>
        /// Last three unfiltered snapshots, newest at index 0; slots stay null until three samples
        /// have been logged.
        /// </summary>
        private readonly QoSSnapshot[] _previousQoS = new QoSSnapshot[3];
        private readonly RoundTripTimeFilterManager _roundTripTimeFilter;

        internal ConnectionQualityLogger(Connection connection, CALBEREL.SoldeTor.Softphone2.RemoteMedia remoteMedia, RoundTripTimeFilterManager roundTripTimeFilter, CALBEREL.SoldeTor.Logging.ILogWithLevel logger, Guid callId, long shortCallId)
        {
            _connection = connection;
            _remoteMedia = remoteMedia;
            _logger = logger;
            _callId = callId;
            _shortCallId = shortCallId;

            _roundTripTimeFilter = roundTripTimeFilter;

            _MOSValuesTimer = new Timer(a => { ReadMOSValues(); }, null, -1, -1);
        }

        public void Start()
        {
            try
            {
                if (!_MOSValuesTimerStarted)
                {
                    _logger.Info2($"CallId:{_callId} #STATS#{_shortCallId}#BEGIN#");
                    _MOSValuesTimer.Change(_MOSValuesReadInterval, _MOSValuesReadInterval);
                    _MOSValuesTimerStarted = true;
                }
            }
            catch (Exception)
            {
                _logger.Info2($"CallId:{_callId} MOS Values Timer error");
            }
        }

        public void Stop()
        {
            try
            {
                if (_MOSValuesTimerStarted)
                {
                    // Disarming the timer does not wait for a callback already running, and
                    // LogConnectionStats does not check this flag, so a pending stats request can
                    // still log after END.
                    _MOSValuesTimerStarted = false;
                    _MOSValuesTimer.Change(-1, -1);
                    _logger.Info2($"CallId:{_callId} #STATS#{_shortCallId}#END#");
                }
            }
            catch (Exception)
            {
                _logger.Info2($"CallId:{_callId} MOS Values Timer error");
            }
        }

        private void ReadMOSValues()
        {
            try
            {
                // GetStats completes asynchronously; only a synchronous failure is caught here,
                // and LogConnectionStats catches its own errors.
                _connection.GetStats().Then(LogConnectionStats);
            }
            catch (Exception e)
            {
                _logger.Warn2($"Failed to read connection stats: {e}");
            }
        }

        private void LogConnectionStats(ConnectionStats connectionStats)
        {
            try
            {
                // A rejected sample leaves every previous-state field unchanged, so the next rates
                // span back to the last accepted sample.
                if (!IsValidForQoS(connectionStats))
                    return;

                // The manager's lookup is the round-trip-time override: it gets the sender's
                // synchronization source and the raw value, and returns the filter's value or the
                // raw one as fallback.
                var currentSnapshot = ToQoSSnapshot(connectionStats, _previousStats, _roundTripTimeFilter.TryGetRoundTripTime);
                // The history is read before the shift below, so the new snapshot is filtered
                // against the three before it.
                var filteredSnapshot = currentSnapshot.ApplyMedianFilter(_previousQoS);

                if (_previousQoS.Length > 0)
                {
                    for (var i = _previousQoS.Length - 1; i > 0; i--)
                    {
                        _previousQoS[i] = _previousQoS[i - 1];
                    }

                    // The unfiltered snapshot is stored, so smoothing always works on raw values.
                    _previousQoS[0] = currentSnapshot;
                }

                var speakerStatistics = _remoteMedia.GetStats();
                var speakerUnderruns = -1;
                var speakerOverruns = -1;

                // A delta is taken only when the current count is not -1 and has not gone down;
                // otherwise it stays -1. Example: previous underruns 4, current 7 gives 3.
                if (_previousSpeakerStats != null)
                {
                    if (speakerStatistics.UnderrunCount > -1 && _previousSpeakerStats.UnderrunCount <= speakerStatistics.UnderrunCount)
                        speakerUnderruns = speakerStatistics.UnderrunCount - _previousSpeakerStats.UnderrunCount;

                    if (speakerStatistics.OverrunCount > -1 && _previousSpeakerStats.OverrunCount <= speakerStatistics.OverrunCount)
                        speakerOverruns = speakerStatistics.OverrunCount - _previousSpeakerStats.OverrunCount;
                }

                var oldSpeakerUnderruns = _previousSpeakerStats?.UnderrunCount ?? -1;

                // This recomputes the delta from the current and previous totals. With totals 10
                // and then 15, the delta is 15 - 10 = 5.
                if (speakerUnderruns > 0 && oldSpeakerUnderruns > -1)
                {
                    speakerUnderruns = speakerStatistics.UnderrunCount - oldSpeakerUnderruns;
                    if (speakerUnderruns < 0)
                    {
                        speakerUnderruns = -1;
                    }
                }

                // Stored only after the snapshot is built, because ToQoSSnapshot above still needs
                // the previous stats.
                _previousStats = connectionStats;
                _previousSpeakerStats = speakerStatistics;

                _logger.Info2($"CallId:{_callId} #STATS#{_shortCallId}# {filteredSnapshot}");
                // Each counter is printed as total/delta, with -1 as the delta when none could be
                // computed.
                _logger.Info2(
                    $"CallId:{_callId} #STATS#{_shortCallId}# Audio-Snapshot SPK: Buffered-ms: {speakerStatistics.BufferedSize}{";\t"}BufferSize-ms: {speakerStatistics.BufferSize}{";\t"}Underrun-#: {speakerStatistics.UnderrunCount}/{speakerUnderruns}{";\t"}Overrun-#: {speakerStatistics.OverrunCount}/{speakerOverruns}");
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e, $"CallId:{_callId}");
            }
        }

        /// <summary>
        /// Rejects stats with no primary media stream, a receiver whose jitter is zero or less, or
        /// a sender with a negative round-trip time. A missing receiver or sender passes, because a
        /// lifted comparison with null is false. Any exception while reading counts as invalid.
        /// </summary>
        private static bool IsValidForQoS(ConnectionStats stats)
        {
            // Assumes only one audio stream

            if (stats == null)
                return false;

            try
            {
                var streamOrReceiverStatistics = stats.MediaStream;
                if (streamOrReceiverStatistics == null)
                    return false;

                if (streamOrReceiverStatistics.Receiver?.Jitter <= 0)
                    return false;

                if (streamOrReceiverStatistics.Sender?.RoundTripTime < 0)
                    return false;

                return true;
            }
            catch
            {
                // Ignore
            }

            return false;
        }

        /// <summary>
        /// Every figure starts at -1, meaning unavailable, and an exception keeps whatever was
        /// filled in before it. If no stream has received or sent a packet yet, QoSSnapshot.Empty
        /// is returned. The codec name comes from the receiver when it has one, otherwise from the
        /// sender.
        /// </summary>
        private static QoSSnapshot ToQoSSnapshot(ConnectionStats currentStats, ConnectionStats previousStats = null, Func<long, int, int> overwriteRoundTripTime = null)
        {
            var timestamp = DateTime.MinValue;
            string description = null;
            var MOS = -1d;
            int jitterInMS = -1;
            int roundTripTimeInMS = -1;
            int sendKBits = -1;
            int sendPackets = -1;
            int receiveKBits = -1;
            int receivePackets = -1;
            double lostInPercent = -1f;
            var receiveOrSend = false;
            var txDisabled = false;

            try
            {
                if (currentStats != null)
                {
                    var streamOrReceiverStatistics = currentStats.MediaStream;
                    if (streamOrReceiverStatistics != null)
                    {
						timestamp = streamOrReceiverStatistics.Timestamp;
                        // Falls back to the first stream in MediaStreams that has a receiver when
                        // the primary stream has none; the sender is found the same way below.
                        var receiver = streamOrReceiverStatistics.Receiver ?? currentStats.MediaStreams.FirstOrDefault(ms => ms.Receiver != null)?.Receiver;

                        if (receiver != null)
                        {
                            var codec = receiver.Codec;
                            jitterInMS = receiver.Jitter;

                            if (codec != null && string.IsNullOrWhiteSpace(description))
                            {
                                description = codec.Name;
                            }
                        }

                        (receiveKBits, receivePackets, lostInPercent) = CalculateReceiverStats(currentStats, previousStats);

                        SelectReceivers(currentStats);
                        if (!receiveOrSend)
                        {
                            if (HasReceivedAnyPackets(currentStats))
                                receiveOrSend = true;
                        }

                        var sender = streamOrReceiverStatistics.Sender ?? currentStats.MediaStreams.FirstOrDefault(ms => ms.Sender != null)?.Sender;

                        if (sender != null)
                        {
                            var roundTripTime = sender.RoundTripTime;
                            if (overwriteRoundTripTime != null)
                                roundTripTime = overwriteRoundTripTime(sender.SynchronizationSource, roundTripTime);

                            roundTripTimeInMS = roundTripTime;

                            var codec = sender.Codec;
                            if (codec != null && string.IsNullOrWhiteSpace(description))
                            {
                                description = codec.Name;
                            }
                        }
                        else if (receiveOrSend)
                        {
                            txDisabled = true;
                        }

                        (sendKBits, sendPackets) = CalculateSenderStats(currentStats, previousStats);

                        if (!receiveOrSend)
                        {
                            if (HasSentAnyPackets(currentStats))
                                receiveOrSend = true;
                        }

                    }
                }
            }
            catch
            { }

            if (!receiveOrSend)
                return QoSSnapshot.Empty;

            // The tuple records whether the connection is host, reflexive or relayed, each false
            // when stats are null.
            return new QoSSnapshot(timestamp, description, MOS, jitterInMS, roundTripTimeInMS, sendKBits, sendPackets, receiveKBits, receivePackets, lostInPercent, (currentStats?.IsHost ?? false, currentStats?.IsReflexive ?? false, currentStats?.IsRelayed ?? false), txDisabled);
        }

        private static bool HasReceivedAnyPackets(ConnectionStats stats)
        {
            return stats.MediaStreams.Any(ms => ms.Receiver?.PacketsReceived > 0);
        }

        private static bool HasSentAnyPackets(ConnectionStats stats)
        {
            return stats.MediaStreams.Any(ms => ms.Sender?.PacketsSent > 0);
        }

        private static List<MediaReceiverStats> SelectReceivers(ConnectionStats stats)
        {
            return stats.MediaStreams.Select((ms) => ms.Receiver).Where(x => x != null).ToList();
        }

        private static List<MediaSenderStats> SelectSenders(ConnectionStats stats)
        {
            return stats.MediaStreams.Select((ms) => ms.Sender).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Matches streams by Id, with two null Ids counting as equal; the matched pair only
        /// supplies the time interval.
        /// </summary>
        private static readonly IEqualityComparer<MediaReceiverStats> CompareReceiverStats = new CALBEREL.Common.LambdaEqualityComparer<MediaReceiverStats>((s1, s2) => string.Equals(s1?.Id, s2?.Id));

        private static readonly IEqualityComparer<MediaSenderStats> CompareSenderStats = new CALBEREL.Common.LambdaEqualityComparer<MediaSenderStats>((s1, s2) => string.Equals(s1?.Id, s2?.Id));

        /// <summary>
        /// Returns kbit/s and packets/s between the previous and current stats. Either value is -1
        /// when both samples lack senders, share no sender Id, give a non-positive interval, or
        /// fail the sign check. Totals are summed over all senders. Example: 24,000 more bytes over
        /// 3,000 ms gives 24,000 × 8 / 3,000 = 64 kbit/s, since bits per millisecond equal kbit/s,
        /// and 150 more packets gives 150 / 3 = 50 packets/s. A zero byte difference leaves the bit
        /// rate at -1.
        /// </summary>
        private static (int sendKBits, int sendPackets) CalculateSenderStats(ConnectionStats currentStats, ConnectionStats previousStats)
        {
            var sendKBits = -1;
            var sendPackets = -1;

            var currentSenders = SelectSenders(currentStats);

            if (currentSenders.Count > 0 && previousStats != null)
            {
                var previousSenders = SelectSenders(previousStats);

                if (previousSenders.Count > 0)
                {
                    var firstEqualItems = FindFirstEqualItems(currentSenders, previousSenders, CompareSenderStats);

                    if (firstEqualItems != null)
                    {
                        var totalMilliseconds = firstEqualItems.Value.item1.Timestamp - firstEqualItems.Value.item2.Timestamp;

                        if (totalMilliseconds > TimeSpan.Zero)
                        {
                            var bytesSent = currentSenders.Sum(x => x.BytesSent) - previousSenders.Sum(x => x.BytesSent);

                            if (bytesSent > 0)
                                sendKBits = (int)((bytesSent * 8) / totalMilliseconds.TotalMilliseconds);

                            var packetsSent = currentSenders.Sum(x => x.PacketsSent) - previousSenders.Sum(x => x.PacketsSent);
                            if (packetsSent >= 0)
                                sendPackets = (int)(packetsSent / totalMilliseconds.TotalSeconds);
                        }
                    }
                }
            }

            return (sendKBits, sendPackets);
        }

        /// <summary>
        /// Follows the sender rules, except that a zero byte difference yields 0 kbit/s. Loss
        /// counts lost plus discarded packets against lost plus received. It is taken over the
        /// interval only when more than 10 packets arrived in it. Example: lost 2, discarded 1 and
        /// received 147 gives 100 × 3 / 149 ≈ 2.0 %.
        /// </summary>
        private static (int receiveKBits, int receivePackets, double lostInPercent) CalculateReceiverStats(ConnectionStats currentStats, ConnectionStats previousStats)
        {
            var ReceiveKBits = -1;
            var ReceivePackets = -1;
            var LostInPercent = -1d;

            var currentReceivers = SelectReceivers(currentStats);

            if (currentReceivers.Count > 0 && previousStats != null)
            {
                var previousReceivers = SelectReceivers(previousStats);

                if (previousReceivers.Count > 0)
                {
                    var firstEqualItems = FindFirstEqualItems(currentReceivers, previousReceivers, CompareReceiverStats);

                    if (firstEqualItems != null)
                    {
                        var totalMilliseconds = firstEqualItems.Value.item1.Timestamp - firstEqualItems.Value.item2.Timestamp;

                        if (totalMilliseconds > TimeSpan.Zero)
                        {
                            var bytesReceived = currentReceivers.Sum(x => x.BytesReceived) - previousReceivers.Sum(x => x.BytesReceived);
                            if (bytesReceived >= 0)
                                ReceiveKBits = (int)((bytesReceived * 8) / totalMilliseconds.TotalMilliseconds);

                            var packetsReceived = currentReceivers.Sum(x => x.PacketsReceived) - previousReceivers.Sum(x => x.PacketsReceived);
                            if (packetsReceived >= 0)
                                ReceivePackets = (int)(packetsReceived / totalMilliseconds.TotalSeconds);

                            if (packetsReceived > 10)
                            {
                                var packetsLost = (double)(currentReceivers.Sum(x => x.PacketsLost) - previousReceivers.Sum(x => x.PacketsLost));
                                var packetsDiscarded = (double)(currentReceivers.Sum(x => x.PacketsDiscarded) - previousReceivers.Sum(x => x.PacketsDiscarded));
                                if (packetsLost >= 0)
                                    LostInPercent = 100 * (packetsLost + packetsDiscarded) / (packetsLost + packetsReceived);
                            }
                        }
                    }
                }
            }

            // Without an interval figure, loss falls back to the cumulative totals, computed only
            // once some receiver has received packets.
            if (currentReceivers.Any(x => x.PacketsReceived > 0) && LostInPercent == -1)
            {
                var totalPacketsLost = (double)currentReceivers.Sum(x => x.PacketsLost);
                var totalPacketsDiscarded = (double)currentReceivers.Sum(x => x.PacketsDiscarded);
                LostInPercent = 100 * (totalPacketsLost + totalPacketsDiscarded) / (totalPacketsLost + currentReceivers.Sum(x => x.PacketsReceived));
            }

            // Discarded packets are not in the divisor, so the ratio can pass 100; such a value is
            // reported as -1.
            if (LostInPercent > 100)
                LostInPercent = -1;

            return (ReceiveKBits, ReceivePackets, LostInPercent);
        }

        /// <summary>
        /// Returns the first matching pair in list1 order, or null when a list is null or nothing
        /// matches; without a comparer it uses Comparer&lt;T&gt;.Default. Cost grows with the
        /// product of the list lengths.
        /// </summary>
        private static (T item1, T item2)? FindFirstEqualItems<T>(IEnumerable<T> list1, IEnumerable<T> list2, IEqualityComparer<T> equals = null)
        {
            if (list1 == null || list2 == null)
                return null;

            foreach (var item1 in list1)
            {
                foreach (var item2 in list2)
                {
                    if (equals != null)
                    {
                        if (equals.Equals(item1, item2))
                            return (item1, item2);
                    }
                    else if (Comparer<T>.Default.Compare(item1, item2) == 0)
                        return (item1, item2);
                }
            }

            return null;
        }
    }
}
