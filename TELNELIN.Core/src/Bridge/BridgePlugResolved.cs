/*
 * Immutable value-equality record of an Ok flag, meter measurements, two vectors, renderer paths,
 * and Error defaulting to null.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgePlugResolved(
	bool Ok,
	double LengthMeters,
	double RadiusMeters,
	BridgeVector3 BasePosition,
	BridgeVector3 Forward,
	IReadOnlyList<string> RendererPaths,
	string Error = null);
