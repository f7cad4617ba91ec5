namespace TELNELIN.Licensing;

/// <summary>
/// Result of activating a key on this device; <see cref="Activation"/> is set only when the
/// outcome is <see cref="ActivationOutcome.Activated"/>.
/// </summary>
public sealed record ActivationResult(ActivationOutcome Outcome, LicenseActivation? Activation = null);
