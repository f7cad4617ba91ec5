/*
 * Immutable record for one menu item; its trailing build fields default to null or false when
 * omitted.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeMenuItem(string Path, string Name, string Type, string Source,
    string ComponentPath, bool HasIcon, string Parameter, int? ParamBits,
    string? IconPath = null, bool ParamRenamedAtBuild = false, string? MenuName = null,
    bool RemovedAtBuild = false, IReadOnlyList<string>? RemovedBy = null);
