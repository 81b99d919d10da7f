using System;
using AndroidX.Fragment.App;
using CALBEREL.SoldeTor.Logging;

namespace CALBEREL.SoldeTor.Environment.Android
{
    /// <summary>
    /// The dialog in which the person picks the audio output of a call; Audio dismisses it when the
    /// available outputs change.
    /// </summary>
    public class AudioOutputPickerDialog : DialogFragment
    {
        readonly ILogWithLevel _log;

        public AudioOutputPickerDialog(ILogWithLevel log)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }
    }
}
