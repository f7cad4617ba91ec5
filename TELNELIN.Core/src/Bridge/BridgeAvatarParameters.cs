/*
 * Immutable records describing an avatar's parameter bit usage, with per-parameter details that
 * default to null.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeAvatarParameters(int UsedBits, int MaxBits, bool HasExpressionParameters,
    IReadOnlyList<BridgeAvatarParameter>? Parameters = null);

public sealed record BridgeAvatarParameter(string Name, int Bits, bool Synced, bool Saved, bool OtherDriven);
