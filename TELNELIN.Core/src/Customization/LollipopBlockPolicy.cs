/*
 * Decides whether the Lollipop controls are shown for a bridge state, and which reason goes with
 * that decision.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

/// <summary>Whether the Lollipop controls show, and why they are held back.</summary>
public readonly record struct LollipopBlock(bool ControlsVisible, LollipopBlockReason Reason);

public static class LollipopBlockPolicy
{
    /// <summary>
    /// Arms are tested in order. A missing state or a disabled configurator hides the controls
    /// without a reason. When no Poiyomi body is reported, the controls show only if the body
    /// fallback is exactly "poiyomi".
    /// </summary>
    public static LollipopBlock Of(BridgeLollipopState? state) => state switch
    {
        null => new LollipopBlock(false, LollipopBlockReason.None),
        { Available: false } => new LollipopBlock(false, LollipopBlockReason.PackageMissing),
        { Configurator: false } => new LollipopBlock(false, LollipopBlockReason.None),
        { PoiyomiBody: true } => new LollipopBlock(true, LollipopBlockReason.None),
        _ => LollipopRows.IsPoiyomiFallback(state.BodyFallback)
            ? new LollipopBlock(true, LollipopBlockReason.PoiyomiFallback)
            : new LollipopBlock(false, LollipopBlockReason.PoiyomiMissing)
    };
}
