/*
 * Builds a dialog that lists socket names from a plan as checkboxes, pre-checking only rows with
 * no blocking reason, and lets the user pick a body mesh plus three blendshapes. Values from a
 * previously recorded StandardSocketSet take precedence over the plan's defaults when the pickers
 * are first filled. Changing the body mesh refills the blendshape pickers and keeps matching
 * selections. Checkbox toggles, and mesh changes while rows exist, re-evaluate whether Add is
 * allowed. After the dialog closes with Add, the caller reads Result.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

public sealed partial class StandardSocketsDialog : ContentDialog
{
    private readonly ILocalizedStrings _strings;
    private readonly BridgeStandardSocketPlan _plan;
    /// <summary>
    /// Name and checkbox pairs in display order; Result and UpdatePrimary read the checked state
    /// from here rather than from Checklist.
    /// </summary>
    private readonly List<(string Name, CheckBox Check)> _checks = [];

    public StandardSocketsDialog(ILocalizedStrings strings, BridgeStandardSocketPlan plan,
        StandardSocketSet? recorded)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(plan);
        _strings = strings;
        _plan = plan;
        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);
        RequestedTheme = ThemeSettings.EffectiveElementTheme;
        PrimaryButtonStyle = (Style)Resources["StudioDialogAccentButton"];
        SecondaryButtonStyle = (Style)Resources["StudioDialogButton"];
        CloseButtonStyle = (Style)Resources["StudioDialogButton"];

        Title = strings["Transform_StandardSocketsDialogTitle"];
        PrimaryButtonText = strings["Transform_StandardSocketsDialogAdd"];
        CloseButtonText = strings["Transform_StandardSocketsDialogCancel"];
        IntroText.Text = strings["Transform_StandardSocketsDialogIntro"];
        InstallNote.Text = strings["Transform_StandardSocketsInstallNote"];
        // The install note appears only when the plan is not Available.
        InstallNote.Visibility = plan.Available ? Visibility.Collapsed : Visibility.Visible;

        var existing = plan.Existing.Select(e => e.Name).ToHashSet(StringComparer.Ordinal);
        // Grouping keeps the first bone per name, so repeated names in MissingBones collapse to
        // one entry instead of making ToDictionary throw.
        var missing = plan.MissingBones
            .GroupBy(m => m.Name, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First().Bone, StringComparer.Ordinal);

        // Falls back to every known name when the plan lists none.
        foreach (var name in plan.Names.Count > 0 ? plan.Names : StandardSocketSet.AllNames)
        {
            var check = new CheckBox { Tag = name };
            AutomationProperties.SetAutomationId(check, "StandardSocketCheck");
            AutomationProperties.SetName(check, name);
            // A null reason means the row can be added; any reason selects one of the two label
            // formats below.
            var blame = StandardSocketsWhyNot.Row(name, existing.Contains(name), missing.GetValueOrDefault(name));
            // The "already" key gets its own wording; every other reason is labelled with the
            // missing-bone format.
            check.Content = blame switch
            {
                null => name,
                { Key: "DisabledReason_StandardSocketAlreadyFormat" } => strings.Format(
                    "Transform_StandardSocketsAlreadyFormat", name),
                _ => strings.Format("Transform_StandardSocketsMissingBoneFormat", name),
            };
            // Only rows without a reason start checked.
            check.IsChecked = blame is null;
            DisabledReason.SetText(check, ReasonText.Of(blame, strings));
            check.Checked += (_, _) => UpdatePrimary();
            check.Unchecked += (_, _) => UpdatePrimary();
            _checks.Add((name, check));
            Checklist.Children.Add(check);
        }

        SoundEffectsCheck.Content = strings["Transform_StandardSocketsSoundEffectsLabel"];
        // Sound effects default to on when nothing was recorded.
        SoundEffectsCheck.IsChecked = recorded?.SoundEffects ?? true;
        SoundEffectsHint.Text = strings["Transform_StandardSocketsSoundEffectsHint"];
        BodyMeshPicker.Header = strings["Transform_StandardSocketsBodyMeshLabel"];
        BodyMeshHint.Text = strings["Transform_StandardSocketsBodyMeshHint"];
        BlowjobPicker.Header = strings["Transform_StandardSocketsBlowjobBlendshapeLabel"];
        PussyPicker.Header = strings["Transform_StandardSocketsPussyBlendshapeLabel"];
        AnalPicker.Header = strings["Transform_StandardSocketsAnalBlendshapeLabel"];
        NoMeshText.Text = strings["Transform_StandardSocketsNoMeshText"];

        if (plan.Meshes.Count == 0)
        {
            PickPanel.Visibility = Visibility.Collapsed;
            NoMeshText.Visibility = Visibility.Visible;
        }
        else
        {
            foreach (var mesh in plan.Meshes)
                BodyMeshPicker.Items.Add(new ComboBoxItem { Content = mesh.Path, Tag = mesh });
            var preferred = recorded?.BodyMeshPath ?? plan.BodyMeshPath;
            // FindIndex gives -1 when the preferred path is null or absent, and Math.Max turns
            // that into 0, so the first mesh is selected.
            BodyMeshPicker.SelectedIndex =
                Math.Max(0, plan.Meshes.ToList().FindIndex(m => m.Path == preferred));
            // Each blendshape uses the recorded value if present, otherwise the plan's value.
            FillBlendshapes(recorded?.BlowjobBlendshape ?? plan.BlowjobBlendshape,
                recorded?.PussyBlendshape ?? plan.PussyBlendshape,
                recorded?.AnalBlendshape ?? plan.AnalBlendshape);
        }
        // Sets the initial Add state from the pre-checked rows.
        UpdatePrimary();
    }

    /// <summary>What to add, read after the user pressed Add.</summary>
    public StandardSocketSet Result
    {
        // Reads the current control state each time it is accessed. HeadMeshPath is the plan's own
        // value when no blowjob blendshape is chosen, and otherwise the path of HeadMesh.
        get
        {
            var mesh = SelectedMesh;
            var blowjob = SelectedBlendshape(BlowjobPicker);
            return new StandardSocketSet
            {
                Names = _checks.Where(c => c.Check.IsChecked == true).Select(c => c.Name).ToList(),
                Version = _plan.Version ?? string.Empty,
                SoundEffects = SoundEffectsCheck.IsChecked == true,
                BodyMeshPath = mesh?.Path,
                HeadMeshPath = blowjob is null ? _plan.HeadMeshPath : HeadMesh?.Path,
                BlowjobBlendshape = blowjob,
                PussyBlendshape = SelectedBlendshape(PussyPicker),
                AnalBlendshape = SelectedBlendshape(AnalPicker),
            };
        }
    }

    private BridgeStandardSocketMesh? SelectedMesh
        => (BodyMeshPicker.SelectedItem as ComboBoxItem)?.Tag as BridgeStandardSocketMesh;

    /// <summary>
    /// Uses the plan's head mesh when its path is among the meshes; otherwise it falls back to the
    /// selected body mesh.
    /// </summary>
    private BridgeStandardSocketMesh? HeadMesh
        => _plan.Meshes.FirstOrDefault(m => m.Path == _plan.HeadMeshPath) ?? SelectedMesh;

    private static string? SelectedBlendshape(ComboBox picker)
        => (picker.SelectedItem as ComboBoxItem)?.Tag as string;

    private void OnBodyMeshChanged(object sender, SelectionChangedEventArgs e)
    {
        // Does nothing while no checkbox rows exist.
        if (_checks.Count == 0) return;
        // Passes the current picks so the refill can reselect same-named shapes on the new mesh;
        // names the new mesh lacks fall back to the "none" item.
        FillBlendshapes(SelectedBlendshape(BlowjobPicker), SelectedBlendshape(PussyPicker),
            SelectedBlendshape(AnalPicker));
        UpdatePrimary();
    }

    private void FillBlendshapes(string? blowjob, string? pussy, string? anal)
    {
        var mesh = SelectedMesh;
        // The blowjob list comes from the head mesh, while the other two lists come from the body
        // mesh.
        Fill(BlowjobPicker, HeadMesh?.Blendshapes ?? Array.Empty<string>(), blowjob);
        Fill(PussyPicker, mesh?.Blendshapes ?? Array.Empty<string>(), pussy);
        Fill(AnalPicker, mesh?.Blendshapes ?? Array.Empty<string>(), anal);
    }

    private void Fill(ComboBox picker, IReadOnlyList<string> blendshapes, string? wanted)
    {
        picker.Items.Clear();
        // The first item is "none" with a null Tag, so SelectedBlendshape returns null for it.
        picker.Items.Add(new ComboBoxItem
        {
            Content = _strings["Transform_StandardSocketsBlendshapeNone"],
            Tag = null,
        });
        // Index 0 selects "none" when the wanted shape is null or not found.
        var index = 0;
        foreach (var shape in blendshapes)
        {
            picker.Items.Add(new ComboBoxItem { Content = shape, Tag = shape });
            // If a shape name repeats, the last matching item is the one selected.
            if (wanted is not null && shape == wanted) index = picker.Items.Count - 1;
        }
        picker.SelectedIndex = index;
    }

    /// <summary>
    /// Add is allowed or blocked from the checked-row count, the mesh count and whether a body mesh
    /// is selected.
    /// </summary>
    private void UpdatePrimary()
        => DisabledReason.SetPrimary(this,
            ReasonText.Of(StandardSocketsWhyNot.Add(
                _checks.Count(c => c.Check.IsChecked == true), _plan.Meshes.Count,
                SelectedMesh is not null), _strings));
}
