/*
 * Logs audio quality for one call while it is running. A timer, armed by Start and disarmed by
 * Stop, fires every three seconds and asks the connection for its stats asynchronously. When the
 * stats arrive, they become a QoSSnapshot plus a speaker-buffer line, both written to the log.
 * Rates and loss come from the difference between the current sample and the one kept from the
 * previous accepted tick, so each tick depends on state left by the one before. The last three raw
 * snapshots form a short history that is passed to ApplyMedianFilter with each new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALBEREL.Common;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Softphone2;
using FM.IceLink;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    /// <summary>
    /// Holds state between timer ticks: the previous connection stats, the previous speaker stats
    /// and three past snapshots, all read and replaced inside LogConnectionStats.
    /// </summary>
    class
        ConnectionQualityLogger : IConnectionQualityLogger
    {
        /// <summary>
        /// Period of the stats timer and therefore the nominal gap between the two samples whose
        /// differences become the per-interval rates.
        /// </summary>
        private static readonly TimeSpan _MOSValuesReadInterval = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Stats are matched across samples only by Id; string.Equals counts two null Ids as equal,
        /// and the null-conditional lets a null stats object compare through a null Id.
        /// </summary>
        private static readonly IEqualityComparer<MediaReceiverStats> CompareReceiverStats = new LambdaEqualityComparer2<MediaReceiverStats>((s1, s2) => string.Equals(s1?.Id, s2?.Id));
        private static readonly IEqualityComparer<MediaSenderStats> CompareSenderStats = new LambdaEqualityComparer2<MediaSenderStats>((s1, s2) => string.Equals(s1?.Id, s2?.Id));
        private readonly Connection _connection;
        private readonly RemoteMedia _remoteMedia;
        private readonly ILogWithLevel _logger;
        private readonly Timer _MOSValuesTimer;
        private bool _MOSValuesTimerStarted;
        /// <summary>
        /// Stats from the last accepted tick. Until the first valid sample this is null, so the
        /// first snapshot leaves rates at -1 and uses cumulative loss.
        /// </summary>
        private ConnectionStats _previousStats;
        private SpeakerStats _previousSpeakerStats;
        /// <summary>
        /// The newest snapshot sits at index 0; entries stay null until three valid ticks have
        /// passed.
        /// </summary>
        private readonly QoSSnapshot[] _previousQoS = new QoSSnapshot[3];
        private readonly Guid _callId;
        private readonly long _shortCallId;
        /// <summary>
        /// Supplies TryGetRoundTripTime, whose result replaces the round trip reported by the
        /// sender stats.
        /// </summary>
        private readonly RoundTripTimeFilterManager _roundTripTimeFilter;

        internal ConnectionQualityLogger(Connection connection, RemoteMedia remoteMedia, RoundTripTimeFilterManager roundTripTimeFilter, ILogWithLevel logger, Guid callId, long shortCallId)
        {
            _connection = connection;
            _remoteMedia = remoteMedia;
            _logger = logger;
            _callId = callId;
            _shortCallId = shortCallId;
            _roundTripTimeFilter = roundTripTimeFilter;

            // Due time and period are both Infinite, so the callback never runs until Start
            // changes them.
            _MOSValuesTimer = new Timer(a => ReadMOSValues(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            try
            {
                // The flag makes a repeated Start a no-op, so BEGIN is logged once per run and the
                // period is not restarted.
                if (!_MOSValuesTimerStarted)
                {
                    _logger.Info($"CallId:{_callId} #STATS#{_shortCallId}#BEGIN#");
                    // The first tick comes one interval after Start, then repeats at the same
                    // interval.
                    _MOSValuesTimer.Change(_MOSValuesReadInterval, _MOSValuesReadInterval);
                    _MOSValuesTimerStarted = true;
                }
            }
            catch (Exception)
            {
                // If Change throws, the flag stays false because it is set only after the call, so
                // a later Start tries again.
                _logger.Info($"CallId:{_callId} MOS Values Timer error");
            }
        }

        public void Stop()
        {
            try
            {
                // Stop without a prior Start does nothing and writes no END marker.
                if (_MOSValuesTimerStarted)
                {
                    // Cleared before Change, so even if Change throws the logger counts as stopped
                    // and a second Stop does nothing.
                    _MOSValuesTimerStarted = false;
                    _MOSValuesTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _logger.Info($"CallId:{_callId} #STATS#{_shortCallId}#END#");
                }
            }
            catch (Exception)
            {
                _logger.Info($"CallId:{_callId} MOS Values Timer error");
            }
        }

        /// <summary>
        /// Runs on the timer callback. Exceptions raised while starting GetStats are caught here;
        /// failures after the stats arrive are caught inside LogConnectionStats.
        /// </summary>
        private void ReadMOSValues()
        {
            try
            {
                _connection.GetStats().Then(connectionStats => LogConnectionStats(connectionStats));
            }
            catch (Exception ex)
            {
                _logger.Warn($"Failed to read connection stats: {ex}");

            }
        }

        private void LogConnectionStats(ConnectionStats connectionStats)
        {
            try
            {
                // An invalid sample returns before the stored previous values are replaced, so the
                // next valid tick is compared with the last valid one.
                if (IsValidForQoS(connectionStats))
                {
                    // This RTT line reads the audio stream, which is separate from the MediaStream
                    // checked by IsValidForQoS and used for the snapshot.
                    MediaSenderStats audioSender = connectionStats?.AudioStream?.Sender;
                    if (audioSender != null)
                    {
                        _logger.Info($"-------- RTT:{audioSender.RoundTripTime}");
                        _logger.Info($"------- netQuality:{audioSender.NetworkQuality}, {audioSender.BytesSent}");
                    }

                    // Rates are computed against _previousStats, and the round trip can be
                    // replaced through the filter keyed on the sender's synchronization source.
                    QoSSnapshot cur = ToQoSSnapshot(connectionStats, _previousStats, _roundTripTimeFilter.TryGetRoundTripTime);
                    // The filter sees only earlier snapshots; cur joins the history afterwards, so
                    // it is never part of its own window.
                    QoSSnapshot sn = cur.ApplyMedianFilter(_previousQoS);

                    if (_previousQoS.Length > 0)
                    {
                        // Shifts the history right by one and drops the oldest entry: [A,B,C] with
                        // new D becomes [D,A,B].
                        for (int i = _previousQoS.Length - 1; i > 0; i--)
                        {
                            _previousQoS[i] = _previousQoS[i - 1];
                        }
                        _previousQoS[0] = cur;
                    }

                    var speakerStats = _remoteMedia.GetStats();
                    // -1 marks an unknown delta: no earlier speaker sample, a counter reported as
                    // -1, or a counter lower than last time. Example: previous underrun 4 and
                    // current 7 give 3, logged as "7/3".
                    int deltaUnderrunCount = -1;
                    int deltaOverrunCount = -1;
                    if (_previousSpeakerStats != null)
                    {
                        if ((speakerStats.UnderrunCount > -1) && (_previousSpeakerStats.UnderrunCount <= speakerStats.UnderrunCount))
                        {
                            deltaUnderrunCount = speakerStats.UnderrunCount - _previousSpeakerStats.UnderrunCount;
                        }
                        if ((speakerStats.OverrunCount > -1) && (_previousSpeakerStats.OverrunCount <= speakerStats.OverrunCount))
                        {
                            deltaOverrunCount = speakerStats.OverrunCount - _previousSpeakerStats.OverrunCount;
                        }
                    }
                    // A positive delta is recomputed from the current and previous absolute
                    // underrun counts. If the result falls below zero it is logged as -1, the same
                    // marker used for an unknown value.
                    int speakerPlugInScore = _previousSpeakerStats?.UnderrunCount ?? -1;
                    if ((deltaUnderrunCount > 0) && (speakerPlugInScore > -1))
                    {
                        deltaUnderrunCount = speakerStats.UnderrunCount - speakerPlugInScore;
                        if (deltaUnderrunCount < 0)
                        {
                            deltaUnderrunCount = -1;
                        }
                    }
                    // Both baselines are replaced only after the snapshot and deltas are built,
                    // because those computations read the old values.
                    _previousStats = connectionStats;
                    _previousSpeakerStats = speakerStats;
                    // The #STATS#shortId# tag matches the BEGIN and END markers from Start and
                    // Stop, so one call's lines can be grouped.
                    _logger.Info($"CallId:{_callId} #STATS#{_shortCallId}# {sn}");
                    _logger.Info($"CallId:{_callId} #STATS#{_shortCallId}# Audio-Snapshot SPK: Buffered-ms: {speakerStats.BufferedSize}{";\t"}BufferSize-ms: {speakerStats.BufferSize}{";\t"}Underrun-#: {speakerStats.UnderrunCount}/{deltaUnderrunCount}{";\t"}Overrun-#: {speakerStats.OverrunCount}/{deltaOverrunCount}");
                }
            }
            catch (Exception ex)
            {
                // Errors go to the shared softphone log, not _logger. A failure before the
                // baselines are stored leaves them unchanged for the next tick, and the timer
                // keeps running.
                LogSoftphone.Instance.Error(ex, $"CallId:{_callId}");
            }
        }

        /// <summary>
        /// Accepts a sample only when the primary media stream exists and neither jitter nor round
        /// trip holds its not-yet-ready value.
        /// </summary>
        private static bool IsValidForQoS(ConnectionStats stats)
        {
            if (stats == null)
            {
                return false;
            }
            try
            {
                var ms = stats.MediaStream;
                if (ms == null)
                {
                    return false;
                }
                // A missing receiver makes the lifted comparison false, so the check passes; only
                // a present receiver with jitter 0 or below rejects the sample.
                if (ms.Receiver?.Jitter <= 0)    // (-1) wenn dem Remote-Peer kein RTCP-Paket geschickt worden ist (Verbindungsaufbau noch nicht fertig)
                {
                    return false;
                }
                // A missing sender likewise passes; only a negative round trip rejects.
                if (ms.Sender?.RoundTripTime < 0) // (-1) wenn noch kein RTCP-Paket angekommen ist (Verbindungsaufbau noch nicht fertig)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// Builds one snapshot from a single sample, with previousStats as the base for
        /// per-interval rates. Each field starts as -1, null or MinValue and keeps that value when
        /// it can't be computed.
        /// </summary>
        private static QoSSnapshot ToQoSSnapshot(
              ConnectionStats currentStats
            , ConnectionStats previousStats = null
            , Func<long, int, int> overwriteRoundTripTime = null)
        {

            DateTime timestamp = DateTime.MinValue;
            string codecName = null;
            double callDurationInSeconds = -1;
            int jitterMs = -1;
            int roundTripMs = -1;
            int receivePacketsPerSecond = -1;
            int sendingPacketsPerSecond = -1;
            int receiveBitsPerSecond = -1;
            int sendingBitsPerSecond = -1;
            double receiveLostInPercent = -1;
            bool hasReceiver = false;
            bool hasSender = false;
            try
            {
                if (currentStats != null)
                {
                    var stream = currentStats.MediaStream;
                    if (stream != null)
                    {
                        timestamp = stream.Timestamp;

                        // Falls back to the first stream in MediaStreams that has a receiver when
                        // the primary stream has none.
                        MediaReceiverStats currentReceiver = stream.Receiver ?? currentStats.MediaStreams?.FirstOrDefault(ms => ms.Receiver != null)?.Receiver;
                        if (currentReceiver != null)
                        {

                            var receiveCodec = currentReceiver.Codec;
                            jitterMs = currentReceiver.Jitter;
                            // The receive codec name takes priority; the sender's codec is used
                            // only when this left the name empty.
                            if (receiveCodec != null)
                            {
                                if (string.IsNullOrWhiteSpace(codecName))
                                {
                                    codecName = receiveCodec.Name;
                                }
                            }
                        }

                        // Byte and packet totals are summed over all receivers, while the elapsed
                        // time comes from one matched receiver pair.
                        var currentReceivers = currentStats.MediaStreams.Select(ms => ms.Receiver).Where(x => x != null).ToList();
                        if (currentReceivers.Count > 0)
                        {
                            if (previousStats != null)
                            {
                                var previousReceivers = previousStats.MediaStreams.Select(ms => ms.Receiver).Where(x => x != null).ToList();
                                if (previousReceivers.Count > 0)
                                {
                                    var receiversFoundInBothLists = FindFirstEqualItems(
                                        currentReceivers, previousReceivers, CompareReceiverStats);
                                    if (receiversFoundInBothLists.HasValue)
                                    {
                                        // The delta > 0 check below prevents division by zero and
                                        // negative rates when timestamps repeat or go backwards.
                                        TimeSpan delta = receiversFoundInBothLists.Value.first.Timestamp - receiversFoundInBothLists.Value.second.Timestamp;
                                        if (delta > TimeSpan.Zero)
                                        {
                                            long difBytesReceived =
                                                (currentReceivers.Sum(x => x.BytesReceived) -
                                                 previousReceivers.Sum(x => x.BytesReceived));
                                            if (difBytesReceived >= 0)
                                            {
                                                // Bits are divided by elapsed milliseconds: 24000
                                                // bytes over 3000 ms gives 192000 / 3000 = 64.
                                                receiveBitsPerSecond = (int)(difBytesReceived * 8 / delta.TotalMilliseconds);
                                            }
                                            long difPacketsReceived =
                                                (currentReceivers.Sum(x => x.PacketsReceived) -
                                                 previousReceivers.Sum(x => x.PacketsReceived));
                                            if (difPacketsReceived >= 0)
                                            {
                                                // Packets are divided by elapsed seconds: 150
                                                // packets over 3 s gives 50.
                                                receivePacketsPerSecond = (int)(difPacketsReceived / delta.TotalSeconds);
                                            }
                                            // With 10 or fewer new packets, the interval loss
                                            // stays -1 and the cumulative fallback below fills it.
                                            if (difPacketsReceived > 10)
                                            {
                                                double difPacketsLost =
                                                    (currentReceivers.Sum(x => x.PacketsLost) -
                                                     previousReceivers.Sum(x => x.PacketsLost));
                                                double difPacketsDiscarded =
                                                    (currentReceivers.Sum(x => x.PacketsDiscarded) -
                                                     previousReceivers.Sum(x => x.PacketsDiscarded));
                                                if (difPacketsLost >= 0)
                                                {
                                                    // Discarded packets count in the numerator but not
                                                    // the denominator: 3 lost, 2 discarded and 95
                                                    // received give 100*5/98, about 5.1 percent.
                                                    receiveLostInPercent = 100 *
                                                                           (difPacketsLost + difPacketsDiscarded) /
                                                                           (difPacketsLost + difPacketsReceived);
                                                }
                                            }
                                        }

                                    }
                                }
                            }

                            if (currentReceivers.Any(x => x.PacketsReceived > 0))
                            {
                                hasReceiver = true;
                            }
                            // With no usable previous sample, loss uses totals since the stream
                            // began, with the same formula.
                            if (hasReceiver && receiveLostInPercent == -1)
                            {
                                double sumPacketsLost = currentReceivers.Sum(x => x.PacketsLost);
                                double sumPacketsDiscarted = currentReceivers.Sum(x => x.PacketsDiscarded);
                                receiveLostInPercent = 100 * (sumPacketsLost + sumPacketsDiscarted) /
                                                              (sumPacketsLost + currentReceivers.Sum(x => x.PacketsReceived));
                            }
                            // Any result above 100 percent is reported as unknown (-1).
                            if (receiveLostInPercent > 100)
                            {
                                receiveLostInPercent = -1;
                            }
                        }
                        // Uses the same fallback to the first stream with a sender as the receiver
                        // lookup does.
                        MediaSenderStats currentSender = stream.Sender ?? currentStats.MediaStreams?.FirstOrDefault(ms => ms.Sender != null)?.Sender;
                        if (currentSender != null)
                        {
                            roundTripMs = currentSender.RoundTripTime;
                            if (overwriteRoundTripTime != null)
                            {
                                // The filter receives the sender's synchronization source and the
                                // reported round trip, and its return value is used as is.
                                roundTripMs = overwriteRoundTripTime(currentSender.SynchronizationSource, roundTripMs);
                            }

                            var sendCodec = currentSender.Codec;
                            if (sendCodec != null)
                            {
                                if (string.IsNullOrWhiteSpace(codecName))
                                {
                                    codecName = sendCodec.Name;
                                }
                            }
                        }
                        else if (hasReceiver)
                        {
                            hasSender = true; // 2017-09-15: Anruf in Konferenz gehalten oder MediaElement abgekoppelt -> gilt dieses nicht als Fehler
                        }

                        var currentSenders = currentStats.MediaStreams.Select(ms => ms.Sender).Where(x => x != null).ToList();
                        if (currentSenders.Count > 0)
                        {
                            if (previousStats != null)
                            {
                                var previousSenders = previousStats.MediaStreams.Select(ms => ms.Sender).Where(x => x != null).ToList();
                                if (previousSenders.Count > 0)
                                {
                                    // Sender rates use the same matching as receivers. Here a zero
                                    // byte difference leaves the bit rate at -1, while a zero
                                    // packet difference gives 0.
                                    var receiversFoundInBothLists = FindFirstEqualItems(
                                        currentSenders, previousSenders, CompareSenderStats);
                                    if (receiversFoundInBothLists.HasValue)
                                    {
                                        TimeSpan delta = receiversFoundInBothLists.Value.first.Timestamp - receiversFoundInBothLists.Value.second.Timestamp;
                                        if (delta > TimeSpan.Zero)
                                        {
                                            long difBytesSent =
                                                (currentSenders.Sum(x => x.BytesSent) -
                                                 previousSenders.Sum(x => x.BytesSent));

                                            if (difBytesSent > 0)
                                            {
                                                sendingBitsPerSecond = (int)(difBytesSent * 8 / delta.TotalMilliseconds);
                                            }

                                            long difPacketsSent =
                                                (currentSenders.Sum(x => x.PacketsSent) -
                                                 previousSenders.Sum(x => x.PacketsSent));

                                            if (difPacketsSent >= 0)
                                            {
                                                sendingPacketsPerSecond = (int)(difPacketsSent / delta.TotalSeconds);
                                            }
                                        }
                                    }
                                }
                            }

                            // A sender with traffic also counts as activity, so a send-only call
                            // still gets a full snapshot instead of Empty.
                            if (!hasReceiver)
                            {
                                if (currentSenders.Any(x => x.PacketsSent > 0))
                                {
                                    hasReceiver = true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // An exception partway through keeps the fields already filled. If it happened before
            // any traffic was seen, the result is Empty.
            if (!hasReceiver)
            {
                return QoSSnapshot.Empty;
            }

            // The host, reflexive and relayed flags are taken straight from the connection stats
            // as one tuple.
            return new QoSSnapshot(
                  timestamp
                , codecName
                , callDurationInSeconds
                , jitterMs
                , roundTripMs
                , sendingBitsPerSecond
                , sendingPacketsPerSecond
                , receiveBitsPerSecond
                , receivePacketsPerSecond
                , receiveLostInPercent
                , (currentStats.IsHost, currentStats.IsReflexive, currentStats.IsRelayed)
                , hasSender
            );
        }

        /// <summary>
        /// Compares each item of list1 with every item of list2 in order and returns the first
        /// matching pair, with first from list1 and second from list2. Returns null when either
        /// list is null or nothing matches.
        /// </summary>
        private static (T first, T second)? FindFirstEqualItems<T>(IEnumerable<T> list1, IEnumerable<T> list2, IEqualityComparer<T> equals = null)
        {
            if (list1 == null || list2 == null)
            {
                return null;
            }
            foreach (var item1 in list1)
            {
                foreach (var item2 in list2)
                {
                    // Without a comparer, a zero result from Comparer<T>.Default.Compare counts as
                    // a match.
                    if (equals != null)
                    {
                        if (equals.Equals(item1, item2))
                        {
                            return (item1, item2);
                        }
                    }
                    else if (Comparer<T>.Default.Compare(item1, item2) == 0)
                    {
                        return (item1, item2);
                    }
                }
            }
            return null;
        }

    }
}
