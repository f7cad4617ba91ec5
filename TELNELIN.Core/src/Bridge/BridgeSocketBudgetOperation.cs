/*
 * Immutable record of one operation's kind, name, freed amount and weight; SlotsFreed and Reason
 * are optional.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeSocketBudgetOperation(
    string Kind,
    string? Path,
    string Name,
    int Freed,
    double Weight,
    int SlotsFreed = 0,
    string? Reason = null
);
