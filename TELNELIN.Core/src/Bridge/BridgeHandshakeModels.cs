using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Liveness ping; the compile fields stay null when the plugin does not report them, which is
/// distinct from zero errors or false.
/// </summary>
public sealed record BridgePing(
    string UnityVersion,
    string ProjectName,
    int ProcessId,
    int? CompileErrors = null,
    bool? CompileFailed = null);

/// <summary>
/// Full handshake with editor state and versions; nullable timings and BuildFault are null when not
/// applicable or not reported.
/// </summary>
public sealed record BridgeHello(
    string ProtocolVersion,
    int ProtocolMajor,
    int ProtocolMinor,
    string BridgeVersion,
    string UnityVersion,
    string ProjectName,
    int ProcessId,
    int Generation,
    string EditorState,
    long MsSinceMainTick,
    long? MsSinceImportStarted,
    long? MsSinceBuildStarted,
    IReadOnlyDictionary<string, string> Packages,
    int? CompileErrors = null,
    bool? CompileFailed = null,
    BridgeBuildFault? BuildFault = null,
    int? MsSinceLastPublish = null,
    int? RefreshGeneration = null);

/// <summary>
/// The structured build fault the bridge reports in its hello: the verified
/// <paramref name="Message"/> and <paramref name="Pass"/>, the affected <paramref name="Piece"/>,
/// the inferred <paramref name="Kind"/>, and how long ago the fault arose.
/// </summary>
public sealed record BridgeBuildFault(
    string Message,
    string Pass,
    string Piece,
    string Kind,
    long MsSinceFault);
