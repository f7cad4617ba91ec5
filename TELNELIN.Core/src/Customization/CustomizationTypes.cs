using System;
using System.Collections.Generic;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization
{
    /// <summary>load answer: the bridge state plus the recorded setup.</summary>
    public sealed record LollipopState(BridgeLollipopState Bridge, LollipopSetup Recorded);

    /// <summary>packaging answer: the new setup + the rebuilt bridge result.</summary>
    public sealed record LollipopSetupResult(LollipopSetup Recorded, BridgeLollipopSetupResult Bridge);

    /// <summary>outbound failure carrying a stable <see cref="CustomizationError"/> code.</summary>
    public sealed class CustomizationException : Exception
    {
        /// <summary>
        /// Passes an optional inner exception through to the base, so the original cause stays on
        /// InnerException for diagnostics while callers branch on Error.
        /// </summary>
        public CustomizationException(CustomizationError error, string message, Exception inner = null) : base(message, inner)
        {
            // Set once here and exposed read-only, so the code a handler sees always matches the
            // one the failure was raised with.
            Error = error;
        }

        /// <summary>
        /// Callers should switch on this stable code rather than parse Message, whose wording is
        /// free to change.
        /// </summary>
        public CustomizationError Error { get; }
    }

    // ---- read-model returns ---------------------------------------------------

    /// <summary>A writable colour parameter on a material: its role, its rendered value in the *current* archive
    /// (null if absent) and the cached override (null if untouched).</summary>
    public sealed record MaterialColorView(string Property, ColorRole Role, string CurrentHex, string OverrideHex);

    /// <summary>A writable colormask hue parameter: its hue range, gates, current value, and the cached
    /// override (null if untouched).</summary>
    public sealed record MaterialHueView(string Property, double From, double To,
        IReadOnlyList<ShaderFamilies.HueGate> Gates, double Current, double? Override);

    /// <summary>A writable texture parameter: its current sampler path and the cached override path (null if
    /// untouched).</summary>
    public sealed record MaterialTextureView(string Property, string CurrentPath, string OverridePath);
}
