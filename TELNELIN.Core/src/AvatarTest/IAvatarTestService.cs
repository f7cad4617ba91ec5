using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.AvatarTest;

/// <summary>
/// Runs an avatar in Play Mode in the editor and drives its menu and gestures there.
/// </summary>
public interface IAvatarTestService
{
    /// <summary>Syncs the project into the editor and enters the test; returns the defaults the avatar booted with.</summary>
    Task<BridgeBootDefaultsSummary?> StartAsync(Guid projectId, IProgress<AvatarTestStage>? progress = null, CancellationToken cancellationToken = default);

    Task StopAsync(IProgress<AvatarTestStage>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>True only when it stopped a live session.</summary>
    Task<bool> StopIfRunningAsync(IProgress<AvatarTestStage>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>Leaves a Play Mode session this app did not start; false when none was visible.</summary>
    Task<bool> LeavePlayModeAsync(Guid projectId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeTestMenuItem>> GetMenuAsync(CancellationToken cancellationToken = default);

    Task<BridgeTestControlResult> FireControlAsync(string address, double? value = null, CancellationToken cancellationToken = default);

    Task<BridgeTestControlResult> CloseRadialAsync(string address, CancellationToken cancellationToken = default);

    Task<BridgeTestControlResult> SetGestureAsync(BridgeGestureHand hand, int gesture, CancellationToken cancellationToken = default);
}
