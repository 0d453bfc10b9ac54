/*
 * Creates a WorkspaceBrowserManager around the given message handler and adds nothing else.
 */
namespace Dazzle.Launcher.WorkspaceBrowser
{
    public class BrowserManagerFactory
    {
        public static WorkspaceBrowserManager CreateInstance(IBrowserMessageHandler browserMessageHandler)
        {
            return new WorkspaceBrowserManager(browserMessageHandler);
        }
    }
}
