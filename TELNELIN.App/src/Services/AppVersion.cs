/*
 * Reads the app assembly's informational version once and keeps only the text before the first
 * '+'.
 */
using System.Reflection;
namespace TELNELIN.App.Services;
static class AppVersion
{
    /// <summary>
    /// Returns "unknown" when the attribute or its version string is missing.
    /// </summary>
    public static string Current { get; } =
        typeof(App).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion?.Split('+')[0] ?? "unknown";
}
