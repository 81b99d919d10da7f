using System;

namespace CALBEREL.SoldeTor.Environment
{
    /// <summary>
    /// Ereignis-Argumente für EvenArgsVersions
    /// </summary>
    public class EventArgsVersions : EventArgs
    {
        /// <summary>
        /// Ruft die Version ab
        /// </summary>
        public int Build { get; private set; }

        /// <summary>
        /// Ruft die ServiceVersionRaw ab
        /// </summary>
        public String ServiceVersionRaw { get; private set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public EventArgsVersions(int build, String serviceVersionRaw)
        {
            // Only the constructor sets these values, so handlers can read them but never change
            // them.
            Build = build;
            ServiceVersionRaw = serviceVersionRaw;
        }
    }
}
