/*
 * Immutable record pairing an entering flag with a note that may be null.
 */
namespace TELNELIN.Core.Bridge
{
    public sealed record BridgeTestStart(
        bool Entering,
        string? Note
    );
}
