/*
 * Maps a DTMF keypad character to the matching Android.Media Tone value, the kind of value
 * Android's ToneGenerator plays.
 */
using global::Android.Media;
using System;

namespace CALBEREL.SoldeTor.Android.Softphone2 {
    /// <summary>
    /// A set of methods available only in Android application.
    /// </summary>
    internal static class Extensions {
        /// <summary>
        /// Converting a DTMF character into an Android tone.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        internal static Tone ToTone(this char chDTMF) {
            // Only sixteen characters are accepted: the digits 0 to 9, uppercase A to D, '#' and
            // '*'. Lowercase letters and all other characters throw ArgumentException.
            switch (chDTMF) {
                case '0': return Tone.Dtmf0;
                case '1': return Tone.Dtmf1;
                case '2': return Tone.Dtmf2;
                case '3': return Tone.Dtmf3;
                case '4': return Tone.Dtmf4;
                case '5': return Tone.Dtmf5;
                case '6': return Tone.Dtmf6;
                case '7': return Tone.Dtmf7;
                case '8': return Tone.Dtmf8;
                case '9': return Tone.Dtmf9;
                case 'A': return Tone.DtmfA;
                case 'B': return Tone.DtmfB;
                case 'C': return Tone.DtmfC;
                case 'D': return Tone.DtmfD;
                // '#' maps to the pound tone DtmfP, and '*' maps to the star tone DtmfS.
                case '#': return Tone.DtmfP;
                case '*': return Tone.DtmfS;
                default: throw new ArgumentException("DTMF character is incorrect", nameof(chDTMF));
            }
        }
    }
}
