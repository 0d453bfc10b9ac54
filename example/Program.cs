// The caller's part, as the desktop client plays it: registers the browser, connects to it,
// says hello, forwards a token update, closes it, then launches a URL in standalone mode.
// Usage: mono Example.exe <browser executable> <url>
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using BrowserLauncher.WorkspaceBrowser;
using BrowserLauncherHelper;
using Dazzle.Launcher.WorkspaceBrowser;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Shared;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Returns 1 when the started browser never connects, and 0 otherwise. args[1] is read only
        /// at the standalone launch, after the first browser has been closed.
        /// </summary>
        private static int Main(string[] args)
        {
            // What the browser's installer writes.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Obrotro\ObrotroEnterpriseBrowser"))
            {
                // The factory reads this install path from the V1 key, so it must be written
                // before CreateInstance runs.
                key.SetValue("ObrotroEnterpriseBrowserInstallPath", args[0]);
            }

            var handler = new PrintingHandler();
            WorkspaceBrowserManager manager = BrowserManagerFactory.CreateInstance(handler);
            // False when nothing answered within the connection timeout. In that case the browser
            // it started is closed again, as
            // InitializeFailsAndClosesTheBrowserItStartedWhenNoBrowserAnswers shows.
            if (!manager.Initialize(true))
            {
                Console.WriteLine("The browser did not answer.");
                return 1;
            }

            var hello = new ClientRequestMessage<ClientHelloRequestPayload>(MessageToBrowser.ClientHelloRequest)
            {
                requestId = Guid.NewGuid().ToString(),
                payload = new ClientHelloRequestPayload { supportedVersions = new[] { "1.0", "2.0" } }
            };
            manager.SendMessage(JsonConvert.SerializeObject(hello));
            // Gives up after 10 s and the result is ignored, so the run goes on even without a
            // reply.
            handler.HelloAnswered.WaitOne(10000);

            // What the client's token service does when the primary token changes.
            EventManager.Raise("PrimaryTokenUpdated", "example-primary-token");
            // Raise calls the registered handlers on this thread, so the token frame is written
            // before the exit request.
            CloseBrowser(manager);

            // Starts a browser process with the URL and the registered arguments;
            // Initialize(false) below then connects to it if it answers.
            Console.WriteLine("LaunchURLInStandaloneMode: {0}", manager.LaunchURLInStandaloneMode(args[1], "example"));
            // The standalone browser keeps running; connect to it and close it too.
            if (manager.Initialize(false))
            {
                CloseBrowser(manager);
            }
            return 0;
        }

        /// <summary>
        /// Polls every 100 ms for at most 100 rounds, about 10 s. The wait is needed because the
        /// browser closes the pipe only after reading ExitBrowser, and the manager notices that
        /// afterwards.
        /// </summary>
        private static void CloseBrowser(WorkspaceBrowserManager manager)
        {
            var exit = new ClientRequestMessage<ExitMessagePayload>(MessageToBrowser.ExitBrowser)
            {
                requestId = Guid.NewGuid().ToString(),
                payload = new ExitMessagePayload { Reason = "example done" }
            };
            manager.SendMessage(JsonConvert.SerializeObject(exit));
            for (int i = 0; i < 100 && manager.BrowserRunning(); i++)
            {
                Thread.Sleep(100);
            }
            Console.WriteLine("BrowserRunning() after ExitBrowser: {0}", manager.BrowserRunning());
        }
    }

    /// <summary>
    /// Prints each frame and signals Main when the hello reply arrives. The other interface members
    /// are empty or return null, since the example uses none of them.
    /// </summary>
    internal sealed class PrintingHandler : IBrowserMessageHandler
    {
        /// <summary>
        /// A Set made before WaitOne is kept until a wait consumes it, so an early reply is not
        /// lost.
        /// </summary>
        public readonly AutoResetEvent HelloAnswered = new AutoResetEvent(false);

        public void ProcessMessage(byte[] messageInBytes)
        {
            string json = Encoding.UTF8.GetString(messageInBytes);
            // Read once only for its Id, then again below as the typed response.
            BrowserMessage message = JsonConvert.DeserializeObject<BrowserMessage>(json);
            if (message.Id == MessageFromBrowser.BrowserHelloResponse)
            {
                var hello = JsonConvert.DeserializeObject<BrowserResponseMessage<BrowserHelloResponsePayload>>(json);
                // The null-conditional prints an empty version when the payload is missing.
                Console.WriteLine("Browser answered hello {0}: negotiated version {1}", hello.correlationId, hello.payload?.NegotiatedVersion);
                HelloAnswered.Set();
            }
            else
            {
                Console.WriteLine("Browser sent {0}: {1}", message.Id, json);
            }
        }

        public bool Initialized { get; set; }
        public IGlobalState State { get; set; }
        public SecondaryDSAuthTokenDispatcher SecondaryDSAuthTokenDispatcher { get; set; }
        public CookieDispatcher CookieDispatcher { get; set; }
        public HandshakeHandler HandshakeHandler { get; set; }
        public SendTokenDispatcher SendTokenDispatcher { get; set; }
        public StoreConfigDispatcher StoreConfigDispatcher { get; set; }
        public ReInitializeUIHandler ReInitializeUI { get; set; }
        public SendCebWSUICallbackDispatcher SendCebWSUICallbackDispatcher { get; set; }
        public ICebWSUIHandler cebWSUIHandler { set { } }
        public void SetCookieTransporter(IIDPCookieTransporter cookieTransporter) { }
        public IIDPCookieTransporter GetCookieTransporter() => null;
        public SSOIdentityProvidersCookies GetIDPCookiesFromClient(HashSet<string> idpDomains) => null;
        public void StartAppPService(string message) { }
        public void SendReachabilityInfo(string message) { }
        public void SendCachedTokenToCEB(string message) { }
    }
}
