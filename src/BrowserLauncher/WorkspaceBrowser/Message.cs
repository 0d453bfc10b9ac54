/*
 * Numbers the messages passed between the browser and the client: MessageFromBrowser for one
 * direction and MessageToBrowser for the other, plus the launch modes. IDs come in blocks that
 * start at an explicit value and then count up by one, so inserting a member mid-block shifts
 * every later ID.
 */
using System.Text.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    public enum LaunchModeType
    {
        CWA = 0,
        Standalone = 1,
        PWA = 2
    }

    public enum MessageFromBrowser
    {
        GenericError = 0,
        /// <summary>
        /// Implicit numbering gives StoreConfigDataError 1, OIDCTokenError 2 and PrimaryTokenError
        /// 3, which agrees with the explicit 4 that follows.
        /// </summary>
        StoreConfigDataError,
        OIDCTokenError,
        PrimaryTokenError,
        BrowserHelloResponse = 4,
        SendPreInitDataToClient,
        GetNGSCookieFromClient,
        GetStandaloneLaunchParamsFromClient,
        SendIDPCookiesToClient,
        StartAppProtectionService,
        GetNetworkReachability,
        GetStoreConfigDataFromClient,
        GetCachedPrimaryTokenFromClient,
        GetCachedOIDCTokenFromClient,
        GetSecondaryDSAuthToken,
        IcaLaunch,
        SetStorePrimaryTokenToClient,
        SetStoreOIDCTokenToClient,
        GetAccounts,
        SetStoreInfo,
        ValidatePublicCertChain,
        ValidateConfigSettings,
        /// <summary>
        /// The block before this ends with ValidateConfigSettings at 21, so 22 to 24 are unused.
        /// This block then runs from 25 up to ValidateCertChainAndPayload at 31.
        /// </summary>
        ResourceEnumerationRequestMessage = 25,
        LogOffFromBrowser,
        DeleteStore,
        AutoUpdate,
        LogCollection,
        StartDataProtectionService,
        ValidateCertChainAndPayload,
        /// <summary>
        /// A separate block from 1200: GetFileUriRequestMessage is 1201 and
        /// LaunchResourceRequestMessage is 1202.
        /// </summary>
        SaveFile = 1200,
        GetFileUriRequestMessage,
        LaunchResourceRequestMessage
    };

    public enum MessageToBrowser
    {
        ClientHelloRequest = 0,
        GetPreInitDataFromBrowser,
        Initialize,
        LaunchApp,
        SBSLaunchApp,
        ExitBrowser,
        SendIDPCookiesToBrowser,
        GenericResponse,
        HybridSaasAppLaunch,
        /// <summary>
        /// The 1200 to 1202 block sits between lower values, but enum values need not be ordered.
        /// It matches SaveFile, GetFileUriRequestMessage and LaunchResourceRequestMessage by
        /// number.
        /// </summary>
        SaveFileResponse = 1200,
        GetFileUriResponseMessage,
        LaunchResourceResponseMessage,
        SendNGSCookieToBrowser = 1000,
        AppProtectionStarted,
        SetNetworkReachability,
        SetStoreConfigDataToBrowser,
        SetCachedPrimaryTokenToBrowser,
        SetCachedOIDCTokenToBrowser,
        SetSecondaryDSAuthToken,
        GetAccountsResponse,
        SetStoreInfoResponse,
        ValidateCertChainResponse,
        ValidateConfigSettingsResponse,
        /// <summary>
        /// The 1000 block ends with ValidateConfigSettingsResponse at 1010, so 1011 and 1012 are
        /// skipped. ValidateCertChainAndPayloadResponse ends up at 1016.
        /// </summary>
        ResourceEnumerationResponseMessage = 1013,
        UpdateResourcesRequestMessage,
        DataProtectionStarted,
        ValidateCertChainAndPayloadResponse
    };
}
