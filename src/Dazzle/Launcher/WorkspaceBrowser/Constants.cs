/*
 * Holds fixed strings: a pipe name, a browser identifier, a relative Windows path to a diagnostic
 * tool, a not-found message and a silent switch.
 */
namespace Dazzle.Launcher.WorkspaceBrowser
{
    public static class Constants
    {
        public const string MessagingHostPipeName = "Galretia-NMH-77D05AFD-4E48-4B77-A681-861374026AC9";
        public const string ObrotroWorkspaceBrowser = "ObrotroEnterpriseBrowser";
        public const string DiagnosticToolExePath = "Receiver\\DiagnosticTools\\DiagnosticTool.exe";
        public const string StoreUrlNotFound = "Store not found with given URL";
        public const string Silent = "-silent";
    }
}
