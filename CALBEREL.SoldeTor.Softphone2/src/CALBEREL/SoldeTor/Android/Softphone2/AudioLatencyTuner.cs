/*
 * Resizes an AudioTrack's playable buffer at run time in whole blocks, driven by write overruns
 * reported by the caller and by the track's underrun counter. The caller runs Update after each
 * write. Priming waits until the playback head has moved minHeadBlocks blocks. Lowering then
 * shrinks the buffer one block per call until an underrun appears or the size stops changing.
 * Raising grows it by the overrun block count, or by one block on an underrun. Reset goes back to
 * priming and restores the size read at construction. A 5% playback speed-up after repeated
 * overruns is gated by a flag.
 */
using System;
using Android.Media;
using CALBEREL.SoldeTor.Logging;
using FM.IceLink;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.Logging;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    public class AudioLatencyTuner
    {
        /// <summary>
        /// Once the tuner is in STATE_RAISING it stays there; only Reset returns it to
        /// STATE_PRIMING.
        /// </summary>
        private const int STATE_PRIMING = 0;
        private const int STATE_LOWERING = 1;
        private const int STATE_RAISING = 2;

        private int mState = STATE_PRIMING;

        /// <summary>
        /// Buffer size in frames read at construction; Reset writes it back to the track.
        /// </summary>
        private readonly int mInitialSize;
        private readonly AudioTrack mAudioTrack;
        private readonly int mFramesPerBlock;
        private readonly int mFramesPerMs;

        private int mPreviousUnderrunCount;
        /// <summary>
        /// Head position the track must pass before lowering begins; recomputed by Reset.
        /// </summary>
        private int mNextPrimingHeadPosition;
        private int mOverrunCount;
        /// <summary>
        /// Raising steps with overruns but no new underrun, cleared by an underrun; once it exceeds
        /// mOverrunCountForOverflowSpeed (3), that is on the fourth such step, the speed-up is
        /// requested.
        /// </summary>
        private int mOverrunCountWithoutUnderrun;
        private readonly int mOverrunCountForOverflowSpeed = 3;
        private readonly bool mEnableOverflowSpeed;

        /// <summary>
        /// mInitialSize is read before Reset runs because Reset writes that size back. framesPerMs
        /// only converts sizes to milliseconds for the log.
        /// </summary>
        public AudioLatencyTuner(AudioTrack track, int framesPerBlock, int framesPerMs, int minHeadBlocks = 8)
        {
            mAudioTrack = track;
            mInitialSize = track.BufferSizeInFrames;
            mFramesPerBlock = framesPerBlock;
            mFramesPerMs = framesPerMs;
            Reset(minHeadBlocks);
        }

        public int UnderrunCount => mAudioTrack.UnderrunCount;
        public int OverrunCount => mOverrunCount;
        public int BufferCapacityInFrames => mAudioTrack.BufferCapacityInFrames;

        public int SetBufferSizeInFrames(int thresholdFrames)
        {
            return mAudioTrack.SetBufferSizeInFrames(thresholdFrames);
        }
        public int BufferSizeInFrames => mAudioTrack.BufferSizeInFrames;

        public static AudioFlags LowLatencyFlag => AudioFlags.LowLatency;

        public void Reset(int minHeadBlocks = 8)
        {
            mState = STATE_PRIMING;
            // Example: head at 1000, 8 blocks of 192 frames, so lowering starts once the head
            // passes 2536.
            mNextPrimingHeadPosition = mAudioTrack.PlaybackHeadPosition + minHeadBlocks * mFramesPerBlock;
            mOverrunCount = 0;
            mOverrunCountWithoutUnderrun = 0;
            SetOverflowSpeed(false);
            SetBufferSizeInFrames(mInitialSize);
        }

        /// <summary>
        /// overrunBlocks is the number of whole blocks the last write could not queue.
        /// underrunChange reports underruns that are new since the previous lowering or raising
        /// step, and is 0 while priming.
        /// </summary>
        public void Update(int overrunBlocks, out int underrunChange)
        {
            underrunChange = 0;

            // Update the overrun counter even if other steps may be skipped.
            if (overrunBlocks > 0)
                mOverrunCount++;

            // Any state other than STATE_PRIMING must be interrupted.
            if (overrunBlocks > 0 && mState != STATE_PRIMING)
                mState = STATE_RAISING;

            // After the switch() statement, this will be the new state.
            int newState = mState;
            // Define variables shared by cases.
            int underrunCount = UnderrunCount;

            switch (mState)
            {
                case STATE_PRIMING:
                    if (mAudioTrack.PlaybackHeadPosition > mNextPrimingHeadPosition)
                    {
                        // Don't check for overruns until a modest queue is primed.
                        newState = STATE_LOWERING;
                        // Baseline so underruns that happened during priming are not counted as
                        // caused by lowering.
                        mPreviousUnderrunCount = UnderrunCount;
                    }
                    break;

                case STATE_LOWERING:
                    // Try to decrease the buffer size until an underrun happens.
                    underrunCount = UnderrunCount;
                    if (underrunCount > mPreviousUnderrunCount)
                    {
                        underrunChange = underrunCount - mPreviousUnderrunCount;
                        newState = STATE_RAISING;
                    }
                    else
                    {
                        // Negative margin makes this more aggressive, particularly
                        // with BlockingWrite.
                        if (IncrementThreshold(-1))
                        {
                            // Can't decrease any more.
                            newState = STATE_RAISING;
                        }
                    }
                    mNextPrimingHeadPosition = 0; // Reset for next time we lower.
                    mPreviousUnderrunCount = underrunCount;
                    break;

                case STATE_RAISING:
                    // Try to increase the buffer size until we stop seeing overruns.
                    underrunCount = UnderrunCount;
                    if (underrunCount > mPreviousUnderrunCount)
                    {
                        underrunChange = underrunCount - mPreviousUnderrunCount;
                        mOverrunCountWithoutUnderrun = 0;
                        SetOverflowSpeed(false);
                        // An underrun grows the buffer by one block and cancels any speed-up.
                        IncrementThreshold(1);
                    }
                    else if (overrunBlocks > 0 && !IncrementThreshold(overrunBlocks))
                    {
                        mOverrunCountWithoutUnderrun++;
                        if (mOverrunCountWithoutUnderrun > mOverrunCountForOverflowSpeed)
                            SetOverflowSpeed(true);
                    }
                    mPreviousUnderrunCount = underrunCount;
                    break;
                default:
                    break;
            }
            mState = newState;
        }

        /// <summary>
        /// Does nothing unless mEnableOverflowSpeed is set. If it is set, it requests 1.05x when
        /// enabling from a speed of 1.0 or less, and 1.0x when disabling from any other speed.
        /// Exceptions from the playback parameters are swallowed.
        /// </summary>
        void SetOverflowSpeed(bool enable)
        {
            if (!mEnableOverflowSpeed)
                return;

            try
            {
                var speed = mAudioTrack.PlaybackParams.Speed;
                if (enable  && speed <= 1.0f)
                {
                    mAudioTrack.PlaybackParams.SetSpeed( 1.05f );
                }
                else if (!enable && speed != 1.0f)
                {
                    mAudioTrack.PlaybackParams.SetSpeed( 1.0f );
                }
            }
            catch { }
        }

        /// <summary>
        /// Rounds the current size down to whole blocks, then adds deltaBlocks. Example: 1000
        /// frames, 192-frame blocks, delta -1 gives (5 - 1) * 192 = 768 frames, logged as 20ms to
        /// 16ms at 48 frames per ms. A zero delta, or growing when already at capacity, returns
        /// false without touching the track.
        /// </summary>
        private bool IncrementThreshold(int deltaBlocks)
        {
            if (deltaBlocks == 0)
                return false;

            var currentSize = BufferSizeInFrames;
            if (deltaBlocks > 0 && currentSize >= BufferCapacityInFrames)
                return false;

            var newSize = (currentSize / mFramesPerBlock + deltaBlocks) * mFramesPerBlock;
            var newResult = SetBufferSizeInFrames( newSize );

            LogSoftphone.Instance.Info( $"Buffer size changed from {currentSize / mFramesPerMs}ms to {newResult / mFramesPerMs}ms");
            return newResult == currentSize;
        }
    }
}
