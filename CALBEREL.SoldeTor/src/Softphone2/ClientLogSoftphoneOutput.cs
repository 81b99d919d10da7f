/*
 * Sends softphone log output to the application log under the Softphone source. Logging counts as
 * enabled only when the softphone is in use and softphone logging is switched on in settings.
 */
using System;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.UI;
using SoldeTor.Softphone.Core;

namespace CALBEREL.SoldeTor.Softphone2
{
    public class ClientLogSoftphoneOutput : Logging.Log, ILogSoftphoneOutput
    {
        public bool Enabled
        {
            get
            {
                // If reading the version information or the settings throws, logging counts as
                // disabled, so this check never throws to its caller.
                try
                {
                    return VersionInformation.Instance.UseSoftphone() && Settings.Settings.LoggingEnabledForSoftphone;
                }
                catch
                {
                    return false;
                }
            }
        }

        public void Write(string description, string logLevel)
        {
            Write(LogSources.Softphone, description, logLevel);
        }

        public void Error(string description, Exception ex, string logLevel)
        {
            Write(LogSources.Softphone, description, ex, logLevel);
        }
    }
}
