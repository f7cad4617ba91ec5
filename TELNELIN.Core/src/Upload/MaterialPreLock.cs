using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;

namespace TELNELIN.Core.Upload;

/// <summary>
/// <see cref="MaterialAutoLock"/>'s upload-time version: a manual dropdown pick of "Locked" clears the very
/// same "lock anything a player will see" hint, so the hint must still read as pending here too. This re-reads
/// the avatar itself, so a pass sees rows no editor has loaded, and propagates the bridge's errors except a
/// failed precondition on a single material.
/// </summary>
public static class MaterialPreLock
{
    public static async Task RunAsync(
        IUnityBridgeClient bridge,
        string avatarRoot,
        Action<string>? onMaterial = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(bridge);
        // The query passes no filters, so every renderer's slots come back, including rows no
        // editor has loaded.
        IReadOnlyList<BridgeRendererMaterials> renderers = await bridge.ListMaterialsAsync(
            avatarRoot, new BridgeMaterialPropertyQuery(null, null, null, false), cancellationToken).ConfigureAwait(false);
        // A slot qualifies when the bridge flags it pending, or when it is an unlocked Poiyomi
        // material; empty paths are dropped and a material shared by several slots is locked once.
        List<string> locked = renderers
            .SelectMany(static r => r.Slots)
            .Where(static s => !string.IsNullOrEmpty(s.MaterialPath) && (s.AutoLockPending
                || (!s.Locked && ShaderFamilies.Classify(s.ShaderName) == ShaderFamily.Poiyomi)))
            .Select(static s => s.MaterialPath)
            .Distinct(StringComparer.Ordinal)
            .ToList();
        foreach (string path in locked)
        {
            // Checked between materials only, so a cancel never interrupts a lock already sent;
            // the locks before it stay applied.
            cancellationToken.ThrowIfCancellationRequested();
            // Reported before the attempt, so the callback also fires for a material whose lock
            // then fails its precondition.
            onMaterial?.Invoke(path);
            try
            {
                await bridge.SetMaterialLockedAsync(path, true, cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException ex) when (ex.Code == BridgeErrorCode.Precondition)
            {
                // The material could not be locked in its current state — there is nothing here to converge on.
            }
        }
    }
}
