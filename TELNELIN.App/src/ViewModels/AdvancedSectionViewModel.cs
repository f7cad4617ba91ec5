/*
 * Drives one node of a collapsible tree of material settings: it builds a localized label and a
 * row count over its whole subtree, and creates its row and child section view models only on
 * first expansion, keeping them afterwards. A search query is pushed down from the root through
 * SetQuery, which opens matching sections and tells each child whether an ancestor's label
 * matched. Override changes in rows bubble up through the parentChanged callback chain, so each
 * ancestor recomputes its reset visibility. An optional enable toggle writes through the material,
 * and the _suppress flag keeps seeding from writing values back.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Customization;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// アドバンスツリーの 1 節。下位節を含み、行または子のどちらか一方を持つ。
/// </summary>
public sealed partial class AdvancedSectionViewModel : BoundObject
{
    private readonly CustomizeMaterialViewModel _material;
    private readonly AdvancedTreeSection _section;
    private readonly ILocalizedStrings _strings;
    private readonly int _depth;
    /// <summary>
    /// The parent passes its own NotifyOverridesChanged here; it is null at the root, where the
    /// notification chain stops.
    /// </summary>
    private readonly System.Action? _parentChanged;
    private List<AdvancedRowViewModel>? _rows;
    private List<AdvancedSectionViewModel>? _children;
    /// <summary>
    /// Filled on first use by SubtreeNames and never cleared.
    /// </summary>
    private List<string>? _subtreeNames;
    private bool _ancestorMatched;
    /// <summary>
    /// While true, changes to EnableOn only refresh the dependent properties and are not written to
    /// the material.
    /// </summary>
    private bool _suppress;

    internal AdvancedSectionViewModel(CustomizeMaterialViewModel material, AdvancedTreeSection section,
        ILocalizedStrings strings, int depth = 0, System.Action? parentChanged = null)
    {
        _material = material;
        _section = section;
        _strings = strings;
        _depth = depth;
        _parentChanged = parentChanged;
        // A section whose id and English label are both "__other" gets a fixed localized caption
        // instead of its raw label.
        Label = section.Id == "__other" && section.LabelEn == "__other"
            ? strings["Studio_MaterialStudioSectionOther"]
            : Localized(section.LabelEn, section.LabelJa);
        // 行数は子を含めた総数——0 行だが節内の節があるだけのグループで「0項目」と出ていた
        CountLabel = string.Format(System.Globalization.CultureInfo.CurrentCulture,
            strings["Customize_PropertyCountFormat"], SubtreeRows(section));
        // EnableOn の初期値は実効値
        _suppress = true;
        // SeedEnable assigns EnableOn, and without the flag the change handler would call
        // SetSectionEnable and store the current value as an override.
        SeedEnable();
        _suppress = false;
    }

    /// <summary>
    /// Counts rows recursively, so a section with 0 rows and two children holding 3 and 4 rows
    /// yields 7.
    /// </summary>
    private static int SubtreeRows(AdvancedTreeSection section)
    {
        var count = section.Rows.Count;
        foreach (var child in section.Children)
        {
            count += SubtreeRows(child);
        }
        return count;
    }

    /// <summary>
    /// Falls back to English when the app language is Japanese but the Japanese label is null.
    /// </summary>
    internal static string Localized(string en, string? ja) => AppLanguage.IsJapanese && ja != null ? ja : en;

    public string Label { get; }
    public string CountLabel { get; }
    /// <summary>
    /// Each depth level adds 8 units of left margin, so depth 2 gives 16.
    /// </summary>
    public Thickness Indent => new(_depth * 8, 1, 0, 1);

    /// <summary>節見出しの ☑。モジュール bypass 節でだけ editable</summary>
    public Visibility EnableVisibility => _section.EnableProperty != null && _section.EnableValue != null
        ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty] private bool _enableOn;

    /// <summary>
    /// A user toggle writes the value through the material with 1.0 and the section's keyword. The
    /// content-state properties are raised in every case, including seeding.
    /// </summary>
    partial void OnEnableOnChanged(bool value)
    {
        if (!_suppress && _section.EnableProperty != null)
        {
            _material.SetSectionEnable(_section.EnableProperty, value, 1.0,
                _section.EnableKeyword);
            NotifyOverridesChanged();
        }
        OnPropertyChanged(nameof(ContentEnabled));
        OnPropertyChanged(nameof(ContentWhyNot));
        OnPropertyChanged(nameof(ContentOpacity));
        OnPropertyChanged(nameof(DisabledHintVisibility));
    }

    /// <summary>この節配下（子を含む）のプロパティ名。集計キャッシュ（リセットの可視性を渡り歩くたびに走らせない）</summary>
    private List<string> SubtreeNames
    {
        get
        {
            if (_subtreeNames == null)
            {
                _subtreeNames = new List<string>();
                CollectNames(_section, _subtreeNames);
            }
            return _subtreeNames;
        }
    }

    /// <summary>
    /// この節配下にオーバーライドがあるか（区分単位リセットの可視判定）。
    /// </summary>
    public Visibility ResetVisibility => SubtreeNames.Any(_material.HasOverrideFor) ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Raises ResetVisibility here, then has the parent do the same, so a change deep in the tree
    /// reaches the root.
    /// </summary>
    internal void NotifyOverridesChanged()
    {
        OnPropertyChanged(nameof(ResetVisibility));
        _parentChanged?.Invoke();
    }

    /// <summary>
    /// 節の有効状態。
    /// 切り替えトグル（モジュール bypass）は非活性でも操作できるので対象外
    /// </summary>
    public bool ContentEnabled => _section.EnableProperty != null && _section.EnableValue != null ? EnableOn : true;

    public string ContentWhyNot => ReasonText.Of(MaterialStudioWhyNot.Section(ContentEnabled), _strings);

    /// <summary>
    /// 無効の節は薄く表示し、理由を添える。
    /// </summary>
    public double ContentOpacity => ContentEnabled ? 1.0 : 0.5;
    public Visibility DisabledHintVisibility => ContentEnabled ? Visibility.Collapsed : Visibility.Visible;

    [ObservableProperty] private bool _isExpanded;

    /// <summary>表示中の行</summary>
    [ObservableProperty] private IReadOnlyList<AdvancedRowViewModel> _visibleRows = System.Array.Empty<AdvancedRowViewModel>();

    /// <summary>表示中の子の節</summary>
    [ObservableProperty] private IReadOnlyList<AdvancedSectionViewModel> _visibleChildren = System.Array.Empty<AdvancedSectionViewModel>();

    /// <summary>
    /// During a search, a section stays visible if an ancestor's label matched or if it matches
    /// through its label, its rows or anything in its subtree.
    /// </summary>
    public Visibility SectionVisibility =>
        _query.Length == 0 || _ancestorMatched || Matches() ? Visibility.Visible : Visibility.Collapsed;

    partial void OnIsExpandedChanged(bool value) => RefreshVisible();

    private string _query = string.Empty;

    internal void SetQuery(string query) => SetQuery(query, false);

    /// <summary>
    /// Setting IsExpanded runs RefreshVisible first, which may create children and hand them the
    /// query. The loop below then sets it again on every existing child.
    /// </summary>
    private void SetQuery(string query, bool ancestorMatched)
    {
        _query = query;
        _ancestorMatched = ancestorMatched;
        if (query.Length > 0)
        {
            // With an empty query, the expansion state the user chose is left alone.
            IsExpanded = Matches();     // 一致した節を開き、不一致節は閉じる
        }
        if (_children != null)
        {
            var childAncestorMatched = ChildAncestorMatched();
            foreach (var child in _children)
            {
                child.SetQuery(query, childAncestorMatched);
            }
        }
        RefreshVisible();
        OnPropertyChanged(nameof(SectionVisibility));
    }

    /// <summary>
    /// Only label matches are inherited by children, from this section or any ancestor; a row match
    /// does not make a child's rows all visible.
    /// </summary>
    private bool ChildAncestorMatched()
        => _ancestorMatched || (_query.Length > 0 && Label.Contains(_query, System.StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// Uses Label for this section, which may be the "__other" caption, while descendants are
    /// matched on their localized labels.
    /// </summary>
    private bool Matches() =>
        Label.Contains(_query, System.StringComparison.CurrentCultureIgnoreCase) ||
        RowsMatch(_section, _query) ||
        _section.Children.Any(child => MatchesSubtree(child, _query));

    private static bool MatchesSubtree(AdvancedTreeSection section, string query)
    {
        return Localized(section.LabelEn, section.LabelJa).Contains(query, System.StringComparison.CurrentCultureIgnoreCase)
            || RowsMatch(section, query) || section.Children.Any(child => MatchesSubtree(child, query));
    }

    /// <summary>
    /// A row matches on its property name, its English label, or its Japanese label when present,
    /// ignoring case under the current culture.
    /// </summary>
    private static bool RowsMatch(AdvancedTreeSection section, string query) =>
        section.Rows.Any(r => r.Property.Name.Contains(query, System.StringComparison.CurrentCultureIgnoreCase)
            || r.LabelEn.Contains(query, System.StringComparison.CurrentCultureIgnoreCase)
            || (r.LabelJa?.Contains(query, System.StringComparison.CurrentCultureIgnoreCase) ?? false));

    /// <summary>
    /// Collapsing clears only VisibleRows; VisibleChildren keeps its last list.
    /// </summary>
    private void RefreshVisible()
    {
        if (!IsExpanded)
        {
            VisibleRows = System.Array.Empty<AdvancedRowViewModel>();
            return;
        }
        // VM はツリーの生存期間中は保持する（Expander を渡り歩いても子のエディタ・スナップショットを
        // 作り直さない）。検索中に自身も祖先も一致していない節は表示しないが、自分の行は捨てない
        _rows ??= _section.Rows.Select(r => new AdvancedRowViewModel(_material, r)
            { OverridesChanged = NotifyOverridesChanged }).ToList();
        // If this section's label or an ancestor's matched, all rows are shown; otherwise only the
        // rows whose MatchesQuery accepts the query.
        var ownMatched = _query.Length == 0 || _ancestorMatched ||
            Label.Contains(_query, System.StringComparison.CurrentCultureIgnoreCase);
        VisibleRows = ownMatched ? _rows : _rows.Where(r => r.MatchesQuery(_query)).ToList();
        if (_children == null)
        {
            // Children get depth + 1 and this section's NotifyOverridesChanged as their parent
            // callback. New children start with an empty query, so an active one is pushed to them
            // right away.
            _children = _section.Children.Select(c => new AdvancedSectionViewModel(_material, c, _strings, _depth + 1,
                NotifyOverridesChanged)).ToList();
            if (_query.Length > 0)
            {
                var childAncestorMatched = ChildAncestorMatched();
                foreach (var child in _children)
                {
                    child.SetQuery(_query, childAncestorMatched);
                }
            }
        }
        VisibleChildren = _children;
    }

    /// <summary>
    /// Recurses only into children that already exist; children not yet created start collapsed.
    /// </summary>
    internal void CollapseAll()
    {
        IsExpanded = false;
        if (_children != null)
        {
            foreach (var child in _children)
            {
                child.CollapseAll();
            }
        }
    }

    /// <summary>この節と配下のオーバーライドを消す（区分単位リセット）</summary>
    public void ResetSection()
    {
        // Clears the overrides for every row and enable property in the subtree, then reseeds the
        // displayed values before notifying.
        _material.ClearOverrides(SubtreeNames);
        Reseed();
        NotifyOverridesChanged();
    }

    /// <summary>
    /// Enable properties are collected too, so a section reset also clears the toggle.
    /// </summary>
    private static void CollectNames(AdvancedTreeSection section, List<string> names)
    {
        names.AddRange(section.Rows.Select(r => r.Property.Name));
        var enable = section.EnableProperty;
        if (enable != null)
        {
            names.Add(enable);
        }
        foreach (var child in section.Children)
        {
            CollectNames(child, names);
        }
    }

    /// <summary>オーバーライドを消したあと、表示中の値を戻す</summary>
    private void Reseed()
    {
        // 切り替え（☑）の EnableOn への通知が値を書き戻すのを抑える
        _suppress = true;
        SeedEnable();
        _suppress = false;
        // Dropping _rows makes the next RefreshVisible build new row view models from the cleared
        // material values. This happens here if the section is expanded, otherwise on the next
        // expansion.
        _rows = null;
        if (_children != null)
        {
            foreach (var child in _children)
            {
                child.Reseed();
            }
        }
        RefreshVisible();
        OnPropertyChanged(nameof(ResetVisibility));
    }

    private void SeedEnable()
    {
        // Uses the material's current module value, else the section's EnableValue, else 0. The
        // threshold is 0.5, so 0.7 is on and 0.3 is off.
        var actual = _section.EnableProperty == null ? null : _material.ModuleFloat(_section.EnableProperty);
        EnableOn = (actual ?? _section.EnableValue ?? 0.0) >= 0.5;
    }
}
