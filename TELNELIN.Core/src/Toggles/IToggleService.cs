using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// The project's abilities: toggles, menus, the outfit switch and menu overrides, kept on the
/// project and rebuilt into the avatar's expression menu by <see cref="SyncAsync"/>.
/// </summary>
public interface IToggleService
{
    /// <summary>Adds a toggle to the project after validating it.</summary>
    AbilityToggle AddToggle(Guid projectId, AbilityToggle toggle);

    /// <summary>Creates or updates the project's outfit switch.</summary>
    OutfitSwitchResult SetOutfitSwitch(Guid projectId, OutfitSwitchRequest request);

    /// <summary>Removes the outfit switch; returns how many entries it had.</summary>
    int RemoveOutfitSwitch(Guid projectId);

    /// <summary>Replaces a toggle with the same id.</summary>
    void UpdateToggle(Guid projectId, AbilityToggle toggle);

    /// <summary>Deletes a toggle (a menu with everything nested under it).</summary>
    void RemoveToggle(Guid projectId, Guid toggleId, RemovedPieceRest piecesRest = RemovedPieceRest.KeepHidden);

    /// <summary>Moves a toggle to another menu page, optionally before another toggle.</summary>
    void MoveToggle(Guid projectId, Guid toggleId, string newPage, Guid? insertBeforeToggleId = null);

    /// <summary>Adds or replaces the override on a shipped menu entry.</summary>
    MenuOverride SetMenuOverride(Guid projectId, MenuOverride menuOverride);

    /// <summary>Drops the override on a menu path.</summary>
    void RemoveMenuOverride(Guid projectId, string path);

    /// <summary>The avatar's menu as the editor reads it, or null when the editor can't tell.</summary>
    Task<BridgeMenuInventory?> TryGetMenuInventoryAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>The FX abilities the editor traces, or null when the editor can't tell.</summary>
    Task<IReadOnlyList<BridgeFxAbility>?> TryGetAbilityEffectsAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>The GoGoLoco state of the avatar, or null when the editor can't tell.</summary>
    Task<BridgeGoGoLocoState?> TryGetGoGoLocoStateAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>The scene's performance figures, or null when the editor can't tell.</summary>
    Task<BridgeScenePerformance?> TryMeasurePerformanceAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>The parameter budget the configured toggles would take.</summary>
    Task<ToggleBudget> GetBudgetAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>Rebuilds the avatar's menu from the project's toggles in the editor.</summary>
    Task<ToggleSyncResult> SyncAsync(Guid projectId, IProgress<ToggleStage>? progress = null, bool adoptOnly = false, CancellationToken cancellationToken = default);
}
