/*
 * Records one hidden menu row left in place, with its bits and reason.
 */
namespace TELNELIN.Core.Toggles;

public sealed record KeptParameter(string? MenuPath, string? Parameter, int Bits, KeptReason Reason);
