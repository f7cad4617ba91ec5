using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Registers `.lasavatar` with Windows under the current user's `Software\Classes`. A single static
/// ProgID owns the extension, so Explorer shows `.lasavatar` files as "Layman's Avatar Studio avatar"
/// (`FriendlyTypeName`) and opens them with the app. Each value is written only when it differs from
/// what is already there, and the shell is told once something actually changed (`NotifyShell`).
/// </summary>
public static class TelnelinFileAssociation
{
    /// <summary>The file type reads as a name, not a path and not the ProgID key.</summary>
    internal const string FriendlyTypeName = "Layman's Avatar Studio avatar";
    internal const string ProgId = "LaymansAvatarStudio.Avatar";
    private const string DefaultClassesRoot = @"Software\Classes";

    /// <summary>Registers the association in the current user's `Software\Classes` and notifies the shell.</summary>
    public static bool EnsureRegistered(string exePath, string? friendlyTypeName = null)
    {
        // This is the production path: it writes to the real hive and notifies the shell so
        // Explorer refreshes icons and verbs.
        return EnsureRegistered(exePath, DefaultClassesRoot, notifyShell: true, friendlyTypeName);
    }

    /// <param name="classesRoot">The ProgID hive to write under - `Software\Classes` in production,
    /// a scratch hive in tests (so tests never touch the real `.lasavatar` registration).</param>
    /// <returns>True when any value had to be written.</returns>
    internal static bool EnsureRegistered(
        string exePath,
        string classesRoot,
        bool notifyShell,
        string? friendlyTypeName = null)
    {
        var changed = false;
        // This is checked before the platform test, so an empty path throws on every OS, not only
        // on Windows.
        ArgumentException.ThrowIfNullOrEmpty(exePath);
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        // Each result is combined with |= rather than ||, so every later value is still checked
        // and written even after an earlier one changed.
        changed |= EnsureValue(classesRoot + @"\.lasavatar", ProgId);
        changed |= EnsureValue(
            classesRoot + @"\" + ProgId,
            string.IsNullOrEmpty(friendlyTypeName) ? FriendlyTypeName : friendlyTypeName);
        // The path is quoted so a path with spaces stays one token; ",0" selects the first icon
        // resource in the executable.
        changed |= EnsureValue(classesRoot + @"\" + ProgId + @"\DefaultIcon", "\"" + exePath + "\",0");
        // "%1" is the opened file, quoted so its spaces survive and FindBundleArgument receives it
        // as one argument.
        changed |= EnsureValue(classesRoot + @"\" + ProgId + @"\shell\open\command", "\"" + exePath + "\" \"%1\"");
        if (changed && notifyShell)
        {
            NotifyShell();
        }

        return changed;
    }

    internal static void Unregister(string classesRoot, bool notifyShell)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        try
        {
            var changed = false;
            var extensionPath = classesRoot + @"\.lasavatar";
            using (var extensionKey = Registry.CurrentUser.OpenSubKey(extensionPath))
            {
                // Only an extension that still names our ProgID is removed; another app's claim on
                // `.lasavatar` is left untouched.
                if (extensionKey?.GetValue(null) is string defaultValue
                    && string.Equals(defaultValue, ProgId, StringComparison.OrdinalIgnoreCase))
                {
                    Registry.CurrentUser.DeleteSubKeyTree(extensionPath, throwOnMissingSubKey: false);
                    changed = true;
                }
            }

            // The ProgID key counts as a change even when the extension no longer points at it.
            using (var listKey = Registry.CurrentUser.OpenSubKey($@"{classesRoot}\{ProgId}"))
            {
                if (listKey is not null)
                {
                    changed = true;
                }
            }

            // This delete runs unconditionally; throwOnMissingSubKey: false makes a repeat
            // Unregister a no-op rather than an error.
            Registry.CurrentUser.DeleteSubKeyTree(
                $@"{classesRoot}\{ProgId}",
                throwOnMissingSubKey: false);
            if (changed && notifyShell)
            {
                NotifyShell();
            }
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            // A registry key still held open by Explorer or another process must not block an
            // uninstall; the next launch re-runs Unregister and finishes the job.
        }
    }

    /// <summary>
    /// Removes the `.lasavatar` association (only while it still points at our ProgID) and our own
    /// ProgID key from the current user's `Software\Classes`, then notifies the shell.
    /// </summary>
    public static void Unregister()
    {
        Unregister(DefaultClassesRoot, notifyShell: true);
    }

    /// <summary>
    /// The first argument that is an existing `.lasavatar` file - the only file type the app claims,
    /// and the only thing a launch can hand it to open. Pure apart from the existence check, so tests
    /// cover the argument shapes Windows actually sends. Quoted names arrive unquoted at this layer -
    /// the runtime's argument parsing strips them before `Main` - so a path with spaces is one
    /// argument here.
    /// </summary>
    public static string? FindBundleArgument(IEnumerable<string> args)
    {
        ArgumentNullException.ThrowIfNull(args);
        // The first match wins and later `.lasavatar` arguments are ignored; the extension match
        // is case-insensitive.
        return args.FirstOrDefault(a =>
            !string.IsNullOrWhiteSpace(a)
            && a.EndsWith(".lasavatar", StringComparison.OrdinalIgnoreCase)
            && File.Exists(a));
    }

    /// <summary>
    /// Sets the default value of <paramref name="subKey"/> under the current user, unless it already
    /// holds exactly <paramref name="value"/>. Returns true when it wrote.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static bool EnsureValue(string subKey, string value)
    {
        using (var existing = Registry.CurrentUser.OpenSubKey(subKey))
        {
            // The compare is ordinal, so a change only in letter case still triggers a rewrite.
            if (existing?.GetValue(null) is string current
                && string.Equals(current, value, StringComparison.Ordinal))
            {
                return false;
            }
        }

        // CreateSubKey also opens an existing key, so this one call covers both the missing-key
        // case and the differing-value case.
        using var key = Registry.CurrentUser.CreateSubKey(subKey);
        key.SetValue(null, value);
        return true;
    }

    /// <summary>
    /// Tells the shell that file associations changed. Fire-and-forget: `SHChangeNotify` is a no-op
    /// when no shell instance is listening.
    /// </summary>
    private static void NotifyShell()
    {
        // A ProgID registration is not picked up by a running shell until it is told.
        SHChangeNotify(ShcneAssocChanged, 0, IntPtr.Zero, IntPtr.Zero);
    }

    [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
    private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

    /// <summary>SHCNE_ASSOCCHANGED: file type associations (or icons) changed - the merged-view refresh.</summary>
    private const int ShcneAssocChanged = 0x08000000;
}
