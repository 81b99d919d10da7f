/*
 * Recognises special dial strings and runs them as softphone commands. Parse turns a string of the
 * form prefix, id, '#', argument, '#' into a DialCommand. Execute offers that command to an
 * optional caller-supplied delegate first, and uses the built-in handler when the delegate is
 * absent or returns null. Built-in commands read or toggle bits in SoftphoneHelper.Instance audio
 * input and output flags, or start a softphone reset through the server API. Flag commands report
 * their result by throwing an ApplicationException tagged NoError, so callers must catch it to
 * show the message.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core;
using SoldeTor.Utility.Server;

namespace CALBEREL.SoldeTor.Softphone2.DialCommands
{
    public sealed class DialCommands
    {
        readonly string _prefix;
        readonly Func<DialCommandType, string, bool?> _execute;
        readonly ILogWithLevel _logger;
        public DialCommands(ILogWithLevel logger, Func<DialCommandType, string, bool?> execute = null, bool server = false)
        {
            _execute = execute;
            // Both prefixes are three characters long, which Parse relies on when it strips the
            // prefix with Substring(3).
            _prefix = server ? "*##" : "*#*";
            _logger = logger;
        }
        public DialCommand Parse(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                return null;
            }

            if (!number.StartsWith(_prefix)) 
            {
                return null;
            }

            if (!number.EndsWith("#")) 
            {
                return null;
            }

            var cmd = DialCommandType.None;
            var arg1 = String.Empty;
            // Example: "*#*2#1#" leaves "2#1#", which splits into ["2", "1", ""]; the trailing '#'
            // required above produces the empty last part.
            string[] parts = number.Substring(3).Split('#');
            int rawValue;
            // An id n from 1 to 30 selects the enum value with bit n-1 set, so "2" gives
            // (DialCommandType)2 and "3" gives 4. A missing, non-numeric or out-of-range id leaves
            // None, which Execute answers with the full flag listing.
            if (parts.Length > 0 && int.TryParse(parts[0], out rawValue) && rawValue > 0 && rawValue < 31)
            {
                cmd = (DialCommandType)(1 << (rawValue - 1));
            }
            if (parts.Length > 1)
            {
                // Only the first argument is kept; any further '#'-separated parts are ignored.
                arg1 = parts[1] ?? String.Empty;
            }
            return new DialCommand() { CommandType = cmd, Argument = arg1 };
        }

        public bool? Execute(DialCommand command)
        {
            // The delegate's true or false is final; null from it, or no delegate at all, hands
            // the command to the built-in handler.
            var result = _execute?.Invoke(command.CommandType, command.Argument);
            if (!result.HasValue)
            {
                result = Execute(command.CommandType, command.Argument);
            }
            return result;
        }
        #region CommandLine Methods
        static bool GetFlag(DialCommandType cmd)
            => SetFlag(cmd, null);

        /// <summary>
        /// With setFlag null this only reads; true sets the bit and false clears it, and the method
        /// then returns whether the bit is now set. Commands outside the two audio groups return
        /// false and change nothing.
        /// </summary>
        static bool SetFlag(DialCommandType cmd, bool? setFlag)
        {
            int flagValue = 0;
            switch (cmd)
            {
                //AudioInput
                case DialCommandType.IceLinkAEC:
                case DialCommandType.AEC:
                case DialCommandType.GainControl:
                case DialCommandType.NoiseSuppressor:
                    // Input flags are stored at the same bit as the command value.
                    flagValue = (int)cmd;
                    if (setFlag.HasValue)
                    {
                        if (setFlag.Value)
                        {
                            SoftphoneHelper.Instance.AudioInputFlags |= flagValue;
                        }
                        else
                        {
                            SoftphoneHelper.Instance.AudioInputFlags &= ~flagValue;
                        }
                    }
                    return (SoftphoneHelper.Instance.AudioInputFlags & flagValue) != 0;
                //AudioOutput
                case DialCommandType.AudioSinkV2:
                case DialCommandType.LatencyTuner:
                case DialCommandType.BlockingWrite:
                    // Output flags sit four bits lower than the command value: a command with
                    // value 64 is stored as 4 in AudioOutputFlags.
                    flagValue = (int)cmd >> 4;
                    if (setFlag.HasValue)
                    {
                        if (setFlag.Value)
                        {
                            SoftphoneHelper.Instance.AudioOutputFlags |= flagValue;
                        }
                        else
                        {
                            SoftphoneHelper.Instance.AudioOutputFlags &= ~flagValue;
                        }
                    }
                    return (SoftphoneHelper.Instance.AudioOutputFlags & flagValue) != 0;
            }
            return false;
        }
        static int GetID(DialCommandType cmd)
        {
            // Reverses the id mapping in Parse: value 4 has bit 2 set and gives id 3. Any value
            // that is not a single bit below 1 << 30 gives 0.
            for (int i = 0; i < 30; i++)
            {
                if ((1 << i) == (int)cmd)
                {
                    return i + 1;
                }
            }
            return 0;
        }
        static string GetDescription(DialCommandType cmd)
        {
            switch (cmd)
            {
                default:
                    return string.Format("{0}", cmd);
            }
        }

        public bool? Execute(DialCommandType cmd, string arg1)
        {
            switch (cmd)
            {
                case DialCommandType.None:
                case DialCommandType.IceLinkAEC:
                case DialCommandType.AEC:
                case DialCommandType.GainControl:
                case DialCommandType.NoiseSuppressor:
                case DialCommandType.AudioSinkV2:
                case DialCommandType.LatencyTuner:
                case DialCommandType.BlockingWrite:
                    string description = GetDescription(cmd);
                    // With no valid id, every enum value except None and ResetSoftphone is listed
                    // with its id and state. Values outside the audio groups show as disabled
                    // because GetFlag returns false for them. The listing is thrown, so nothing
                    // below runs for None.
                    if (cmd == DialCommandType.None)
                    {
                        var sb = new System.Text.StringBuilder();
                        foreach (var v in Enum.GetValues(typeof(DialCommandType)))
                        {
                            switch ((DialCommandType)v)
                            {
                                case DialCommandType.None:
                                    continue;
                                case DialCommandType.ResetSoftphone:
                                    continue;
                            }
                            if (GetFlag((DialCommandType)v))
                            {
                                sb.AppendLine(string.Format("GET: {0} ({1}) enabled", GetDescription((DialCommandType)v), GetID((DialCommandType)v)));
                            }
                            else
                            {
                                sb.AppendLine(string.Format("GET: {0} ({1}) disabled", GetDescription((DialCommandType)v), GetID((DialCommandType)v)));
                            }
                        }
                        ThrowApplicationMessage($"{sb}");
                    }
                    int arg1Int;
                    // Argument 0 clears the flag and 1 sets it, and the change is reported. Any
                    // other or missing argument only reports the current state. Each branch
                    // throws, so the flag case ends in an exception and not in a return value.
                    if (int.TryParse(arg1, out arg1Int))
                    {
                        if (arg1Int == 0 || arg1Int == 1)
                        {
                            if (arg1Int == 0)
                            {
                                SetFlag(cmd, false);
                                ThrowApplicationMessage($"SET: {description} disabled");
                            }
                            else
                            {
                                SetFlag(cmd, true);
                                ThrowApplicationMessage($"SET: {description} enabled");
                            }
                        }
                    }
                    if (GetFlag(cmd))
                    {
                        ThrowApplicationMessage($"GET: {description} enabled");
                    }
                    else
                    {
                        ThrowApplicationMessage($"GET: {description} disabled");
                    }
                    return true;
                case DialCommandType.ResetSoftphone:
                    // The reset is only started here, and true comes back before the server
                    // answers; the outcome is only logged.
                    ExecuteResetSoftphone();
                    return true;
            }
            return null;
        }
      
        void ExecuteResetSoftphone()
        {
            try
            {
                // If the communication manager or its API client is null, the null-conditional
                // chain skips the call and nothing is logged. The continuation logs a fault as an
                // error, a true result as success and false as a warning.
                var response = ServerCommunicationManagement.Instance?.ApiClient?.ResetSoftphoneAsync().ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        _logger.Error2(t.Exception, "Reset Softphone failed");
                    }
                    else
                    {
                        if (t.Result)
                        {
                            _logger.Info2("Reset Softphone Succeded");
                        }
                        else
                        {
                            _logger.Warn2("Reset Softphone failed");
                        }
                    }
                });
            }
            catch(Exception ex)
            {
                // Catches exceptions thrown while starting the request; failures of the running
                // task go to the continuation instead.
                _logger.Error2(ex, "Reset Softphone failed");
            }
        }
        void ThrowApplicationMessage(string message)
        {
            var exception = new ApplicationException(message);
            // Callers can check the NoError entry to treat this exception as command output.
            exception.Data["NoError"] = true;
            throw exception;
        }
        #endregion
    }
}
