using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// The machine's process table with parent links, and the lineage questions the editor chain asks
/// of it: which processes belong to an editor, and which of them a kill may take down.
/// </summary>
public static class EditorProcessTree
{
    /// <summary>One process as the snapshot saw it; StartTimeUtc is null when it could not be read.</summary>
    public sealed record ProcessEntry(int ProcessId, int ParentProcessId, string ExecutableName, DateTime? StartTimeUtc);

    /// <summary>What a tree kill takes down, and how many descendants it leaves alone.</summary>
    public sealed record KillPlan(IReadOnlyList<int> Kill, int SparedStrangers, bool SparedSelf);

    /// <summary>
    /// Every process with its parent. Throws <see cref="Win32Exception"/> when the table cannot be
    /// read, which is always the case off Windows.
    /// </summary>
    public static List<ProcessEntry> SnapshotProcesses()
    {
        if (!OperatingSystem.IsWindows())
            throw new Win32Exception(50, "the process table with parent links is read on Windows only");

        var snapshot = CreateToolhelp32Snapshot(SnapProcess, 0);
        if (snapshot == InvalidHandle)
            throw new Win32Exception(Marshal.GetLastWin32Error());
        try
        {
            var entries = new List<ProcessEntry>();
            var entry = new ProcessEntry32 { Size = (uint)Marshal.SizeOf<ProcessEntry32>() };
            if (!Process32First(snapshot, ref entry))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            do
            {
                entries.Add(new ProcessEntry((int)entry.ProcessId, (int)entry.ParentProcessId, entry.ExeFile,
                    StartTimeOf((int)entry.ProcessId)));
            }
            while (Process32Next(snapshot, ref entry));
            return entries;
        }
        finally
        {
            CloseHandle(snapshot);
        }
    }

    /// <summary>Whether an executable name is Unity Hub's.</summary>
    public static bool IsUnityHub(string executableName) =>
        string.Equals(Path.GetFileNameWithoutExtension(executableName), "Unity Hub", StringComparison.OrdinalIgnoreCase);

    /// <summary>The root and every process descended from it, each once.</summary>
    public static IEnumerable<int> WholeTree(IReadOnlyList<ProcessEntry> snapshot, int rootProcessId)
    {
        var tree = new HashSet<int> { rootProcessId };
        var queue = new Queue<int>([rootProcessId]);
        while (queue.Count > 0)
        {
            var parent = queue.Dequeue();
            foreach (var child in snapshot)
            {
                if (child.ParentProcessId == parent && child.ProcessId != parent && tree.Add(child.ProcessId))
                    queue.Enqueue(child.ProcessId);
            }
        }
        return tree;
    }

    /// <summary>
    /// The descendants of the root that a kill takes down. A child counts only when it started no
    /// earlier than its parent, so the children of an earlier process that held the same pid are not
    /// its descendants; without the root's start time nothing counts. Unity Hub and this process are
    /// spared.
    /// </summary>
    public static KillPlan PlanKill(IReadOnlyList<ProcessEntry> snapshot, int rootProcessId, DateTime? rootStartUtc)
    {
        var kill = new List<int>();
        var spared = 0;
        var sparedSelf = false;
        if (rootStartUtc is null)
            return new KillPlan(kill, spared, sparedSelf);

        var self = Environment.ProcessId;
        var seen = new HashSet<int> { rootProcessId };
        var queue = new Queue<(int Pid, DateTime Start)>([(rootProcessId, rootStartUtc.Value)]);
        while (queue.Count > 0)
        {
            var (parent, parentStart) = queue.Dequeue();
            foreach (var child in snapshot)
            {
                if (child.ParentProcessId != parent || child.StartTimeUtc is not { } start || start < parentStart
                    || !seen.Add(child.ProcessId))
                    continue;
                if (child.ProcessId == self || IsUnityHub(child.ExecutableName))
                {
                    spared++;
                    sparedSelf |= child.ProcessId == self;
                    continue;
                }
                kill.Add(child.ProcessId);
                queue.Enqueue((child.ProcessId, start));
            }
        }
        return new KillPlan(kill, spared, sparedSelf);
    }

    private static DateTime? StartTimeOf(int processId)
    {
        try
        {
            using var process = System.Diagnostics.Process.GetProcessById(processId);
            return process.StartTime.ToUniversalTime();
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException
                                              or Win32Exception or NotSupportedException)
        {
            return null;
        }
    }

    private const uint SnapProcess = 0x00000002;
    private static readonly nint InvalidHandle = -1;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ProcessEntry32
    {
        public uint Size;
        public uint Usage;
        public uint ProcessId;
        public nint DefaultHeapId;
        public uint ModuleId;
        public uint Threads;
        public uint ParentProcessId;
        public int PriorityClassBase;
        public uint Flags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string ExeFile;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern nint CreateToolhelp32Snapshot(uint flags, uint processId);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "Process32FirstW")]
    private static extern bool Process32First(nint snapshot, ref ProcessEntry32 entry);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "Process32NextW")]
    private static extern bool Process32Next(nint snapshot, ref ProcessEntry32 entry);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(nint handle);
}
