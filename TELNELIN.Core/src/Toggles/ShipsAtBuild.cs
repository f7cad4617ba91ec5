using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// Whether an item or ability ships inside the avatar, decided from the reports: a removed entry
/// still ships when every one of its removers is in the lifted set.
/// </summary>
public static class ShipsAtBuild
{
	/// <summary>True when the menu item ships.</summary>
	public static bool Item(BridgeMenuItem item, IReadOnlySet<string>? lifted = null)
	{
		ArgumentNullException.ThrowIfNull(item);

		return Ships(item.RemovedAtBuild, item.RemovedBy, lifted);
	}

	/// <summary>True when the ability ships.</summary>
	public static bool Ability(BridgeFxAbility ability, IReadOnlySet<string>? lifted = null)
	{
		ArgumentNullException.ThrowIfNull(ability);

		return Ships(ability.RemovedAtBuild, ability.RemovedBy, lifted);
	}

	/// <summary>The items the build ships, in menu order.</summary>
	public static IReadOnlyList<BridgeMenuItem> Items(IEnumerable<BridgeMenuItem> items,
		IReadOnlySet<string>? lifted = null)
	{
		ArgumentNullException.ThrowIfNull(items);

		var shipped = new List<BridgeMenuItem>();
		// Filtering keeps the input order, which callers rely on as menu order.
		shipped.AddRange(items.Where(i => Item(i, lifted)));
		return shipped;
	}

	/// <summary>The abilities the build ships, in trace order; null without abilities.</summary>
	public static IReadOnlyList<BridgeFxAbility>? Abilities(IEnumerable<BridgeFxAbility>? abilities,
		IReadOnlySet<string>? lifted = null)
	{
		if (abilities is null) return null;
		var shipped = new List<BridgeFxAbility>();
		shipped.AddRange(abilities.Where(a => Ability(a, lifted)));
		return shipped;
	}

	// Ships unless removed; a removed entry ships only when it has removers and all are lifted.
	private static bool Ships(bool removed, IReadOnlyList<string>? removedBy, IReadOnlySet<string>? lifted) =>
		!removed || (lifted is not null && removedBy is { Count: > 0 } && removedBy.All(lifted.Contains));
}
