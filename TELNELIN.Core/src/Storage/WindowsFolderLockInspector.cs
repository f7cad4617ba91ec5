using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.ComponentModel;
using TELNELIN.Core.Bridge;
using Microsoft.Win32.SafeHandles;

namespace TELNELIN.Core.Storage;

/// <summary>Names the process holding a directory by asking Restart Manager about
/// the individual files the OS refused to delete. Windows refuses a directory
/// move when any handle is open anywhere beneath it, so the directory itself
/// is not what gets asked about.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsFolderLockInspector : IFolderLockInspector
{
    /// <summary>
    /// Caps how many files go to Restart Manager; once sixteen blocked files are found, the walk
    /// stops rather than looking for more.
    /// </summary>
    private const int MaxBlockedFiles = 16;
    private const uint Delete = 0x00010000;
    private const uint FileShareRead = 0x1;
    private const uint FileShareWrite = 0x2;
    private const uint FileShareDelete = 0x4;
    private const uint OpenExisting = 3;
    private const uint FileFlagBackupSemantics = 0x02000000;
    private const uint FileFlagOpenReparsePoint = 0x00200000;
    /// <summary>
    /// A sharing or lock violation means another handle holds the entry; any other failure, such as
    /// access denied, does not count as a blocked entry.
    /// </summary>
    private const int ErrorSharingViolation = 32;
    private const int ErrorLockViolation = 33;
    /// <summary>
    /// RmGetList returns this when the caller's array is too small; count then holds the size it
    /// needs.
    /// </summary>
    private const int ErrorMoreData = 234;

    /// <summary>How long the walk over the tree may run before it stops and
    /// reports what it found so far.</summary>
    private static readonly TimeSpan ProbeBudget = TimeSpan.FromSeconds(10);

    public IReadOnlyList<LockHolder> FindLockHolders(string folderPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(folderPath);
        if (!Directory.Exists(folderPath))
        {
            // Nothing to delete, so nothing is holding it.
            return [];
        }

        // blockageDetected can be true while blockedFiles is empty, for example when only a
        // directory refused delete access.
        var (blockedFiles, blockageDetected) = FindBlockedEntries(folderPath);
        var confirmed = blockedFiles.Count > 0
            ? QueryRestartManager(blockedFiles, Environment.ProcessId)
            : new List<LockHolder>();
        // The Hub lookup runs on every call, but BuildReport uses it only when nothing was
        // confirmed and a blockage was seen.
        return BuildReport(confirmed, blockageDetected, FindRunningHub());
    }

    /// <summary>The conservative answer when Restart Manager confirms no holder
    /// but the probe itself saw a delete refused: "could not prove a holder"
    /// must not be reported as "nothing holds this folder". Naming the running
    /// Hub is the closest answer available when nothing else was confirmed and
    /// a Hub is demonstrably running.</summary>
    internal static IReadOnlyList<LockHolder> BuildReport(
        IReadOnlyList<LockHolder> confirmed,
        bool blockageDetected,
        LockHolder? runningHub)
    {
        if (confirmed.Count > 0)
        {
            return confirmed;
        }

        // An unconfirmed Hub is reported only together with an observed blockage; with no blockage
        // the answer is empty even when a Hub is running.
        return blockageDetected && runningHub is not null ? [runningHub] : [];
    }

    internal static LockHolderKind ClassifyExecutable(string executableName)
    {
        if (EditorProcessTree.IsUnityHub(executableName))
        {
            return LockHolderKind.UnityHub;
        }

        // Only the exact name "Unity" (with or without .exe, any case) counts as the editor;
        // "UnityCrashHandler64" falls to Other.
        return string.Equals(StripExe(executableName), "Unity", StringComparison.OrdinalIgnoreCase)
            ? LockHolderKind.UnityEditor
            : LockHolderKind.Other;
    }

    private static string StripExe(string executableName)
    {
        // Strips four characters, so "Unity.exe" becomes "Unity"; a bare ".exe" becomes empty.
        return executableName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            ? executableName[..^4]
            : executableName;
    }

    /// <summary>Walks the tree and returns the individual blocked files rather
    /// than handing one whole-tree registration to Restart Manager.</summary>
    internal static (List<string> BlockedFiles, bool BlockageDetected) FindBlockedEntries(string root)
    {
        var blocked = new List<string>();
        var blockageDetected = false;
        // The root is probed on its own because the enumeration below yields only entries beneath
        // it.
        if (IsDeleteBlocked(root))
        {
            blockageDetected = true;
        }

        try
        {
            var options = new EnumerationOptions
            {
                IgnoreInaccessible = true,
                RecurseSubdirectories = true,
                AttributesToSkip = FileAttributes.ReparsePoint,
                // A junction looping back on itself must not recurse forever.
                MaxRecursionDepth = 64,
            };

            var stopwatch = Stopwatch.StartNew();
            foreach (var entry in Directory.EnumerateFileSystemEntries(root, "*", options))
            {
                // The check comes before probing, so the loop exits at the first entry after
                // either limit is reached, and the partial result is returned.
                if (blocked.Count >= MaxBlockedFiles || stopwatch.Elapsed > ProbeBudget)
                {
                    break;
                }

                if (!IsDeleteBlocked(entry))
                {
                    continue;
                }

                blockageDetected = true;
                // A directory handle has no per-file attribution; the children
                // that make it immovable are reported by this walk themselves.
                if (File.Exists(entry))
                {
                    blocked.Add(entry);
                }
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // The handles found so far still stand.
        }

        return (blocked, blockageDetected);
    }

    /// <summary>Opens the entry for delete access with every share bit set, so
    /// it reads as blocked when another handle refuses to share delete access.
    /// Backup semantics is what lets a directory be opened at all.
    /// OPEN_REPARSE_POINT keeps a link from being opened through to its
    /// target.</summary>
    private static bool IsDeleteBlocked(string path)
    {
        // The \\?\ prefix lifts the MAX_PATH limit; it only works on absolute paths, so a relative
        // folderPath gives a probe that does not reach the file.
        using var handle = CreateFileW(
            path.StartsWith(@"\\?\", StringComparison.Ordinal) ? path : @"\\?\" + path,
            Delete,
            FileShareRead | FileShareWrite | FileShareDelete,
            nint.Zero,
            OpenExisting,
            FileFlagBackupSemantics | FileFlagOpenReparsePoint,
            nint.Zero);

        // A valid handle means delete access was granted; disposing it straight away drops the
        // access again.
        if (!handle.IsInvalid)
        {
            return false;
        }

        var error = Marshal.GetLastWin32Error();
        return error is ErrorSharingViolation or ErrorLockViolation;
    }

    /// <summary>One Restart Manager session covers every blocked file, so a
    /// process holding several of them is still reported once.</summary>
    internal static List<LockHolder> QueryRestartManager(List<string> blockedFiles, int selfProcessId)
    {
        var holders = new List<LockHolder>();

        // A random key per call keeps concurrent inspections from sharing a session.
        if (RmStartSession(out var session, 0, Guid.NewGuid().ToString("N")) != 0)
        {
            return holders;
        }

        try
        {
            if (RmRegisterResources(session, (uint)blockedFiles.Count, blockedFiles.ToArray(), 0, null, 0, null) != 0)
            {
                return holders;
            }

            uint needed = 0;
            uint reported = 0;
            // The first call passes a zero-length array, so any holder at all gives
            // ERROR_MORE_DATA, and count reports how many slots are needed.
            var result = RmGetList(session, out var count, ref needed, null, ref reported);
            // ERROR_MORE_DATA is the discovery step, not the answer. The list
            // can grow between the two calls, so retry a few times.
            for (var attempt = 0; result == ErrorMoreData && attempt < 3; attempt++)
            {
                // On a repeated ERROR_MORE_DATA, count has been refreshed by the previous call, so
                // each retry allocates the newer size.
                var buffer = new RmProcessInfo[count];
                needed = count;
                result = RmGetList(session, out count, ref needed, buffer, ref reported);
                if (result == 0)
                {
                    // On success, needed holds how many entries were filled in, which may be fewer
                    // than the buffer length.
                    AppendHolders(holders, buffer, (int)needed, selfProcessId);
                }
            }
        }
        finally
        {
            RmEndSession(session);
        }

        return holders;
    }

    private static void AppendHolders(List<LockHolder> holders, RmProcessInfo[] infos, int count, int selfProcessId)
    {
        var names = SnapshotExecutableNames();

        for (var index = 0; index < count; index++)
        {
            // Restart Manager reports the id as unsigned; unchecked keeps the bit pattern instead
            // of throwing on overflow.
            var processId = unchecked((int)infos[index].Process.ProcessId);
            // TELNELIN does not release its own library, ever.
            if (processId == selfProcessId || holders.Any(holder => holder.ProcessId == processId))
            {
                continue;
            }

            var executableName = names.GetValueOrDefault(processId, string.Empty);
            var applicationName = infos[index].AppName?.Trim() ?? string.Empty;
            // Restart Manager's application name is preferred; the executable name is only a
            // fallback, with .exe removed.
            var name = applicationName.Length > 0 ? applicationName : StripExe(executableName);
            // A holder with neither name is dropped, because the report would have nothing to show
            // for it.
            if (name.Length == 0)
            {
                continue;
            }

            // The executable name is used for classification when it is known, because AppName is
            // a display name and may not match "Unity".
            var kind = ClassifyExecutable(executableName.Length > 0 ? executableName : applicationName);
            holders.Add(new LockHolder(processId, name, kind, Confirmed: true, StartedAt: StartTimeOf(infos[index].Process)));
        }
    }

    private static DateTimeOffset? StartTimeOf(RmUniqueProcess process)
    {
        // FILETIME is split into two 32-bit halves; the cast through uint stops a low half with
        // its top bit set from sign-extending over the high half.
        var fileTime = ((long)process.ProcessStartTime.dwHighDateTime << 32) | (uint)process.ProcessStartTime.dwLowDateTime;
        // Zero or negative means Restart Manager supplied no start time.
        return fileTime <= 0 ? null : new DateTimeOffset(DateTime.FromFileTimeUtc(fileTime));
    }

    private static Dictionary<int, string> SnapshotExecutableNames()
    {
        try
        {
            var names = new Dictionary<int, string>();
            foreach (var entry in EditorProcessTree.SnapshotProcesses())
            {
                names[entry.ProcessId] = entry.ExecutableName;
            }

            return names;
        }
        catch (Win32Exception)
        {
            // Naming is best-effort; an unnamed holder is still a holder.
            return new Dictionary<int, string>();
        }
    }

    /// <summary>Present means a Hub process is running now, not that one holds
    /// anything in the selected folder.</summary>
    private static LockHolder? FindRunningHub()
    {
        try
        {
            // Only the first Hub process is returned, even if more than one is running.
            return EditorProcessTree.SnapshotProcesses()
                .Where(entry => EditorProcessTree.IsUnityHub(entry.ExecutableName))
                .Select(entry => new LockHolder(entry.ProcessId, "Unity Hub", LockHolderKind.UnityHub, Confirmed: false))
                .FirstOrDefault();
        }
        catch (Win32Exception)
        {
            return null;
        }
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFileHandle CreateFileW(
        string lpFileName, uint dwDesiredAccess, uint dwShareMode,
        nint lpSecurityAttributes, uint dwCreationDisposition,
        uint dwFlagsAndAttributes, nint hTemplateFile);

    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmEndSession(uint dwSessionHandle);

    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmRegisterResources(
        uint dwSessionHandle, uint nFiles,
        string[]? rgsFileNames,
        uint nApplications, RmUniqueProcess[]? rgApplications,
        uint nServices, string[]? rgsServiceNames);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmGetList(
        uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
        [In, Out] RmProcessInfo[]? rgAffectedApps, ref uint lpdwRebootReasons);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct RmProcessInfo
    {
        public RmUniqueProcess Process;

        /// <summary>
        /// Fixed lengths must match the native struct layout, or every later field would be read
        /// from the wrong offset.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string AppName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServiceShortName;

        public int ApplicationType;

        public uint AppStatus;

        public uint TSSessionId;

        /// <summary>
        /// The native field is a 4-byte BOOL, not a 1-byte bool.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool Restartable;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RmUniqueProcess
    {
        public uint ProcessId;
        public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
    }
}
