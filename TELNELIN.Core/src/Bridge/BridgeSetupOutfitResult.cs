/*
 * Immutable record with an already-wired flag and two required strings; the four trailing strings
 * are optional and default to null.
 */
namespace TELNELIN.Core.Bridge
{
    public sealed record BridgeSetupOutfitResult(
        bool AlreadyWired,
        string MergeArmatureOn,
        string WiredComponents,
        string? Mode = null,
        string? ArmatureLinkedTo = null,
        string? SetupMode = null,
        string? OutfitHips = null
    );
}
