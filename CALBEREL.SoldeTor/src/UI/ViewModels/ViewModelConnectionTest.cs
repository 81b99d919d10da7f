/*
 * Runs five connection diagnostics in a fixed order and builds two formatted reports from them: a
 * short display text and a more detailed protocol text. The checks cover the configured Web-API
 * URL, API health, device authentication, SignalR hub liveness and a softphone reinitialization.
 * PerformTests calls each check in turn, and each check returns a tuple of success flag, display
 * message and protocol message. UpdateTestResultDescription appends that tuple as spans to two
 * shared FormattedString buffers and republishes them through bindable properties. The overall
 * TestResult is Failed as soon as any check returned false, and a flag keeps a second run from
 * overlapping one still in progress.
 */
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Services.BusinessLogic;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.UI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server;
using MultiStates = SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;

namespace CALBEREL.SoldeTor.UI.ViewModels
    {
    public class ViewModelConnectionTest : ViewModelBase
    {
        #region - Constants
        /// <summary>
        /// Chooses how PopulateMessageWithExceptionDetails formats a detail: Message is appended
        /// bare, while StackTrace is prefixed with the enum name, giving "StackTrace: ".
        /// </summary>
        private enum ExceptionDetails
        {
            StackTrace,
            Message
        }
        /// <summary>
        /// Section headers are written upper-cased in front of each check's result in both reports.
        /// </summary>
        private const string ConfiguredUrlCheckHeader = "Configured Web-API URL Check";
        private const string HealthCheckHeader = "Web-API Health Check";
        private const string AuthCheckHeader = "Web-API Authentication Check";
        private const string EventHubCheckHeader = "SignalR Hub Check";
        private const string ReopenSoftphoneHeader = "Reinitialize Softphone";
        #endregion - Constants

        #region - Members

        /// <summary>
        /// The display and protocol buffers are replaced with new instances at the start of each
        /// run and then filled span by span, one block per check.
        /// </summary>
        private FormattedString _testResultDisplayText;
        private FormattedString _testResultProtocolText;
        /// <summary>
        /// Set before PerformTests first awaits and cleared in its finally block, so a call
        /// arriving while a run is awaiting returns at once.
        /// </summary>
        private bool _isTestRunning;
        #endregion - Members

        #region - Constructors
        public ViewModelConnectionTest() : base()
            {
            }

        /// <summary>
        /// Starts a run without awaiting it; the overlap guard in PerformTests covers a restart
        /// issued while this run is still going.
        /// </summary>
        public void ViewOnAppearing()
            {
            PerformTests();
            }

        #endregion - Constructors

        #region - Public Properties
        public string PageTitle => CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_PageTitle;
        public string RestartTestButtonText => CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_RestartTest;

        private ConnectionTestResult _testResult;
        /// <summary>
        /// Setting this also raises a change for TestResultSummary, because that text is derived
        /// from this value.
        /// </summary>
        public ConnectionTestResult TestResult
            {
            get { return _testResult; }
            set
                {
                Set(ref _testResult, value);
                RaisePropertyChanged(nameof(TestResultSummary));
                }
            }

        /// <summary>
        /// Maps the result enum to localized text; any value other than Failed or Succeeded falls
        /// to the Running text.
        /// </summary>
        public string TestResultSummary
            {
            get
                {
                switch (TestResult)
                    {
                    case ConnectionTestResult.Failed:
                        return CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_ResultFailed;
                    case ConnectionTestResult.Succeeded:
                        return CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_ResultSucceeded;
                    default:
                    case ConnectionTestResult.Running:
                        return CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_ResultRunning;
                    }
                }
            }

        private FormattedString _testResultDescription;
        public FormattedString TestResultDescription
            {
            get { return _testResultDescription; }
            set
                {
                Set(ref _testResultDescription, value);
                RaisePropertyChanged(nameof(TestResultSummary));
                }
            }

        FormattedString _testResultProtocolDescription;
        public FormattedString TestResultProtocolDescription
            {
            get { return _testResultProtocolDescription; }
            set
                {
                Set(ref _testResultProtocolDescription, value);
                }
            }

        /// <summary>
        /// A new Command is built on each read; it can always execute, and overlapping runs are
        /// stopped by _isTestRunning, not by CanExecute.
        /// </summary>
        public Command RestartTestCommand
            {
            get
                {
                return new Command(async () => await PerformTests(),
                                   () => true);
                }
            }
        #endregion - Public Properties

        #region - Public Methods

        /// <summary>
        /// Every check runs even when an earlier one fails, so the report always has five sections.
        /// A full run takes at least the five seconds that ReopenSoftphoneAsync waits.
        /// </summary>
        public async Task PerformTests()
            {
            // A run that starts while another is in progress is skipped.
            if (_isTestRunning)
                return;
            // The try/finally clears this flag even when a check throws, so a later restart is not
            // blocked for good.
            _isTestRunning = true;
            try
            {
            // Reset
            //  - Site
            TestResultDescription = string.Empty;
            //  - Task
            TestResult = ConnectionTestResult.Running;
            // Fresh buffers keep the spans of the previous run out of the new report.
            _testResultDisplayText = new FormattedString();
            _testResultProtocolText = new FormattedString();

            // Holds one flag per check, in order, for the final verdict.
            var testResults = new List<bool>();

            // Initiate ConfiguredApiUrlCheck
            var (isConfiguredUrlCheckSuccessful, configuredUrlCheckDisplayMessage, configuredUrlCheckProtocolMessage) = GetConfiguredApiUrlCheck();
            UpdateTestResultDescription(isConfiguredUrlCheckSuccessful, configuredUrlCheckDisplayMessage, configuredUrlCheckProtocolMessage, ConfiguredUrlCheckHeader);
            testResults.Add(isConfiguredUrlCheckSuccessful);

            // Initiate Health Check
            var (isHealthCheckSuccessful, healthCheckDisplayMessage, healthCheckProtocolMessage) = await HealthCheck();
            UpdateTestResultDescription(isHealthCheckSuccessful, healthCheckDisplayMessage, healthCheckProtocolMessage, HealthCheckHeader);
            testResults.Add(isHealthCheckSuccessful);

            // Initiate Authentication Check
            var (isAuthenticationSuccessful, authenticationDisplayMessage, authenticationProtocolMessage) = await AuthenticationCheck();
            UpdateTestResultDescription(isAuthenticationSuccessful, authenticationDisplayMessage, authenticationProtocolMessage, AuthCheckHeader);
            testResults.Add(isAuthenticationSuccessful);

            // Initiate SignalR HubCheck
            var (isEventHubCheckSuccessful, eventHubDisplayMessage, eventHubProtocolMessage) = SignalRHubCheck();
            UpdateTestResultDescription(isEventHubCheckSuccessful, eventHubDisplayMessage, eventHubProtocolMessage, EventHubCheckHeader);
            testResults.Add(isEventHubCheckSuccessful);

            // Initiate ReopenSoftphoneAsync Check
            var (isReopenSoftphoneSuccessful, reopenSoftphoneDisplayMessage, reopenSoftphoneProtocolMessage) = await ReopenSoftphoneAsync();
            UpdateTestResultDescription(isReopenSoftphoneSuccessful, reopenSoftphoneDisplayMessage, reopenSoftphoneProtocolMessage, ReopenSoftphoneHeader);
            testResults.Add(isReopenSoftphoneSuccessful);

            // Set final TestResult
            TestResult = testResults.Any(x => x == false) ? ConnectionTestResult.Failed : ConnectionTestResult.Succeeded;
            }
            finally
            {
            _isTestRunning = false;
            }
            }
        #endregion - Public Methods

        #region - Private Methods

        /// <summary>
        /// Success means only that GetApiUrl returned without throwing. The display text gets a
        /// leading newline, so the URL sits on its own line under the result line. The protocol
        /// text has no leading newline, so there the URL follows the result text directly.
        /// </summary>
        private (bool, string, string) GetConfiguredApiUrlCheck()
            {
            try
                {
                string configuredAPiUrl = DiagnosticsService.Instance.GetApiUrl();
                LogSoftphone.Instance.Info2("Configured Web-API URL Check successful");
                return (true, $"\n{configuredAPiUrl}", configuredAPiUrl);
                }
            catch (Exception ex)
                {
                // The display text gets the exception message; the protocol text builds on it and
                // adds the stack trace.
                string displayMessage = PopulateMessageWithExceptionDetails(ex.Message, string.Empty, ExceptionDetails.Message);
                string protocolMessage = PopulateMessageWithExceptionDetails(ex.StackTrace, displayMessage, ExceptionDetails.StackTrace);

                LogSoftphone.Instance.Error2(ex, string.Empty);
                return (false, displayMessage, protocolMessage);
                }
            }

        /// <summary>
        /// The success flag comes straight from the service. Detail messages are built only when
        /// the service also hands back an exception; with no exception both messages are null and
        /// give empty spans.
        /// </summary>
        private async Task<(bool, string, string)> HealthCheck()
            {
            var (isApiConnected, exception) = await DiagnosticsService.Instance.IsApiConnected();

            if (exception is null)
                {
                LogSoftphone.Instance.Info2("Web-API Health Check successful.");
                return (isApiConnected, null, null);
                }
            else
                {
                string displayMessage = PopulateMessageWithExceptionDetails(exception.Message, string.Empty, ExceptionDetails.Message);
                string protocolMessage = PopulateMessageWithExceptionDetails(exception.StackTrace, displayMessage, ExceptionDetails.StackTrace);

                LogSoftphone.Instance.Error2(exception, string.Empty);
                return (isApiConnected, displayMessage, protocolMessage);
                }
            }

        /// <summary>
        /// The service call is wrapped so that a thrown exception becomes a failed check with its
        /// details, not an aborted test run.
        /// </summary>
        private async Task<(bool, string, string)> AuthenticationCheck()
            {
            Exception exception = null;
            bool isAuthenticated = false;
            bool hasExceptionOccured = false;

            try
                {
                // Uses the stored web-app credentials and the device GUID as a string.
                isAuthenticated = await DiagnosticsService.Instance.CanDeviceBeAuthenticated(Settings.Settings.WebAppCredentialUserName, Settings.Settings.WebAppCredentialPassword, Settings.Settings.DeviceGuid.ToString());
                }
            catch (Exception ex)
                {
                hasExceptionOccured = true;
                exception = ex;
                }

            // isAuthenticated is assigned only if the await completes, so a thrown exception
            // always leaves it false and leads to the failure branch.
            if (isAuthenticated && !hasExceptionOccured)
                {
                LogSoftphone.Instance.Info2("Web-API Authentication Check successful.");
                return (isAuthenticated, null, null);
                }
            else
                {
                LogSoftphone.Instance.Error2(exception, string.Empty);

                // When authentication simply returns false without throwing, exception is null.
                // The null-conditional passes null through, and
                // PopulateMessageWithExceptionDetails returns the empty base text, so both
                // messages end up empty.
                var displayMessage = isAuthenticated ? "" : PopulateMessageWithExceptionDetails(exception?.Message, string.Empty, ExceptionDetails.Message);
                var protocolMessage = isAuthenticated ? "" : PopulateMessageWithExceptionDetails(exception?.StackTrace, displayMessage, ExceptionDetails.StackTrace);
                return (isAuthenticated, displayMessage, protocolMessage);
                }
            }

        /// <summary>
        /// Reads the hub's IsAlive flag synchronously. The exception is created only to log and
        /// supply message text and is never thrown.
        /// </summary>
        private (bool, string, string) SignalRHubCheck()
            {
            var isEventHubAlive = ServerCommunicationManagement.Instance.EventHub.IsAlive;

            if (!isEventHubAlive)
                {
                var exception = new Exception("\nEvent Hub is not alive");

                LogSoftphone.Instance.Error2(exception, string.Empty);
                return (isEventHubAlive, exception.Message, "ServerCommunicationManagement.Instance.EventHub.IsAlive is false.");
                }

            LogSoftphone.Instance.Info2("SignalR Hub Check successful.");
            return (isEventHubAlive, null, null);
            }

        /// <summary>
        /// Actually reinitializes the softphone as part of the test. It first requires the call
        /// service to be in ServiceStarted and fails right away otherwise.
        /// </summary>
        private async Task<(bool, string, string)> ReopenSoftphoneAsync()
            {
            bool isReopenSoftphoneSuccessful = CallService.Instance.CurrentState == MultiStates.MultiState.ServiceStarted;

            if (!isReopenSoftphoneSuccessful)
                {
                var exception = new Exception($"\nCallService cannot reopen Softphone. CurrentState is {CallService.Instance.CurrentState}");

                LogSoftphone.Instance.Error2(exception, string.Empty);
                return (isReopenSoftphoneSuccessful, exception.Message, $"CallService is not in service.");
                }

            // Queues the destroy-and-reinitialize event, then waits a fixed five seconds instead
            // of observing the state change.
            CallService.Instance.AddEventToQueue(EventNames.Multi_DestroyAndReInitialize);
            await Task.Delay(TimeSpan.FromSeconds(5));

            // Success requires the service to be back in ServiceStarted when the wait ends; a
            // slower reinitialization counts as a failure.
            isReopenSoftphoneSuccessful = CallService.Instance.CurrentState == MultiStates.MultiState.ServiceStarted;

            if (!isReopenSoftphoneSuccessful)
                {
                var exception = new Exception($"\nCallService did not reopen Softphone successfully. CurrentState is {CallService.Instance.CurrentState}");

                LogSoftphone.Instance.Error2(exception, string.Empty);
                return (isReopenSoftphoneSuccessful, exception.Message, $"Softphone is not reopened.");
                }

            LogSoftphone.Instance.Info2("Reinitialize Softphone successful.");
            return (isReopenSoftphoneSuccessful, null, null);
            }

        /// <summary>
        /// Appends one exception detail to an existing message on a new line, and returns the
        /// message unchanged when the detail is null or empty. For example, "Timeout" with empty
        /// base and Message gives "\nTimeout"; a stack trace "at X" appended to that with
        /// StackTrace gives "\nTimeout\nStackTrace: at X".
        /// </summary>
        private string PopulateMessageWithExceptionDetails(string exceptionMessage, string message, ExceptionDetails exceptionDetail)
            {
            if (!string.IsNullOrEmpty(exceptionMessage))
                {
                message += exceptionDetail == ExceptionDetails.Message
                                          ? "\n" + exceptionMessage
                                          : $"\n{exceptionDetail}: {exceptionMessage}";
                }

            return message;
            }

        /// <summary>
        /// Appends four spans per check to each buffer: gray header, bold red or green result line,
        /// black detail text and a blank-line separator. It then reassigns both buffers to the
        /// bound properties so the view shows the report growing after each check.
        /// </summary>
        private void UpdateTestResultDescription(bool isSucceeded, string displayMessage, string protocolMessage, string header)
            {
            // Add header to display message
            _testResultDisplayText.Spans.Add(new Span { Text = $"{header.ToUpper()}: ", ForegroundColor = Color.Gray });

            // Add header to protocol message
            _testResultProtocolText.Spans.Add(new Span { Text = $"{header.ToUpper()}: ", ForegroundColor = Color.Gray});

            // Add result to display message
            _testResultDisplayText.Spans.Add(isSucceeded == false
                                             ? new Span { Text = $"\n{CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_Failed}", ForegroundColor = Color.Red, FontSize = 14, FontAttributes = FontAttributes.Bold }
                                             : new Span { Text = $"\n{CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_Successful}", ForegroundColor = Color.Green, FontSize = 14, FontAttributes = FontAttributes.Bold });

            // Add result to protocol message
            _testResultProtocolText.Spans.Add(isSucceeded == false
                                              ? new Span { Text = $"\n{CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_Failed}", ForegroundColor = Color.Red, FontSize = 14, FontAttributes = FontAttributes.Bold }
                                              : new Span { Text = $"\n{CALBEREL.SoldeTor.Localization.Texts.ViewConnectionTest_Successful}", ForegroundColor = Color.Green, FontSize = 14, FontAttributes = FontAttributes.Bold });

            // A null display message yields an empty span, so successful checks show only their
            // header and result.
            _testResultDisplayText.Spans.Add(new Span() { Text = displayMessage, ForegroundColor = Color.Black });
            _testResultDisplayText.Spans.Add(new Span() { Text = $"\n\n" });

            _testResultProtocolText.Spans.Add(new Span() { Text = protocolMessage, ForegroundColor = Color.Black });
            _testResultProtocolText.Spans.Add(new Span() { Text = $"\n\n" });

            // The same buffer instances are assigned again on every check after the first, because
            // only their span lists change.
            TestResultDescription = _testResultDisplayText;
            TestResultProtocolDescription = _testResultProtocolText;
            }
        #endregion - Private Methods

        }
    }
