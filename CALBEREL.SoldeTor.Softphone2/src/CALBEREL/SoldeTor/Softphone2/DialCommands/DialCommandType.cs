using System;

namespace CALBEREL.SoldeTor.Softphone2.DialCommands
{
    /// <summary>
    /// Defines the type of test (dial command) that should be executed when making a test call to a diagnose number e.g. "Echo Test".
    /// </summary>
    [Flags]
    public enum DialCommandType
    {
        /// <summary>
        /// Flags: the values are powers of two and can be combined, for example AEC | GainControl =
        /// 6.
        /// </summary>
        None = 0,
        IceLinkAEC = 1,
        AEC = 2,
        GainControl = 4,
        NoiseSuppressor = 8,
        AudioSinkV2 = 16,
        LatencyTuner = 32,
        BlockingWrite = 64,
        ResetSoftphone = 128,
    }
}
