/*
 * Property-change hooks for the socket options re-raise the derived visibility, hint and
 * availability properties that depend on each option and hand the changed option to
 * WriteSocketSetting. The rest holds shared constants (timing intervals, default lollipop colours
 * and a unit scale), an ordinal path lookup over Objects, and small records for anchor deletions
 * and surface placement settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    /// <summary>
    /// Deformation feeds the mode visibility and both hint properties, so all three are re-raised
    /// before the setting is written.
    /// </summary>
    partial void OnSocketDeformationChanged(bool value)
    {
        OnPropertyChanged(nameof(SocketModeVisibility));
        OnPropertyChanged(nameof(SocketModeHintText));
        OnPropertyChanged(nameof(SocketModeHintVisibility));
        WriteSocketSetting(SocketSetting.Deformation);
    }

    /// <summary>
    /// The mode changes the hint text and its visibility, but not SocketModeVisibility.
    /// </summary>
    partial void OnSocketModeIndexChanged(int value)
    {
        OnPropertyChanged(nameof(SocketModeHintText));
        OnPropertyChanged(nameof(SocketModeHintVisibility));
        WriteSocketSetting(SocketSetting.Mode);
    }

    partial void OnSocketLegacyCompatibleChanged(bool value)
        => WriteSocketSetting(SocketSetting.LegacyCompatible);

    partial void OnSocketMenuToggleChanged(bool value)
    {
        OnPropertyChanged(nameof(SocketMenuNameVisibility));
        WriteSocketSetting(SocketSetting.MenuToggle);
    }

    partial void OnSocketIncludeInAutoChanged(bool value)
        => WriteSocketSetting(SocketSetting.IncludeInAuto);

    partial void OnStandardSocketsStatusTextChanged(string? value)
        => OnPropertyChanged(nameof(StandardSocketsStatusVisibility));

    /// <summary>
    /// The busy flag feeds both the add-availability property and the reason text shown when adding
    /// is unavailable.
    /// </summary>
    partial void OnIsAddingStandardSocketsChanged(bool value)
    {
        OnPropertyChanged(nameof(CanAddStandardSockets));
        OnPropertyChanged(nameof(StandardSocketsWhyNot));
    }

    private static readonly TimeSpan CommitDebounce = TimeSpan.FromSeconds(2.5);
    private static readonly TimeSpan AvatarNotInSceneRecheckInterval = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan BusyReadRecheckInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Colours are ARGB: the highlight has alpha 128 and the tip alpha 140, so both are partly
    /// transparent, while base and shadow are opaque.
    /// </summary>
    private static readonly Windows.UI.Color DefaultLollipopBase
        = Windows.UI.Color.FromArgb(255, 253, 218, 209);
    private static readonly Windows.UI.Color DefaultLollipopHighlight
        = Windows.UI.Color.FromArgb(128, 253, 236, 229);
    private static readonly Windows.UI.Color DefaultLollipopShadow
        = Windows.UI.Color.FromArgb(255, 233, 165, 151);
    private static readonly Windows.UI.Color DefaultLollipopTip
        = Windows.UI.Color.FromArgb(140, 251, 66, 87);

    private static readonly BridgeVector3 UnitScale = new(1.0, 1.0, 1.0);

    /// <summary>
    /// Null yields null without scanning; otherwise the match is case-sensitive and ordinal, and
    /// the first matching row wins if paths repeat.
    /// </summary>
    private TransformObjectRowViewModel? FindObject(string? path)
        => path == null ? null : Objects.FirstOrDefault(r => string.Equals(r.Path, path, StringComparison.Ordinal));

    public sealed record AnchorDeletion(string AnchorName, IReadOnlyList<string> Dependents);

    /// <summary>
    /// Default points up along +Y and Socket along +Z; both use zero offset and do not keep
    /// rotation.
    /// </summary>
    private sealed record SurfaceSettings(
        SurfaceUpAxis Up, double Offset, bool KeepRotation)
    {
        public static readonly SurfaceSettings Default = new(SurfaceUpAxis.PlusY, 0, false);
        public static readonly SurfaceSettings Socket = new(SurfaceUpAxis.PlusZ, 0, false);

        public static SurfaceSettings Of(TransformOverride entry)
            => new(entry.SurfaceUp, entry.SurfaceOffset, entry.SurfaceKeepRotation);
    }
}
