using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.App.Services;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Licensing;

namespace TELNELIN.App.ViewModels;

/// <summary>One lighting preset row: its identity plus a live selected flag.</summary>
public sealed partial class LightingPresetRow : BoundObject
{
    public LightingPresetRow(Guid id, string displayName, bool isBuiltIn, string automationKey)
    {
        Id = id;
        DisplayName = displayName;
        IsBuiltIn = isBuiltIn;
        // The prefix plus a caller-supplied key keeps the automation name independent of the
        // localized display name.
        AutomationId = "StudioLightingPreset_" + automationKey;
    }

    public Guid Id { get; }

    public string DisplayName { get; }

    public bool IsBuiltIn { get; }

    /// <summary>Visible for user-created presets only.</summary>
    public Microsoft.UI.Xaml.Visibility UserOnlyVisibility => IsBuiltIn ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;

    /// <summary>The stable, invariant automation name of this row.</summary>
    public string AutomationId { get; }

    /// <summary>
    /// The generated IsSelected property raises change notification, so the selected flag can
    /// change after the row is built.
    /// </summary>
    [ObservableProperty] private bool isSelected;
}

/// <summary>
/// An immutable snapshot of one project; Load rebuilds every row rather than updating rows in
/// place.
/// </summary>
public sealed class ProjectRowViewModel
{
    public ProjectRowViewModel(AvatarProject project, string missingAssetsText, bool folderMissing)
    {
        Project = project;
        MissingAssetsText = missingAssetsText;
        FolderMissing = folderMissing;
    }

    public AvatarProject Project { get; }
    public string Name => Project.Name;
    public Guid Id => Project.Id;
    public string MissingAssetsText { get; }
    /// <summary>
    /// An empty text means no missing references, so the hint stays collapsed.
    /// </summary>
    public Microsoft.UI.Xaml.Visibility MissingAssetsVisibility =>
        MissingAssetsText.Length > 0 ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
    /// <summary>Whether the project's folder no longer exists.</summary>
    public bool FolderMissing { get; }
}

/// <summary>Lists the saved avatar projects and creates or deletes them.</summary>
public sealed partial class ProjectsViewModel : BoundObject
{
    private readonly IAvatarProjectRepository _projects;
    private readonly ILicenseContext _license;
    private readonly ILocalizedStrings _strings;
    private readonly IProjectProvisioner _provisioner;
    private readonly IAssetLedgerService _ledger;

    public BoundCollection<ProjectRowViewModel> Projects { get; } = new();

    public ProjectsViewModel(IAvatarProjectRepository projects, ILicenseContext license, ILocalizedStrings strings, IProjectProvisioner provisioner, IAssetLedgerService ledger)
    {
        _projects = projects;
        _license = license;
        _strings = strings;
        _provisioner = provisioner;
        _ledger = ledger;
        // Loads in the constructor so the list and CanCreateProject are ready on first binding.
        Load();
    }

    /// <summary>Whether another project can be created without hitting the tier cap.</summary>
    public bool CanCreateProject => !LibraryRules.IsAtCap(Projects.Count, _license.MaxActiveAvatars);

    /// <summary>The default name for the next new project.</summary>
    public string SuggestProjectName() => _strings.Format("NewAvatarNameTemplate", Projects.Count + 1);

    /// <summary>The default location a brand-new project would land at for <paramref name="name"/>.</summary>
    public string SuggestProjectPath(string name) => _provisioner.SuggestProjectPath(name);

    /// <summary>A saved project whose folder overlaps <paramref name="projectPath"/>, or <c>null</c> when there is none.</summary>
    public AvatarProject? FindOverlappingProject(string projectPath) => _provisioner.FindOverlappingProject(projectPath);

    /// <summary>Runs the full provision flow, then reloads the list.</summary>
    public async Task CreateProjectAsync(string name, string projectPath, IProgress<TELNELIN.Core.Setup.SetupProgress> progress, Func<TELNELIN.Core.Setup.UnityHubCheckpoint, CancellationToken, Task> onUnityHubSignInNeeded, CancellationToken cancellationToken)
    {
        await _provisioner.ProvisionAsync(name, projectPath, progress, onUnityHubSignInNeeded, cancellationToken);
        // Reloading shows the new project and rechecks the cap. If provisioning throws, the list
        // is left as it was.
        Load();
    }

    [RelayCommand]
    private async Task DeleteProjectAsync(AvatarProject? project)
    {
        if (project is null) return;
        // Passes no cancellation token, so a delete cannot be cancelled from here.
        await _provisioner.DeleteAsync(project.Id, default);
        Load();
    }

    public void Load()
    {
        // If UiEnded returns true for this list, the current rows are kept unchanged.
        if (UiEnded("projectList")) return;
        // Clearing first keeps deleted projects from staying in the list.
        Projects.Clear();
        foreach (var project in LibraryRules.InHomeOrder(_projects.GetAll()))
        {
            Projects.Add(new ProjectRowViewModel(
                project,
                DescribeMissingAssets(project),
                LibraryRules.IsFolderMissing(project)));
        }
        // CanCreateProject depends on Projects.Count and gets no automatic notification, so it is
        // raised by hand after each rebuild.
        OnPropertyChanged(nameof(CanCreateProject));
    }

    private string DescribeMissingAssets(AvatarProject project)
    {
        var missing = _ledger.FindMissingReferences(project);
        // Returns an empty string, never a format with no names, so the visibility check works.
        if (missing.Count == 0) return string.Empty;
        // A reference with no name still gets a localized placeholder, so the count of listed
        // names matches the count of missing references.
        var names = missing.Select(m => m.Name ?? _strings["Projects_UnknownAssetName"]);
        return _strings.Format("Projects_MissingAssetsFormat", string.Join(", ", names));
    }
}
