// Stand-ins for the desktop client's model types that the DTOs and interfaces only name; no
// member of them is called here, so they stay empty.
namespace Dazzle.Model
{
    public interface IGlobalState { }
    public interface IProvider { }
    public class SSOIdentityProvidersCookies { }
    public class FeatureFlags { }
    public class ResourcePayload { }
}

namespace Dazzle.Model.Network
{
    public enum StoreReachabilityMode { }
    public class AccessControlServiceConfig { }
}

namespace Dazzle.Model.Notification
{
    public class UserAnalyticsData { }
}

namespace Dazzle.BaseClassLibrary.Network
{
    public class SerializableCookie { }
}

namespace Dazzle.BaseClassLibrary.Resource
{
    public class StoreConnectionProperties
    {
        public class PolicyMetaData { }
    }
}

namespace AuthenticationStore
{
    public class Authentication { }
}
