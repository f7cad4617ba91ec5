using System;
using System.Collections.Generic;
using System.Diagnostics;
using EditorProcess = System.Diagnostics.Process;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Starts a real Unity.Editor and wraps it in the handle the editor chain supervises.
/// </summary>
public sealed class EditorProcessFactory : IEditorProcessFactory
{
    // The default stays silent for tests and for any host that never asks.
    private readonly IEditorKillReporter? _killReporter;

    public EditorProcessFactory(IEditorKillReporter? killReporter = null)
    {
        _killReporter = killReporter;
    }

    /// <inheritdoc />
    public IEditorProcessHandle Launch(
        string editorExecutable,
        string projectPath,
        bool minimized,
        IReadOnlyList<string> extraArguments)
    {
        // The editor is started without redirected streams, and the window style is the only
        // display choice the caller makes.
        var startInfo = new ProcessStartInfo
        {
            FileName = editorExecutable,
            UseShellExecute = true,
            WindowStyle = minimized ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal
        };

        // The project path always comes first; caller arguments follow it unchanged.
        startInfo.ArgumentList.Add("-projectPath");
        startInfo.ArgumentList.Add(projectPath);

        foreach (var argument in extraArguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        // Start can return null instead of throwing, and that case is turned into an exception so
        // the returned handle never wraps nothing.
        var process = EditorProcess.Start(startInfo)
            ?? throw new System.InvalidOperationException($"failed to start Unity: {editorExecutable}");

        return new RealEditorProcessHandle(process, _killReporter);
    }

    /// <inheritdoc />
    /// <remarks>
    /// Refuses a recycled OS pid: the live process must still be Unity and must not have
    /// started after the recorded time.
    /// </remarks>
    public IEditorProcessHandle? FromProcessId(
        int processId, System.DateTimeOffset? recordedAt = null)
    {
        EditorProcess? process = null;

        try
        {
            // An adopted process is accepted only when all three checks pass. A process that fails
            // any of them is disposed here, because no handle takes it over.
            process = EditorProcess.GetProcessById(processId);
            // The name is checked first, so a pid that now belongs to another program is turned
            // away before its exit state or start time is read.
            if (!IsUnity(process) || process.HasExited || StartedAfter(process, recordedAt))
            {
                process.Dispose();
                return null;
            }
            // An adopted handle never reports an exit code, because this tool did not start the
            // process and cannot see how it ended.
            return new RealEditorProcessHandle(process, _killReporter, adoptedByProcessId: true);
        }
        catch (ArgumentException)
        {
            // A pid with no live process behind it means there is nothing to adopt, which is not
            // an error.
            return null;                                         // No live process with that pid.
        }
        catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                           or System.ComponentModel.Win32Exception)
        {
            // Access denied here usually means another session's process: alive, not ours.
            process?.Dispose();
            return null;
        }
    }

    /// <inheritdoc />
    public bool IsAnyEditorRunning()
    {
        EditorProcess[] processes;
        // Only processes named exactly Unity are counted. Other programs with similar names are
        // not.
        try { processes = EditorProcess.GetProcessesByName("Unity"); }
        // When the question stops being answerable, answer with the safer of the
        // two mistakes: claim something is running, and keep the project lock.
        catch (System.Exception exception) when (exception is System.InvalidOperationException
                                                           or System.ComponentModel.Win32Exception)
        {
            return true;
        }

        // Each returned Process holds an OS handle, so every one is disposed even though only the
        // count is used.
        foreach (var process in processes)
        {
            process.Dispose();
        }

        return processes.Length > 0;
    }

    internal static bool IsUnity(EditorProcess process) =>
        string.Equals(process.ProcessName, "Unity", System.StringComparison.OrdinalIgnoreCase);

    private static bool StartedAfter(EditorProcess process, System.DateTimeOffset? recordedAt)
    {
        // With no recorded time there is nothing to compare, so the start-time check passes and
        // only the name and exit checks apply.
        if (recordedAt is not { } recorded)
        {
            return false;
        }

        // StartTime is local time, and the DateTimeOffset built from it carries the local offset.
        // A start at 10:00 local in UTC+2 therefore compares as 08:00Z against a recorded 09:00Z,
        // and the process is accepted.
        return new System.DateTimeOffset(process.StartTime) > recorded;
    }
}
