using System.Collections.Generic;
using System.Diagnostics;
using EditorProcess = System.Diagnostics.Process;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// The live handle to a Unity.Editor this process launched or adopted.
/// </summary>
/// <remarks>
/// Both <c>InvalidOperationException</c> and <c>Win32Exception</c> from a kill mean the
/// target is already gone, so they are swallowed rather than reported as a failure.
/// </remarks>
internal sealed class RealEditorProcessHandle : IEditorProcessHandle
{
    // How long a kill waits for the editor, and then for its descendants, to exit.
    private static readonly System.TimeSpan EditorExitWait = System.TimeSpan.FromSeconds(10);
    private static readonly System.TimeSpan DescendantExitWait = System.TimeSpan.FromSeconds(5);

    private readonly EditorProcess _process;

    // Injected rather than reached for as `EditorProcessTree.SnapshotProcesses` directly,
    // so tests can hand over a snapshot they control.
    private readonly IEditorKillReporter? _reporter;
    private readonly System.Func<List<EditorProcessTree.ProcessEntry>> _snapshot;

    // The root's start time pairs with its pid, so only descendants of this exact
    // process instance are ever killed.
    private readonly bool _adoptedByProcessId;
    private readonly System.Func<EditorProcess, System.DateTime?> _startTime;

    public RealEditorProcessHandle(EditorProcess process, IEditorKillReporter? reporter = null,
        bool adoptedByProcessId = false)
        : this(process, reporter, EditorProcessTree.SnapshotProcesses, adoptedByProcessId)
    {
    }

    internal RealEditorProcessHandle(EditorProcess process, IEditorKillReporter? reporter,
        System.Func<List<EditorProcessTree.ProcessEntry>> snapshot, bool adoptedByProcessId = false,
        System.Func<EditorProcess, System.DateTime?>? startTime = null)
    {
        _process = process;
        _reporter = reporter;
        _snapshot = snapshot;
        _adoptedByProcessId = adoptedByProcessId;
        // By default the start time comes from the live process and reads as null when it cannot
        // be read.
        _startTime = startTime ?? ReadStartUtc;
    }

    /// <inheritdoc />
    public int ProcessId => _process.Id;

    /// <inheritdoc />
    public bool IsAlive
    {
        get
        {
            // Without Refresh, HasExited could return a cached answer.
            _process.Refresh();
            return !_process.HasExited;
        }
    }

    /// <inheritdoc />
    /// <remarks>
    /// An adopted handle answers null by design: the tool reports that it cannot know —
    /// never a 0, which would assert a result the tool never observed.
    /// </remarks>
    public int? ExitCode
    {
        get
        {
            if (_adoptedByProcessId)
            {
                return null;
            }

            try
            {
                _process.Refresh();
                // Reading ExitCode before the process exits would throw, so null stands for "still
                // running".
                return _process.HasExited ? _process.ExitCode : null;
            }
            catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                               or System.ComponentModel.Win32Exception)
            {
                // Both mean "the process is gone and we never saw the exit".
                return null;
            }
        }
    }

    /// <inheritdoc />
    public void Kill()
    {
        // A pid is a free number: its current image name must still be Unity's, or
        // the process it now names is spared.
        try
        {
            // A stale cached name would let this check pass for a process that has since been
            // replaced.
            _process.Refresh();
            if (!EditorProcessFactory.IsUnity(_process))
            {
                // When the pid now belongs to another program, nothing is killed, including
                // descendants.
                return;
            }
        }
        catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                           or System.ComponentModel.Win32Exception)
        {
        }

        // Touching `SafeHandle` opens the process handle now, so it names the process
        // the check above read.
        try
        {
            // If the handle cannot be opened, the kill below still runs and reports its own
            // outcome.
            _ = _process.SafeHandle;
        }
        catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                           or System.ComponentModel.Win32Exception)
        {
        }

        try
        {
            // Only the root is killed here. Descendants are chosen by lineage below, not by the OS
            // tree.
            _process.Kill(entireProcessTree: false);
        }
        catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                           or System.ComponentModel.Win32Exception)
        {
            // A target that is already gone IS the requested end, not a failure to report.
        }

        // Ownership by lineage, not by name: descendants of this editor die with it,
        // unrelated processes are left running.
        var adopted = KillDescendantsSparingHub();   // Snapshot BEFORE the root is reaped.
        // The descendant snapshot is taken before this wait, while the root still exists as a
        // parent in the snapshot.
        try
        {
            // At most 10000 ms. A timeout returns false and does not throw, so the kill goes on to
            // the descendants anyway.
            _process.WaitForExit((int)RealEditorProcessHandle.EditorExitWait.TotalMilliseconds);
        }
        catch (System.InvalidOperationException)
        {
            // The target already exited without us observing it; the effect holds.
        }

        // The editor wait and the descendant wait are separate, so a full kill can take up to
        // about 15 seconds.
        RealEditorProcessHandle.WaitForDescendantsToExit(adopted, RealEditorProcessHandle.DescendantExitWait);
    }

    /// <summary>
    /// Kills this process's lineage-true descendants and returns them for the exit wait.
    /// </summary>
    private System.Collections.Generic.List<System.Diagnostics.Process> KillDescendantsSparingHub()
    {
        var adopted = new System.Collections.Generic.List<System.Diagnostics.Process>();
        List<EditorProcessTree.ProcessEntry> snapshot;
        try
        {
            // Only Win32Exception leads to the fallback. Any other exception from the snapshot
            // reaches the caller of Kill.
            snapshot = _snapshot();
        }
        catch (System.ComponentModel.Win32Exception caught)
        {
            // Without a snapshot there is no lineage truth to honor. Kill the root's
            // whole tree instead, and say the fallback happened.
            var rootPid = _process.Id;
            try
            {
                // This kills the OS-visible tree, whatever its lineage, because no snapshot is
                // available to choose from.
                _process.Kill(entireProcessTree: true);
            }
            catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                               or System.AggregateException)
            {
            }
            // The pid was read before the tree kill, so the report names the root even after it
            // has exited.
            _reporter?.TreeKillFallback(rootPid, caught);

            try
            {
                // A second snapshot can still turn up descendants that the tree kill missed.
                snapshot = _snapshot();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // If no snapshot is available, there is nothing to wait on and the returned list
                // is empty.
                return adopted;
            }
        }

        // The root's start time is passed with its pid, so that children of an earlier process
        // that had the same pid are not treated as descendants.
        var plan = EditorProcessTree.PlanKill(snapshot, _process.Id, _startTime(_process));
        // A report is made only when something was actually spared, so a plain kill produces no
        // report.
        if (plan.SparedStrangers > 0)
        {
            _reporter?.StrangersSpared(_process.Id, plan.SparedStrangers, plan.SparedSelf);
        }
        foreach (var processId in plan.Kill)
        {
            System.Diagnostics.Process? candidate = null;
            try
            {
                candidate = System.Diagnostics.Process.GetProcessById(processId);
                // If the kill throws, the process is not added to the list, so only processes
                // whose kill was sent are waited on.
                candidate.Kill(entireProcessTree: false);
                // The list takes ownership of each Process added to it, and
                // WaitForDescendantsToExit disposes them.
                adopted.Add(candidate);
            }
            catch (System.Exception exception) when (exception is System.ArgumentException
                                                               or System.InvalidOperationException
                                                               or System.ComponentModel.Win32Exception)
            {
                // An early exit is this loop's success condition; the pid is still disposed.
                candidate?.Dispose();
            }
        }

        return adopted;
    }

    /// <summary>
    /// A process's own start time as the snapshot records it (UTC), or null when it cannot
    /// be read -- the pair comparison in <see cref="EditorProcessTree"/> then refuses rather
    /// than guesses.
    /// </summary>
    internal static System.DateTime? ReadStartUtc(System.Diagnostics.Process process)
    {
        try { return process.StartTime.ToUniversalTime(); }
        catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                           or System.ComponentModel.Win32Exception
                                                           or System.NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>
    /// Waits for the lineage-true descendants the kill adopted, each disposed exactly once.
    /// </summary>
    /// <remarks>
    /// Waiting by Process object, not by pid: these handles were opened before the kill,
    /// so they keep referring to the same OS process. The shared deadline bounds the whole
    /// sweep; a descendant past it is no longer waited on.
    /// </remarks>
    internal static void WaitForDescendantsToExit(
        System.Collections.Generic.IReadOnlyList<System.Diagnostics.Process> descendants,
        System.TimeSpan bound)
    {
        // All waits share one deadline. With a 5000 ms bound and the first descendant taking 4000
        // ms, the second gets about 1000 ms.
        var deadline = System.Environment.TickCount64 + (long)bound.TotalMilliseconds;
        foreach (var descendant in descendants)
        {
            try
            {
                var remaining = deadline - System.Environment.TickCount64;
                // Once the deadline has passed, the remaining descendants are not waited on but
                // are still disposed.
                if (remaining > 0)
                {
                    // The remaining time is at most the bound, so the cast to int fits for the
                    // 5-second bound.
                    descendant.WaitForExit((int)remaining);
                }
            }
            catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                               or System.ComponentModel.Win32Exception)
            {
                // Already gone is the requested end.
            }
            finally
            {
                // The finally block disposes every descendant exactly once, whether it was waited
                // on, skipped or threw.
                descendant.Dispose();
            }
        }
    }
}
