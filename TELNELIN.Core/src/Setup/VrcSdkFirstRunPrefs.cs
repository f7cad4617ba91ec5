using Microsoft.Win32;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Asserts the VRChat SDK's "first-run splash seen" flag in the Unity editor prefs under
/// <c>HKCU\Software\Unity Technologies\Unity Editor 5.x</c>, so the SDK does not treat the next editor start as its
/// first run.
/// <para>An existing non-zero DWORD is left as it is; a missing value, a zero or a value of another kind is
/// overwritten with 1.</para>
/// </summary>
public static class VrcSdkFirstRunPrefs
{
    internal const string ShowedSplashValueName = "VRCSDK_ShowedSplashScreenFirstTime_h1550942837";

    /// <returns>
    /// <c>true</c> if the value was written this call, <c>false</c> if a non-zero value already existed. On
    /// non-Windows hosts this is a no-op returning <c>false</c>.
    /// </returns>
    public static bool EnsureSeeded()
        => EnsureSeeded(@"Software\Unity Technologies\Unity Editor 5.x");

    internal static bool EnsureSeeded(string editorPrefsKey)
    {
        // Registry APIs exist only on Windows; elsewhere nothing is written and false is returned.
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        // CreateSubKey opens the key or creates it, so a fresh machine without Unity prefs still
        // gets the flag.
        using var key = Registry.CurrentUser.CreateSubKey(editorPrefsKey)!;
        var existing = key.GetValue(ShowedSplashValueName);

        // Any non-zero DWORD stands; zero means the splash was not seen and is overwritten.
        if (existing is int seen)
        {
            // A DWORD reads back as int; QWORDs, strings and other kinds skip this check and are
            // overwritten.
            if (seen != 0)
            {
                return false;
            }
        }

        // Written as a DWORD explicitly so the SDK reads it as an int flag.
        key.SetValue(ShowedSplashValueName, 1, RegistryValueKind.DWord);
        return true;
    }
}
