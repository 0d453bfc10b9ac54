// Stand-in for the desktop client's configuration class: the prefixes of its supportability log.
namespace Dazzle
{
    public static class Config
    {
        public const string SupportabilityPrefix = "Supportability:";
        public const string SupportabilityWebApps = "WebApps:";
    }
}
