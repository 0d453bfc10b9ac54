/*
 * Checks where the factory finds the browser's install settings. With no Obrotro key it reports
 * nothing installed, a V2 key alone supplies the path and the command-line mode, and once a V1 key
 * exists its values win. Each step makes a new manager, because the settings are read through the
 * factory. Test parallelization is turned off for the whole assembly, since every test class
 * writes the same HKCU keys.
 */
using Dazzle.Launcher.WorkspaceBrowser;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrowserLauncher.Tests
{
    public class BrowserConfigTests
    {
        [Fact]
        public void FactoryReadsSettingsFromV1KeyElseV2KeyElseNotInstalled()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Obrotro", false);
            Assert.False(BrowserManagerFactory.CreateInstance(null).BrowserInstalled());

            using (RegistryKey v2 = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Obrotro\ObrotroEnterpriseBrowserV2"))
            {
                v2.SetValue("ObrotroEnterpriseBrowserInstallPath", "/opt/v2/browser");
                v2.SetValue("BrowserV2CommandlineModeEnabled", 1);
            }
            WorkspaceBrowserManager manager = BrowserManagerFactory.CreateInstance(null);
            Assert.True(manager.BrowserInstalled());
            Assert.Equal("/opt/v2/browser", manager.BrowserExePath());
            Assert.True(manager.LaunchAppWithCommandLine());

            using (RegistryKey v1 = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Obrotro\ObrotroEnterpriseBrowser"))
            {
                v1.SetValue("ObrotroEnterpriseBrowserInstallPath", "/opt/v1/browser");
                // 0 turns the mode off even though the V2 key still holds 1, so the V1 key wins
                // for this flag as well as for the path.
                v1.SetValue("BrowserV2CommandlineModeEnabled", 0);
            }
            manager = BrowserManagerFactory.CreateInstance(null);
            Assert.Equal("/opt/v1/browser", manager.BrowserExePath());
            Assert.False(manager.LaunchAppWithCommandLine());

            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Obrotro", false);
        }
    }
}
