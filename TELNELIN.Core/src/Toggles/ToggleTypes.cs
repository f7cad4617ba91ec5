namespace TELNELIN.Core.Toggles;

/// <summary>
/// 設定済みの図形トグルの容量。桁数は <see cref="ParameterBudget"/> の見積り。
/// </summary>
public sealed record ToggleBudget(
    int DescriptorBits,
    int ProjectedToggleBits,
    int MaxBits,
    bool DescriptorKnown,
    IReadOnlyList<TELNELIN.Core.Bridge.BridgeAvatarParameter>? AssetParameters = null)
{
    /// <summary>記述子と図形トグルの見積り桁の合計。実測ではなく予測値。</summary>
    public int TotalBits => DescriptorBits + ProjectedToggleBits;

    /// <summary>予測値が上限を超えるか。</summary>
    public bool ExceedsLimit => TotalBits > MaxBits;
}

/// <summary>同期メニュー作り直しの結果。</summary>
public sealed record ToggleSyncResult(
    int Synced,
    IReadOnlyList<string> IconFailures,
    IReadOnlyList<string> SkippedIcons,
    int OverridesApplied = 0)
{
    /// <summary>置き換え先へ届かなかった能力。</summary>
    public IReadOnlyList<SkippedAbility> SkippedAbilities { get; init; } = Array.Empty<SkippedAbility>();
}

/// <summary>ブリッジ報告の置き換え失敗。</summary>
public sealed record SkippedAbility(Guid Id, string Name, string MenuPath, bool Whole);
