using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>The outcome of choosing a GoGoLoco variant.</summary>
public sealed record GoGoLocoSetResult(
    GoGoLocoVariant Variant,
    bool Unchanged,
    int Removed,
    int Disabled);
