using System;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// A Unity editor instance owned and supervised by TELNELIN.Core. Created (and reused across
/// calls) by <see cref="UnityEditorHost"/>; the capability packages (Console/Play/Gizmos/SceneView,
/// ...) obtain one and act through it, so the editor's lifetime tracks the TELNELIN.Core session
/// rather than each tool call: a manually-closed editor is restarted on the next use, the
/// process is respawned if it dies, and consecutive operations share the same warm process.
/// Create once per project; dispose when the session ends.
/// </summary>
public sealed class UnityEditorSession : IAsyncDisposable
{
    private readonly UnityEditorHost _host;
    private readonly UnityLaunchOptions _options;

    internal UnityEditorSession(UnityEditorHost host, UnityLaunchOptions options, string projectPath, IEditorProcessHandle process)
    {
        _host = host;
        _options = options;
        ProjectPath = projectPath;
        Process = process;
    }

    /// <summary>The Unity project this session owns an editor for.</summary>
    public string ProjectPath { get; }

    /// <summary>Launch options this session was created with; passed back to <c>Editors.*</c> entry points unchanged.</summary>
    internal UnityLaunchOptions Options => _options;

    /// <summary>The currently supervised editor process. Respawned in place (without replacing this session) if it dies.</summary>
    internal IEditorProcessHandle Process { get; private set; }

    /// <summary>
    /// Reads the current handle each time, so the value changes after Reattach rather than staying
    /// at the first launch's id.
    /// </summary>
    public int ProcessId => Process.ProcessId;

    public bool IsProcessAlive => Process.IsAlive;

    public TimeSpan MainThreadStallTimeout => _options.MainThreadStallTimeout;

    /// <summary>Whether the editor process is alive AND responsive (its main thread is pumping, no <c>PlayerConnection</c> wait stuck). Cheap: no recompile, no bridge RPC.</summary>
    public Task<bool> IsHealthyAsync(CancellationToken cancellationToken = default) =>
        _host.IsSessionHealthyAsync(this, cancellationToken);

    /// <summary>Ensures the editor is alive and responsive, restarting it (hard kill + respawn, or first launch if not yet started) if not.</summary>
    public Task EnsureHealthyAsync(IProgress<EditorStartupNarration>? progress = null, CancellationToken cancellationToken = default) =>
        _host.EnsureSessionHealthyAsync(this, _options, progress, cancellationToken);

    /// <summary>Shuts down the supervised editor process and removes the session record for its project.</summary>
    public ValueTask StopAsync()
    {
        // The journal entry is written only when StopOwnEditor reports it stopped the process, so
        // a stop on an already-gone or not-owned editor leaves no journal record.
        if (_host.StopOwnEditor(Process, EditorStopReason.SessionStopped))
            _host.JournalEditorStopped(Process.ProcessId, EditorStopReason.SessionStopped);
        // The session record is cleared whether or not the process was stopped, so a session whose
        // editor already died still releases its project.
        _host.ClearSessionRecord(ProjectPath);
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Disposal is the same as StopAsync; calling it twice repeats the stop attempt and the record
    /// removal rather than being skipped.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        return StopAsync();
    }

    /// <summary>
    /// Swaps only the process handle; ProjectPath and options stay fixed, so callers holding this
    /// session keep using it after a respawn.
    /// </summary>
    internal void Reattach(IEditorProcessHandle process) => Process = process;
}
