using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

/// <summary>One PhysBone strand as the operator can retune it: a catalog preset plus the full
/// eight-value tuning surface, seeded from its stored custom values or its preset. Picking a
/// named preset hides the knobs; Custom shows them and emits the operator's own values.</summary>
public sealed partial class CustomizeChainViewModel : BoundObject
{
    /// <summary>The limit-angle knob's value for a preset that carries no angle.</summary>
    private const double FallbackLimitAngle = 45;

    private readonly CustomizePanelViewModel _owner;
    private bool _suppress;
    private string? _lastNamedPresetId;
    private double _radius;
    private string _searchQuery = string.Empty;

    internal CustomizeChainViewModel(CustomizePanelViewModel owner, BoneChainView view)
    {
        _owner = owner;
        View = view;
        CategoryLabel = _owner.ChainCategoryLabel(view.Category);
        Detail = _owner.ChainPatternLabel(view);
        PresetOptions = new BoundCollection<ChainPresetOption>(
            view.Presets
                .Select(p => new ChainPresetOption(p.Id, _owner.PresetLabel(p.Id)))
                .Append(_owner.CustomPresetOption));
        // Setting the preset and knobs raises change handlers; the flag keeps construction from
        // seeding knobs or notifying the owner.
        _suppress = true;
        // A chain with no stored selection shows no preset picked, and nothing is written until the
        // operator picks one.
        SelectedPreset = PresetOptions.FirstOrDefault(o => string.Equals(o.PresetId, view.Selection?.PresetId, StringComparison.Ordinal))!;
        // The knobs start from the selection's own custom values, else from its preset (or the
        // chain's first preset when none is picked).
        var custom = view.Selection?.Custom;
        var basis = (SelectedPreset is { } picked ? PhysBonePresetCatalog.Find(picked.PresetId) : null)
                    ?? (view.Presets.Count > 0 ? view.Presets[0] : PhysBonePresetCatalog.Presets[0]);
        Pull = custom?.Pull ?? basis.Pull;
        Spring = custom?.Spring ?? basis.Spring;
        Immobile = custom?.Immobile ?? basis.Immobile;
        Gravity = custom?.Gravity ?? basis.Gravity;
        // Custom values carry a limit only as an angle (null = no limit); a preset names its limit
        // type. Without an angle the knob still shows 45 should the operator switch the limit on.
        HasLimitKnob = custom is not null
            ? custom.LimitAngle is not null
            : string.Equals(basis.LimitType, "angle", StringComparison.Ordinal);
        LimitAngle = custom is not null
            ? custom.LimitAngle ?? FallbackLimitAngle
            : HasLimitKnob ? basis.MaxAngleX : FallbackLimitAngle;
        AllowGrabbing = custom?.AllowGrabbing ?? basis.AllowGrabbing;
        AllowPosing = custom?.AllowPosing ?? true;
        // Radius has no knob, so it is kept aside and emitted unchanged with custom values.
        _radius = custom?.Radius ?? basis.Radius;
        _suppress = false;
    }

    internal BoneChainView View { get; }

    public string Name => View.Name;
    public string CategoryLabel { get; }
    public string Detail { get; }
    public BoundCollection<ChainPresetOption> PresetOptions { get; }

    /// <summary>Two-way: the named presets select through it too; Custom shows the knobs below
    /// and emits the operator's values.</summary>
    [ObservableProperty]
    public partial ChainPresetOption SelectedPreset { get; set; }

    partial void OnSelectedPresetChanged(ChainPresetOption value)
    {
        // Only named presets are remembered, so switching to Custom can seed from the preset that
        // was showing before it.
        if (value?.PresetId is { } id && !string.Equals(id, "custom", StringComparison.Ordinal))
        {
            _lastNamedPresetId = id;
        }

        // These three properties derive from SelectedPreset and are raised by hand so the bindings
        // refresh.
        OnPropertyChanged(nameof(IsCustom));
        OnPropertyChanged(nameof(CustomKnobsVisibility));
        OnPropertyChanged(nameof(LimitKnobVisibility));
        if (!_suppress)
        {
            // Seeding happens before the owner is told, so the owner reads the seeded values
            // rather than the previous ones.
            if (IsCustom)
            {
                SeedCustomKnobs();
            }

            _owner.OnChainChanged(this);
        }
    }

    [ObservableProperty] public partial double Pull { get; set; }
    [ObservableProperty] public partial double Spring { get; set; }
    [ObservableProperty] public partial double Immobile { get; set; }
    [ObservableProperty] public partial double Gravity { get; set; }
    [ObservableProperty] public partial double LimitAngle { get; set; }
    [ObservableProperty] public partial bool AllowGrabbing { get; set; }
    [ObservableProperty] public partial bool AllowPosing { get; set; }
    [ObservableProperty] public partial bool HasLimitKnob { get; set; }

    partial void OnPullChanged(double value) => OnKnobChanged();
    partial void OnSpringChanged(double value) => OnKnobChanged();
    partial void OnImmobileChanged(double value) => OnKnobChanged();
    partial void OnGravityChanged(double value) => OnKnobChanged();
    partial void OnLimitAngleChanged(double value) => OnKnobChanged();
    partial void OnAllowGrabbingChanged(bool value) => OnKnobChanged();
    partial void OnAllowPosingChanged(bool value) => OnKnobChanged();
    /// <summary>
    /// The limit flag is not a tuning value; it only changes which knob shows, so it does not
    /// notify the owner.
    /// </summary>
    partial void OnHasLimitKnobChanged(bool value) => OnPropertyChanged(nameof(LimitKnobVisibility));

    public bool IsCustom => string.Equals(SelectedPreset?.PresetId, "custom", StringComparison.Ordinal);
    public Microsoft.UI.Xaml.Visibility CustomKnobsVisibility => IsCustom ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
    public Microsoft.UI.Xaml.Visibility LimitKnobVisibility => IsCustom && HasLimitKnob ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
    public Microsoft.UI.Xaml.Visibility AssetBadgeVisibility => View.HasAssetPhysBone ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

    private void OnKnobChanged()
    {
        // While a named preset is selected the knobs are hidden and their values are not emitted,
        // so edits to them are not reported.
        if (!_suppress && IsCustom)
        {
            _owner.OnChainChanged(this);
        }
    }

    /// <summary>Fills the knobs from the last named preset, so dragging one starts from its values.</summary>
    private void SeedCustomKnobs()
    {
        // Fallback order: the remembered preset, then the chain's first preset, then the catalog's
        // first; the catalog list is assumed non-empty.
        var basis = (_lastNamedPresetId != null ? PhysBonePresetCatalog.Find(_lastNamedPresetId) : null)
                    ?? (View.Presets.Count > 0 ? View.Presets[0] : PhysBonePresetCatalog.Presets[0]);
        // The prior flag is restored rather than cleared, so a call during construction stays
        // suppressed; the caller notifies the owner once after all knobs are set.
        var old = _suppress;
        _suppress = true;
        Pull = basis.Pull;
        Spring = basis.Spring;
        Immobile = basis.Immobile;
        Gravity = basis.Gravity;
        HasLimitKnob = string.Equals(basis.LimitType, "angle", StringComparison.Ordinal);
        // An angle-limited preset seeds from its X angle; otherwise the knob holds the fallback
        // and CustomValues emits no angle.
        LimitAngle = HasLimitKnob ? basis.MaxAngleX : FallbackLimitAngle;
        AllowGrabbing = basis.AllowGrabbing;
        AllowPosing = true;
        _radius = basis.Radius;
        _suppress = old;
    }

    /// <summary>The tuning the knobs express: null for a named preset; the operator's own values,
    /// with the chain's radius, for Custom.</summary>
    internal PhysBoneCustomValues? CustomValues() => IsCustom
        ? new PhysBoneCustomValues
        {
            Pull = Pull,
            Spring = Spring,
            Immobile = Immobile,
            Gravity = Gravity,
            LimitAngle = HasLimitKnob ? LimitAngle : null,
            Radius = _radius,
            AllowGrabbing = AllowGrabbing,
            AllowPosing = AllowPosing,
        }
        : null;

    // ---- search ---------------------------------------

    public Microsoft.UI.Xaml.Visibility RowVisibility =>
        MatchesQuery(_searchQuery) ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

    /// <summary>
    /// An empty query matches every row; otherwise a case-insensitive substring of the name,
    /// category or pattern label suffices.
    /// </summary>
    internal bool MatchesQuery(string query) => query.Length == 0 ||
        Name.Contains(query, StringComparison.CurrentCultureIgnoreCase) ||
        CategoryLabel.Contains(query, StringComparison.CurrentCultureIgnoreCase) ||
        Detail.Contains(query, StringComparison.CurrentCultureIgnoreCase);

    internal void SetQuery(string query)
    {
        _searchQuery = query;
        OnPropertyChanged(nameof(RowVisibility));
    }
}

/// <summary>A collapsible group of chains under one header, filtered by the search query.</summary>
public sealed partial class CustomizeChainGroupViewModel : BoundObject
{
    private readonly bool _defaultExpanded;
    private string _query = string.Empty;

    public BoundCollection<CustomizeChainViewModel> Chains { get; } = [];

    internal CustomizeChainGroupViewModel(CustomizePanelViewModel owner, string header,
        IReadOnlyList<CustomizeChainViewModel> chains, bool defaultExpanded)
    {
        Header = header;
        foreach (var chain in chains)
        {
            Chains.Add(chain);
        }

        // The count is fixed at construction and does not change with the search.
        CountLabel = owner.ChainCountLabel(Chains.Count);
        _defaultExpanded = defaultExpanded;
        IsExpanded = defaultExpanded;
    }

    public string Header { get; }
    public string CountLabel { get; }

    [ObservableProperty]
    public partial bool IsExpanded { get; set; }

    /// <summary>
    /// An empty query shows the group even when it has no chains.
    /// </summary>
    public Microsoft.UI.Xaml.Visibility GroupVisibility =>
        _query.Length == 0 || Matches() ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

    internal void SetQuery(string query)
    {
        _query = query;
        foreach (var chain in Chains)
        {
            chain.SetQuery(query);
        }

        // Clearing the query leaves expansion as the search left it; CollapseToDefault restores
        // it.
        if (query.Length > 0)
        {
            // A search opens matching groups and closes the rest.
            IsExpanded = Matches();
        }

        OnPropertyChanged(nameof(GroupVisibility));
    }

    internal void CollapseToDefault() => IsExpanded = _defaultExpanded;

    /// <summary>
    /// A header match keeps the whole group visible and open even if none of its rows match.
    /// </summary>
    private bool Matches() => Header.Contains(_query, StringComparison.CurrentCultureIgnoreCase)
                              || Chains.Any(c => c.MatchesQuery(_query));
}
