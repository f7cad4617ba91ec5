using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// One piece's eye-on-the-panel switch. Covers whether the eye shows (pure), the ability that
/// drives the piece (a lookup), and the per-piece switch the build ships (a projection of bridge
/// data and the shipped effects).
/// </summary>
public static class PieceToggle
{
	/// <summary>
	/// Whether the eye appears on this piece's panel: the piece must belong to an applied outfit,
	/// and that outfit must not be a plug.
	/// </summary>
	public static bool Offered(AvatarProject project, string piecePath)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentNullException.ThrowIfNull(piecePath);

		var owner = OutfitOwnership.Owner(project, piecePath);
		if (owner is null) return false;
		return owner.Category != AssetCategory.Plug;
	}

	/// <summary>
	/// The piece's driving ability: the first toggle-kind ability targeting the owning outfit's
	/// asset, or naming a piece target whose node contains this piece's path. Returned unfiltered;
	/// null when nothing drives the piece.
	/// </summary>
	public static AbilityToggle? DrivenBy(AvatarProject project, string piecePath)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentException.ThrowIfNullOrEmpty(piecePath);

		var owner = OutfitOwnership.Owner(project, piecePath);
		foreach (var toggle in project.Toggles)
			if (toggle.Kind == ToggleKind.Toggle)
			{
				// An ability aimed at the whole owning outfit wins before its piece targets are
				// checked, and abilities are tried in project order, so the first match claims the
				// piece.
				if (owner is not null && toggle.TargetAssetIds.Contains(owner.AssetId)) return toggle;
				foreach (var piece in toggle.PieceTargets)
				{
					// A piece target recorded against an outfit asset is resolved to its current
					// node in the applied outfits; when resolution fails the stored path is used
					// as is.
					var node = piece.OutfitAssetId is { } id
						? OutfitPieceResolution.Resolve(project.AppliedOutfits, id, piece.Path) ?? piece.Path
						: piece.Path;
					// Matching is by path segments, so a target on a parent node drives every
					// piece beneath it.
					if (ScenePathSegments.IsWithin(piecePath, node)) return toggle;
				}
			}
		return null;
	}

	/// <summary>
	/// The switch the build ships for this piece — the blocking switch found by the gate for a
	/// piece toggle seeded from the piece, with its shown menu path — or null without effects,
	/// outside the coverage, or when nothing blocks.
	/// </summary>
	public static ShippedSwitchBlock? CreatorSwitch(AvatarProject project, string piecePath, bool restVisible,
		ShippedSwitches? shipped, IReadOnlyDictionary<string, PieceCoverage>? covered = null)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentException.ThrowIfNullOrEmpty(piecePath);

		var effects = shipped?.Effects;
		// A piece missing from a supplied coverage map gets no switch; when no map is passed,
		// every piece is probed.
		if (effects is null || (covered is not null && !covered.ContainsKey(piecePath))) return null;
		// The probe is a fresh ability seeded from the piece itself, named after the path's last
		// segment, so the gate judges the piece as the creator would switch it rather than through
		// an existing ability.
		var probe = Seed(project, piecePath, ScenePathSegments.Leaf(piecePath), restVisible);
		// Only the second element of the gate's result, the blocking switch, is used here.
		var blocked = PieceSwitchGate.ForPiece(effects, shipped!.Items, project, piecePath, probe).Item2;
		if (blocked is null) return null;
		// The path is the one the creator sees on the panel, after any menu move.
		return new ShippedSwitchBlock(ShownPath(project, blocked.SwitchPath), blocked.Block);
	}

	/// <summary>
	/// Stamps each listed piece with its claim in one pass: the name of its driving ability and,
	/// when the shipped effects are known, the creator's switch. Without effects no switch is
	/// stamped.
	/// </summary>
	public static IReadOnlyDictionary<string, PieceClaim> Stamp(AvatarProject project,
		IEnumerable<PieceRest> pieces, ShippedSwitches? shipped)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentNullException.ThrowIfNull(pieces);
		// The coverage map is built once here and passed down, so CreatorSwitch does not rebuild
		// it for every piece; when it is null, no piece gets a switch.
		var covered = shipped?.Effects is null ? null : shipped.Covered(project);

		var claims = new Dictionary<string, PieceClaim>(StringComparer.Ordinal);
		foreach (var piece in pieces)
		{
			// Pieces without a recorded path are skipped.
			if (piece.Path.Length == 0) continue;
			claims[piece.Path] = new PieceClaim(DrivenBy(project, piece.Path)?.Name,
				covered is null ? null : CreatorSwitch(project, piece.Path, piece.RestVisible, shipped, covered));
		}
		return claims;
	}

	/// <summary>
	/// The longest matching override wins, so a move on a submenu beats one on its parent. For
	/// example, with "A" moved to "X" and "A/B" moved to "Y", "A/B/C" is shown as "Y/C". Overrides
	/// without a MoveTo are ignored, and the "/" suffix keeps "AB" from matching an override on
	/// "A".
	/// </summary>
	private static string ShownPath(AvatarProject project, string menuPath) =>
		project.MenuOverrides
			.Where(o => !string.IsNullOrEmpty(o.MoveTo)
				&& (string.Equals(o.Path, menuPath, StringComparison.Ordinal)
					|| menuPath.StartsWith(o.Path + "/", StringComparison.Ordinal)))
			.MaxBy(o => o.Path.Length) is { } moved
			? moved.MoveTo + menuPath[moved.Path.Length..] : menuPath;

	/// <summary>
	/// A piece toggle seeded for a piece: the given display name, kind Toggle, default = the
	/// piece's rest visibility, Saved, and ONE piece target — the owning outfit's asset (if any)
	/// and the piece path.
	/// </summary>
	public static AbilityToggle Seed(AvatarProject project, string piecePath, string displayName, bool restVisible)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentException.ThrowIfNullOrEmpty(piecePath);
		ArgumentNullException.ThrowIfNull(displayName);

		return new AbilityToggle
		{
			Name = displayName,
			Kind = ToggleKind.Toggle,
			DefaultOn = restVisible,
			Saved = true,
			PieceTargets =
			[
				new AbilityPieceTarget
				{
					// Null when no applied outfit owns the piece; the target then carries only the
					// path.
					OutfitAssetId = OutfitOwnership.Owner(project, piecePath)?.AssetId,
					Path = piecePath,
					DisplayName = displayName,
				},
			],
		};
	}
}

/// <summary>
/// The reads of a shipping avatar that piece toggles are stamped against: the effects trace and
/// the shipped switch state built from it and the menu inventory.
/// </summary>
/// <param name="Trace">The effects report.</param>
/// <param name="Shipped">The shipped switch state; null when the menu inventory or the project
/// could not be read.</param>
public sealed record PieceCoverageReads(IReadOnlyList<BridgeFxAbility>? Trace, ShippedSwitches? Shipped)
{
	/// <summary>
	/// Reads the effects report and the menu inventory. Null when the effects are unreachable; a
	/// failed inventory read leaves the shipped state null.
	/// </summary>
	public static async Task<PieceCoverageReads?> ReadAsync(IToggleService toggles, IAvatarProjectRepository projects,
		Guid projectId, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(toggles);
		ArgumentNullException.ThrowIfNull(projects);

		var trace = await toggles.TryGetAbilityEffectsAsync(projectId, cancellationToken).ConfigureAwait(false);
		if (trace is null) return null;
		BridgeMenuInventory? inventory;
		// Only bridge and toggle failures are absorbed, leaving the shipped state null while the
		// trace is still returned; other exceptions propagate.
		try { inventory = await toggles.TryGetMenuInventoryAsync(projectId, cancellationToken).ConfigureAwait(false); }
		catch (Exception ex) when (ex is BridgeException or ToggleException) { inventory = null; }
		// The project is looked up only once the inventory has been read, since the shipped state
		// needs both.
		var project = inventory is null ? null : projects.Find(projectId);
		var shipped = project is null ? null : ShippedSwitches.Read(project, inventory!.Items, trace);
		return new PieceCoverageReads(trace, shipped);
	}
}

/// <summary>
/// The build's shipped switches read together — the effects and the shipped menu items they
/// were built from.
/// </summary>
public sealed record ShippedSwitches(AbilityEffects? Effects, IReadOnlyList<BridgeMenuItem> Items)
{
	/// <summary>
	/// The whole-avatar coverage map classified against the shipped menu; an empty map when there
	/// are no effects.
	/// </summary>
	public IReadOnlyDictionary<string, PieceCoverage> Covered(AvatarProject project) =>
		Effects is null
			? new Dictionary<string, PieceCoverage>(StringComparer.Ordinal)
			: Effects.BuildPieceCoverage(Items, project);

	/// <summary>
	/// Assembles the shipped switch state: effects built from the items and the trace with the
	/// lifted outfit parts (or the last effects when there is no trace), and the items that ship.
	/// </summary>
	public static ShippedSwitches Read(AvatarProject project, IReadOnlyList<BridgeMenuItem> items,
		IReadOnlyList<BridgeFxAbility>? trace, AbilityEffects? lastEffects = null)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentNullException.ThrowIfNull(items);
		var lifted = OutfitSwitch.LiftedParts(project);
		// With no trace the earlier effects are carried over unchanged, while the item list is
		// always recomputed against the current lifted parts.
		return new ShippedSwitches(trace is null ? lastEffects
			: AbilityEffects.Build(items, trace, lifted), ShipsAtBuild.Items(items, lifted));
	}
}

/// <summary>A shipped switch that blocks a piece: its shown menu path and the block.</summary>
public sealed record ShippedSwitchBlock(string Path, PieceSwitchBlock Block);

/// <summary>A piece's path and its visibility at rest.</summary>
public sealed record PieceRest(string Path, bool RestVisible);

/// <summary>A piece's claim: the name of its driving ability and the creator's switch.</summary>
public sealed record PieceClaim(string? DrivenBy, ShippedSwitchBlock? CreatorSwitch);
