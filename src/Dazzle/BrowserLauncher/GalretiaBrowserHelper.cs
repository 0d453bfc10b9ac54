using BrowserLauncher.WorkspaceBrowser;
using Dazzle.Launcher.WorkspaceBrowser;
using Newtonsoft.Json;

namespace Dazzle.BrowserLauncher
{
    /// <summary>
    /// Forwards the client's token updates to the connected browser.
    /// </summary>
    public static class GalretiaBrowserHelper
    {
        /// <summary>
        /// The manager that registered these handlers, and so the one they send through.
        /// </summary>
        internal static WorkspaceBrowserManager Manager { get; set; }

        public static void PrimaryTokenUpdated(object token)
        {
            Send(MessageToBrowser.SetCachedPrimaryTokenToBrowser, new SetCachedPrimaryTokenMessagePayload { PrimaryToken = token?.ToString() });
        }

        public static void OIDCTokenUpdated(object token)
        {
            Send(MessageToBrowser.SetCachedOIDCTokenToBrowser, new SetCachedOIDCTokenMessagePayload { OIDCToken = token?.ToString() });
        }

        private static void Send<T>(MessageToBrowser id, T payload)
        {
            var message = new ClientRequestMessage<T>(id) { requestId = " ", payload = payload };
            Manager?.SendMessage(JsonConvert.SerializeObject(message));
        }
    }
}
