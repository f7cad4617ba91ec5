using System.Text;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Where the Unity Editor keeps its own per-user preferences, and how it names their values.
/// </summary>
/// <remarks>
/// On Windows they live in HKCU\Software\Unity Technologies\Unity Editor 5.x, with each value's name
/// being its key suffixed with _h followed by the decimal hash of the key.
/// </remarks>
public static class UnityEditorPrefs
{
    /// <summary>Hive key where the editor keeps its own preferences, shared across editor versions.</summary>
    public const string HiveKey = @"Software\Unity Technologies\Unity Editor 5.x";

    /// <summary>The registry value name the editor looks up for preference key <paramref name="key" />.</summary>
    public static string ValueName(string key)
    {
        // djb2-style hash (multiply by 33, then XOR) over the key's UTF-8 bytes. Plain uint arithmetic
        // wraps on overflow, which is what the hash's mod-2^32 multiply needs.
        uint hash = 5381u; // starting value
        // An empty key hashes to the starting value alone, giving "_h5381".
        foreach (var b in Encoding.UTF8.GetBytes(key))
        {
            // The multiply binds tighter than the XOR, so each step is (hash * 33) ^ b.
            hash = unchecked(hash * 33u ^ b);
        }

        return $"{key}_h{hash}";
    }
}
