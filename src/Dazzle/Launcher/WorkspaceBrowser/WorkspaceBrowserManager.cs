/*
 * Controls a separate browser process and a named-pipe channel to it that carries length-prefixed
 * messages. Registry configuration is loaded once, lazily, under a shared lock. Initialize builds
 * a per-session pipe client, optionally starts the browser, connects, and starts a background read
 * loop that passes each message to the injected handler. Initialize also registers token-update
 * handlers. When a read returns zero bytes or throws, the loop unregisters those handlers and
 * clears the running and initialized flags, so a later Initialize can reconnect. The standalone
 * launch methods only start processes with quoted arguments and never use the pipe.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.BrowserLauncher;
using Dazzle.Logger;
using Dazzle.Model;
using System.Collections.Generic;
using UtilityDotNet;
using BrowserLauncherHelper;
using Dazzle.BrowserLauncher.NativeMessagingHost;
using Shared;

namespace Dazzle.Launcher.WorkspaceBrowser
{
    public class WorkspaceBrowserManager
    {
        private CWAHelper _cwaHelper = new CWAHelper();
        /// <summary>
        /// Guards config loading, Initialize, teardown in OnBrowserClosed and SendMessage, so pipe
        /// setup and disposal do not interleave with writes.
        /// </summary>
        private object _browserLock = new object();
        private bool _independentBrowser;

        private BrowserConfig _browserConfig = new BrowserConfig();

        private NamedPipeClient _pipeClient;

        private bool _initialized;
        /// <summary>
        /// True only while the pipe is connected. The read loop runs while it is set, and
        /// OnBrowserClosed clears it.
        /// </summary>
        private bool _browserRunning;
        private bool _browserConfigLoaded;
        private ProcessHelper processHelper = new ProcessHelper();

        private string _browserLaunchCmdLineParam = " --launched-from=cwa";

        private IBrowserMessageHandler _browserMessageHandler;
        private Process _mainProcess;

        public bool BrowserRunning()
        {
            // Reflects the pipe state, unlike IsBrowserRunning, which looks for a process by name.
            return _browserRunning;
        }

        public Process GetMainProcess()
        {
            return _mainProcess;
        }

        public void SetMainWindowProcess()
        {
            _mainProcess = processHelper.GetMainWindowProcess(Constants.ObrotroWorkspaceBrowser);
        }

        public bool IsBrowserRunning()
        {
            // Counts matching processes in every session, not just the current one.
            return Process.GetProcessesByName(Constants.ObrotroWorkspaceBrowser).Length != 0;
        }

        public static bool IsProcessRunningSameSession(string processName)
        {
            var currentSessionID = Process.GetCurrentProcess().SessionId;
            // Filters by session, so a browser started by another user on the same machine does
            // not count.
            var matchingProcesses = Process.GetProcessesByName(processName).Where(p => p.SessionId == currentSessionID);
            return matchingProcesses.Any();
        }

        public WorkspaceBrowserManager(IBrowserMessageHandler messageHandler)
        {
            _browserMessageHandler = messageHandler;
            _independentBrowser = _cwaHelper.GetInstalledPackages() ==InstalledPackages.INDEPENDENT;

            //Initialize the browser config loaded flag.  This flag
            //is checked during the actual initialization to make sure
            //that we don't try to launch a browser when it is not installed
            //and we are not sending cookies when it is not installed.
            BrowserInstalled();
        }

        public IIDPCookieTransporter CookieTransporter()
        {
            return _browserMessageHandler.GetCookieTransporter();
        }

        public void InitializeMessageHandler(IGlobalState state)
        {
            if (!_browserMessageHandler.Initialized)
            {
                _browserMessageHandler.State = state;
                _browserMessageHandler.Initialized = true;
                Tracer.CEB.Trace("Browser message handler initalized");
            }
        }

        public bool SendCookieOnInit { get; set; }

        public bool BrowserInstalled()
        {
            lock (_browserLock)
            {
                // The flag is set even when Load swallowed an exception, so a failed load is not
                // retried for the lifetime of this instance.
                if (!_browserConfigLoaded)
                {
                    _browserConfig.Load();
                    _browserConfigLoaded = true;
                }
            }

            return _browserConfig.IsBrowserEnabled();
        }

        public string BrowserExePath()
        {
            return _browserConfig.BrowserExePath;
        }

        public bool LaunchAppWithCommandLine()
        {
            return _browserConfig.UseCommandlineWithBrowserV2;
        }

        private Process StartBrowser()
        {
            // The appended constant starts with a space to separate it from the configured
            // arguments: "--foo" becomes "--foo --launched-from=cwa". A null argument string
            // leaves just the appended flag.
            string parameter = _browserConfig.BrowserCmdLineArgs + _browserLaunchCmdLineParam;
            ProcessStartInfo processStartInfo = new ProcessStartInfo(_browserConfig.BrowserExePath, parameter);
            _mainProcess = Process.Start(processStartInfo);
            return _mainProcess;
        }

        private void CloseBrowser(Process process)
        {
            if (process != null)
            {
                if (!process.HasExited)
                {
                    bool exitStatus = false;
                    // CloseMainWindow returns false when there is no main window to close. In that
                    // case exitStatus stays false and the process is killed without waiting.
                    if (process.CloseMainWindow())
                    {
                        exitStatus = process.WaitForExit(10000); //wait for process to stop gracefully
                    }

                    if (!exitStatus)
                    {
                        process.Kill();
                    }

                    // Releases the process handle; this runs after either a graceful exit or Kill.
                    process.Close();
                }
            }
        }

        public bool Initialize(bool isResourceLaunch)
        {
            lock (_browserLock)
            {
                // The else branch below also runs when the browser is not installed, so its trace
                // records both flags to show which condition applied.
                if (!_initialized && BrowserInstalled())
                {
                    // The pipe name includes the session id, so each session uses its own channel.
                    // For session 2 it is the host pipe name followed by "-2".
                    var pipeName = string.Format("{0}-{1}", Constants.MessagingHostPipeName, Process.GetCurrentProcess().SessionId);

                    _pipeClient = new NamedPipeClient(pipeName);

                    if (InitializeNativeMessagingHost(isResourceLaunch))
                    {
                        _initialized = true;
                    }
                    else
                    {
                        // Disposed on failure so that the next Initialize call starts with a new
                        // client.
                        _pipeClient.Dispose();
                        _pipeClient = null;
                    }
                }
                else
                {
                    Tracer.CEB.Trace("Browser is already initialized and SSP is connected to browser: Initialized = {0}, BrowserInstalled = {1}", _initialized, BrowserInstalled());
                    Tracer.CEB.AOLogUserActivityInfo(Dazzle.Config.SupportabilityPrefix + Dazzle.Config.SupportabilityWebApps + " Enterprise Browser is already initialized and SelfService is connected to browser");
                }
            }

            return _initialized;
        }

        private void ManageEventHandlers(bool subscribe)
        {
            if (subscribe)
            {
                Tracer.CEB.Trace("Registering handlers for aml token update events");
                // The static helper needs this instance before the token events can reach it, so
                // it is assigned before registration.
                GalretiaBrowserHelper.Manager = this;

                EventManager.Register(new List<string> { "PrimaryTokenUpdated" }, GalretiaBrowserHelper.PrimaryTokenUpdated);
                EventManager.Register(new List<string> { "OIDCTokenUpdated" }, GalretiaBrowserHelper.OIDCTokenUpdated);
            }
            else
            {
                Tracer.CEB.Trace("Unregistering  handlers for aml token update events");

                EventManager.Unregister(new List<string> { "PrimaryTokenUpdated" }, GalretiaBrowserHelper.PrimaryTokenUpdated);
                EventManager.Unregister(new List<string> { "OIDCTokenUpdated" }, GalretiaBrowserHelper.OIDCTokenUpdated);
            }
        }

        private bool InitializeNativeMessagingHost(bool isResourceLaunch)
        {
            bool result = false;
            if (!_browserRunning)
            {
                Process process = null;
                if (isResourceLaunch)
                {
                    process = StartBrowser();
                }
                // The timeout comes from the registry, defaulting to 30 seconds.
                _pipeClient.SetConnectTimeOut(_browserConfig.ConnectionTimeoutSecs);
                if (_pipeClient.Connect())
                {
                    // Must be set before the read loop starts. The loop runs only while this flag
                    // is true, and if the loop exited at once, readyEvent would never be signalled
                    // and InitMessageReaderLoop would wait forever.
                    _browserRunning = true;
                    result = true;
                    InitMessageReaderLoop();

                    //Register for AML 'token updated' events.
                    ManageEventHandlers(true);

                    if (isResourceLaunch)
                    {
                        Tracer.CEB.Trace("StandAloneBrowser : Initialized IPC for browser resource launch");
                    }
                    else
                    {
                        Tracer.CEB.Trace("StandAloneBrowser : Initialized IPC for browser standalone launch");
                    }
                }
                else
                {
                    if (isResourceLaunch)
                    {
                        // Only a browser started in this call is closed. For a standalone launch,
                        // process is null and nothing is closed.
                        CloseBrowser(process);
                    }
                }
            }
            else
            {
                Tracer.CEB.Trace("Browser is already running and SSP has established communication with browser");
            }

            return result;
        }

        // Not putting this in try/except - callbacks are responsible for handling exceptions
        private void OnMessageReceived(byte[] messageInBytes)
        {
            _browserMessageHandler.ProcessMessage(messageInBytes);
        }

        private void OnBrowserClosed()
        {
            Tracer.CEB.Trace("OnBrowserClosed. Communication channel is closed");
            lock (_browserLock)
            {
                _browserRunning = false;

                _pipeClient?.Dispose();
                _pipeClient = null;

                // Clearing this lets Initialize pass its first check and build a new pipe client
                // later.
                _initialized = false; // so we can reinit
            }
        }

        public bool SendMessage(string message)
        {
            // Requires a connected channel: after OnBrowserClosed, _pipeClient is null.
            lock (_browserLock)
            {
                ////Get the message in bytes when sending the message.
                byte[] byteMessage = System.Text.Encoding.UTF8.GetBytes(message);
                // BitConverter writes the length in machine byte order. Sending "hi" gives a
                // prefix of 02 00 00 00 and 6 bytes in total.
                byte[] messageLength = BitConverter.GetBytes(byteMessage.Length);
                byte[] messageForChromiumInBytes = messageLength.Concat(byteMessage).ToArray();

                return _pipeClient.Write(messageForChromiumInBytes);
            }
        }

        ////
        //// Native messaging mode
        ////

        private void InitMessageReaderLoop()
        {
            // We will put ReadMessageAsync in a Task.Run so we know when its posted and ready to read.
            using (var readyEvent = new ManualResetEvent(false))
            {
                // The task is not awaited; failures are handled inside ReadMessageAsync's own
                // catch.
                _ = Task.Run(() => ReadMessageAsync(readyEvent));
                readyEvent.WaitOne();
            }
        }

        private async Task ReadMessageAsync(ManualResetEvent readyEvent)
        {
            Tracer.CEB.Trace("ReadMessage loop started");
            var checkForReadyEvent = true;
            try
            {
                while (_browserRunning)
                {
                    //Read the first 4 bytes to get the length of the message.
                    const int prefixLength = 4;
                    byte[] messagePrefixLength = new byte[prefixLength];

                    var actualPrefixLength = _pipeClient.ReadAsync(messagePrefixLength);

                    if (checkForReadyEvent)
                    {
                        readyEvent.Set();
                        // Nulled because InitMessageReaderLoop disposes the event as soon as its
                        // wait ends; later iterations must not touch it.
                        readyEvent = null;
                        checkForReadyEvent = false;
                    }

                    // A zero-byte read means the other end closed the pipe. OnBrowserClosed clears
                    // _browserRunning, which ends the loop.
                    if ((await actualPrefixLength) == 0)
                    {
                        Tracer.CEB.Trace("Browser has been closed, Will reset communication status with browser");
                        ManageEventHandlers(false);
                        OnBrowserClosed();
                    }
                    else
                    {
                        // Decoded in the same byte order SendMessage uses. Prefix bytes 05 00 00
                        // 00 give a body length of 5.
                        var messageLength = BitConverter.ToInt32(messagePrefixLength, 0);

                        //Read according to the length.
                        var message = new byte[messageLength];

                        if ((await _pipeClient.ReadAsync(message)) == 0)
                        {
                            Tracer.CEB.Trace("Browser has been closed, Will reset communication status with browser");
                            ManageEventHandlers(false);
                            OnBrowserClosed();
                        }
                        else
                        {
                            OnMessageReceived(message);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any failure gets the same teardown as a closed pipe, so handlers are
                // unregistered and Initialize can run again.
                Tracer.CEB.Error(e, "exception caught in ReadMessageAsync");
                ManageEventHandlers(false);
                OnBrowserClosed();
            }
        }

        ////
        //// Launch CEB on standalone mode
        ////

        private static string QuoteArgument(string value)
        {
            // Null or empty input is returned as is, so it contributes nothing between the format
            // separators.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // A double quote is replaced with %22 so it cannot end the quoted argument early: a"b
            // becomes "a%22b".
            string escaped = value.Replace("\"", "%22");
            // Counts the trailing backslashes and doubles them, so the last one does not escape
            // the closing quote under Windows argument parsing. C:\dir\ becomes "C:\dir\\".
            int trailingBackslashes = escaped.Length - escaped.TrimEnd('\\').Length;
            escaped += new string('\\', trailingBackslashes);
            return "\"" + escaped + "\"";
        }

        public bool LaunchURLInStandaloneMode(string url, string transactionId)
        {
            Tracer.CEB.Trace("LaunchURLInStandaloneMode URL: {0} with TransactionId: {1}", url, transactionId);

            bool success = false;

            try
            {
                if (BrowserInstalled())
                {
                    // The URL comes first and the configured arguments follow. The launched-from
                    // flag that StartBrowser adds is not appended here.
                    string parameter = string.Format("{0} {1}", QuoteArgument(url), _browserConfig.BrowserCmdLineArgs);
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(_browserConfig.BrowserExePath, parameter);
                    Process.Start(processStartInfo);
                    // Success only means Process.Start did not throw; the browser's own outcome is
                    // not checked.
                    success = true;
                }
            }
            catch (Exception e)
            {
                Tracer.CEB.Error(e, "LaunchURLInStandaloneMode failed with transactionId = {0}", transactionId);
            }

            return success;
        }

        public LaunchStatus LaunchBrowserInStandaloneMode(string url = "", string transactionId = "")
        {
            Tracer.CEB.Trace("LaunchBrowserInStandaloneMode URL: {0} with TransactionId: {1}", url, transactionId);

            try
            {
                // Only a browser in the current session is reused. It is brought to the front, and
                // the URL is not passed to it.
                if (IsProcessRunningSameSession(Constants.ObrotroWorkspaceBrowser))
                {
                    Tracer.CEB.Trace("LaunchBrowserInStandaloneMode: Bringing the existing browser window to foreground");
                    processHelper.BringWindowToForeground(Constants.ObrotroWorkspaceBrowser);
                    return LaunchStatus.LaunchedWithAlreadyRunningEnterpriseBrowser;
                }

                // With the default empty URL, QuoteArgument returns it unchanged, so the command
                // line starts with a space before the configured arguments.
                string parameter = string.Format("{0} {1}", QuoteArgument(url), _browserConfig.BrowserCmdLineArgs);
                ProcessStartInfo processStartInfo = new ProcessStartInfo(_browserConfig.BrowserExePath, parameter);
                Process startProcess = Process.Start(processStartInfo);
                Tracer.CEB.Trace("LaunchBrowserInStandaloneMode: Creating a new browser instance with Process ID: {0}", startProcess.Id);
                return LaunchStatus.LaunchedWithEnterpriseBrowser;
            }
            catch (Exception e)
            {
                Tracer.CEB.Error(e, "LaunchBrowserInStandaloneMode failed with transactionId = {0}", transactionId);
                return LaunchStatus.Failure;
            }
        }

        public bool LaunchWithBrowserV2UsingCommandline(string storeUrl, string launchUrl, string ssoUrl, string resourceId)
        {
            Tracer.CEB.Trace("LaunchWithBrowserV2UsingCommandline Store: {0}, Prelaunch URL: {1}, SSO URL: {2}, Resource ID: {3}", storeUrl, launchUrl, ssoUrl, resourceId);

            bool success = false;

            try
            {
                if (BrowserInstalled())
                {
                    // An empty resource id becomes a literal pair of quotes, so --resource_id
                    // still gets an explicit empty value. An empty URL given to QuoteArgument
                    // leaves its flag bare, as in --sso_url= followed by a space.
                    var resId = string.IsNullOrEmpty(resourceId) ? "\"\"" : QuoteArgument(resourceId);
                    string parameter = string.Format("--store_url={0} --prelaunch_url={1} --sso_url={2} --resource_id={3} {4}", QuoteArgument(storeUrl), QuoteArgument(launchUrl), QuoteArgument(ssoUrl), resId, _browserConfig.BrowserCmdLineArgs);
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(_browserConfig.BrowserExePath, parameter);
                    Process.Start(processStartInfo);
                    success = true;
                }
            }
            catch (Exception e)
            {
                Tracer.CEB.Error(e, "LaunchWithBrowserV2UsingCommandline failed.");
            }

            return success;
        }
    }
}
