using System.Security.Cryptography;
using System.Text;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// The editor dialog tokens a journal line may carry (the ones the bridge's dialog classifier
/// gives), and the privacy-safe form of a dialog title.
/// </summary>
public static class EditorDialogToken
{
    /// <summary>Every token the dialog classifier can give.</summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        "lowDiskSpace", "packageManagerError", "apiUpdate", "safeMode", "vrcSdk", "unityHub", "unknownDialog",
    };

    /// <summary>A short hash of the trimmed title, so unknown dialogs can be told apart without
    /// writing what they say; null for no title.</summary>
    public static string? TitleFingerprint(string? title) =>
        string.IsNullOrWhiteSpace(title)
            ? null
            : Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(title.Trim())))[..12];
}
