/*
 * Immutable record holding a synced count, a container and icon failures.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeSyncTogglesResult(int Synced, string Container, IReadOnlyList<string> IconFailures);
