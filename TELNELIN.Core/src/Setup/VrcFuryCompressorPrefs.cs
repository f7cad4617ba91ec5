using Microsoft.Win32;

namespace TELNELIN.Core.Setup;

/// <summary>
/// VRCFury's parameter compressor reads an editor preference that can make it ask or fail instead
/// of compressing. When that preference stores "ask" or "fail", this sets it to compress.
/// </summary>
public static class VrcFuryCompressorPrefs
{
    internal const string Key = "com.vrcfury.parameterCompressor";
    internal const int Compress = 0;
    internal const int Ask = 1;
    internal const int Fail = 2;

    internal static readonly string ValueName = UnityEditorPrefs.ValueName(Key);

    /// <summary>
    /// Moves the preference to 0 if a "ask" or "fail" value is what is stored and returns the name
    /// of the value it replaced; returns null when nothing needed moving, and on non-Windows OSes
    /// where no Unity Editor user preferences exist.
    /// </summary>
    public static string? PinToCompress() => PinToCompress(@"Software\Unity Technologies\Unity Editor 5.x");

    internal static string? PinToCompress(string editorPrefsKey)
    {
        // Only Windows keeps editor preferences in the registry; elsewhere nothing is read or
        // written.
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }
        using var unity = Registry.CurrentUser.OpenSubKey(editorPrefsKey, writable: true);
        // A missing key, a missing value, a value that is not a DWORD, or a value already set to
        // compress all leave the registry as it is.
        var previous = unity?.GetValue(ValueName) is int value
            ? value switch { Ask => "ask", Fail => "fail", _ => null }
            : null;
        if (previous is null)
        {
            return null;
        }
        // previous is non-null only when unity was opened and held a value, so the key cannot be
        // null here.
        unity!.SetValue(ValueName, Compress, RegistryValueKind.DWord);
        return previous;
    }
}
