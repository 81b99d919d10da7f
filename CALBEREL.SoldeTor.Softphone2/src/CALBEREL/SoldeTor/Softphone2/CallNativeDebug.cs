/*
 * Wires optional diagnostic logging onto the connection and its audio and data streams.
 * Gathering-state logging and the raised-control-frame handler, which feeds the shared
 * round-trip-time filter, are attached in every case. All other handlers depend on UseDebugEvents,
 * which returns false here, so in this code they are neither attached nor logged. Detach methods
 * mirror the attach methods: each stream removal sits in its own try/catch, so one failing removal
 * does not skip the rest. The handlers mostly log values read back from _connection instead of
 * from the event arguments.
 */
namespace CALBEREL.SoldeTor.Softphone2
{
    using System.Linq;
    using FM.IceLink;
    using CALBEREL.SoldeTor.Logging;
    using global::SoldeTor.Softphone.Core.Logging;

    public abstract partial class CallNative
    {
        /// <summary>
        /// Single switch for the debug handlers. The stream and data-stream attach and detach
        /// methods consult it, as does control-frame logging; the connection detach does not.
        /// </summary>
        private bool UseDebugEvents()
        {
            return false;
        }

        private void AttachConnectionDebugEvents(Connection connection)
        {
            // Attached before the switch check, so gathering-state changes are logged on every
            // connection.
            connection.OnGatheringStateChange += ConnectionOnGatheringStateChange;

            if (! UseDebugEvents())
            {
                return;
            }

            connection.OnExternalIdChange += ConnectionOnExternalIdChange;
            connection.OnLocalDescription += ConnectionOnLocalDescription;
            connection.OnRemoteCandidate += ConnectionOnRemoteCandidate;
            connection.OnRemoteDescription += ConnectionOnRemoteDescription;
            connection.OnRemoteRemoveStream += ConnectionOnRemoteRemoveStream;
            connection.OnSignallingStateChange += ConnectionOnSignallingStateChange;
        }

        /// <summary>
        /// Removes every connection handler, debug ones included, without consulting the switch.
        /// </summary>
        private void DetachConnectionDebugEvents(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            connection.OnGatheringStateChange -= ConnectionOnGatheringStateChange;

            connection.OnExternalIdChange -= ConnectionOnExternalIdChange;
            connection.OnLocalDescription -= ConnectionOnLocalDescription;
            connection.OnRemoteCandidate -= ConnectionOnRemoteCandidate;
            connection.OnRemoteDescription -= ConnectionOnRemoteDescription;
            connection.OnRemoteRemoveStream -= ConnectionOnRemoteRemoveStream;
            connection.OnSignallingStateChange -= ConnectionOnSignallingStateChange;
        }

        private void ConnectionOnExternalIdChange(string s1, string s2)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        /// <summary>
        /// Virtual, so derived call classes can extend or replace gathering-state handling.
        /// </summary>
        protected virtual void ConnectionOnGatheringStateChange(Connection connection)
        {
            LogSoftphone.Instance.Info($"gathering state {connection?.GatheringState}");
        }

        private void ConnectionOnLocalDescription(Connection connection, SessionDescription sdp)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void ConnectionOnRemoteCandidate(Connection connection, Candidate candidate)
        {
            LogSoftphone.Instance.Info($"Remote Candidate: {candidate?.ToJson()}");
        }

        private void ConnectionOnRemoteDescription(Connection connection, SessionDescription sdp)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void ConnectionOnRemoteRemoveStream(Stream stream)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void ConnectionOnSignallingStateChange(Connection connection)
        {
            LogSoftphone.Instance.Info($"signaling state {connection?.SignallingState}");
        }

        private void AttachDataStreamDebugEvents(DataStream dataStream)
        {
            // The switch is checked before the null test, so with debug events off a missing data
            // stream is not even logged.
            if (! UseDebugEvents())
            {
                return;
            }

            if (dataStream == null)
            {
                LogSoftphone.Instance.Info($"No data stream");

                return;
            }

            dataStream.OnDirectionChange += DataStreamOnDirectionChange;
            dataStream.OnDisabledChange += DataStreamOnDisabledChange;
            dataStream.OnStateChange += DataStreamOnStateChange;
        }

        private void DetachDataStreamDebugEvents(DataStream dataStream)
        {
            // Returns under the same condition as the attach method, so only what was attached is
            // removed.
            if (! UseDebugEvents())
            {
                return;
            }

            if (dataStream == null)
            {
                return;
            }

            try
            {
                dataStream.OnDirectionChange -= DataStreamOnDirectionChange;
            }
            catch
            {
            }

            try
            {
                dataStream.OnDisabledChange -= DataStreamOnDisabledChange;
            }
            catch
            {
            }

            try
            {
                dataStream.OnStateChange -= DataStreamOnStateChange;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs the current connection's data stream, not necessarily the stream that raised the
        /// event.
        /// </summary>
        private void DataStreamOnDirectionChange()
        {
            LogSoftphone.Instance.Info($"direction: {_connection?.DataStream?.Direction}.");
        }

        private void DataStreamOnDisabledChange()
        {
            LogSoftphone.Instance.Info($"disabled: {_connection?.DataStream?.Disabled}.");
        }

        private void DataStreamOnStateChange()
        {
            LogSoftphone.Instance.Info($"state: {_connection?.DataStream?.State}.");
        }

        /// <summary>
        /// A null stream is logged and skipped. Otherwise raised control frames are always hooked
        /// because the round-trip-time filter depends on them.
        /// </summary>
        private void AttachStreamDebugEvents(AudioStream audioStream)
        {
            if (audioStream == null)
            {
                LogSoftphone.Instance.Info($"No audio stream");

                return;
            }

            audioStream.OnRaiseControlFrames += StreamOnRaiseControlFrames;

            if (!UseDebugEvents())
            {
                return;
            }

            audioStream.OnDirectionChange += StreamOnDirectionChange;
            audioStream.OnDisabledChange += StreamOnDisabledChange;
            audioStream.OnDiscardBitrateNotification += StreamOnDiscardBitrateNotification;
            audioStream.OnDiscardBitrateRequest += StreamOnDiscardBitrateRequest;
            audioStream.OnDiscardOutboundControlFrame += StreamOnDiscardOutboundControlFrame;
            audioStream.OnDiscardOutboundDtmfTones += StreamOnDiscardOutboundDtmfTones;
            audioStream.OnLocalEncodingDisabled += StreamOnLocalEncodingDisabled;
            audioStream.OnLocalEncodingEnabled += StreamOnLocalEncodingEnabled;
            audioStream.OnMasterSynchronizeContextReady += StreamOnMasterSynchronizeContextReady;
            audioStream.OnPausedChange += StreamOnPausedChange;
            audioStream.OnProcessControlFrameResponses += StreamOnProcessControlFrameResponses;
            audioStream.OnProcessControlFrames += StreamOnProcessControlFrames;
            audioStream.OnRaiseControlFrameResponses += StreamOnRaiseControlFrameResponses;
            audioStream.OnReceiveDtmfTone += StreamOnReceiveDtmfTone;
            audioStream.OnReceiveDtmfToneChange += StreamOnReceiveDtmfToneChange;
            audioStream.OnReceiveFrame += StreamOnReceiveFrame;
            audioStream.OnSendDtmfTone += StreamOnSendDtmfTone;
            audioStream.OnSendDtmfToneChange += StreamOnSendDtmfToneChange;
            audioStream.OnSendFrame += StreamOnSendFrame;
            audioStream.OnStateChange += StreamOnStateChange;
        }

        private void DetachStreamDebugEvents(AudioStream audioStream)
        {
            if (audioStream == null)
            {
                return;
            }

            try
            {
                // Removed before the switch check, matching the unconditional subscription in
                // AttachStreamDebugEvents.
                audioStream.OnRaiseControlFrames -= StreamOnRaiseControlFrames;
            }
            catch
            {
            }

            // The remaining handlers were attached only with the switch on, so they are removed
            // only then.
            if (!UseDebugEvents())
            {
                return;
            }

            try
            {
                audioStream.OnDirectionChange -= StreamOnDirectionChange;
            }
            catch
            {
            }

            try
            {
                audioStream.OnDisabledChange -= StreamOnDisabledChange;
            }
            catch
            {
            }

            try
            {
                audioStream.OnDiscardBitrateNotification -= StreamOnDiscardBitrateNotification;
            }
            catch
            {
            }

            try
            {
                audioStream.OnDiscardBitrateRequest -= StreamOnDiscardBitrateRequest;
            }
            catch
            {
            }

            try
            {
                audioStream.OnDiscardOutboundControlFrame -= StreamOnDiscardOutboundControlFrame;
            }
            catch
            {
            }

            try
            {
                audioStream.OnDiscardOutboundDtmfTones -= StreamOnDiscardOutboundDtmfTones;
            }
            catch
            {
            }

            try
            {
                audioStream.OnLocalEncodingDisabled -= StreamOnLocalEncodingDisabled;
            }
            catch
            {
            }

            try
            {
                audioStream.OnLocalEncodingEnabled -= StreamOnLocalEncodingEnabled;
            }
            catch
            {
            }

            try
            {
                audioStream.OnMasterSynchronizeContextReady -= StreamOnMasterSynchronizeContextReady;
            }
            catch
            {
            }

            try
            {
                audioStream.OnPausedChange -= StreamOnPausedChange;
            }
            catch
            {
            }

            try
            {
                audioStream.OnProcessControlFrameResponses -= StreamOnProcessControlFrameResponses;
            }
            catch
            {
            }

            try
            {
                audioStream.OnProcessControlFrames -= StreamOnProcessControlFrames;
            }
            catch
            {
            }

            try
            {
                audioStream.OnRaiseControlFrameResponses -= StreamOnRaiseControlFrameResponses;
            }
            catch
            {
            }

            try
            {
                audioStream.OnReceiveDtmfTone -= StreamOnReceiveDtmfTone;
            }
            catch
            {
            }

            try
            {
                audioStream.OnReceiveDtmfToneChange -= StreamOnReceiveDtmfToneChange;
            }
            catch
            {
            }

            try
            {
                audioStream.OnReceiveFrame -= StreamOnReceiveFrame;
            }
            catch
            {
            }

            try
            {
                audioStream.OnSendDtmfTone -= StreamOnSendDtmfTone;
            }
            catch
            {
            }

            try
            {
                audioStream.OnSendDtmfToneChange -= StreamOnSendDtmfToneChange;
            }
            catch
            {
            }

            try
            {
                audioStream.OnSendFrame -= StreamOnSendFrame;
            }
            catch
            {
            }

            try
            {
                audioStream.OnStateChange -= StreamOnStateChange;
            }
            catch
            {
            }
        }

        private void StreamOnReceiveFrame(AudioFrame frame)
        {
            // Logs the RTP sequence number of each received frame, read from the frame itself.
            LogSoftphone.Instance.Info($"frame: {frame?.RtpSequenceNumber};{StreamState(_connection?.AudioStream)}");
        }

        private void StreamOnSendFrame(AudioFrame frame)
        {
            // Same logging as for received frames, for outgoing frames.
            LogSoftphone.Instance.Info($"frame: {frame?.RtpSequenceNumber};{StreamState(_connection?.AudioStream)}");
        }

        private string StreamState(AudioStream stream)
        {
            return "";
        }

        private void StreamOnDirectionChange()
        {
            LogSoftphone.Instance.Info($"direction {_connection?.AudioStream?.Direction}");
        }

        private void StreamOnDisabledChange()
        {
            LogSoftphone.Instance.Info($"disabled {_connection?.AudioStream?.Disabled}");
        }

        private void StreamOnDiscardBitrateNotification(BitrateNotification bitrateNotification)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnDiscardBitrateRequest(BitrateRequest bitrateRequest)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnDiscardOutboundControlFrame(MediaControlFrame mediaControlFrame)
        {
            // Logs the discarded frame's payload type through MediaControlFrameToString.
            var text = $"control frame {MediaControlFrameToString(mediaControlFrame)}";
            LogSoftphone.Instance.Info(text);
        }

        private void StreamOnDiscardOutboundDtmfTones(Dtmf.Tone[] tones)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnLocalEncodingDisabled(EncodingInfo encoding)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnLocalEncodingEnabled(EncodingInfo encoding)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnMasterSynchronizeContextReady(SynchronizeContext context)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnPausedChange()
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnProcessControlFrameResponses(MediaControlFrame[] frames)
        {
            // A null array counts as zero frames in the log text.
            var text = $"control frames {frames?.Length ?? 0}";

            if (frames.Any())
            {
                text += $", {string.Join(", ", frames.Select(MediaControlFrameToString))}";
            }

            LogSoftphone.Instance.Info(text);
        }

        private void StreamOnProcessControlFrames(MediaControlFrame[] frames)
        {
            // The frame list is added only for a non-null, non-empty array, after the count.
            var text = $"control frames {frames?.Length ?? 0}";

            if (frames != null && frames.Any())
            {
                text += $", {string.Join(", ", frames.Select(MediaControlFrameToString))}";
            }

            LogSoftphone.Instance.Info(text);
        }

        private void StreamOnProcessedFrame(AudioFrame audioFrame)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnProcessFrame(AudioFrame audioFrame)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnRaiseControlFrameResponses(MediaControlFrame[] frames)
        {
            // Same format as LogControlFrames, for raised control frame responses.
            var text = $"control frames {frames?.Length ?? 0}";

            if (frames != null && frames.Any())
            {
                text += $", {string.Join(", ", frames.Select(MediaControlFrameToString))}";
            }

            LogSoftphone.Instance.Info(text);
        }

        private void StreamOnRaiseControlFrames(MediaControlFrame[] frames)
        {
            // Always runs: the shared filter also feeds every connection quality logger.
            _roundTripTimeFilter.ProcessOnRaiseControlFrames(frames);

            if (UseDebugEvents())
            {
                LogControlFrames(frames);
            }
        }

        /// <summary>
        /// Format: the frame count, then each frame's payload type, comma separated. Example: two
        /// frames give "control frames 2, " followed by both payload types.
        /// </summary>
        private void LogControlFrames(MediaControlFrame[] frames)
        {
            var text = $"control frames {frames?.Length ?? 0}";

            if (frames != null && frames.Any())
            {
                text += $", {string.Join(", ", frames.Select(MediaControlFrameToString))}";
            }

            LogSoftphone.Instance.Info(text);
        }

        private string MediaControlFrameToString(MediaControlFrame frame)
        {
            // Only the payload type is shown for each frame.
            return $"{frame?.PayloadType}";
        }

        private void StreamOnRaisedFrame(AudioFrame audioFrame)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnRaiseFrame(AudioFrame audioFrame)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnReceiveDtmfTone(Dtmf.Tone tone)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnReceiveDtmfToneChange(Dtmf.Tone tone)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnSendDtmfTone(Dtmf.Tone tone)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnSendDtmfToneChange(Dtmf.Tone tone)
        {
            LogSoftphone.Instance.Info(string.Format(""));
        }

        private void StreamOnStateChange()
        {
            // Logs the current connection's audio stream state.
            LogSoftphone.Instance.Info($"stream state {_connection?.AudioStream?.State}");
        }
    }
}
