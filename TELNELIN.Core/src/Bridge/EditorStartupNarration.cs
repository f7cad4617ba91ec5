namespace TELNELIN.Core.Bridge;

/// <summary>
/// One line of what an editor launch is waiting on: the step, a count for steps that carry one
/// (assets imported, shaders compiled), and which restart this is when the launcher is relaunching.
/// </summary>
public sealed record EditorStartupNarration(
    EditorNarrationStep Step,
    int Count,
    EditorRestartAttempt? Restart);

/// <summary>
/// The launcher's relaunch count: this is attempt Attempt of at most MaxAttempts.
/// </summary>
public sealed record EditorRestartAttempt(int Attempt, int MaxAttempts);
