/*
 * Immutable record of four integer counts, a Container string, stale path strings, and
 * BridgeMissingIcon entries.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeSyncSocketOverridesResult(
	int Applied,
	int Restored,
	int Removed,
	int Readded,
	string Container,
	IReadOnlyList<string> StalePaths,
	IReadOnlyList<BridgeMissingIcon> MissingIcons);
