using TELNELIN.App.Services;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Detection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace TELNELIN.App.Controls;

/// <summary>The destination picker when a review answer needs a base: the three fixed choices plus a
/// flat, filterable list. It builds the list itself — detected bases are awaiting your answer, yours are
/// bases the user registered, the catalog is the rest — so the base list is never a separate control
/// that could drift from what it uses here (old pair A).</summary>
public sealed partial class BasePicker : UserControl
{
    private readonly ILocalizedStrings _strings = App.Services.GetRequiredService<ILocalizedStrings>();
    private readonly List<BaseOption> _detected = [];
    private readonly List<BaseOption> _mine = [];
    private readonly List<BaseOption> _catalog = [];
    private readonly List<BaseOption> _visible = [];
    private readonly CollectionViewSource _grouped = new()
    {
        IsSourceGrouped = true,
        ItemsPath = new PropertyPath(nameof(BaseOptionGroup.Items)),
    };
    /// <summary>
    /// Shared with the state as its listed set, so a slug the list does not show is one Pick
    /// refuses; case-insensitive so detected and database slugs differing only in case count once.
    /// </summary>
    private readonly HashSet<string> _claimed = new(StringComparer.OrdinalIgnoreCase);
    private readonly RadioButton _detectedRadio;
    private readonly RadioButton _notSpecificRadio;
    private readonly RadioButton _newBaseRadio;
    /// <summary>
    /// Placeholder until Initialize builds the real state; with nothing listed and no detected
    /// bases it can only open on NotSpecific or None.
    /// </summary>
    private BasePickerState _state = new(new HashSet<string>(), 0, ReviewBaseAnswer.NotSpecific, false, false);
    private bool _syncing;

    public BasePicker()
    {
        InitializeComponent();
        DesignSystem.ThemeSettings.AttachSkin(Resources);
        // Named so a custom destination's base is never silent (D45); the flat list needs the name on itself.
        LabelText.Text = _strings["Wardrobe_ReviewBaseLabel"];
        FilterBox.PlaceholderText = _strings["Wardrobe_ReviewBaseFilterPlaceholder"];
        AutomationProperties.SetName(FilterBox, FilterBox.PlaceholderText);
        AutomationProperties.SetName(OptionList, LabelText.Text);

        // Their own group: radio buttons scope to their panel, not a ListView.
        var fixedGroup = "BasePickerFixed" + Guid.NewGuid().ToString("N");
        _detectedRadio = FixedRadio("Wardrobe_ReviewDetectedBases", fixedGroup);
        _detectedRadio.Visibility = Visibility.Collapsed;
        _notSpecificRadio = FixedRadio("Wardrobe_ReviewNotBaseSpecific", fixedGroup);
        _newBaseRadio = FixedRadio("Wardrobe_ReviewNewBase", fixedGroup);
    }

    /// <summary>Raised on any change to where it points — so the flow can move it without a second
    /// control duplicating the choice. Not raised for appearance.</summary>
    public event EventHandler? SelectionChanged;

    public string? SelectedSlug => _state.SelectedSlug;
    public bool IsNewBaseSelected => _state.Choice == BasePickerChoice.NewBase;
    public bool IsDetectedBasesSelected => _state.Choice == BasePickerChoice.DetectedBases;
    public bool IsAnswered => _state.IsAnswered;

    private RadioButton FixedRadio(string key, string group)
    {
        var radio = new RadioButton { Content = _strings[key], GroupName = group };
        radio.Checked += OnFixedChoiceChecked;
        FixedChoices.Children.Add(radio);
        return radio;
    }

    /// <summary>Fills the list and starts on <paramref name="start"/>. The flow calls this once it has
    /// scanned, and again after the result sheet seeds the session's definitions.</summary>
    public void Initialize(BaseFingerprintDatabase database, IEnumerable<string> detectedSlugs, ReviewBaseAnswer start,
        bool preselectNewBase, bool kindIsBase)
    {
        ArgumentNullException.ThrowIfNull(database);
        ArgumentNullException.ThrowIfNull(detectedSlugs);

        // TryAdd keeps the first entry per slug, matching which entry the claiming loop below
        // lists.
        var fingerprints = new Dictionary<string, BaseFingerprint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in database.Bases) fingerprints.TryAdd(entry.Slug, entry);

        _claimed.Clear();
        _detected.Clear();
        _mine.Clear();
        _catalog.Clear();

        foreach (var slug in detectedSlugs)
        {
            // Detected slugs claim first, so a base that is both detected and in the database is
            // listed once, under detected; empty, universal and repeated slugs are dropped.
            if (string.IsNullOrEmpty(slug) || TargetBases.IsUniversal(slug) || !_claimed.Add(slug)) continue;
            _detected.Add(OptionFor(slug, fingerprints.GetValueOrDefault(slug), database));
        }

        foreach (var entry in database.Bases)
        {
            // Claiming here also drops database entries whose slug repeats, keeping the first;
            // later duplicates are never listed and so cannot be picked.
            if (!_claimed.Add(entry.Slug)) continue;
            (entry.IsUserRegistered ? _mine : _catalog).Add(OptionFor(entry.Slug, entry, database));
        }

        _mine.Sort(ByDisplayName);
        _catalog.Sort(ByDisplayName);

        // Detected bases keep the order the scan gave them; only the other two groups are sorted.
        _state = new BasePickerState(_claimed, _detected.Count, start, preselectNewBase, kindIsBase);
        Render();
    }

    /// <summary>Applies a new starting answer and destination kind without discarding a chosen base.</summary>
    public void Restart(ReviewBaseAnswer start, bool kindIsBase)
    {
        _state.KindChanged(start, kindIsBase);
        Render();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Render(bool list = true)
    {
        // Guards the radio and list handlers so that setting IsChecked here is not read back as a
        // student's pick.
        _syncing = true;
        _detectedRadio.Visibility = _state.DetectedBasesOffered ? Visibility.Visible : Visibility.Collapsed;
        _notSpecificRadio.Visibility = _state.NotSpecificOffered ? Visibility.Visible : Visibility.Collapsed;
        _detectedRadio.IsChecked = _state.Choice == BasePickerChoice.DetectedBases;
        _notSpecificRadio.IsChecked = _state.Choice == BasePickerChoice.NotSpecific;
        _newBaseRadio.IsChecked = _state.Choice == BasePickerChoice.NewBase;
        _syncing = false;
        // Handlers that already changed the list selection pass false, so the list is not rebuilt
        // under the item just clicked.
        if (list) ApplyFilter();
    }

    private static BaseOption OptionFor(string slug, BaseFingerprint? entry, BaseFingerprintDatabase database) =>
        new() { Slug = slug, DisplayName = entry?.DisplayName ?? database.DisplayNameFor(slug),
            SearchText = BaseSearchText.For(slug, entry, database) };

    private static int ByDisplayName(BaseOption a, BaseOption b) =>
        StringComparer.CurrentCulture.Compare(a.DisplayName, b.DisplayName);

    private void ApplyFilter()
    {
        var query = FilterBox.Text.Trim();
        var groups = new List<BaseOptionGroup>();
        _visible.Clear();
        Add("Wardrobe_ReviewBaseGroupDetected", _detected);
        Add("Wardrobe_ReviewBaseGroupYours", _mine);
        Add("Wardrobe_ReviewBaseGroupCatalog", _catalog);
        _grouped.Source = groups;

        // Swapping ItemsSource clears the selection and raises SelectionChanged; the guard stops
        // that null from being handled as a deselection.
        _syncing = true;
        OptionList.ItemsSource = _grouped.View;
        // Only a catalog choice selects a row; with a fixed choice the list shows nothing
        // selected.
        var selected = _state.Choice == BasePickerChoice.Catalog
            ? _visible.FirstOrDefault(o => string.Equals(o.Slug, _state.CatalogSlug, StringComparison.OrdinalIgnoreCase))
            : null;
        OptionList.SelectedItem = selected;
        _syncing = false;

        UpdateStatus(query, selected is not null);

        void Add(string titleKey, List<BaseOption> source)
        {
            // An empty or whitespace-only filter shows every option; a group with no matches is
            // left out so no empty header appears.
            var items = query.Length == 0
                ? source.ToList()
                : source.Where(o => o.SearchText.Contains(query, StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (items.Count == 0) return;
            groups.Add(new BaseOptionGroup { Title = _strings[titleKey], Items = items });
            _visible.AddRange(items);
        }
    }

    private void UpdateStatus(string query, bool selectionVisible)
    {
        // The no-match message takes priority over the hidden-selection message when both apply.
        if (_visible.Count == 0)
        {
            StatusText.Text = _strings.Format("Wardrobe_ReviewBaseNoMatchesFormat", query);
            StatusText.Visibility = Visibility.Visible;
        }
        else if (_state.Choice == BasePickerChoice.Catalog && !selectionVisible)
        {
            // The chosen base is filtered out — say so instead of leaving a blank string in the selector.
            StatusText.Text = _strings.Format("Wardrobe_ReviewBaseSelectedFormat", DisplayNameForSelection());
            StatusText.Visibility = Visibility.Visible;
        }
        else StatusText.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Searches all groups, not just the visible ones, and falls back to the raw slug if no option
    /// carries it.
    /// </summary>
    private string DisplayNameForSelection() =>
        _detected.Concat(_mine).Concat(_catalog)
            .FirstOrDefault(o => string.Equals(o.Slug, _state.CatalogSlug, StringComparison.OrdinalIgnoreCase))?.DisplayName
        ?? _state.CatalogSlug;

    private void OnFilterTextChanged(object sender, TextChangedEventArgs e) => ApplyFilter();

    private void OnFilterKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Up or Down in the filter box moves into the list, selecting the first visible option
        // only if nothing is selected yet.
        if (e.Key is not (VirtualKey.Down or VirtualKey.Up) || _visible.Count == 0) return;
        e.Handled = true;
        // Selecting here goes through OnOptionSelectionChanged and so counts as a pick.
        OptionList.SelectedItem ??= _visible[0];
        OptionList.Focus(FocusState.Keyboard);
    }

    private void OnOptionSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_syncing) return;
        var option = OptionList.SelectedItem as BaseOption;
        if (option is null)
        {
            // The filter moved selection off a chosen base, which is not the student's choice.
            if (_state.Choice == BasePickerChoice.Catalog) ApplyFilter();
            return;
        }
        // A refused or repeated pick raises no event, so listeners only hear real changes.
        if (!_state.Pick(BasePickerChoice.Catalog, option.Slug)) return;
        Render(list: false);
        StatusText.Visibility = Visibility.Collapsed;
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnFixedChoiceChecked(object sender, RoutedEventArgs e)
    {
        if (_syncing) return;
        var choice = sender is RadioButton radio
            ? (radio == _detectedRadio ? (BasePickerChoice?)BasePickerChoice.DetectedBases
                : radio == _notSpecificRadio ? BasePickerChoice.NotSpecific
                : radio == _newBaseRadio ? BasePickerChoice.NewBase
                : null)
            : null;
        if (choice is not { } c || !_state.Pick(c)) return;
        Render(list: false);
        // Clears the list row so a fixed choice and a catalog row are never both shown as chosen.
        _syncing = true;
        OptionList.SelectedItem = null;
        _syncing = false;
        StatusText.Visibility = Visibility.Collapsed;
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>Which destination the picker is pointed at. The list holds one of these, or one catalog slug.</summary>
public enum BasePickerChoice { None, DetectedBases, NotSpecific, Catalog, NewBase }

/// <summary>The picker's whole answer-state, with no widget: which destination it points at, which
/// choices are offered, where it opens, and the one thing it will do itself — move off a resolved decision
/// when the student picks a different kind. So the rules the picker held in code are asserted headlessly.
/// The flow owns the decision text; this owns the choice (old pair A).</summary>
public sealed class BasePickerState
{
    private readonly IReadOnlySet<string> _listed;
    private readonly int _detectedCount;
    private readonly bool _preselectNewBase;
    private bool _kindIsBase;

    public string CatalogSlug { get; private set; } = string.Empty;

    /// <param name="listed">Every slug <see cref="Pick"/> will accept — what the list holds.</param>
    public BasePickerState(IReadOnlySet<string> listed, int detectedCount, ReviewBaseAnswer start,
        bool preselectNewBase, bool kindIsBase)
    {
        ArgumentNullException.ThrowIfNull(listed);
        _listed = listed;
        _detectedCount = detectedCount;
        _preselectNewBase = preselectNewBase;
        _kindIsBase = kindIsBase;
        StartOn(start);
    }

    /// <summary>
    /// Choice and CatalogSlug move together: CatalogSlug is non-empty only while Choice is Catalog.
    /// </summary>
    public BasePickerChoice Choice { get; private set; }

    /// <summary>True once the student has picked something (D48).</summary>
    public bool Touched { get; private set; }

    /// <summary>Listing it needs the base's fingerprint, and a base discovered wearing a base kind
    /// describes itself with no footprint — so it is offered only where it is listable.</summary>
    public bool DetectedBasesOffered => !_kindIsBase && _detectedCount > 1;

    /// <summary>A base has no base to find (spec section 8.6.1, D33).</summary>
    public bool NotSpecificOffered => !_kindIsBase;

    public bool IsAnswered => Choice != BasePickerChoice.None;

    /// <summary>The chosen catalog slug; empty when not base-specific, null when there is no single base.</summary>
    public string? SelectedSlug => Choice switch
    {
        BasePickerChoice.NewBase or BasePickerChoice.DetectedBases or BasePickerChoice.None => null,
        BasePickerChoice.Catalog => CatalogSlug,
        _ => string.Empty,
    };

    /// <returns>False when the choice is not offered, when <paramref name="slug"/> is not listed — a hidden
    /// duplicate the student has no name for, so it cannot be picked — or when it names the choice already
    /// made. The caller resyncs to its own state either way, which is what keeps the displayed choice and
    /// the model in step.</returns>
    public bool Pick(BasePickerChoice choice, string? slug = null)
    {
        if (choice is BasePickerChoice.None) return false;
        if (choice is BasePickerChoice.DetectedBases && !DetectedBasesOffered) return false;
        if (choice is BasePickerChoice.NotSpecific && !NotSpecificOffered) return false;
        if (choice is BasePickerChoice.Catalog && (string.IsNullOrEmpty(slug) || !_listed.Contains(slug))) return false;

        var newSlug = choice == BasePickerChoice.Catalog ? slug! : string.Empty;
        // Slugs compare case-insensitively, so re-picking the same base in another case is a no-op
        // returning false.
        if (choice == Choice && string.Equals(newSlug, CatalogSlug, StringComparison.OrdinalIgnoreCase)) return false;
        // Touched is set only by a pick that changes something, which decides whether KindChanged
        // reopens on the new start.
        Touched = true;
        Choice = choice;
        CatalogSlug = newSlug;
        return true;
    }

    /// <summary>Reconciles with a destination-kind change: before the student touches the
    /// destination the picker reopens on the new kind's own start; once touched, a still-valid choice holds
    /// and one the new kind no longer offers moves off. The caller re-renders from the new state.</summary>
    public void KindChanged(ReviewBaseAnswer start, bool kindIsBase)
    {
        _kindIsBase = kindIsBase;
        // An untouched picker, or one already moved to None, simply reopens on the new kind's
        // start.
        if (!Touched || Choice == BasePickerChoice.None)
        {
            StartOn(start);
            return;
        }
        // A catalog or new-base choice survives any kind change; only the two kind-dependent
        // choices can be dropped.
        if (Choice == BasePickerChoice.DetectedBases && !DetectedBasesOffered
            || Choice == BasePickerChoice.NotSpecific && !NotSpecificOffered)
            Choice = BasePickerChoice.None;
    }

    private void StartOn(ReviewBaseAnswer start)
    {
        CatalogSlug = string.Empty;
        // Preselecting a new base overrides the start answer entirely.
        if (_preselectNewBase) { Choice = BasePickerChoice.NewBase; return; }
        if (start.Choice == ReviewBaseChoice.DetectedBases && DetectedBasesOffered) { Choice = BasePickerChoice.DetectedBases; return; }
        // A specific start is honoured only for a listed slug; otherwise it falls through to
        // NotSpecific or None.
        if (start.Choice == ReviewBaseChoice.Base && start.Slug is { Length: > 0 } specific && _listed.Contains(specific))
        {
            Choice = BasePickerChoice.Catalog; CatalogSlug = specific; return;
        }
        // None leaves the picker unanswered, making the student choose, where NotSpecific is not
        // offered.
        if (!NotSpecificOffered) { Choice = BasePickerChoice.None; return; }
        Choice = BasePickerChoice.NotSpecific;
    }
}
