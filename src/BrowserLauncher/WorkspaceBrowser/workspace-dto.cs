/*
 * Defines the Newtonsoft.Json shapes for messages tagged with a MessageFromBrowser id and for
 * their payloads, mirroring the outgoing message family. BrowserMessage holds messageId. The
 * request types add requestId, with or without a typed payload, and the store variants add a
 * storeURL that starts empty. BrowserResponseMessage<T> adds correlationId and ResponseErrorInfo,
 * which ClientResponseMessage<T> also uses. The payload classes cover store info, certificate
 * checks, OIDC and primary token caching, and resource, file and launch requests, each with wire
 * keys fixed by JsonProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Network;
using Dazzle.BaseClassLibrary.Resource;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserLauncher.WorkspaceBrowser
{
    #region Browser Management
    #region Payload
    /// <summary>
    /// StoreInfo is an untyped JObject and StoreType is a plain int rather than an enum, so any
    /// number passes through unchecked.
    /// </summary>
    public class SetStoreInfoPayload
    {
        [JsonProperty(PropertyName = "storeInfo")]
        public JObject StoreInfo { get; set; }
        [JsonProperty(PropertyName = "storeType")]
        public int StoreType { get; set; }
    }

    public class ValidateCertChainMessage
    {
        [JsonProperty(PropertyName = "certificate")]
        public string? Certificate { get; set; }
    }
    #endregion

    #region Response: Payload
    public class BrowserHelloResponsePayload
    {
        [JsonProperty(PropertyName = "negotiatedVersion")]
        public string? NegotiatedVersion { get; set; }
    }
    #endregion

    #region Messages
    /// <summary>
    /// There is no parameterless constructor, so every derived message must pass a
    /// MessageFromBrowser id up the chain.
    /// </summary>
    public class BrowserMessage
    {
        public BrowserMessage(MessageFromBrowser id)
        {
            Id = id;
        }

        [JsonProperty(PropertyName = "messageId")]
        public MessageFromBrowser Id { get; set; }
    }

    //Generic Request messages from browser body with paylaod
    public class BrowserRequestMessage<T> : BrowserMessage
    {
        /// <summary>
        /// This is used when the request carries a body. T is the payload class, and payload stays
        /// null until it is set.
        /// </summary>
        public BrowserRequestMessage(MessageFromBrowser id) : base(id) { }
        [JsonProperty(PropertyName = "requestId")]
        public string? requestId { get; set; }
        [JsonProperty(PropertyName = "payload")]
        public T? payload { get; set; }
    }

    //Generic Request messages from browser empty body
    public class BrowserRequestMessage : BrowserMessage
    {
        /// <summary>
        /// This is the body-less form: its JSON has only messageId and requestId, with no payload
        /// key at all.
        /// </summary>
        public BrowserRequestMessage(MessageFromBrowser id) : base(id) { }
        [JsonProperty(PropertyName = "requestId")]
        public string? requestId { get; set; }
    }

    //Generic Request messages from browser body with paylaod
    public class BrowserRequestStoreMessage<T> : BrowserStoreMessage
    {
        /// <summary>
        /// This inherits storeURL from BrowserStoreMessage, so its JSON carries messageId,
        /// storeURL, requestId and payload.
        /// </summary>
        public BrowserRequestStoreMessage(MessageFromBrowser id) : base(id) { }
        [JsonProperty(PropertyName = "requestId")]
        public string? requestId { get; set; }
        [JsonProperty(PropertyName = "payload")]
        public T? payload { get; set; }
    }

    //Generic Request messages from browser empty body
    public class BrowserRequestStoreMessage : BrowserStoreMessage
    {
        /// <summary>
        /// This is the body-less store request: its JSON has messageId, storeURL and requestId
        /// only.
        /// </summary>
        public BrowserRequestStoreMessage(MessageFromBrowser id) : base(id) { }
        [JsonProperty(PropertyName = "requestId")]
        public string? requestId { get; set; }
    }

    //Generic response from browser
    public class BrowserResponseMessage<T> : BrowserMessage
    {
        /// <summary>
        /// errorInfo and payload are independent, and nothing here forces one to be null when the
        /// other is set.
        /// </summary>
        public BrowserResponseMessage(MessageFromBrowser id) : base(id){}
        [JsonProperty(PropertyName = "correlationId")]
        public string? correlationId { get; set; }
        [JsonProperty(PropertyName = "errorInfo")]
        public ResponseErrorInfo? errorInfo { get; set; }
        [JsonProperty(PropertyName = "payload")]
        public T? payload { get; set; }

    }

    //Response error info
    public class ResponseErrorInfo
    {
        /// <summary>
        /// There are no JsonProperty attributes, so the four public fields are written under their
        /// own names: errorCode, extendedErrorCode, severity and description.
        /// </summary>
        public int errorCode;
        public int extendedErrorCode;
        public Severity severity;
        public string? description;
        /// <summary>
        /// Every parameter is optional, so new ResponseErrorInfo() yields code 0, extended code 0,
        /// an empty description and Severity.Info.
        /// </summary>
        public ResponseErrorInfo(int errorCode = 0, string description = "", int extendedErrorcode = 0, Severity severity = Severity.Info)
        {
            this.errorCode = errorCode;
            this.extendedErrorCode = extendedErrorcode;
            this.description = description;
            this.severity = severity;
        }
    }

    //Browser Store Message
    public class BrowserStoreMessage : BrowserMessage
    {
        public BrowserStoreMessage(MessageFromBrowser id) : base(id)
        {
            // StoreURL starts empty, so a store message carries "" rather than null until a URL is
            // assigned.
            StoreURL = "";
        }
        [JsonProperty(PropertyName = "storeURL")]
        public string StoreURL { get; set; }
    }
    #endregion

    #region OIDC Related requests
    /// <summary>
    /// This has the same keys as TokenRequestData, plus serviceURL.
    /// </summary>
    public class OIDCTokenRequestData
    {
        [JsonProperty(PropertyName = "authDomain")]
        public string? Authdomain { get; set; }
        [JsonProperty(PropertyName = "referenceUri")]
        public string? ReferenceUri { get; set; }
        [JsonProperty(PropertyName = "serviceURL")]
        public string? serviceURL { get; set; }
    }
    public class GetCachedOIDCTokenMessagePayload
    {
        [JsonProperty(PropertyName = "oidcTokenReqData")]
        public OIDCTokenRequestData? OidcTokenReqData { get; set; }
    }

    #endregion

    #region Primary token management requests
    public class TokenRequestData
    {
        [JsonProperty(PropertyName = "authDomain")]
        public string? Authdomain { get; set; }
        [JsonProperty(PropertyName = "referenceUri")]
        public string? ReferenceUri { get; set; }
    }
    public class GetCachedPrimaryTokenMessagePayload
    {
        /// <summary>
        /// The key is written exactly as primaryTokenReqtData. A sender using another spelling
        /// leaves PrimaryTokenReqtData null on reading.
        /// </summary>
        [JsonProperty(PropertyName = "primaryTokenReqtData")]
        public TokenRequestData? PrimaryTokenReqtData { get; set; }
    }
    #endregion

    #region Message Payloads
    public class GetNetworkReachabilityPayload
    {
        [JsonProperty(PropertyName = "storeURL")]
        public string? StoreURL { get; set; }
    }
    /// <summary>
    /// Each of these payloads carries only the storeURL key. Here the property is named StoreUrl
    /// but still uses storeURL on the wire.
    /// </summary>
    public class GetNGSCookieRequestPayload
    {
        [JsonProperty(PropertyName = "storeURL")]
        public string? StoreUrl { get; set; }
    }
    public class GetSecondaryDSAuthTokenPayload
    {
        [JsonProperty(PropertyName = "storeURL")]
        public string? StoreURL { get; set; }
    }
    
    #region Standalone Launch Params
    public class GetStandaloneLaunchParams : BrowserMessage
    {
        /// <summary>
        /// This fixes the id to GetStandaloneLaunchParamsFromClient, so it is created without
        /// arguments. It has no requestId or payload keys.
        /// </summary>
        public GetStandaloneLaunchParams() : base(MessageFromBrowser.GetStandaloneLaunchParamsFromClient) { }
    }
    #endregion

    public class GetStoreConfigDataMessagePayload
    {
        [JsonProperty(PropertyName = "storeURL")]
        public string? StoreURL { get; set; }
    }
    public class SendIDPCookiesPayload
    {
        [JsonProperty(PropertyName = "storeURL")]
        public string? StoreURL { get; set; }
        [JsonProperty(PropertyName = "domain")]
        public string? Domain { get; set; }
        /// <summary>
        /// Cookies is a public field. Newtonsoft still writes it under cookies, and it is null
        /// until set.
        /// </summary>
        [JsonProperty(PropertyName = "cookies")]
        public List<SerializableCookie>? Cookies;
    }
    #endregion
    #endregion

    #region Before Initialize Feature Flags
    public class PreInitDataPayload
    {
        /// <summary>
        /// This shares the appConfigPolicy key with StoreInitializationParams, but here the key
        /// holds a list of PolicyMetaData rather than a JObject, so neither class can read the
        /// other's payload.
        /// </summary>
        [JsonProperty(PropertyName = "appConfigPolicy")]
        public List<StoreConnectionProperties.PolicyMetaData>? AppConfigPolicyNames { get; set; }
    }
    #endregion

    #region OIDC
    public class OIDCToken
    {
        [JsonProperty(PropertyName = "accessToken")]
        public string? accessToken { get; set; }
        [JsonProperty(PropertyName = "refreshToken")]
        public string? refreshToken { get; set; }
        [JsonProperty(PropertyName = "referenceUri")]
        public string? referenceUri { get; set; }
        [JsonProperty(PropertyName = "authDomain")]
        public string? authDomain { get; set; }
        [JsonProperty(PropertyName = "tokenType")]
        public string? tokenType { get; set; }
        /// <summary>
        /// expiresAt is a 32-bit int, so its range tops out at 2,147,483,647, and a larger JSON
        /// number makes reading fail. PrimaryToken's tokenExpiryMillis is a long.
        /// </summary>
        [JsonProperty(PropertyName = "expiresAt")]
        public int expiresAt { get; set; }
        [JsonProperty(PropertyName = "serviceURL")]
        public string? serviceURL { get; set; }
        [JsonProperty(PropertyName = "scopes")]
        public string? scopes { get; set; }
        [JsonProperty(PropertyName = "revocationEndpoint")]
        public string? revocationEndpoint { get; set; }
    }
    /// <summary>
    /// This wraps one OIDCToken under oidcTokensEntry, with an encryptTokens flag that defaults to
    /// false.
    /// </summary>
    public class OIDCAMLToken
    {
        [JsonProperty(PropertyName = "oidcTokensEntry")]
        public OIDCToken? OidcTokensEntry { get; set; }
        [JsonProperty(PropertyName = "encryptTokens")]
        public bool EncryptTokens { get; set; }
    }
    public class AdditionalOIDCTokenInfo
    {
        [JsonProperty(PropertyName = "clientId")]
        public string? ClientId { get; set; }
    }
    /// <summary>
    /// This shares the oidcTokensEntry key with OIDCAMLToken, so the token object has the same
    /// shape in both.
    /// </summary>
    public class SetStoreOIDCTokenMessagePayload
    {
        [JsonProperty(PropertyName = "oidcTokensEntry")]
        public OIDCToken? OIDCTokensEntry { get; set; }
        [JsonProperty(PropertyName = "additionalTokenInfo")]
        public AdditionalOIDCTokenInfo? AdditionalTokenInfo { get; set; }
    }
    #endregion

    #region PrimaryToken
    /// <summary>
    /// The issued date, expiry date and lifetime are strings, while tokenExpiryMillis is a separate
    /// long key, and nothing here keeps them in step.
    /// </summary>
    public class PrimaryToken
    {
        [JsonProperty(PropertyName = "tokenForService")]
        public string? tokenForService { get; set; }
        [JsonProperty(PropertyName = "tokenIssuedDate")]
        public string? tokenIssuedDate { get; set; }
        [JsonProperty(PropertyName = "tokenExpiryDate")]
        public string? tokenExpiryDate { get; set; }
        [JsonProperty(PropertyName = "tokenLifeTime")]
        public string? tokenLifeTime { get; set; }
        [JsonProperty(PropertyName = "webLogoffUrl")]
        public string? webLogoffUrl { get; set; }
        [JsonProperty(PropertyName = "token")]
        public string? token { get; set; }
        [JsonProperty(PropertyName = "tokenExpiryMillis")]
        public long tokenExpiryMillis { get; set; }
        [JsonProperty(PropertyName = "referenceUri")]
        public string? referenceUri { get; set; }
        [JsonProperty(PropertyName = "authDomain")]
        public string? authDomain { get; set; }
        [JsonProperty(PropertyName = "serviceURL")]
        public string? serviceURL { get; set; }
    }
    /// <summary>
    /// primaryTokensEntry is written as primaryTokenEntry, and EncryptTokens as encryptToken in the
    /// singular, unlike OIDCAMLToken's encryptTokens.
    /// </summary>
    public class PrimaryAMLToken
    {
        [JsonProperty(PropertyName = "primaryTokenEntry")]
        public PrimaryToken? primaryTokensEntry { get; set; }
        [JsonProperty(PropertyName = "encryptToken")]
        public bool EncryptTokens { get; set; }
    }
    public class AdditionalPrimaryTokenInfo
    {
        [JsonProperty(PropertyName = "protectionScope")]
        public string? ProtectionScope { get; set; }
    }
    /// <summary>
    /// This uses the same primaryTokenEntry key as PrimaryAMLToken and pairs the token with a
    /// protectionScope string.
    /// </summary>
    public class SetStorePrimaryTokenPayload
    {
        [JsonProperty(PropertyName = "primaryTokenEntry")]
        public PrimaryToken? PrimaryTokenEntry { get; set; }
        [JsonProperty(PropertyName = "additionalTokenInfo")]
        public AdditionalPrimaryTokenInfo? AdditionalTokenInfo { get; set; }
    }
    #endregion

    /// <summary>
    /// This has no members, so it serializes to {}.
    /// </summary>
    public class StartAppProtectionServiceRequestPayload
    {
        public StartAppProtectionServiceRequestPayload() { }
    }

    public class EnumerateResourcesRequestPayload
    {
        /// <summary>
        /// PreferCached is false when the key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "preferCached")]
        public bool PreferCached { get; set; }
    }
    
    /// <summary>
    /// IconId is a public field written as iconId. GetFileUriResponseMessage carries the matching
    /// answer.
    /// </summary>
    public class GetFileUriRequestMessage
    {
        [JsonProperty(PropertyName = "iconId")]
        public string? IconId;
    }
    
    public class LaunchResourceRequestMessage
    {
        [JsonProperty(PropertyName = "callbackId")]
        public string? CallbackId;
        /// <summary>
        /// WsuiJsonParams is a string, so whatever it holds is written as a quoted JSON string, not
        /// as a nested object.
        /// </summary>
        [JsonProperty(PropertyName = "wsuiJsonParams")]
        public string? WsuiJsonParams;
    }
    
    public class SaveFileRequestMessage
    {
        /// <summary>
        /// Data is written as fileContentsB64, with savedFileKey beside it. SaveFileResponsePayload
        /// returns the resulting filePath.
        /// </summary>
        [JsonProperty(PropertyName = "fileContentsB64")]
        public string? Data { get; set; }
        [JsonProperty(PropertyName = "savedFileKey")]
        public string? SavedFileKey { get; set; }
    }
}
