namespace TELNELIN.Licensing;

// MARK: - Validation outcome

public enum ValidateOutcome
{
    Active,
    Lapsed,
    Expired,
    ConditionsMismatch,
    UnknownKey,
    Unknown, //       No resolvable outcome (indeterminate response); grace-eligible.
    /// <summary>
    /// Both this and Unknown fall back on offline grace in the reducer; kept apart so callers can
    /// tell them apart.
    /// </summary>
    Unreachable, //   No trusted response. Distinct from Unknown even though both are reducer-identical.
}

/// <summary>
/// Tier and TierSource default to Free and Live, so indeterminate results need only the outcome.
/// </summary>
public sealed record ValidationResult(
    ValidateOutcome Outcome,
    LicenseTier Tier = LicenseTier.Free,
    TierSource TierSource = TierSource.Live);

// MARK: - Snapshot and activation records

public sealed record LicenseSnapshot(
    LicenseStatus Status,
    LicenseTier Tier,
    string? DisplayKey,
    DateTimeOffset? LastGoodValidateAt)
{
    public static LicenseSnapshot NoLicense { get; } =
        new(LicenseStatus.NoLicense, LicenseTier.Free, DisplayKey: null, LastGoodValidateAt: null);

    /// <summary>
    /// Only Active and OfflineGrace grant the stored tier; every other status reads as Free through
    /// EffectiveTier.
    /// </summary>
    public bool IsEntitled => Status is LicenseStatus.Active or LicenseStatus.OfflineGrace;

    public LicenseTier EffectiveTier => IsEntitled ? Tier : LicenseTier.Free;

    public bool IsCommercialEntitled => IsEntitled && Tier == LicenseTier.Commercial;
}

// A device's standing activation.
public sealed record LicenseActivation(
    string Key,
    string ActivationId,
    string Label,
    IReadOnlyDictionary<string, string> Conditions,
    string CustomerId,
    DateTimeOffset ActivatedAt);
