namespace Dazzle.Launcher.WorkspaceBrowser
{
    public class BrowserManagerFactory
    {
        public static WorkspaceBrowserManager CreateInstance(BrowserLauncherHelper.IBrowserMessageHandler browserMessageHandler)
        {
            return new WorkspaceBrowserManager(browserMessageHandler);
        }
    }
}
