namespace TELNELIN.Core.Bridge;

/// <summary>
/// The launcher's own decisions for one launch: how the editor starts and the deadlines for
/// the launcher's own waits. One record, one set of defaults.
/// </summary>
/// <remarks>
/// Immutable: no host sets these while a launch waits on them.
/// </remarks>
public sealed record UnityLaunchOptions
{
    /// <summary>Whether the editor starts with its window minimized.</summary>
    public bool Minimized { get; init; } = true;

    /// <summary>Where compile errors are accepted during startup; null for nowhere.</summary>
    public IReadOnlyCollection<string>? AcceptCompileErrorsIn { get; init; }

    /// <summary>
    /// How long the window may show nothing that can be moved and the bridge may stay silent.
    /// Reset by every qualifying event, so a startup that keeps making progress keeps its time.
    /// </summary>
    public TimeSpan StartupStallTimeout { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>Backstop for a startup that legitimately takes long: a stall deadline that keeps being reset never expires on its own.</summary>
    public TimeSpan StartupHardTimeout { get; init; } = TimeSpan.FromMinutes(60);

    /// <summary>How often the watch looks.</summary>
    public TimeSpan StartupPollInterval { get; init; } = TimeSpan.FromSeconds(1);

    /// <summary>How long the window may hold still before the watch probes it for a dialog.</summary>
    public TimeSpan StartupDialogProbeAfter { get; init; } = TimeSpan.FromSeconds(5);

    /// <summary>How long the watch gives a classified safe-mode dialog to settle before answering it.</summary>
    public TimeSpan SafeModeAnswerWait { get; init; } = TimeSpan.FromSeconds(20);

    /// <summary>How long the watch stays armed for the bridge after a dialog was answered.</summary>
    public TimeSpan BridgeAfterIgnoreWait { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>Floor between two presses on the same dialog.</summary>
    public TimeSpan SafeModeRepressAfter { get; init; } = TimeSpan.FromSeconds(3);

    /// <summary>How long the watch waits on the outcome after a dialog was answered.</summary>
    public TimeSpan DialogExitWindow { get; init; } = TimeSpan.FromSeconds(10);

    /// <summary>Relaunches the host may make to answer a dialog, per project.</summary>
    public int MaxRestarts { get; init; } = 2;

    /// <summary>How long the watch tolerates an editor main thread that shows no forward motion.</summary>
    public TimeSpan MainThreadStallTimeout { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>How long an asset import may show no forward motion.</summary>
    public TimeSpan ImportStallTimeout { get; init; } = TimeSpan.FromMinutes(30);

    /// <summary>How long a build may show no forward motion.</summary>
    public TimeSpan BuildStallTimeout { get; init; } = TimeSpan.FromMinutes(30);

    /// <summary>Arguments passed to the editor beyond the launcher's own.</summary>
    public IReadOnlyList<string> ExtraArguments { get; init; } = [];
}

/// <summary>
/// The contract for starting, adopting, revealing and stopping editors for a project. Dialog and
/// package members without an implementation default to doing nothing.
/// </summary>
public interface IUnityEditorHost
{
    /// <summary>
    /// Adopts a running editor for the project or launches a new one through Unity Hub, leaving
    /// the editor running either way.
    /// </summary>
    /// <param name="options">The launcher's own decisions; null keeps the defaults.</param>
    /// <param name="progress">
    /// Receives the narration of the launcher's own startup work; null keeps it silent.
    /// </param>
    /// <param name="cancellationToken">
    /// Abandons the wait, not the process: a cancelled launch leaves the editor opening.
    /// </param>
    Task<UnityEditorSession> StartAsync(
        string projectPath,
        UnityLaunchOptions? options = null,
        IProgress<EditorStartupNarration>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Adopts a RUNNING editor for the project, or returns false — it NEVER boots another one.
    /// </summary>
    Task<bool> TryAdoptAsync(
        string projectPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops every editor this host tracks, with no project to scope it.
    /// </summary>
    void StopTrackedEditors();

    /// <summary>
    /// Brings the tracked editor's window for this project to the front; returns false when none
    /// is tracked.
    /// </summary>
    bool TryRevealEditor(string projectPath);

    /// <summary>
    /// Puts the tracked editor's window out of the way without closing it.
    /// </summary>
    void MinimizeEditor(string projectPath);

    /// <summary>
    /// Says only whether the tracked process is alive. An editor the host never adopted or launched
    /// does not count.
    /// </summary>
    bool IsTrackedEditorAlive(string projectPath);

    /// <summary>
    /// Kills the tracked editor for this project, if one is tracked and alive — a no-op otherwise.
    /// Together with <see cref="StopTrackedEditors"/> the complete stop surface.
    /// </summary>
    void StopTrackedEditor(string projectPath, EditorStopReason reason = EditorStopReason.ProjectClosed);

    /// <summary>
    /// Installs the given package dependencies into the project's manifest if any are missing.
    /// Returns true when the editor was launched again — the caller must rediscover afterwards;
    /// false when everything was already present.
    /// </summary>
    Task<bool> EnsurePackagesAsync(
        string projectPath,
        IReadOnlyDictionary<string, string> packages,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Moves one package onto its pinned version and verifies it. True = repaired and verified;
    /// the default repairs nothing.
    /// </summary>
    Task<bool> RepairPinnedPackageAsync(
        string projectPath, string packageId, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// Waits for the answer to the dialog the blocked call was waiting behind. Unknown means no
    /// editor, or a dialog this host cannot classify from here — neither is a reason to push a
    /// button.
    /// </summary>
    Task<EditorDialogWait> WaitForDialogAnswerAsync(
        BridgeException blocked, CancellationToken cancellationToken = default)
        => Task.FromResult(EditorDialogWait.Unknown);

    /// <summary>
    /// Resolves the confirmation dialog the blocked call was waiting behind. Returns true when
    /// the process is gone.
    /// </summary>
    Task<bool> SettleDialogAsync(BridgeException blocked, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// The dialog the editor shows right now, or null.
    /// </summary>
    EditorDialogSighting? OpenDialog() => null;
}
