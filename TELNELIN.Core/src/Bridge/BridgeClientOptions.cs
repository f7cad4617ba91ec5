namespace TELNELIN.Core.Bridge;

/// <summary>
/// Settings for the named-pipe bridge client and the services that wait on the editor through it:
/// the pipe, the per-command timeouts, the polling and backoff intervals, the keep-alive window and
/// the tolerances of the long waits. Immutable; a host or test registers its own instance before
/// AddTelnelinCore to change them.
/// </summary>
public sealed record BridgeClientOptions
{
    /// <summary>The pipe the editor's bridge plug-in serves.</summary>
    public string PipeName { get; init; } = "telnelin-unity-bridge";

    /// <summary>How long opening the pipe may take before the bridge counts as unavailable.</summary>
    public TimeSpan ConnectTimeout { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>Reads and other quick commands.</summary>
    public TimeSpan FastCommandTimeout { get; init; } = TimeSpan.FromSeconds(15);

    /// <summary>Commands that change or save the scene.</summary>
    public TimeSpan SceneCommandTimeout { get; init; } = TimeSpan.FromSeconds(60);

    /// <summary>Imports, setups and other commands that may write many assets.</summary>
    public TimeSpan LongCommandTimeout { get; init; } = TimeSpan.FromMinutes(10);

    /// <summary>How long a deferred command may stay pending before the poll gives up.</summary>
    public TimeSpan DeferredCommandTimeout { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>How long a refresh may take, script reload included.</summary>
    public TimeSpan RefreshWaitTimeout { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>The gap between two polls of a running command, build or test.</summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromMilliseconds(500);

    /// <summary>The gap between two tries to reach a bridge that is down or reloading.</summary>
    public TimeSpan RetryBackoff { get; init; } = TimeSpan.FromSeconds(1);

    /// <summary>How long the keep-alive connection may idle before it is reopened.</summary>
    public TimeSpan KeepAliveIdleLimit { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>How long a build may show no sign of progress.</summary>
    public TimeSpan BuildProgressTimeout { get; init; } = TimeSpan.FromMinutes(30);

    /// <summary>How long a build status may say running while the editor vouches for no build.</summary>
    public TimeSpan UnvouchedBuildTolerance { get; init; } = TimeSpan.FromMinutes(2);

    /// <summary>How long the editor may stay silent mid-build before it counts as gone.</summary>
    public TimeSpan BuildSilenceTolerance { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>How long the editor's main thread may stand still mid-build.</summary>
    public TimeSpan BuildMainThreadStallTolerance { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>How long a compile may take to settle before the editor counts as not ready.</summary>
    public TimeSpan CompileSettleTimeout { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>How long a blocked call waits on the user to answer an editor dialog.</summary>
    public TimeSpan DialogAnswerTimeout { get; init; } = TimeSpan.FromMinutes(10);

    /// <summary>The gap between two looks at a dialog that is still up.</summary>
    public TimeSpan DialogReaskInterval { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>How long an import may take to land in the project.</summary>
    public TimeSpan ImportLandingTimeout { get; init; } = TimeSpan.FromMinutes(30);

    /// <summary>How long the editor may stay silent while importing before it counts as gone.</summary>
    public TimeSpan ImportSilenceTolerance { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>How long an import the editor reports complete may take to show its assets.</summary>
    public TimeSpan ImportCompletedGrace { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Whether a dialog that blocks a call is raised as <see cref="NamedPipeBridgeClient.DialogBlocked"/>
    /// and waited on, rather than failing the call at once.
    /// </summary>
    public bool SurfaceBlockingDialogs { get; init; } = true;
}
