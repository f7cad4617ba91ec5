namespace TELNELIN.Core.Setup;

/// <summary>
/// One Unity Editor found on the machine: its version and its executable.
/// </summary>
public sealed record UnityInstallation(string Version, string EditorExecutable);
