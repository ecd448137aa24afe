/*
 * Shared constants: the license module id on EntryPoint, the HTTP and Sentry sink settings, and
 * the release and project values attached to every log event.
 */
namespace Plugin
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;
        public const string SentryDsn = "https://SENTRY_PUBLIC_KEY@sentry.example/33";
        public const string ElkUrl = "https://logs.example";
        public const string ReleaseVersion = "2.9.14";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-bit";
        public const string SourceName = "plugin";
        public const string PluginName = "VeltaTra";
    }
}
