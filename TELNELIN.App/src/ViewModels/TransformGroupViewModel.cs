/*
 * Holds three numeric fields for one transform component: position, rotation or size. Values
 * arrive through Load, which keeps the exact vector and shows copies rounded to four decimals.
 * User edits to A, B or C call the owner's OnGroupEdited, but not while Load is running. Current
 * rebuilds a vector, keeping the exact loaded value on any axis whose field still shows its
 * rounded form. SetSpace picks the local or world header, and IsUniform folds the three fields
 * into one wide field.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Transform の 1 成分（位置 / 回転 / 大きさ）の 3 軸の欄。値は TransformState から
/// <see cref="Load"/> で入り、欄での編集は owner に知らせる。
/// </summary>
public sealed partial class TransformGroupViewModel : BoundObject
{
    /// <summary>欄と <see cref="Current"/> で <b>同じ</b> 丸め桁数。</summary>
    private const int DisplayDecimals = 4;

    /// <summary>位置 / 大きさの各軸ラベルのキー。</summary>
    private static readonly string[] PositionLabels = { "Transform_AxisLeftRight", "Transform_AxisUpDown", "Transform_AxisForwardBack" };

    private static readonly string[] RotationLabels = { "Transform_AxisTilt", "Transform_AxisTurn", "Transform_AxisRoll" };

    private readonly TransformViewModel _owner;
    private readonly ILocalizedStrings _strings;
    private readonly string? _localHeaderKey, _worldHeaderKey;
    /// <summary>
    /// The per-axis first label is kept so that OnIsUniformChanged can restore it after the shared
    /// uniform label has replaced it.
    /// </summary>
    private readonly string _axisLabelA;
    /// <summary>
    /// This flag is true only inside Load. Edited checks it so that assignments made by Load are
    /// not reported to the owner as user edits.
    /// </summary>
    private bool _loading;

    internal int ConversionToken;

    internal TransformGroupViewModel(TransformViewModel owner, TransformComponent component, ILocalizedStrings strings)
    {
        _owner = owner;
        _strings = strings;
        Component = component;

        string headerKey, labels0, labels1, labels2, resetKey;
        // Each case picks the header keys, axis label keys, reset name key and spinner step. Any
        // value other than Position or Rotation is treated as size, which gets a null world header
        // key, so SetSpace keeps it Local.
        switch (component)
        {
            case TransformComponent.Position:
                (headerKey, _worldHeaderKey, labels0, labels1, labels2, resetKey, SmallChange)
                    = ("Transform_PositionHeader", "Transform_WorldPositionHeader",
                       PositionLabels[0], PositionLabels[1], PositionLabels[2], "Transform_ResetPositionName", 0.01);
                break;
            case TransformComponent.Rotation:
                (headerKey, _worldHeaderKey, labels0, labels1, labels2, resetKey, SmallChange)
                    = ("Transform_RotationHeader", "Transform_WorldRotationHeader",
                       RotationLabels[0], RotationLabels[1], RotationLabels[2], "Transform_ResetRotationName", 1.0);
                break;
            default:
                (headerKey, _worldHeaderKey, labels0, labels1, labels2, resetKey, SmallChange)
                    = ("Transform_SizeHeader", null, PositionLabels[0], PositionLabels[1], PositionLabels[2], "Transform_ResetSizeName", 0.05);
                break;
        }

        _localHeaderKey = headerKey;
        Header = strings[headerKey];
        _axisLabelA = strings[labels0];
        LabelA = _axisLabelA;                      // 左右 / 傾き
        LabelB = strings[labels1];                 // 上下 / 向き
        LabelC = strings[labels2];                 // 前後 / ロール
        ResetAutomationName = strings[resetKey];

        // Automation ids come from the enum name, so Position gives TransformPositionA,
        // TransformPositionB and TransformPositionC.
        var prefix = "Transform" + component;
        AutomationIdA = prefix + "A";
        AutomationIdB = prefix + "B";
        AutomationIdC = prefix + "C";
    }

    /// <summary>この欄が受け持つ成分（位置 / 回転 / 大きさ）。</summary>
    public TransformComponent Component { get; }
    [ObservableProperty] public partial string Header { get; set; }
    /// <summary>欄が現に示している座標系。<see cref="SetSpace"/> だけが値を与える。</summary>
    public BridgeGizmoSpace Space { get; private set; }

    [ObservableProperty] public partial string LabelA { get; set; }
    public string LabelB { get; }
    public string LabelC { get; }
    public string ResetAutomationName { get; }
    public double SmallChange { get; }
    public string AutomationIdA { get; }
    public string AutomationIdB { get; }
    public string AutomationIdC { get; }

    [ObservableProperty]
    public partial double A { get; set; }

    [ObservableProperty]
    public partial double B { get; set; }

    [ObservableProperty]
    public partial double C { get; set; }

    [ObservableProperty]
    public partial bool HasOverride { get; set; }

    [ObservableProperty]
    public partial bool IsLocked { get; set; }

    /// <summary>Enabled = !IsLocked。</summary>
    public bool IsEditable => !IsLocked;

    public string EditWhyNot => ReasonText.Of(TransformWhyNot.Field(IsLocked), _strings);

    [ObservableProperty] public partial bool IsUniform { get; set; }

    /// <summary>
    /// 2 つ目以降の軸の欄。3 軸同値の時は畳む（Collapsed）。
    /// </summary>
    public Visibility AxisFieldVisibility => IsUniform ? Visibility.Collapsed : Visibility.Visible;

    public int FieldASpan => IsUniform ? 3 : 1;

    /// <summary>
    /// この欄のグループを表示するかどうか。
    /// </summary>
    [ObservableProperty]
    public partial bool IsShown { get; set; } = true;

    public Visibility Visibility => IsShown ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>座標系を切り替え、見出しをそれに合わせる。</summary>
    internal void SetSpace(BridgeGizmoSpace space)
    {
        // 座標系の見出しが無い欄（大きさ）は常に Local。
        Space = _worldHeaderKey is null ? BridgeGizmoSpace.Local : space;
        // World can only be chosen when _worldHeaderKey is non-null, and the constructor sets
        // _localHeaderKey in every case. That is why both null-forgiving operators hold.
        Header = _strings[Space == BridgeGizmoSpace.World ? _worldHeaderKey! : _localHeaderKey!];
    }

    /// <summary>TransformState から入れる（つまみ操作ではない＝owner に編集として知らせない）。</summary>
    internal void Load(TransformVector vector, bool hasOverride)
    {
        _loading = true;
        try
        {
            // The exact vector is stored separately because the fields hold only rounded values.
            _loaded = vector.Copy();

            // 小数桁を絞る。_loading の間は OnXChanged から owner に流さない＝_loaded の正規値は保つ。
            A = Math.Round(vector.X, DisplayDecimals);
            B = Math.Round(vector.Y, DisplayDecimals);
            C = Math.Round(vector.Z, DisplayDecimals);
            HasOverride = hasOverride;
        }
        finally { _loading = false; }
    }

    /// <summary>値を動かさなかった軸は渡された正規値をそのまま持たせる（欄を触っても
    /// 触れていない成分に桁数が乗って動いて見えない）。</summary>
    internal TransformVector Current()
    {
        // Example: a loaded X of 1.234567 shows as 1.2346. If A still equals 1.2346, Current
        // returns 1.234567. If the user typed 1.2347, that typed value is used instead.
        var x = Math.Round(_loaded.X, DisplayDecimals) == A ? _loaded.X : A;

        // When IsUniform is set, the X result is used for all three axes and B and C are ignored.
        return IsUniform
            ? TransformVector.Of(x, x, x)
            : TransformVector.Of(
                x,
                Math.Round(_loaded.Y, DisplayDecimals) == B ? _loaded.Y : B,
                Math.Round(_loaded.Z, DisplayDecimals) == C ? _loaded.Z : C);
    }

    /// <summary>
    /// _loaded starts at zero, so Current has a baseline even before the first Load.
    /// </summary>
    private TransformVector _loaded = TransformVector.Zero();

    /// <summary>
    /// Each axis change handler calls this. The toolkit runs those handlers only when the new value
    /// differs from the old one.
    /// </summary>
    private void Edited()
    {
        if (!_loading) _owner.OnGroupEdited(this);
    }

    partial void OnAChanged(double value) => Edited();
    partial void OnBChanged(double value) => Edited();
    partial void OnCChanged(double value) => Edited();

    /// <summary>
    /// IsEditable and EditWhyNot both derive from IsLocked and have no notification of their own,
    /// so they are raised here.
    /// </summary>
    partial void OnIsLockedChanged(bool value)
    {
        OnPropertyChanged(nameof(IsEditable));
        OnPropertyChanged(nameof(EditWhyNot));
    }

    /// <summary>3 軸同値のとき最初の欄を共通ラベルにして 3 列分に広げる。</summary>
    partial void OnIsUniformChanged(bool value)
    {
        // When value is true, the shared label is swapped in and FieldASpan becomes 3, so field A
        // spans the columns of the collapsed B and C fields.
        LabelA = value ? _strings["Transform_UniformAxisLabel"] : _axisLabelA;

        OnPropertyChanged(nameof(AxisFieldVisibility));
        OnPropertyChanged(nameof(FieldASpan));
    }

    partial void OnIsShownChanged(bool value)
    {
        OnPropertyChanged(nameof(Visibility));
    }
}
