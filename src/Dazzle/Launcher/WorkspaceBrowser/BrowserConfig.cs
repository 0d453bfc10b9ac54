/*
 * Reads the browser's launch settings from the registry into fields exposed through read-only
 * properties. Load tries HKLM first and falls back to HKCU only when HKLM has no matching key.
 * Within each hive, the first key path is tried before the V2 path. Whichever key is found goes to
 * LoadValues, which fills the exe path, arguments, timeout and V2 command-line flag. Any exception
 * during loading is traced and swallowed, so the fields keep whatever was set before the failure.
 */
using System;
using Microsoft.Win32;
using Dazzle.Logger;

namespace Dazzle.Launcher.WorkspaceBrowser
{
    internal class BrowserConfig
    {
        private const string RegPathCEBV2 = @"SOFTWARE\Obrotro\ObrotroEnterpriseBrowserV2";
        private const string RegPathCEB = @"SOFTWARE\Obrotro\ObrotroEnterpriseBrowser";
        private const string RegKeyCebInstallPath = "ObrotroEnterpriseBrowserInstallPath";
        private const string RegKeyCebCmdLineArgs = "ObrotroEnterpriseBrowserCmdLineArgs";
        private const string RegKeyCebConnectionTimeoutSecs = "ConnectionTimeoutSecs";

        private string _browserExePath;
        private string _browserCmdLineArgs;
        /// <summary>
        /// Used by GetConnectionTimeoutSecs when the timeout value is absent from the key.
        /// </summary>
        private readonly int DefaultConnectionTimeOutInSecs = 30; //in seconds
        private int _connectionTimeoutSecs;
        private bool _browserV2CommandlineMode;

        private enum BrowserStatus
        {
            NotConfigured,
            Enabled,
            Disabled
        }

        /// <summary>
        /// Starts as NotConfigured, the enum's zero value, and changes only when a registry key is
        /// found. LoadInternal relies on this to decide whether Load must try the next hive.
        /// </summary>
        private BrowserStatus _browserStatus;

        public bool IsBrowserEnabled()
        {
            return _browserStatus == BrowserStatus.Enabled;
        }

        public string BrowserExePath
        {
            get { return _browserExePath; }
        }

        public string BrowserCmdLineArgs
        {
            get { return _browserCmdLineArgs; }
        }

        public int ConnectionTimeoutSecs
        {
            get { return _connectionTimeoutSecs; }
        }

        public bool UseCommandlineWithBrowserV2
        {
            get { return _browserV2CommandlineMode; }
        }

        /// <summary>
        /// Returns Enabled for any key passed in, so finding either registry key is enough for
        /// IsBrowserEnabled to report true.
        /// </summary>
        private BrowserStatus GetBrowserStatus(RegistryKey key)
        {
            return BrowserStatus.Enabled;
        }

        private string GetBrowserPath(RegistryKey key)
        {
            // The cast yields null when the value is missing. A non-string value throws
            // InvalidCastException, which reaches Load's catch.
            return (string)key.GetValue(RegKeyCebInstallPath);
        }

        private string GetBrowserCmdLineArgs(RegistryKey key)
        {
            return (string)key.GetValue(RegKeyCebCmdLineArgs);
        }

        /// <summary>
        /// A DWORD of 45 or a string "45" both give 45, and an absent value gives 30. A non-numeric
        /// string throws FormatException, which is caught in Load.
        /// </summary>
        private int GetConnectionTimeoutSecs(RegistryKey key)
        {
            int result = DefaultConnectionTimeOutInSecs;
            var connTimeoutSecs = key.GetValue(RegKeyCebConnectionTimeoutSecs);
            if (connTimeoutSecs != null)
            {
                result = Convert.ToInt32(connTimeoutSecs);
            }

            return result;
        }

        // This is only applicable for  CEB CLI mode.
        private bool GetBrowserV2CommandlineModeEnabled(RegistryKey key)
        {
            bool result = false;
            var usePrelaunchCommandline = key.GetValue("BrowserV2CommandlineModeEnabled");
            if (usePrelaunchCommandline != null)
            {
                // Any positive number turns the mode on; 0, a negative number or a missing value
                // leaves it off.
                result = Convert.ToInt32(usePrelaunchCommandline) > 0;
            }

            return result;
        }

        private void LoadValues(RegistryKey key)
        {
            // Status is assigned first because the branch below reads it through IsBrowserEnabled.
            _browserStatus = GetBrowserStatus(key);
            if (IsBrowserEnabled())
            {
                _browserExePath = GetBrowserPath(key);
                _browserCmdLineArgs = GetBrowserCmdLineArgs(key);
                _connectionTimeoutSecs = GetConnectionTimeoutSecs(key);
                _browserV2CommandlineMode = GetBrowserV2CommandlineModeEnabled(key);

                Tracer.CEB.Trace($"Loaded values are ExePath: {_browserExePath}, CmdLineArgs: {_browserCmdLineArgs}, ConnectionTimeoutSecs: {_connectionTimeoutSecs}, V2CommandlineMode: {_browserV2CommandlineMode}");
            }
            else
            {
                Tracer.CEB.Trace($"Browser status is not enabled - {_browserStatus}");
            }
        }

        // We need to check in both HKLM and in HKCU
        private bool LoadInternal(RegistryKey key)
        {
            using (RegistryKey browserRegistry = key.OpenSubKey(RegPathCEB))
            {
                Tracer.CEB.Trace(@"Loading browser registry - SOFTWARE\Obrotro\ObrotroEnterpriseBrowser");
                if (browserRegistry != null)
                {
                    Tracer.CEB.Trace(@"Using registry hive - SOFTWARE\Obrotro\ObrotroEnterpriseBrowser");
                    LoadValues(browserRegistry);
                }
                else
                {
                    //Load the CEB values using the new V2 registry keys.
                    TryLoadingCEBV2(key);
                }
            }
            // False only when neither key path existed in this hive, which is Load's signal to
            // fall back to HKCU.
            return _browserStatus != BrowserStatus.NotConfigured;
        }

        // Backup check for reading V2 registry keys.
        private void TryLoadingCEBV2(RegistryKey key)
        {
            Tracer.CEB.Trace(@"Loading browser registry - SOFTWARE\Obrotro\ObrotroEnterpriseBrowserV2");
            using (RegistryKey browserRegistry = key.OpenSubKey(RegPathCEBV2))
            {
                if (browserRegistry != null)
                {
                    Tracer.CEB.Trace(@"Using registry hive - SOFTWARE\Obrotro\ObrotroEnterpriseBrowser");
                    LoadValues(browserRegistry);
                }
            }
        }

        public void Load()
        {
            try
            {
                // Machine-wide settings win: HKCU is read only if HKLM had no key at all.
                if (!LoadInternal(Registry.LocalMachine))
                {
                    LoadInternal(Registry.CurrentUser);
                }
            }
            catch (Exception e)
            {
                // Callers then see an unconfigured or partly loaded browser instead of an
                // exception. BrowserInstalled still marks the config as loaded, so Load is not
                // retried.
                Tracer.CEB.Error(e, "exception caught while loading browser configuration");
            }
        }
    }
}
