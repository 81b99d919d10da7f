using SoldeTor.Environment.Core.Environment.Contracts;
using CALBEREL.SoldeTor.Logging;
using System;

namespace SoldeTor.Environment.Core.Environment
{
    ///<summary>
    /// Provides access to functions of the actual target device.
    ///</summary>
    public abstract class AppManager : IAppManager
    {
        /// <summary>
        /// Settable global instance; it stays null until assigned.
        /// </summary>
        public static IAppManager Instance { get; set; }

        protected AppManager()
        {
        }

        /// <summary>
        /// Platform code reports whether the app is currently in the foreground.
        /// </summary>
        public abstract bool IsInForeground();
    }
}
