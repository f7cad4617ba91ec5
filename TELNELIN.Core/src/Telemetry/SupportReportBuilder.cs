using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// The "Download bug report" archive.
///
/// It opens with <c>environment.json</c>, followed by the telemetry JSONL captures and the scrubbed
/// tool logs. For the project whose editor log was written most recently it also carries both editor
/// logs (scrubbed and bounded in size) and <c>project-doctor.json</c>: the issue kinds and details the
/// Project Doctor reports plus the project's compile ledger. It is never encrypted — support has to
/// read it — and it is never sent anywhere: its only destination is wherever the user chooses to
/// save it.
/// </summary>
public sealed class SupportReportBuilder : ISupportReportBuilder
{
    // Windows ERROR_SHARING_VIOLATION / ERROR_LOCK_VIOLATION — the two IOExceptions that mean the file is
    // held open, as distinct from a bad path or a full disk.
    private const int HrSharingViolation = unchecked((int)0x80070020);
    private const int HrLockViolation = unchecked((int)0x80070021);

    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true,
    };

    /// <summary>
    /// The current tool logs; each is scrubbed before it is added to the archive.
    /// </summary>
    private static readonly string[] ToolLogs = ["setup.log", "update.log"];

    private readonly AppPaths _paths;
    private readonly IAppSettingsService _settings;
    private readonly IAvatarProjectRepository? _projects;
    private readonly IProjectDoctor? _doctor;
    private readonly TimeProvider _time;

    public SupportReportBuilder(
        AppPaths paths,
        IAppSettingsService settings,
        IAvatarProjectRepository? projects = null,
        TimeProvider? timeProvider = null,
        IProjectDoctor? doctor = null)
    {
        _paths = paths;
        _settings = settings;
        _projects = projects;
        _doctor = doctor;
        // Injecting a TimeProvider makes ExportedAt deterministic in tests; System is the
        // fallback.
        _time = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Whether there is anything to report: a telemetry capture or one of the tool logs.
    /// </summary>
    public bool HasCapturedData =>
        Directory.EnumerateFiles(_paths.TelemetryDirectory, "*.jsonl").Any()
        || ToolLogs.Any(l => File.Exists(Path.Combine(_paths.LogsDirectory, l)));

    /// <summary>
    /// Stages the archive in a sibling temp file and renames it over the destination only on success,
    /// so a destination the user meant to keep is never half-written.
    /// </summary>
    public async Task<SupportReportOutcome> BuildAsync(string destinationZip, string appVersion, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(destinationZip);
        ArgumentException.ThrowIfNullOrEmpty(appVersion);

        var destination = Path.GetFullPath(destinationZip);
        // The GUID suffix keeps two concurrent exports to the same destination from sharing a
        // staging file, and the same directory keeps the final move on one volume.
        var temp = Path.Combine(Path.GetDirectoryName(destination)!, $"{Path.GetFileName(destination)}.{Guid.NewGuid():N}.tmp");

        try
        {
            // The archive must be disposed before the move so its central directory is flushed;
            // moving an open zip would publish a truncated file.
            using (var zip = ZipFile.Open(temp, ZipArchiveMode.Create))
            {
                await FillAsync(zip, appVersion, cancellationToken).ConfigureAwait(false);
            }

            // overwrite: true replaces an earlier report at the same path; if the destination is
            // held open, this move is what raises the sharing violation.
            File.Move(temp, destination, overwrite: true);
            return SupportReportOutcome.Written;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The staging file is removed before classifying the failure so a failed export leaves
            // only what was at the destination before.
            TryDelete(temp);

            // A destination held open elsewhere is reported apart from other failures, so the caller
            // can offer Try again or Choose a different location.
            return IsInUse(destination, e)
                ? SupportReportOutcome.DestinationInUse
                : SupportReportOutcome.Failed;
        }
    }

    /// <summary>
    /// True when the write failed because the destination is already open — another instance
    /// generating a report, or it has been opened in a viewer. A sharing or lock violation on the
    /// failure itself is enough; otherwise an existing destination is probed with an exclusive open.
    /// An access-denied probe counts as not in use.
    /// </summary>
    private static bool IsInUse(string destination, Exception failure)
    {
        // A sharing or lock violation on the failure itself already proves the destination is
        // held, so no probe is needed.
        if (failure.HResult is HrSharingViolation or HrLockViolation)
        {
            return true;
        }

        if (!File.Exists(destination))
        {
            return false;
        }

        try
        {
            // FileShare.None fails whenever any other handle is open, which is what distinguishes
            // "in use" from a bad path or full disk.
            using var _ = new FileStream(destination, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            return false;
        }
        catch (IOException e)
        {
            return e.HResult is HrSharingViolation or HrLockViolation;
        }
        catch (UnauthorizedAccessException)
        {
            // Access denied reflects permissions rather than another holder, so retrying would not
            // help and the result is Failed.
            return false;
        }
    }

    /// <summary>
    /// The staging file is in the same directory as the destination, so the rename never has to
    /// cross a volume boundary.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Nothing depends on the staging file going away: the next run cannot reuse the same
            // name and a stale one is still just a `*.tmp` in the directory the user chose.
        }
    }

    private async Task FillAsync(ZipArchive zip, string appVersion, CancellationToken cancellationToken)
    {
        // environment.json is written first so it exists even if a later entry throws partway
        // through.
        AddText(zip, "environment.json", JsonSerializer.Serialize(BuildEnvironment(appVersion), SerializerOptions));

        foreach (var file in Directory.EnumerateFiles(_paths.TelemetryDirectory, "*.jsonl"))
        {
            // Telemetry captures are copied verbatim, unlike the logs below, which pass through
            // PrivacyScrub.
            AddText(zip, "telemetry/" + Path.GetFileName(file), File.ReadAllText(file));
        }

        foreach (var logName in ToolLogs)
        {
            var path = Path.Combine(_paths.LogsDirectory, logName);
            if (File.Exists(path))
            {
                AddText(zip, "logs/" + logName, PrivacyScrub.Scrub(File.ReadAllText(path)));
            }
        }

        // The project whose editor log was written most recently.
        var project = NewestEditorLogProject();
        if (project is not null)
        {
            AddEditorLog(zip, "logs/telnelin-editor.log", EditorStartupLogMonitor.LogFilePath(project));
            AddEditorLog(zip, "logs/telnelin-editor-prev.log", EditorStartupLogMonitor.PreviousLogFilePath(project));

            // The Doctor verdict for the same project. A failed diagnosis must never fail the
            // whole report: the logs above are already in the zip.
            await AddProjectDoctorAsync(zip, project, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Writes <c>project-doctor.json</c>: the project's folder name, the enumerated issue kinds with
    /// their details, and the project's compile ledger. Nothing is added when no doctor is available.
    /// </summary>
    private async Task AddProjectDoctorAsync(ZipArchive zip, string projectRoot, CancellationToken cancellationToken)
    {
        if (_doctor is null)
        {
            return;
        }

        try
        {
            // Cancellation is not among the caught exceptions, so it propagates and the staged
            // file is deleted only via the caller.
            var diagnosis = await _doctor.DiagnoseAsync(projectRoot, cancellationToken).ConfigureAwait(false);
            var snapshot = new ProjectDoctorSnapshot(
                Schema: 1,
                Project: Path.GetFileName(Path.TrimEndingDirectorySeparator(projectRoot)),
                Issues: diagnosis.Issues.Select(i => new ProjectIssueLine(i.Kind.ToString(), i.Detail)).ToList(),
                CompileErrors: diagnosis.CompileLedger);

            AddText(zip, "project-doctor.json", JsonSerializer.Serialize(snapshot, SerializerOptions));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException or JsonException)
        {
            // A vanished project, or one whose files move under the scan, must not sink the whole
            // report. The other entries are already written and the archive is valid without this one.
        }
    }

    /// <summary>
    /// A capture that does not exist yet is simply absent: the Editor creates these files on demand.
    /// </summary>
    private static void AddEditorLog(ZipArchive zip, string entryName, string path)
    {
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            AddText(zip, entryName, PrivacyScrub.Scrub(BoundedRead(path)));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // An Editor that is mid-restart may hold its log so that even a shared read is refused.
            // The other entries are independent, so one unreadable capture does not sink the whole report.
        }
    }

    /// <summary>
    /// The most recently written editor log across projects that have one. Last-write time is the
    /// selector because the user's question is "the one I am having trouble with", and that is the
    /// one the Editor last touched — not the most recently <i>known</i> project.
    /// </summary>
    private string? NewestEditorLogProject() =>
        (_projects?.GetAll() ?? [])
        .Select(p => p.UnityProjectPath)
        .Where(root => !string.IsNullOrEmpty(root))
        .SelectMany(root => new[]
        {
            (Root: root, Log: EditorStartupLogMonitor.LogFilePath(root)),
            (Root: root, Log: EditorStartupLogMonitor.PreviousLogFilePath(root)),
        })
        .Where(candidate => File.Exists(candidate.Log))
        .OrderByDescending(candidate => File.GetLastWriteTimeUtc(candidate.Log))
        .Select(candidate => candidate.Root)
        .FirstOrDefault();

    /// <summary>
    /// A log is kept whole up to this bound; beyond it, its head and tail are kept with the number of
    /// omitted bytes disclosed between them.
    /// </summary>
    private const int RetainedWholeLogBytes = 256 * 1024;
    private const int RetainedHeadBytes = 64 * 1024;
    private const int RetainedTailBytes = 192 * 1024;

    private static string BoundedRead(string path)
    {
        // FileShare.ReadWrite | FileShare.Delete lets a running Editor keep writing, rotating or
        // deleting its log while it is read here.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        if (stream.Length <= RetainedWholeLogBytes)
        {
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        var head = new byte[RetainedHeadBytes];
        stream.ReadExactly(head);

        var tail = new byte[RetainedTailBytes];
        // Seeking from the end keeps the newest lines, where a startup failure is most likely to
        // appear; the tail gets three times the head's share.
        stream.Seek(-RetainedTailBytes, SeekOrigin.End);
        stream.ReadExactly(tail);

        // Only reached when Length exceeds 256 KiB, which equals head plus tail, so omitted is
        // always at least one byte.
        long omitted = stream.Length - RetainedHeadBytes - RetainedTailBytes;
        // Byte-based head and tail can split a multi-byte UTF-8 character at either cut; GetString
        // then yields a replacement character there. Example: a 300 KiB log keeps 64 KiB + 192 KiB
        // and reports 45056 bytes omitted.
        return $"{Encoding.UTF8.GetString(head)}\n…[{omitted} bytes omitted]…\n{Encoding.UTF8.GetString(tail)}";
    }

    /// <summary>
    /// Recognised by the contents of <c>environment.json</c> — its app version and two of the flags
    /// the report carries — not by the archive's file name, which a user may change. Any archive that
    /// is not one of ours falls through every check and lands on "not a report" rather than raising.
    /// </summary>
    public bool IsSupportReport(string archivePath)
    {
        ArgumentException.ThrowIfNullOrEmpty(archivePath);

        // Non-zip extensions are rejected before opening, so arbitrary files are never parsed as
        // archives.
        if (!string.Equals(Path.GetExtension(archivePath), ".zip", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        try
        {
            using var zip = ZipFile.OpenRead(archivePath);
            var entry = zip.GetEntry("environment.json");
            // The 64 KiB cap keeps a crafted or unrelated archive from making this check read a
            // large entry into memory.
            if (entry is null || entry.Length > 64 * 1024)
            {
                return false;
            }

            using var reader = new StreamReader(entry.Open());
            var contents = reader.ReadToEnd();
            // The serializer writes camelCase names; match those exactly.
            return contents.Contains("\"appVersion\"", StringComparison.Ordinal)
                && contents.Contains("\"detectionTelemetryEnabled\"", StringComparison.Ordinal)
                && contents.Contains("\"sessionReplayEnabled\"", StringComparison.Ordinal);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            return false;
        }
    }

    /// <summary>
    /// Every flag is written regardless of which flags are on, so a support engineer reads the same
    /// shape for a release build as for a maximal debug capture.
    /// </summary>
    private EnvironmentSnapshot BuildEnvironment(string appVersion)
    {
        var settings = _settings.Current;

        return new EnvironmentSnapshot(
            Schema: 1,
            ExportedAt: _time.GetUtcNow().UtcDateTime.ToString("O"),
            AppVersion: appVersion,
            Os: RuntimeInformation.OSDescription,
            Architecture: RuntimeInformation.OSArchitecture.ToString(),
            Runtime: RuntimeInformation.FrameworkDescription,
            UiCulture: System.Globalization.CultureInfo.CurrentUICulture.Name,
            Language: settings.Language,
            AutoUpdateEnabled: settings.AutoUpdateEnabled,
            CrashReportingEnabled: settings.CrashReportingEnabled,
            CrashUploadEnabled: settings.CrashUploadEnabled,
            DetectionTelemetryEnabled: settings.DetectionTelemetryEnabled,
            SessionReplayEnabled: settings.SessionReplayEnabled,
            UsageCountsEnabled: settings.UsageCountsEnabled);
    }

    private static void AddText(ZipArchive zip, string entryName, string content)
    {
        // Disposing the writer closes the entry stream; ZipArchive allows only one open entry in
        // Create mode, so this must finish before the next AddText.
        using var stream = new StreamWriter(zip.CreateEntry(entryName, CompressionLevel.Optimal).Open());
        stream.Write(content);
    }

    private sealed record ProjectDoctorSnapshot(
        int Schema,
        string Project,
        IReadOnlyList<ProjectIssueLine> Issues,
        BridgeCompileLedger CompileErrors);

    private sealed record ProjectIssueLine(string Kind, string Detail);

    private sealed record EnvironmentSnapshot(
        int Schema,
        string ExportedAt,
        string AppVersion,
        string Os,
        string Architecture,
        string Runtime,
        string UiCulture,
        string Language,
        bool AutoUpdateEnabled,
        bool CrashReportingEnabled,
        bool CrashUploadEnabled,
        bool DetectionTelemetryEnabled,
        bool SessionReplayEnabled,
        bool UsageCountsEnabled);
}
