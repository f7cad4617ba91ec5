/*
 * Declares two immutable positional records: one per removed item, one summarizing a capture run.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeOffAtRestRemoval(string Path, string Name, int Slots, string Kind);
public sealed record BridgeCaptureSummary(string Dir, int Count, string ManifestPath, long ElapsedMs, bool Aborted);
