/*
 * Covers starting the browser process without a pipe: the standalone URL launch, the standalone
 * browser launch that reports an already running copy, the V2 command-line launch, and the process
 * queries. The launch tests also check for failure in two cases. One is when the install path
 * can't be started. The other is after FakeBrowser is disposed and its registry tree deleted, when
 * no browser is registered at all.
 */
using System.Diagnostics;
using Dazzle.BrowserLauncher;
using Dazzle.Launcher.WorkspaceBrowser;
using Xunit;

namespace BrowserLauncher.Tests
{
    public class LaunchTests
    {
        /// <summary>
        /// A fresh manager per call, so each call sees the registry as it stands at that moment.
        /// </summary>
        private static WorkspaceBrowserManager NewManager() => BrowserManagerFactory.CreateInstance(new RecordingHandler());

        [Fact]
        public void LaunchURLInStandaloneModeStartsTheBrowserWithTheQuotedUrlAndItsArguments()
        {
            using (var browser = new FakeBrowser())
            {
                // The URL's quote is sent as %22 and its backslash is kept; each recorded argument
                // is shown in brackets.
                Assert.True(NewManager().LaunchURLInStandaloneMode("https://portal/a\"b\\", "tx1"));
                // Waiting for the first launch line keeps the two launches' lines in a known order
                // in the file.
                browser.Launches(1);
                // An empty URL adds no URL argument, only the registry ones.
                Assert.True(NewManager().LaunchURLInStandaloneMode("", "tx2"));

                Assert.Equal(new[] { "[https://portal/a%22b\\][--profile=test]", "[--profile=test]" }, browser.Launches(2));

                FakeBrowser.SetInstallPath("/nonexistent/browser");
                Assert.False(NewManager().LaunchURLInStandaloneMode("https://portal", "tx3"));
            }
            Assert.False(NewManager().LaunchURLInStandaloneMode("https://portal", "tx4"));
        }

        [Fact]
        public void LaunchBrowserInStandaloneModeStartsABrowserOrRaisesTheRunningOne()
        {
            using (var browser = new FakeBrowser())
            {
                WorkspaceBrowserManager manager = NewManager();
                Assert.Equal(LaunchStatus.LaunchedWithEnterpriseBrowser, manager.LaunchBrowserInStandaloneMode("https://portal", "tx1"));
                Assert.Equal(new[] { "[https://portal][--profile=test]" }, browser.Launches(1));

                Process running = browser.StartRunningBrowser();
                Assert.Equal(LaunchStatus.LaunchedWithAlreadyRunningEnterpriseBrowser, manager.LaunchBrowserInStandaloneMode("https://other", "tx2"));

                // The running copy is stopped first, because a running browser would be reported
                // instead of the missing executable.
                running.Kill();
                running.WaitForExit();
                FakeBrowser.SetInstallPath("/nonexistent/browser");
                Assert.Equal(LaunchStatus.Failure, NewManager().LaunchBrowserInStandaloneMode("https://portal", "tx3"));
            }
        }

        [Fact]
        public void LaunchWithBrowserV2UsingCommandlinePassesTheStoreLaunchAndSsoUrls()
        {
            using (var browser = new FakeBrowser())
            {
                Assert.True(NewManager().LaunchWithBrowserV2UsingCommandline("https://store", "https://launch", "https://sso", ""));

                // An empty resource id is still passed, as --resource_id=.
                Assert.Equal(new[] { "[--store_url=https://store][--prelaunch_url=https://launch][--sso_url=https://sso][--resource_id=][--profile=test]" }, browser.Launches(1));
            }
            Assert.False(NewManager().LaunchWithBrowserV2UsingCommandline("https://store", "https://launch", "https://sso", "r1"));
        }

        [Fact]
        public void ProcessQueriesSeeTheRunningBrowserAndNothingWhenNoneRuns()
        {
            using (var browser = new FakeBrowser())
            {
                WorkspaceBrowserManager manager = NewManager();
                manager.SetMainWindowProcess();
                Assert.Null(manager.GetMainProcess());
                Assert.False(manager.IsBrowserRunning());
                // Nothing of that name runs yet; only the copy made by StartRunningBrowser carries
                // it.
                Assert.False(WorkspaceBrowserManager.IsProcessRunningSameSession(Constants.ObrotroWorkspaceBrowser));

                Process running = browser.StartRunningBrowser();

                Assert.True(manager.IsBrowserRunning());
                Assert.True(WorkspaceBrowserManager.IsProcessRunningSameSession(Constants.ObrotroWorkspaceBrowser));
                manager.SetMainWindowProcess();
                Assert.Equal(running.Id, manager.GetMainProcess().Id);
            }
        }
    }
}
