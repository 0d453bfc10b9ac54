/*
 * Defines the JSON shapes, written and read with Newtonsoft.Json, for messages tagged with a
 * MessageToBrowser id and for the payloads they carry. ClientMessage supplies the messageId key.
 * ClientRequestMessage<T> adds requestId and a typed payload, and ClientResponseMessage<T> adds
 * correlationId and a ResponseErrorInfo. ClientStoreMessage and ClientRequestStoreMessage<T> add a
 * storeURL key. The payload classes are plain property bags used as T, with
 * InitializeMessagePayloadV2 nesting StoreInitializationParams, which in turn nests the store,
 * proxy, component and identity-provider objects. Each JsonProperty attribute fixes the wire key,
 * which often differs from the C# member name.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using Dazzle.BaseClassLibrary.Network;
using Dazzle.Model;
using Dazzle.Model.Network;
using Dazzle.Model.Notification;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static AuthenticationStore.Authentication;

namespace BrowserLauncher.WorkspaceBrowser
{
    #region Browser Management
    #region Message Payloads
    /// <summary>
    /// No array is assigned by default, so an unset supportedVersions is written as a JSON null
    /// under default serializer settings, not as an empty array.
    /// </summary>
    public class ClientHelloRequestPayload
    {
        [JsonProperty(PropertyName = "supportedVersions")]
        public string[]? supportedVersions { get; set; }
    }

    #endregion

    #region Messages
    /// <summary>
    /// There is no parameterless constructor, so every message, and every subclass, must be created
    /// with its MessageToBrowser id.
    /// </summary>
    public class ClientMessage
    {
        public ClientMessage(MessageToBrowser id)
        {
            Id = id;
        }

        [JsonProperty(PropertyName = "messageId")]
        public MessageToBrowser Id { get; set; }
    }

    //Generic Request message to browser
    public class ClientRequestMessage<T> : ClientMessage
    {
        /// <summary>
        /// This forwards the id to ClientMessage. requestId and payload stay null until assigned
        /// and, under default settings, are written as JSON nulls.
        /// </summary>
        public ClientRequestMessage(MessageToBrowser id) : base(id) { }
        [JsonProperty(PropertyName = "requestId")]
        public string? requestId { get; set; }
        [JsonProperty(PropertyName = "payload")]
        public T? payload { get; set; }

    }
    //Generic Request message to browser
    public class ClientRequestStoreMessage<T> : ClientStoreMessage
    {
        /// <summary>
        /// This derives from ClientStoreMessage, so its JSON carries messageId, storeURL, requestId
        /// and payload together, with storeURL starting as an empty string from the base
        /// constructor.
        /// </summary>
        public ClientRequestStoreMessage(MessageToBrowser id) : base(id) { }
        [JsonProperty(PropertyName = "requestId")]
        public string? requestId { get; set; }
        [JsonProperty(PropertyName = "payload")]
        public T? payload { get; set; }

    }
    //Generic Response message to browser
    public class ClientResponseMessage<T> : ClientMessage
    {
        /// <summary>
        /// correlationId, errorInfo and payload all start null, so a reply with no error has a null
        /// errorInfo unless a ResponseErrorInfo is assigned.
        /// </summary>
        public ClientResponseMessage(MessageToBrowser id) : base(id) { }
        [JsonProperty(PropertyName = "correlationId")]
        public string? correlationId { get; set; }
        [JsonProperty(PropertyName = "errorInfo")]
        public ResponseErrorInfo? errorInfo { get; set; }
        [JsonProperty(PropertyName = "payload")]
        public T? payload { get; set; }

    }

    public class ClientStoreMessage : ClientMessage
    {
        [JsonProperty(PropertyName = "storeURL")]
        public string? storeURL { get; set; }
        public ClientStoreMessage(MessageToBrowser id) : base(id)
        {
            // Starting at an empty string means a store message written before storeURL is set
            // emits "storeURL": "" rather than null.
            storeURL = "";
        }
    }
    #endregion

    #region ClientMessagePayload

    public class ExitMessagePayload
    {
        [JsonProperty(PropertyName = "reason")]
        public string? Reason { get; set; }
    }

    /// <summary>
    /// This has no members, so it serializes to {}, which keeps the payload key an object instead
    /// of null.
    /// </summary>
    public class GetPreInitDataFromBrowserMessagePayload
    {
        public GetPreInitDataFromBrowserMessagePayload() { }
    }

    /// <summary>
    /// StoreType and SecurePrivateAccessType are non-nullable value types, so they are always
    /// written, falling back to their zero value when unset.
    /// </summary>
    public class StoreConfig
    {
        [JsonProperty(PropertyName = "username")]
        public string? Username { get; set; }

        [JsonProperty(PropertyName = "storeUrl")]
        public string? StoreUrl { get; set; }

        [JsonProperty(PropertyName = "serviceRecordId")]
        public string? ServiceRecordId { get; set; }

        [JsonProperty(PropertyName = "customerId")]
        public string? CustomerId { get; set; }

        [JsonProperty(PropertyName = "storeType")]
        public StoreType StoreType { get; set; }

        [JsonProperty(PropertyName = "securePrivateAccessType")]
        public SecurePrivateAccessType SecurePrivateAccessType { get; set; }

        [JsonProperty(PropertyName = "gatewayUrl")]
        public string? GatewayUrl { get; set; }
    }

    public class BasicProxyAuthConfig
    {
        /// <summary>
        /// This is the only constructor, so Newtonsoft, lacking a parameterless one, builds the
        /// object through it when reading, filling proxyServer, username and password from the JSON
        /// keys of the same names.
        /// </summary>
        public BasicProxyAuthConfig(string? proxyServer, string? username, string? password)
        {
            ProxyServer = proxyServer;
            Username = username;
            Password = password;
        }

        [JsonProperty(PropertyName = "proxyServer")]
        public string? ProxyServer { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string? Username { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string? Password { get; set; }
    }
    /// <summary>
    /// All three members are value types, so an unset ComponentState still reports false, false and
    /// the zero value of StoreReachabilityMode.
    /// </summary>
    public class ComponentState
    {
        [JsonProperty(PropertyName = "appProtectionInstalled")]
        public bool AppProtectionInstalled { get; set; }
        [JsonProperty(PropertyName = "appProtectionActive")]
        public bool AppProtectionActive { get; set; }
        [JsonProperty(PropertyName = "storeReachabilityMode")]
        public StoreReachabilityMode StoreReachabilityMode { get; set; }
    }

    public class IdentityProvidersData
    {
        [JsonProperty(PropertyName = "identityProvidersToSync")]
        public List<string>? IdentityProvidersToSync { get; set; }
        /// <summary>
        /// IdpCookiesMap is a public field rather than a property. Newtonsoft still writes and
        /// reads it under identityProvidersCookiesMap.
        /// </summary>
        [JsonProperty(PropertyName = "identityProvidersCookiesMap")]
        public List<IDPDomainCookiesPair>? IdpCookiesMap;
        [JsonProperty(PropertyName = "identityProvidersAvailable")]
        public bool IdentityProvidersAvailable { get; set; }
    }

    /// <summary>
    /// This groups the per-store settings. InitializeMessagePayloadV2 nests it under the
    /// activeStoreParams key.
    /// </summary>
    public class StoreInitializationParams
    {
        [JsonProperty(PropertyName = "storeConfig")]
        public StoreConfig? StoreConfig { get; set; }
        [JsonProperty(PropertyName = "proxyConfigAvailable")]
        public bool ProxyConfigAvailable { get; set; }
        [JsonProperty(PropertyName = "basicProxyAuthConfig")]
        public BasicProxyAuthConfig? BasicAuthProxyConfig { get; set; }
        [JsonProperty(PropertyName = "componentState")]
        public ComponentState? ComponentState { get; set; }
        [JsonProperty(PropertyName = "identityProvidersData")]
        public IdentityProvidersData? IdentityProvidersData { get; set; }
        /// <summary>
        /// AppConfigPolicy is kept as a raw JObject, so its inner structure passes through without
        /// a typed model.
        /// </summary>
        [JsonProperty(PropertyName = "appConfigPolicy")]
        public JObject? AppConfigPolicy { get; set; }
        [JsonProperty(PropertyName = "accessControlServiceConfig")]
        public AccessControlServiceConfig? ACSConfig { get; set; }
        [JsonProperty(PropertyName = "secondaryDSAuthToken")]
        public string? SecondaryDSAuthToken { get; set; }
        [JsonProperty(PropertyName = "spaSessionActivityUrl")]
        public string? SpaSessionActivityUrl { get; set; }

        [JsonProperty(PropertyName = "userAnalyticsData")]
        public UserAnalyticsData? UserAnalyticsData { get; set; }
    }

    public class InitializeMessagePayloadV2
    {
        [JsonProperty(PropertyName = "featureFlags")]
        public FeatureFlags? FeatureFlags { get; set; }
        [JsonProperty(PropertyName = "launchMode")]
        public LaunchModeType LaunchMode { get; set; }
        [JsonProperty(PropertyName = "transactionId")]
        public string? TransactionId { get; set; }
        /// <summary>
        /// The C# name StoreInitParams travels on the wire as activeStoreParams.
        /// </summary>
        [JsonProperty(PropertyName = "activeStoreParams")]
        public StoreInitializationParams? StoreInitParams { get; set; }
    }

    public class LaunchAppMessagePayload
    {
        /// <summary>
        /// Url is written under launchURL.
        /// </summary>
        [JsonProperty(PropertyName = "launchURL")]
        public string? Url { get; set; }
        [JsonProperty(PropertyName = "appName")]
        public string? AppName { get; set; }
        [JsonProperty(PropertyName = "transactionId")]
        public string? TransactionId { get; set; }
    }

    public class LaunchHybridAppMessagePayload
    {
        [JsonProperty(PropertyName = "resourceId")]
        public string? ResourceId { get; set; }
        [JsonProperty(PropertyName = "transactionId")]
        public string? TransactionId { get; set; }
    }

    public class SendIDPCookiesToBrowserPayload
    {
        /// <summary>
        /// identityProvidersCookies is a public field set here. The wrapper only nests the cookies
        /// under ssoIdentityProvidersCookies.
        /// </summary>
        public SendIDPCookiesToBrowserPayload(SSOIdentityProvidersCookies idpCookies)
        {
            this.identityProvidersCookies = idpCookies;
        }

        [JsonProperty(PropertyName = "ssoIdentityProvidersCookies")]
        public SSOIdentityProvidersCookies identityProvidersCookies;
    }

    public class SendNGSCookieMessagePayload
    {
        /// <summary>
        /// The key is written with the exact upper-case casing NGSCookie. When reading,
        /// Newtonsoft's default matching also accepts other casings.
        /// </summary>
        [JsonProperty(PropertyName = "NGSCookie")]
        public string? NGSCookie { get; set; }
    }
    
    public class SetCachedOIDCTokenMessagePayload
    {
        [JsonProperty(PropertyName = "oidcToken")]
        public string? OIDCToken { get; set; }
    }

    public class SetCachedPrimaryTokenMessagePayload
    {
        [JsonProperty(PropertyName = "primaryToken")]
        public string? PrimaryToken { get; set; }
    }

    public class SetNetworkReachabilityMessagePayload
    {
        /// <summary>
        /// The property ReachabilityMode travels under networkType, not reachabilityMode.
        /// </summary>
        [JsonProperty(PropertyName = "networkType")]
        public StoreReachabilityMode ReachabilityMode { get; set; }
    }

    public class SetSecondaryDSAuthTokenMessagePayload
    {
        /// <summary>
        /// Unlike the key in StoreInitializationParams, this key begins with a capital S, and the
        /// serializer writes it exactly so.
        /// </summary>
        [JsonProperty(PropertyName = "SecondaryDSAuthToken")]
        public string? secondaryDSAuthToken { get; set; }
    }

    public class ParsedAccountsXML
    {
        [JsonProperty(PropertyName = "discoveryURL")]
        public string? DiscoveryURL { get; set; }
        [JsonProperty(PropertyName = "promptLoginEnabled")]
        public bool PromptLoginEnabled { get; set; }
        [JsonProperty(PropertyName = "oidcConfiguration")]
        public string? OidcConfiguration { get; set; }
        [JsonProperty(PropertyName = "authDomain")]
        public string? AuthDomain { get; set; }
        [JsonProperty(PropertyName = "acrValues")]
        public string? AcrValues { get; set; }
        [JsonProperty(PropertyName = "longLivedTokenSupport")]
        public bool LongLivedTokenSupport { get; set; }
    }

    /// <summary>
    /// These keys use PascalCase, and two differ from the C# names: WebUI maps to StoreUrl and
    /// WebUIAuthentication maps to CookiesUrl.
    /// </summary>
    public class EndpointsInfo
    {
        [JsonProperty(PropertyName = "TokenService")]
        public string? TokenService { get; set; }
        [JsonProperty(PropertyName = "TrampolineService")]
        public string? TrampolineService { get; set; }
        [JsonProperty(PropertyName = "TokenValidationService")]
        public string? TokenValidationService { get; set; }
        [JsonProperty(PropertyName = "WebUI")]
        public string? StoreUrl { get; set; }
        [JsonProperty(PropertyName = "WebUIAuthentication")]
        public string? CookiesUrl { get; set; }
        [JsonProperty(PropertyName = "CasTicket")]
        public string? CasTicket { get; set; }
    }

    public class StoreConfigData
    {
        [JsonProperty(PropertyName = "parsedAccountsXML")]
        public ParsedAccountsXML? ParsedAccountXml { get; set; }
        [JsonProperty(PropertyName = "endpointsInfo")]
        public EndpointsInfo? EndpointsInfo { get; set; }
    }

    public class SetStoreConfigDataPayload
    {
        [JsonProperty(PropertyName = "activeStore")]
        public string? ActiveStore { get; set; }
        /// <summary>
        /// Each list element is one JSON object whose keys map to StoreConfigData entries, so one
        /// element can hold several entries, for example [{"a": {...}, "b": {...}}].
        /// </summary>
        [JsonProperty(PropertyName = "stores")]
        public List<Dictionary<string, StoreConfigData>>? Stores { get; set; }
    }
    /// <summary>
    /// AppPRunning is written as appRunning.
    /// </summary>
    public class AppPRunningStatusPayload
    {
        [JsonProperty(PropertyName = "appRunning")]
        public bool AppPRunning { get; set; }
    }
    public class DataPRunningStatusPayload
    {
        [JsonProperty(PropertyName = "dataPRunning")]
        public bool DataPRunning { get; set; }
        [JsonProperty(PropertyName = "dataPActivated")]
        public bool DataPActivated { get; set; }
    }
    #endregion

    #region This class is used to send IDP Domain and Cookies list pair
    /// <summary>
    /// Both members are public fields. With no parameterless constructor, Newtonsoft builds this
    /// through the constructor when reading, matching the domain and cookies keys to its
    /// parameters.
    /// </summary>
    public class IDPDomainCookiesPair
    {
        public IDPDomainCookiesPair(string domain, List<SerializableCookie> cookies) 
        {
            Domain = domain;
            Cookies = cookies;
        }

        [JsonProperty(PropertyName = "domain")]
        public string? Domain;
        [JsonProperty(PropertyName = "cookies")]
        public List<SerializableCookie> ? Cookies;        
    }
    #endregion
    #endregion

    #region AppProtection

    public class GetFileUriResponseMessage
    {
        [JsonProperty(PropertyName = "fileDataUriOrPath")]
        public string? FileUri;
    }

    public class LaunchResourceResponseMessage
    {
        /// <summary>
        /// callbackId is the same key that LaunchResourceRequestMessage carries.
        /// WasLaunchSuccessful defaults to false when it is not set.
        /// </summary>
        [JsonProperty(PropertyName = "callbackId")]
        public string? CallbackId;
        [JsonProperty(PropertyName = "wasLaunchSuccessful")]
        public bool WasLaunchSuccessful;
    }

    public class ResourceEnumerationPayload
    {
        /// <summary>
        /// Resources is written as resources and stays null, not an empty array, until assigned.
        /// </summary>
        [JsonProperty(PropertyName = "resources")]
        public ResourcePayload[]? Resources { get; set; }
    }

    public class SaveFileResponsePayload
    {
        /// <summary>
        /// This carries back filePath in answer to SaveFileRequestMessage.
        /// </summary>
        [JsonProperty(PropertyName = "filePath")]
        public string? FilePath;
    }
    #endregion
}
