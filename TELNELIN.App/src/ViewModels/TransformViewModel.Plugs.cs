/*
 * Drives the plugs section of the transform editor and writes per-bone transform overrides.
 * SectionPlugPath picks the one plug being edited: the selected plug row, or the only plug the
 * selected bone carries. LoadPlugSection and LoadPlugSettings read that plug's values into
 * observable properties and raise the derived visibility and text properties. WritePlugSetting
 * goes the other way, building a PlugOverride that carries just the changed setting and handing it
 * to _customization. Every write catches CustomizationException, shows it through ShowError and
 * returns before AfterRecipeEdit. The _loadingPlug flag makes WritePlugSetting return early while
 * properties are being filled during a load.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    /// <summary>
    /// Writes one bone's override, keeping whatever is already there for
    /// everything the sender did not carry. The baselines come from the
    /// row when there is one, otherwise from the existing override.
    /// </summary>
    private bool UpsertOverride(AvatarProject project, string path, BridgeBone row,
        string displayName, TransformVector? position, TransformVector? rotation,
        TransformVector? scale)
    {
        // Paths are matched ordinally, so a case difference counts as another bone; if several
        // overrides share the path, only the first is used as the baseline.
        var existing = project.TransformOverrides.FirstOrDefault(o =>
            string.Equals(o.Path, path, StringComparison.Ordinal));
        // Each component uses the sender's value if given, else a copy of the existing one, else
        // null. If a caller passes only rotation, the existing position and scale are copied
        // through unchanged.
        var edit = new TransformOverride
        {
            Id = existing?.Id ?? Guid.NewGuid(),
            Path = path,
            DisplayName = displayName,
            Position = position ?? existing?.Position?.Copy(),
            Rotation = rotation ?? existing?.Rotation?.Copy(),
            Scale = scale ?? existing?.Scale?.Copy(),
            OriginalPosition = row != null
                ? TransformRowValues.Baseline(row, TransformComponent.Position)
                : existing?.OriginalPosition ?? TransformVector.Zero(),
            OriginalRotation = row != null
                ? TransformRowValues.Baseline(row, TransformComponent.Rotation)
                : existing?.OriginalRotation ?? TransformVector.Zero(),
            OriginalScale = row != null
                ? TransformRowValues.Baseline(row, TransformComponent.Scale)
                : existing?.OriginalScale ?? TransformVector.One(),
        };
        // Runs once every field of the new override is set and receives the existing override as
        // well.
        StampSurfaceSettings(edit, existing);
        try
        {
            _customization.UpsertTransformOverride(project.Id, edit);
        }
        catch (CustomizationException error)
        {
            // A failed write is reported under the "edit" context, and false tells the caller
            // nothing was stored.
            ShowError(error, "edit");
            return false;
        }
        return true;
    }

    /// <summary>
    /// These generated properties hold the section's current values; LoadPlugSettings fills them
    /// and WritePlugSetting reads them back.
    /// </summary>
    [ObservableProperty]
    public partial bool PlugDeformation { get; set; }

    [ObservableProperty]
    public partial bool PlugAutorig { get; set; }

    [ObservableProperty]
    public partial bool PlugOverrun { get; set; }

    [ObservableProperty]
    public partial bool PlugAutoLength { get; set; }

    /// <summary>
    /// The field value is passed through ToUnits before it is stored, and a null result from
    /// ToUnits cancels the write.
    /// </summary>
    [ObservableProperty]
    public partial double PlugLength { get; set; }

    [ObservableProperty]
    public partial bool PlugAutoRadius { get; set; }

    [ObservableProperty]
    public partial double PlugRadius { get; set; }

    [ObservableProperty]
    public partial bool PlugHipAvoidance { get; set; }

    /// <summary>The six headers in the order the strip lists them.</summary>
    public IReadOnlyList<PlugSettingHeaderViewModel> PlugSettingHeaders =>
        _plugSettingHeaders ??=
        [
            PlugHeader(PlugSetting.Deformation, "Transform_PlugDeformationLabel"),
            PlugHeader(PlugSetting.Autorig, "Transform_PlugAutorigLabel"),
            PlugHeader(PlugSetting.Overrun, "Transform_PlugOverrunLabel"),
            PlugHeader(PlugSetting.Length, "Transform_PlugLengthLabel"),
            PlugHeader(PlugSetting.Radius, "Transform_PlugRadiusLabel"),
            PlugHeader(PlugSetting.HipAvoidance, "Transform_PlugHipAvoidanceLabel"),
        ];

    /// <summary>
    /// These fixed indices follow the order of the list above, so reordering that list changes
    /// which header each property returns.
    /// </summary>
    public PlugSettingHeaderViewModel PlugDeformationHeader => PlugSettingHeaders[0];
    public PlugSettingHeaderViewModel PlugAutorigHeader => PlugSettingHeaders[1];
    public PlugSettingHeaderViewModel PlugOverrunHeader => PlugSettingHeaders[2];
    public PlugSettingHeaderViewModel PlugLengthHeader => PlugSettingHeaders[3];
    public PlugSettingHeaderViewModel PlugRadiusHeader => PlugSettingHeaders[4];
    public PlugSettingHeaderViewModel PlugHipAvoidanceHeader => PlugSettingHeaders[5];

    /// <summary>
    /// The section edits one plug: the selected plug directly, or the
    /// single plug the selected bone carries. Null while nothing edits one.
    /// </summary>
    private string SectionPlugPath => SelectedBone is { IsPlug: true } plug ? plug.Path
        : CarriedPlugPaths() is [var carried] ? carried : null;

    /// <summary>
    /// The section also shows with no single plug chosen when the bone carries two or more plugs,
    /// so the several-plugs notice can appear. With one carried plug, SectionPlugPath is set; with
    /// none and no plug selected, it collapses.
    /// </summary>
    public Visibility PlugsSectionVisibility =>
        SectionPlugPath is null && CarriedPlugPaths().Count <= 1 ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// The target parts need one concrete plug, unlike the section as a whole.
    /// </summary>
    public Visibility PlugTargetVisibility =>
        SectionPlugPath is null ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>Remove shows only while the shipped plug is still in place.</summary>
    public Visibility RemovePlugVisibility =>
        SectionPlugPath is { } path && !IsPlugRemoved(path) ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Mirrors RemovePlugVisibility, so whenever a plug path is set, exactly one of the two buttons
    /// is visible.
    /// </summary>
    public Visibility RestorePlugVisibility =>
        SectionPlugPath is { } path && IsPlugRemoved(path) ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>A removed plug takes every setting away with it.</summary>
    public Visibility PlugSettingsVisibility =>
        SectionPlugPath is { } path && !IsPlugRemoved(path) ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The axis adjustment shows only while no bone is selected and the
    /// shipped plug has not been removed.
    /// </summary>
    public Visibility PlugAxisVisibility =>
        SelectedBone is null && SectionPlugPath is { } path && !IsPlugRemoved(path)
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Whether the transform section has edited the carried plug's pose.
    /// </summary>
    public Visibility PlugPoseEditedVisibility =>
        CarriedPlugPoseOverride() is null ? Visibility.Collapsed : Visibility.Visible;

    public string PlugCarriedSeveralText
    {
        get
        {
            // With zero or one carried plug the text is empty. With three, the format receives the
            // count 3 and the three row names joined by the localized separator.
            var carried = CarriedPlugPaths();
            return carried.Count <= 1 ? string.Empty
                : _strings.Format("Transform_PlugCarriedSeveralFormat", carried.Count,
                    string.Join(_strings["Transform_PlugCarriedJoin"], carried.Select(PlugRowNameAt)));
        }
    }

    /// <summary>
    /// This depends on PlugCarriedSeveralText, so the two are raised together in LoadPlugSection.
    /// </summary>
    public Visibility PlugCarriedSeveralVisibility =>
        PlugCarriedSeveralText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The settings under deformation hide as soon as PlugDeformation turns off.
    /// </summary>
    public Visibility PlugDeformationSettingsVisibility =>
        PlugDeformation ? Visibility.Visible : Visibility.Collapsed;

    // While automatic, the resolved value is showing instead of the field.
    public Visibility PlugLengthFieldVisibility =>
        PlugAutoLength ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Works the same way as the length field, driven by PlugAutoRadius.
    /// </summary>
    public Visibility PlugRadiusFieldVisibility =>
        PlugAutoRadius ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>Only a plug whose closest bone is the hips shows this setting.</summary>
    public Visibility PlugHipAvoidanceVisibility =>
        SectionPlugPath is { } path && (ScenePlugAt(path)?.ClosestBoneIsHips == true)
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>The plug's own name, separate from the bone it sits on.</summary>
    public string PlugTitle => SectionPlugPath is { } path
        ? ScenePlugAt(path)?.Name ?? ObjectDisplayName(path)
        : string.Empty;

    /// <summary>
    /// Empty when no plug is chosen or PlugBoneLabel returns null or an empty string.
    /// </summary>
    public string PlugOnBoneText =>
        SectionPlugPath is { } path && PlugBoneLabel(path) is { Length: > 0 } bone
            ? _strings.Format("Transform_PlugOnBoneFormat", bone)
            : string.Empty;

    /// <summary>
    /// Only a removed plug gets state text; a plug still in place shows nothing here.
    /// </summary>
    public string PlugStateText =>
        SectionPlugPath is { } path && IsPlugRemoved(path) ? _strings["Transform_PlugRemovedText"] : string.Empty;

    public Visibility PlugStateVisibility =>
        PlugStateText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Shows only for a plug that resolved. The radius is doubled, so a resolved radius of 0.05 is
    /// shown through Metres as 0.1, a diameter.
    /// </summary>
    public string PlugResolvedText =>
        SectionPlugPath is { } path && ScenePlugAt(path) is { Resolved.Ok: true } resolved
            ? _strings.Format("Transform_PlugResolvedFormat",
                Metres(resolved.Resolved.LengthMeters), Metres(resolved.Resolved.RadiusMeters * 2))
            : string.Empty;

    public Visibility PlugResolvedVisibility =>
        PlugResolvedText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The reverse case of PlugResolvedText; a null error becomes an empty string. If the plug is
    /// missing from the scene, both texts stay empty.
    /// </summary>
    public string PlugNoMeshText =>
        SectionPlugPath is { } path && ScenePlugAt(path) is { Resolved.Ok: false } unresolved
            ? _strings.Format("Transform_PlugNoMeshFormat", unresolved.Resolved.Error ?? string.Empty)
            : string.Empty;

    public Visibility PlugNoMeshVisibility =>
        PlugNoMeshText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    public void RemoveShippedPlug()
    {
        var project = SelectedAvatar;
        // With no avatar or no plug in the section, this does nothing.
        if (project is null || SectionPlugPath is not { } path)
            return;
        try
        {
            _customization.RemoveShippedPlug(project.Id, path);
        }
        catch (CustomizationException error)
        {
            ShowError(error, "plugs");
            return;
        }
        // Runs only after the removal succeeded.
        AfterRecipeEdit();
    }

    public void RestoreShippedPlug()
    {
        var project = SelectedAvatar;
        // Unlike removal, this also requires the plug to be removed already.
        if (project is null || SectionPlugPath is not { } path || !IsPlugRemoved(path))
            return;
        try
        {
            _customization.RestoreShippedPlug(project.Id, path);
        }
        catch (CustomizationException error)
        {
            ShowError(error, "plugs");
            return;
        }
        AfterRecipeEdit();
        // The path goes to SelectByPathWhenRead only when the selection is itself a plug row, not
        // a bone carrying one.
        if (SelectedBone is { IsPlug: true })
            SelectByPathWhenRead(path);
    }

    /// <summary>
    /// Selects the plug's chain for the section it deep-links to.
    /// </summary>
    public void AdjustPlugAxis()
    {
        // Same conditions as PlugAxisVisibility. Passing redirectPlugs false keeps the plug path
        // from being redirected.
        if (SelectedBone is null && SectionPlugPath is { } path && !IsPlugRemoved(path))
            SelectByPath(path, redirectPlugs: false);
    }

    /// <summary>
    /// Takes the transform section's edit off the carried plug's pose.
    /// </summary>
    public void ResetPlugPose()
    {
        var project = SelectedAvatar;
        // Nothing happens when the carried plug's pose has no override.
        if (project is null || CarriedPlugPoseOverride() is not { } edit)
            return;
        try
        {
            // The override is removed by its Id, not by path.
            _customization.RemoveTransformOverride(project.Id, edit.Id);
        }
        catch (CustomizationException error)
        {
            ShowError(error, "plugs");
            return;
        }
        AfterRecipeEdit();
        // Raised here so the pose-edited marker hides once the override is gone.
        OnPropertyChanged(nameof(PlugPoseEditedVisibility));
    }

    /// <summary>
    /// Drops one setting from the plug's override and reloads the
    /// section's values.
    /// </summary>
    public void ResetPlugSetting(PlugSetting setting)
    {
        var project = SelectedAvatar;
        if (project is null || SectionPlugPath is not { } path)
            return;
        try
        {
            _customization.ResetPlugSetting(project.Id, path, setting);
        }
        catch (CustomizationException error)
        {
            ShowError(error, "plugs");
            return;
        }
        AfterRecipeEdit();
        // Reloading brings back the scene's value for the dropped setting and clears its chip.
        LoadPlugSettings();
    }

    private void WritePlugSetting(PlugSetting setting)
    {
        // During LoadPlugSettings, property assignments must not write back, so the _loadingPlug
        // flag stops them here.
        if (_loadingPlug || SelectedAvatar is not { } project || SectionPlugPath is not { } path)
            return;
        // The new override carries only the path and the one changed setting; the upsert also
        // receives ShippedPlugValuesOf for this path.
        var edit = new PlugOverride { Path = path };
        switch (setting)
        {
            case PlugSetting.Deformation:
                edit.Deformation = PlugDeformation;
                break;
            case PlugSetting.Autorig:
                edit.Autorig = PlugAutorig;
                break;
            case PlugSetting.Overrun:
                edit.Overrun = PlugOverrun;
                break;
            case PlugSetting.Length:
                edit.AutoLength = PlugAutoLength;
                // With automatic length on, only the flag is sent and the length stays unset.
                if (!PlugAutoLength)
                {
                    if (ToUnits(path, PlugLength) is not { } length)
                    {
                        // When ToUnits returns null, nothing is written, and reloading puts the
                        // stored value back into the field.
                        LoadPlugSettings();
                        return;
                    }
                    edit.Length = length;
                }
                break;
            case PlugSetting.Radius:
                edit.AutoRadius = PlugAutoRadius;
                if (!PlugAutoRadius)
                {
                    if (ToUnits(path, PlugRadius) is not { } radius)
                    {
                        LoadPlugSettings();
                        return;
                    }
                    edit.Radius = radius;
                }
                break;
            case PlugSetting.HipAvoidance:
                edit.HipAvoidance = PlugHipAvoidance;
                break;
            // An unrecognized setting writes nothing.
            default:
                return;
        }
        try
        {
            _customization.UpsertPlugOverride(project.Id, edit, ShippedPlugValuesOf(path));
        }
        catch (CustomizationException error)
        {
            ShowError(error, "plugs");
            // After a failed write, reloading resets the properties to what is actually stored.
            LoadPlugSettings();
            return;
        }
        AfterRecipeEdit();
        // Updates the edited chips now that the stored override has changed.
        RefreshPlugChips();
    }

    /// <summary>
    /// The edited override's values where set, the scene's otherwise.
    /// </summary>
    private void LoadPlugSettings()
    {
        var path = SectionPlugPath;
        var edit = path is not null ? PlugOverrideAt(path) : null;
        var info = path is not null ? ScenePlugAt(path) : null;
        _loadingPlug = true;
        try
        {
            // Order of precedence: override value, then scene value, then true. For example, an
            // override with no Deformation and a scene value of false gives false; with no plug at
            // all, every flag is true.
            PlugDeformation = edit?.Deformation ?? info?.Deformation ?? true;
            PlugAutorig = edit?.Autorig ?? info?.Autorig ?? true;
            PlugOverrun = edit?.Overrun ?? info?.Overrun ?? true;
            PlugAutoLength = edit?.AutoLength ?? info?.AutoLength ?? true;
            PlugAutoRadius = edit?.AutoRadius ?? info?.AutoRadius ?? true;
            PlugHipAvoidance = edit?.HipAvoidance ?? info?.HipAvoidance ?? true;
            // SizeField receives the scene info, the override's size or else the scene's, and the
            // resolved metres, or 0 when no plug is known.
            PlugLength = SizeField(info, edit?.Length ?? info?.Length, info?.Resolved.LengthMeters ?? 0);
            PlugRadius = SizeField(info, edit?.Radius ?? info?.Radius, info?.Resolved.RadiusMeters ?? 0);
        }
        finally
        {
            // Reset in finally so a throwing setter cannot leave later writes blocked.
            _loadingPlug = false;
        }
        RefreshPlugChips();
        // Raised after the flag clears, because these depend on the values just set.
        OnPropertyChanged(nameof(PlugDeformationSettingsVisibility));
        OnPropertyChanged(nameof(PlugLengthFieldVisibility));
        OnPropertyChanged(nameof(PlugRadiusFieldVisibility));
        OnPropertyChanged(nameof(PlugHipAvoidanceVisibility));
        OnPropertyChanged(nameof(PlugResolvedText));
        OnPropertyChanged(nameof(PlugResolvedVisibility));
        OnPropertyChanged(nameof(PlugNoMeshText));
        OnPropertyChanged(nameof(PlugNoMeshVisibility));
    }

    private void RefreshPlugChips()
    {
        var edit = SectionPlugPath is { } path ? PlugOverrideAt(path) : null;
        foreach (var header in PlugSettingHeaders)
            header.IsEdited = edit?.Has(header.Setting) == true;
        // ResetAllVisibility is raised after the chips change.
        OnPropertyChanged(nameof(ResetAllVisibility));
    }

    /// <summary>
    /// Reads the selected plug's settings into the section and refreshes
    /// everything the section shows.
    /// </summary>
    private void LoadPlugSection()
    {
        // The carried-plug signature is stored before the settings load.
        _carriedPlugSignature = CarriedPlugSignature();
        LoadPlugSettings();
        OnPropertyChanged(nameof(PlugsSectionVisibility));
        OnPropertyChanged(nameof(PlugTargetVisibility));
        OnPropertyChanged(nameof(PlugCarriedSeveralText));
        OnPropertyChanged(nameof(PlugCarriedSeveralVisibility));
        OnPropertyChanged(nameof(RemovePlugVisibility));
        OnPropertyChanged(nameof(RestorePlugVisibility));
        OnPropertyChanged(nameof(PlugSettingsVisibility));
        OnPropertyChanged(nameof(PlugTitle));
        OnPropertyChanged(nameof(PlugOnBoneText));
        OnPropertyChanged(nameof(PlugStateText));
        OnPropertyChanged(nameof(PlugStateVisibility));
        OnPropertyChanged(nameof(PlugAxisVisibility));
        OnPropertyChanged(nameof(PlugPoseEditedVisibility));
        // After the properties, the carried plug rows and the lollipop section are refreshed as
        // well.
        RefreshCarriedPlugRows();
        LoadLollipopSection();
    }

    /// <summary>
    /// Takes back the plug override the selected plug still carries.
    /// Returns whether one was reset.
    /// </summary>
    private bool ResetShippedPlugEdits()
    {
        var project = SelectedAvatar;
        // Applies only when a plug row is selected and SelectedPlugOverride finds an override; in
        // any other case it returns false.
        if (project is null || SelectedBone is not { IsPlug: true } plug || SelectedPlugOverride() is null)
            return false;
        try
        {
            _customization.ResetPlugOverride(project.Id, plug.Path);
        }
        catch (CustomizationException error)
        {
            ShowError(error, "plugs");
            return false;
        }
        return true;
    }

    /// <summary>
    /// The scene's plugs with the project's removed plugs added, so those
    /// stay on the list.
    /// </summary>
    private HashSet<string> PlugPaths(BridgeBoneList list)
    {
        // Using an ordinal set collapses duplicates. If the scene lists A and B and the project
        // has C removed, the result is {A, B, C}. A removed plug still in the scene appears once.
        var paths = new HashSet<string>(list.Plugs.Select(p => p.Path), StringComparer.Ordinal);
        if (SelectedAvatar is { } project)
        {
            paths.UnionWith(project.PlugOverrides.Where(o => o.Removed == true).Select(o => o.Path));
        }
        return paths;
    }
}
