using System;
using System.Collections.Generic;
// Every mapping-only declaration in this file uses the project's
// primary-constructor-record style; the records in
// question are immutable outbound view/result types.
#pragma warning disable IDE0290

namespace TELNELIN.Core.Bridge;

/// <summary>Counts of a socket passthrough: depth actions, active actions, tags and guided path stops.</summary>
public sealed record BridgeSocketPassthrough(int DepthActions, int ActiveActions, int Tags, int GuidedPathStops);

/// <summary>
/// Result of an anchor sync: the applied/created/renamed/moved/removed counts plus the anchor
/// paths, the blocked and stale anchors, and the followed transforms when there are any.
/// </summary>
public sealed record BridgeSyncAnchorsResult(
	int Applied,
	int Created,
	int Renamed,
	int Moved,
	int Removed,
	IReadOnlyList<BridgeAnchorPath> Anchors,
	IReadOnlyList<BridgeAnchorInfo> Blocked,
	IReadOnlyList<BridgeStaleAnchor> Stale,
	IReadOnlyList<BridgeFollowedTransform>? Followed = null);

public sealed record BridgeAnchorPath(System.Guid Id, string Path);

/// <summary>Scene object names of TELNELIN-managed anchors: the reserved prefix and the path check.</summary>
public static class BridgeAnchorNames
{
	/// <summary>
	/// Changing this text stops existing scene objects from being recognised as anchors.
	/// </summary>
	public const string Prefix = "TELNELIN Anchor: ";

	/// <summary>
	/// The result always passes IsAnchorPath as long as anchorName contains no '/', since a slash
	/// would start a new last segment.
	/// </summary>
	public static string ObjectName(string anchorName) => Prefix + anchorName;

	/// <summary>True when the last segment of <paramref name="path"/> starts with <see cref="Prefix"/>.</summary>
	public static bool IsAnchorPath(string path)
	{
		if (string.IsNullOrEmpty(path)) return false;
		// LastIndexOf returns -1 when there is no slash, so slash + 1 is 0 and the whole path is
		// checked as one segment; a trailing slash leaves an empty segment, which never matches.
		int slash = path.LastIndexOf('/');
		// Ordinal comparison keeps the match case-sensitive and culture-independent, so "telnelin
		// anchor: x" is not treated as managed.
		return path.AsSpan(slash + 1).StartsWith(Prefix.AsSpan(), StringComparison.Ordinal);
	}
}

public sealed record BridgeStaleAnchor(System.Guid Id, string BonePath);

/// <summary>Scene object names of TELNELIN-managed sockets: the reserved prefix and the path check.</summary>
public static class BridgeSocketNames
{
	public const string Prefix = "TELNELIN Socket: ";

	public static string ObjectName(string socketName) => Prefix + socketName;

	/// <summary>True when the last segment of <paramref name="path"/> starts with <see cref="Prefix"/>.</summary>
	public static bool IsSocketPath(string path)
	{
		if (string.IsNullOrEmpty(path)) return false;
		int slash = path.LastIndexOf('/');
		// Same rule as the anchor check: no slash means the whole path is the segment.
		return path.AsSpan(slash + 1).StartsWith(Prefix.AsSpan(), StringComparison.Ordinal);
	}
}
