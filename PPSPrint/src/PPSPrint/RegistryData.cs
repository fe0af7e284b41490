/*
 * Holds the registry paths of the application settings and its Hosts subkey.
 */
namespace PPSPrint
{
    static class RegistryData
    {
        public const string appKey = @"SOFTWARE\Extended Results\PerformancePoint Dashboard Print WebPart";
        public const string appHostsKey = appKey + @"\Hosts";
    }
}
