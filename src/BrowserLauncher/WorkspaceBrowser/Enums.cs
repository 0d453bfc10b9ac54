/*
 * Declares plain enums for severity, access type, store type, policy value type and policy
 * endpoint security. All but StoreType pin explicit integer values.
 */
using System;
using Dazzle.Model;
using System.Net.Http;
using Dazzle.Logger;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    public enum Severity
    {
        Info = 0,
        Warning = 1,
        Error = 2,
        Security = 3,
        Fatal = 4
    }

    public enum SecurePrivateAccessType
    {
        OnPremise = 0,
        Cloud = 1,
        Hybrid = 2,
    }

    public enum StoreType
    {
        /// <summary>
        /// With no explicit values, OnPremise is 0 and Cloud is 1, so reordering these would change
        /// their integers.
        /// </summary>
        OnPremise,
        Cloud
    }

    public enum PolicyDataType
    {
        Bool = 0,
        Int = 1,
        String = 2
    }
    public enum PolicyEndpointSecureType
    {
        Insecure = 0,
        Secure = 1
    }
}
