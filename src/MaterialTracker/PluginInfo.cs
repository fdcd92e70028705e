/*
 * Exposes the version as a const, which callers copy in at compile time.
 */
namespace MaterialTracker;

internal static class PluginInfo
{
    public const string Version = "1.0.0";
}
