/*
 * Immutable record of flags plus Length and Radius values, each listed after its own Auto flag.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgePlugShipped(
	bool Deformation,
	bool Autorig,
	bool Overrun,
	bool AutoLength,
	double Length,
	bool AutoRadius,
	double Radius,
	bool HipAvoidance);
