using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Closes whatever holds a project lock: the editor or Unity Hub.
///
/// <para><b>Never by window title.</b> The editor is resolved by process id, and Hub is located
/// by its <i>process name</i>.</para>
///
/// <para>Kill waits, and returns false when a holder outlives the attempt.</para>
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class LockHolderCloser : ILockHolderCloser
{
    private const string HubProcessName = "Unity Hub";

    private static readonly TimeSpan GracefulExitBudget = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan KillExitBudget = TimeSpan.FromSeconds(5);

    private readonly IEditorProcessFactory _processFactory;
    private readonly string _hubUserSettingsFile;

    public LockHolderCloser(IEditorProcessFactory processFactory)
        : this(processFactory, Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "UnityHub", "user-settings.json"))
    {
    }

    /// <param name="hubUserSettingsFile">Hub's <c>user-settings.json</c>. Tests pass a temp
    /// path.</param>
    public LockHolderCloser(IEditorProcessFactory processFactory, string hubUserSettingsFile)
    {
        _processFactory = processFactory;
        _hubUserSettingsFile = hubUserSettingsFile;
    }

    public bool TryClose(LockHolder holder)
    {
        ArgumentNullException.ThrowIfNull(holder);

        // Unknown kinds return false: nothing was closed.
        return holder.Kind switch
        {
            // The process must still be Unity, since Windows recycles pids.
            LockHolderKind.UnityEditor => CloseEditor(holder.ProcessId),
            LockHolderKind.UnityHub => TryCloseUnityHub(),
            _ => false,
        };
    }

    /// <returns>True once no Unity Hub process remains.</returns>
    public bool TryCloseUnityHub()
    {
        var hubs = Process.GetProcessesByName(HubProcessName);
        // No Hub running counts as success, because nothing holds the lock.
        if (hubs.Length == 0)
        {
            return true;
        }

        try
        {
            // The settings decide whether a graceful window close is tried first; unreadable
            // settings pass null.
            if (HubWindowGuard.ChooseAction(ReadHubUserSettings()) == HubCloseAction.CloseWindow)
            {
                var target = HubWindowGuard.FindVisibleTopLevelWindow(
                    hubs.Select(p => p.Id).ToHashSet());
                // No visible window means nothing to post to, so go straight to the kill.
                if (target != nint.Zero)
                {
                    HubWindowGuard.PostClose(target);
                    if (AllExited(hubs, GracefulExitBudget))
                    {
                        // Re-enumerate by name, because Hub may have started another process after
                        // the first snapshot.
                        return NoHubRemains();
                    }

                    // A modal silently ignored the close: fall through to the kill, which is
                    // what this operation exists to get.
                }
            }

            foreach (var hub in hubs)
            {
                try
                {
                    hub.Kill();
                }
                catch (Exception ex) when (
                    ex is InvalidOperationException or Win32Exception)
                {
                    // It exited between the enumeration and the kill, or we may not end it —
                    // and maybe not even see it. Either way the post-kill check is the verdict.
                }
            }

            // Both checks are needed: the killed set must exit within the budget, and no new Hub
            // process may have appeared.
            return AllExited(hubs, KillExitBudget) && NoHubRemains();
        }
        finally
        {
            // Disposes every snapshot Process on every path, including early returns and
            // exceptions.
            foreach (var hub in hubs)
            {
                hub.Dispose();
            }
        }
    }

    private bool CloseEditor(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            // A reused pid that isn't Unity is left alone, and the lock counts as still held.
            if (!EditorProcessFactory.IsUnity(process))
            {
                return false;
            }
        }
        catch (ArgumentException)
        {
            // GetProcessById throws ArgumentException when no such process exists, so the lock is
            // already free.
            return true; // Gone: released.
        }
        catch (Exception ex) when (ex is InvalidOperationException or Win32Exception)
        {
            // The process can't be inspected, so we can't prove it is Unity or gone.
            return false;
        }

        var handle = _processFactory.FromProcessId(processId, null);
        if (handle is null)
        {
            // No handle for the pid is treated as the process being gone.
            return true;
        }

        handle.Kill();
        // Success only if the handle reports the process no longer alive after the kill.
        return !handle.IsAlive;
    }

    /// <remarks>Callers dispose every element, including after a false return.</remarks>
    private static bool AllExited(IEnumerable<Process> processes, TimeSpan budget)
    {
        // Shared across the set: N holders get one budget, not N.
        var deadline = DateTimeOffset.UtcNow + budget;
        foreach (var process in processes)
        {
            var remaining = deadline - DateTimeOffset.UtcNow;
            try
            {
                // Clamped to 0 so a used-up budget becomes a non-blocking check instead of a
                // negative timeout.
                if (!process.WaitForExit(Math.Max(0, (int)remaining.TotalMilliseconds)))
                {
                    return false;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException or Win32Exception)
            {
                // Gone between the close and the wait.
            }
        }

        return true;
    }

    private static bool NoHubRemains()
    {
        var hubs = Process.GetProcessesByName(HubProcessName);
        foreach (var hub in hubs)
        {
            hub.Dispose();
        }

        return hubs.Length == 0;
    }

    /// <summary>
    /// Missing or unreadable settings yield null rather than throwing, so closing goes ahead
    /// anyway.
    /// </summary>
    private string? ReadHubUserSettings()
    {
        try
        {
            return File.Exists(_hubUserSettingsFile) ? File.ReadAllText(_hubUserSettingsFile) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}

/// <summary>The open-ended string wire forms of this package's finite concepts.</summary>
public static class MissingWhere
{
    /// <summary>
    /// Values are compared ordinally, so letter case on the wire must match exactly.
    /// </summary>
    public const string HeldBack = "heldBack";
    public const string OtherItem = "otherItem";
    public const string NotInLibrary = "notInLibrary";
    public const string Unknown = "unknown";

    /// <summary>Every wire form.</summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        HeldBack, OtherItem, NotInLibrary, Unknown,
    };
}
