/*
 * Declares two enums: BrowserProfile numbers store setups from none (0) to StoreWithSPA (2), and
 * LaunchStatus records how a launch ended, with Failure at 3.
 */
using System.Net.Http;
using System.Text.Json;
using Dazzle.BrowserLauncher;
using Dazzle.Launcher.WorkspaceBrowser;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.BrowserLauncher
{
    public enum BrowserProfile
    {
        NoStore = 0,
        StoreWithoutSPA = 1,
        StoreWithSPA = 2
    };

    public enum LaunchStatus
    {
        LaunchedWithEnterpriseBrowser = 0,
        LaunchedWithDefaultSystemBrowser = 1,
        LaunchedWithAlreadyRunningEnterpriseBrowser = 2,
        Failure = 3
    }
}
