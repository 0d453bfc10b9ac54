//
// Obrotro Enterprise Browser / Web-Sockets (CEB-WS) interface.
//

using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using BrowserLauncher.WorkspaceBrowser;
using Dazzle.BrowserLauncher;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// These delegates take message text plus a request id and return bool. The interface below
    /// holds them as settable properties, so the owner plugs in its own send routines.
    /// </summary>
    public delegate bool CookieDispatcher(string msg, string requestId);
    public delegate bool HandshakeHandler(MessageFromBrowser id, string message);
    public delegate bool SecondaryDSAuthTokenDispatcher(string msg, string requestId);
    /// <summary>
    /// Handle responses received from CEB extension.
    /// </summary>
    public interface ICebWSUIHandler
    {
        /// <summary>
        /// GetFileUri, LaunchResource and EnumerateResources return void and carry a requestId, so
        /// any answer has to go out another way, keyed by that id.
        /// </summary>
        void GetFileUri(string requestId, string iconId);
        void LaunchResource(string requestId, string callbackId, string jsonParams, string storeUrl);
        bool LogOffFromBrowser(string StoreUrl);
        bool DeleteStore(IProvider p);
        void EnumerateResources(string requestId, string storeURL, bool preferCached);
    }

    public delegate void SendCebWSUICallbackDispatcher(string message);
    /// <summary>
    /// requestId defaults to a single space, not an empty string, so callers that omit it pass " ".
    /// </summary>
    public delegate bool SendTokenDispatcher(MessageToBrowser msgId, string token, string requestId = " ");
    public delegate bool StoreConfigDispatcher(string message);
    public delegate bool ReInitializeUIHandler();
    /// <summary>
    /// Handle requests received from CEB extension.
    /// </summary>
    public interface IBrowserMessageHandler
    {
        /// <summary>
        /// Every property here has a setter, so the flag, State and each dispatcher can be replaced
        /// after construction.
        /// </summary>
        bool Initialized { get; set; }
        IGlobalState State { get; set; }
        SecondaryDSAuthTokenDispatcher SecondaryDSAuthTokenDispatcher { get; set; }
        CookieDispatcher CookieDispatcher { get; set; }
        HandshakeHandler HandshakeHandler { get; set; }
        SendTokenDispatcher SendTokenDispatcher { get; set; }
        StoreConfigDispatcher StoreConfigDispatcher { get; set; }
        ReInitializeUIHandler ReInitializeUI { get; set; }
        SendCebWSUICallbackDispatcher SendCebWSUICallbackDispatcher { get; set; }
        /// <summary>
        /// This property is write-only: the UI handler can be assigned through the interface but
        /// not read back.
        /// </summary>
        ICebWSUIHandler cebWSUIHandler { set; }
        /// <summary>
        /// IDP cookie management.
        /// </summary>
        /// <param name="cookieTransporter"></param>
        void SetCookieTransporter(BrowserLauncherHelper.IIDPCookieTransporter cookieTransporter);
        BrowserLauncherHelper.IIDPCookieTransporter GetCookieTransporter();
        /// <summary>
        /// Domains come as a HashSet, which holds each domain only once.
        /// </summary>
        SSOIdentityProvidersCookies GetIDPCookiesFromClient(HashSet<string> idpDomains);

        /// <summary>
        /// Message dispatchers.
        /// </summary>
        /// <param name="messageInBytes"></param>
        void ProcessMessage(byte[] messageInBytes);

        /// <summary>
        /// These take the raw message string and return nothing, so results don't come back to the
        /// caller directly.
        /// </summary>
        void StartAppPService(string message);
        void SendReachabilityInfo(string message);
        void SendCachedTokenToCEB(string message);
    }
}
