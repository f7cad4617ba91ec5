/*
 * Exposes the saved app preferences as bindable properties for the settings screen, and starts the
 * channel switch, compact and data check jobs from it. Each getter reads the live settings record,
 * and each setter hands a record-with change to Save, which passes it to the settings service's
 * Update; most setters raise no change notice themselves. Each long job guards itself with a busy
 * flag that also feeds its WhyNot text. In its finally block it clears the flag and raises notices
 * only while UiEnded returns false. The Refresh methods re-raise notices for values that change
 * outside this object, such as the update service's state or the first-run privacy answers.
 */
using System.Globalization;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Import;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Updates;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// The settings overlay's model: the saved preferences it edits (updates, privacy, folders, Unity
/// locations, language), and the storage and update jobs it starts. Every edit is written to the
/// settings at once; a folder or location set to <c>null</c> goes back to its default.
/// </summary>
public sealed partial class SettingsViewModel : BoundObject
{
    private readonly IAppSettingsService _settings;
    private readonly AppPaths _paths;
    private readonly IUpdateService _updates;
    private readonly ILocalizedStrings _strings;
    private readonly IDataDoctor _doctor;
    private readonly IThumbnailJanitor _thumbnails;
    private readonly QuarantineStore _quarantine;
    private readonly ICrashUploadService _crashUpload;
    /// <summary>
    /// Busy flags for the three jobs. While one is set, a second call to that job returns at once,
    /// and the matching WhyNot property returns a reason text instead of null.
    /// </summary>
    private bool _compacting;
    private bool _checking;
    private bool _switching;

    public SettingsViewModel(IAppSettingsService settings, AppPaths paths, IUpdateService updates, ILocalizedStrings strings,
        IDataDoctor doctor, IThumbnailJanitor thumbnails, QuarantineStore quarantine, ICrashUploadService crashUpload)
    {
        _settings = settings;
        _paths = paths;
        _updates = updates;
        _strings = strings;
        _doctor = doctor;
        _thumbnails = thumbnails;
        _quarantine = quarantine;
        _crashUpload = crashUpload;
    }

    /// <summary>
    /// Read afresh on every access, so getters see any Update made elsewhere, but bindings only
    /// learn of it through a change notice.
    /// </summary>
    private AppSettings Current => _settings.Current;

    /// <summary>The installed version, as the About panel and problem reports name it.</summary>
    public string Version => AppVersion.Current;

    /// <summary>The UI language override; <c>null</c> follows the system.</summary>
    public string? Language
    {
        get => Current.Language;
        // The with expression copies the record with only Language replaced, and no notice is
        // raised here.
        set => Save(s => s with { Language = value });
    }

    // ============================================================== updates ==

    public bool AutoUpdateEnabled
    {
        get => Current.AutoUpdateEnabled;
        set => Save(s => s with { AutoUpdateEnabled = value });
    }

    public bool GoodbyeSurveyEnabled
    {
        get => Current.GoodbyeSurveyEnabled;
        set => Save(s => s with { GoodbyeSurveyEnabled = value });
    }

    /// <summary>Only an installed copy has a channel to switch.</summary>
    public bool CanSwitchUpdateChannel => _updates.InstalledChannel is not null;

    /// <summary>The channel the person wants; until they switch, the installed channel.</summary>
    public bool BetaUpdatesEnabled
    {
        // An explicit override wins and is compared case-insensitively, so "BETA" also counts as
        // beta; an override of the stable channel reads false even while the service follows beta.
        // With no override, the service's own state is used.
        get => Current.UpdateChannelOverride is { } channel
            ? string.Equals(channel, UpdateService.BetaChannel, StringComparison.OrdinalIgnoreCase)
            : _updates.IsFollowingBeta;
        set
        {
            // The status label is raised alongside so it reads the update service again after the
            // override is saved.
            Save(s => s with { UpdateChannelOverride = value ? UpdateService.BetaChannel : UpdateService.StableChannel });
            OnPropertyChanged(nameof(UpdateChannelStatusText));
        }
    }

    public string UpdateChannelStatusText => _strings[_updates.IsFollowingBeta ? "Settings_ChannelBeta" : "Settings_ChannelStable"];

    /// <summary>
    /// False until the update service has a last result that names an update on the other channel.
    /// </summary>
    public bool HasOtherChannelUpdate => _updates.LastResult?.OtherChannel is not null;

    public string OtherChannelUpdateText => _updates.LastResult?.OtherChannel is { } other
        ? _strings.Format(other.IsBeta ? "UpdateBanner_OtherChannelBetaMessage" : "UpdateBanner_OtherChannelStableMessage", other.Version)
        : string.Empty;

    public string? SwitchChannelWhyNot => _switching ? _strings["DisabledReason_UpdateSwitching"] : null;

    /// <summary>What the last channel switch came to; empty before one.</summary>
    public string UpdateActionMessage { get; private set; } = string.Empty;

    /// <summary>Reads the update service's state again (it changes in the background).</summary>
    public void RefreshUpdateState()
    {
        OnPropertyChanged(nameof(UpdateChannelStatusText));
        OnPropertyChanged(nameof(HasOtherChannelUpdate));
        OnPropertyChanged(nameof(OtherChannelUpdateText));
        OnPropertyChanged(nameof(BetaUpdatesEnabled));
    }

    /// <summary>Moves to the other channel's newest version and stages it for the next start.</summary>
    public async Task SwitchToOtherChannelAsync()
    {
        // The flag is set before the first await, so a repeated call arriving while the switch is
        // awaited is ignored.
        if (_switching) return;
        _switching = true;
        OnPropertyChanged(nameof(SwitchChannelWhyNot));
        try
        {
            var result = await _updates.SwitchToOtherChannelAndStageAsync();
            // Only a Staged result shows the staged message, with an empty version when none came
            // back; every other state shows the failure text.
            UpdateActionMessage = result.State == UpdateState.Staged
                ? _strings.Format("UpdateBanner_StagedMessage", result.Version ?? string.Empty)
                : _strings["UpdateBanner_Failed"];
        }
        finally
        {
            // Runs whether the switch finished or threw; an exception still leaves the method
            // after this block. Notices are skipped once UiEnded reports the UI gone.
            _switching = false;
            if (!UiEnded("settingsChannelSwitch"))
            {
                OnPropertyChanged(nameof(UpdateActionMessage));
                OnPropertyChanged(nameof(SwitchChannelWhyNot));
                RefreshUpdateState();
            }
        }
    }

    // ============================================================== privacy ==

    public bool CrashReportingEnabled
    {
        get => Current.CrashReportingEnabled;
        set
        {
            Save(s => s with { CrashReportingEnabled = value });
            // The upload service is refreshed after the new value has been saved.
            _crashUpload.Refresh();
        }
    }

    public bool CrashUploadEnabled
    {
        get => Current.CrashUploadEnabled;
        set
        {
            Save(s => s with { CrashUploadEnabled = value });
            _crashUpload.Refresh();
        }
    }

    public bool DetectionTelemetryEnabled
    {
        get => Current.DetectionTelemetryEnabled;
        set => Save(s => s with { DetectionTelemetryEnabled = value });
    }

    public bool SessionReplayEnabled
    {
        get => Current.SessionReplayEnabled;
        set => Save(s => s with { SessionReplayEnabled = value });
    }

    public bool UsageCountsEnabled
    {
        get => Current.UsageCountsEnabled;
        set => Save(s => s with { UsageCountsEnabled = value });
    }

    /// <summary>The problem-report choice as the combo's index, in the order of <see cref="ProblemReportMode"/>.</summary>
    public int ProblemReportModeIndex
    {
        // The combo index is the enum's underlying value, so the order of the combo's items must
        // match the enum's order.
        get => (int)Current.ProblemReportMode;
        set
        {
            // Negative indexes, such as a combo with nothing selected, leave the setting
            // unchanged.
            if (value >= 0) Save(s => s with { ProblemReportMode = (ProblemReportMode)value });
        }
    }

    public bool ProblemContactOfferEnabled
    {
        get => Current.ProblemContactOfferEnabled;
        set => Save(s => s with { ProblemContactOfferEnabled = value });
    }

    /// <summary>Reads the privacy answers again; the first-run prompt may have changed them.</summary>
    public void RefreshPrivacy()
    {
        // All seven privacy properties are raised, because the first-run prompt writes the
        // settings without going through these setters.
        OnPropertyChanged(nameof(CrashReportingEnabled));
        OnPropertyChanged(nameof(CrashUploadEnabled));
        OnPropertyChanged(nameof(DetectionTelemetryEnabled));
        OnPropertyChanged(nameof(SessionReplayEnabled));
        OnPropertyChanged(nameof(UsageCountsEnabled));
        OnPropertyChanged(nameof(ProblemReportModeIndex));
        OnPropertyChanged(nameof(ProblemContactOfferEnabled));
    }

    // ============================================================== storage ==

    public string DataFolder => _paths.Root;

    public string StorageUsageText { get; private set; } = string.Empty;

    /// <summary>
    /// False until the first RefreshStorageUsageAsync has filled the text.
    /// </summary>
    public bool HasStorageUsage => StorageUsageText.Length > 0;

    public string? CompactWhyNot => _compacting ? _strings["DisabledReason_SettingsBusy"] : null;

    public string CompactResultText { get; private set; } = string.Empty;

    public bool HasCompactResult => CompactResultText.Length > 0;

    public string? DataCheckWhyNot => _checking ? _strings["DisabledReason_SettingsBusy"] : null;

    public string DataCheckResultText { get; private set; } = string.Empty;

    public bool HasDataCheckResult => DataCheckResultText.Length > 0;

    public string QuarantineFolder => _quarantine.DirectoryPath;

    public bool HasQuarantinedData { get; private set; }

    /// <summary>
    /// A null setting shows the default path from AppPaths.
    /// </summary>
    public string ProjectsFolder => Current.ProjectsFolder ?? _paths.ProjectsDirectory;

    /// <summary>
    /// The reset button carries a reason while the folder is already the default.
    /// </summary>
    public string? ProjectsFolderResetWhyNot => Current.ProjectsFolder is null ? _strings["DisabledReason_SettingsDefaultFolder"] : null;

    public string LibraryFolder => Current.LibraryFolder ?? _paths.LibraryDirectory;

    public string? LibraryFolderResetWhyNot => Current.LibraryFolder is null ? _strings["DisabledReason_SettingsDefaultFolder"] : null;

    public string DownloadCacheFolder => Current.DownloadCacheFolder ?? _paths.DownloadCacheDirectory;

    public string? DownloadCacheFolderResetWhyNot => Current.DownloadCacheFolder is null ? _strings["DisabledReason_SettingsDefaultFolder"] : null;

    public void SetProjectsFolder(string? folder)
    {
        // Passing null restores the default. Both the path and its reset reason are raised,
        // because the reason depends on whether the setting is null.
        Save(s => s with { ProjectsFolder = folder });
        Changed(nameof(ProjectsFolder), nameof(ProjectsFolderResetWhyNot));
    }

    public void SetLibraryFolder(string? folder)
    {
        Save(s => s with { LibraryFolder = folder });
        Changed(nameof(LibraryFolder), nameof(LibraryFolderResetWhyNot));
    }

    public void SetDownloadCacheFolder(string? folder)
    {
        Save(s => s with { DownloadCacheFolder = folder });
        Changed(nameof(DownloadCacheFolder), nameof(DownloadCacheFolderResetWhyNot));
    }

    /// <summary>Measures the data folder again, off the UI thread.</summary>
    public async Task RefreshStorageUsageAsync()
    {
        // The recursive file walk and the quarantine count each run off the UI thread, one after
        // the other.
        var bytes = await Task.Run(() => FolderBytes(_paths.Root));
        var quarantined = await Task.Run(_quarantine.CountEntries);
        // When the UI ended during the measuring, the results are dropped and no notices are
        // raised.
        if (UiEnded("settingsStorage")) return;
        // For example, 1,610,612,736 bytes is 1536 MB and shows as "1,536" under an English
        // culture.
        StorageUsageText = _strings.Format("Settings_StorageUsageFormat", Megabytes(bytes));
        HasQuarantinedData = quarantined > 0;
        Changed(nameof(StorageUsageText), nameof(HasStorageUsage), nameof(HasQuarantinedData));
    }

    /// <summary>Clears what the app can rebuild (stale thumbnails and stripped package copies) and says how much it freed.</summary>
    public async Task CompactAsync()
    {
        if (_compacting) return;
        _compacting = true;
        OnPropertyChanged(nameof(CompactWhyNot));
        try
        {
            // The freed figure compares two measurements of the data folder root, so it counts
            // only space freed under that root.
            var before = await Task.Run(() => FolderBytes(_paths.Root));
            await _thumbnails.SweepAsync();
            await Task.Run(() => UnityPackageStripper.SweepEntryCopies(UnityPackageStripper.DefaultCacheDirectory,
                TimeSpan.Zero, DateTime.UtcNow));
            var after = await Task.Run(() => FolderBytes(_paths.Root));
            // Clamped at zero, so a folder that grew during the sweep (500 MB before, 510 MB
            // after) reports 0 rather than a negative amount.
            CompactResultText = _strings.Format("Settings_CompactResultFormat", Megabytes(Math.Max(0, before - after)));
        }
        finally
        {
            _compacting = false;
            if (!UiEnded("settingsCompact"))
            {
                Changed(nameof(CompactWhyNot), nameof(CompactResultText), nameof(HasCompactResult));
                // The usage figure is measured again after the sweep. This is awaited inside
                // finally, so it also runs when a sweep step threw.
                await RefreshStorageUsageAsync();
            }
        }
    }

    /// <summary>Runs the full data check and says what it found and mended.</summary>
    public async Task CheckDataAsync()
    {
        if (_checking) return;
        _checking = true;
        OnPropertyChanged(nameof(DataCheckWhyNot));
        try
        {
            // Runs the full-depth check and builds the result text from the report's scanned,
            // repaired and quarantined record counts.
            var report = await _doctor.RunAsync(DataDoctorDepth.Full);
            DataCheckResultText = _strings.Format(report.NeedsAttention ? "Settings_DataCheckAttentionFormat" : "Settings_DataCheckCleanFormat",
                report.RecordsScanned, report.RecordsRepaired, report.RecordsQuarantined);
            // The quarantine flag comes from the report here, so the open-folder link can appear
            // without a new storage measurement.
            HasQuarantinedData = report.QuarantineEntries > 0;
        }
        finally
        {
            _checking = false;
            if (!UiEnded("settingsDataCheck"))
                Changed(nameof(DataCheckWhyNot), nameof(DataCheckResultText), nameof(HasDataCheckResult), nameof(HasQuarantinedData));
        }
    }

    // ================================================================ unity ==

    public string UnityEditorPath => Current.UnityEditorPath ?? _strings["Settings_UnityAutomatic"];

    public string UnityEditorSourceText => _strings[Current.UnityEditorPath is null ? "Settings_UnitySourceAutomatic" : "Settings_UnitySourceChosen"];

    public string UnityEditorCaption => _strings["Settings_UnityEditorCaption"];

    /// <summary>Says so when the chosen editor is not there.</summary>
    public string UnityEditorMessage => Current.UnityEditorPath is { } path && !File.Exists(path)
        ? _strings.Format("Settings_UnityPathMissingFormat", path)
        : string.Empty;

    public bool HasUnityEditorMessage => UnityEditorMessage.Length > 0;

    /// <summary>
    /// The reset button carries a reason while no editor is chosen and automatic detection is
    /// already in use.
    /// </summary>
    public string? UnityEditorResetWhyNot => Current.UnityEditorPath is null ? _strings["DisabledReason_SettingsAutomatic"] : null;

    public string UnityHubPath => Current.UnityHubPath ?? _strings["Settings_UnityAutomatic"];

    public string UnityHubSourceText => _strings[Current.UnityHubPath is null ? "Settings_UnitySourceAutomatic" : "Settings_UnitySourceChosen"];

    public string UnityHubMessage => Current.UnityHubPath is { } path && !File.Exists(path)
        ? _strings.Format("Settings_UnityPathMissingFormat", path)
        : string.Empty;

    public bool HasUnityHubMessage => UnityHubMessage.Length > 0;

    public string? UnityHubResetWhyNot => Current.UnityHubPath is null ? _strings["DisabledReason_SettingsAutomatic"] : null;

    public void SetUnityEditorPath(string? path)
    {
        // Every Unity property is raised, because the source text, message and reset reason all
        // depend on whether the path is null.
        Save(s => s with { UnityEditorPath = path });
        RefreshUnity();
    }

    public void SetUnityHubPath(string? path)
    {
        Save(s => s with { UnityHubPath = path });
        RefreshUnity();
    }

    /// <summary>Reads the Unity locations again and checks the chosen files are still there.</summary>
    public void RefreshUnity() => Changed(
        nameof(UnityEditorPath), nameof(UnityEditorSourceText), nameof(UnityEditorMessage), nameof(HasUnityEditorMessage),
        nameof(UnityEditorResetWhyNot), nameof(UnityHubPath), nameof(UnityHubSourceText), nameof(UnityHubMessage),
        nameof(HasUnityHubMessage), nameof(UnityHubResetWhyNot));

    // ============================================================== helpers ==

    private void Save(Func<AppSettings, AppSettings> change) => _settings.Update(change);

    private void Changed(params string[] names)
    {
        // Raises one notice per name, in the order given.
        foreach (var name in names) OnPropertyChanged(name);
    }

    /// <summary>
    /// Divides by 1,048,576 and formats with no decimals and the current culture's digit grouping.
    /// </summary>
    private static string Megabytes(long bytes) =>
        (bytes / (1024.0 * 1024.0)).ToString("N0", CultureInfo.CurrentCulture);

    private static long FolderBytes(string folder)
    {
        // A missing folder counts as zero bytes rather than throwing.
        if (!Directory.Exists(folder)) return 0;
        long total = 0;
        // Walks every subfolder and skips entries it cannot access instead of failing the whole
        // measurement.
        foreach (var file in new DirectoryInfo(folder).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }))
            total += file.Length;
        return total;
    }
}
