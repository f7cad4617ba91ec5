using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Import;

/// <summary>
/// The <see cref="IDetectionTelemetry"/> implementation that writes where the detection is still
/// too often wrong.
/// </summary>
/// <remarks>
/// <para>
/// Tolerant read: analyses tools should ignore unknown fields and unexpected line shapes. Lines
/// are only ever appended, and each one carries a schema version (field
/// <c>schema</c>), so old lines are never rewritten.
/// </para>
/// <para>
/// Privacy: base slugs pass through <see cref="MaskSlug"/> before they are written. A universal
/// base is rendered as <c>"(none)"</c>, a base the registrar lists as user-registered as
/// <c>"(new)"</c>; any other slug is written as it is.
/// </para>
/// </remarks>
public sealed partial class DetectionTelemetryService : IDetectionTelemetry
{
    /// <summary>
    /// Nulls are left out of each line, so a flag set to null below does not appear at all, and
    /// readers must treat a missing flag as false. Enums are written by member name, so renaming an
    /// enum member changes what appears in new lines.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    // The single write gate.
    private readonly object _gate = new();
    private readonly TimeProvider _time;

    private AppPaths _paths;
    private IAppSettingsService _settings;
    private IBaseRegistrar? _userBases;

    /// <summary>
    /// Creates the service.
    /// </summary>
    /// <param name="paths">The app folder.</param>
    /// <param name="settings">The settings store, the single read/write path of the settings.</param>
    /// <param name="timeProvider">
    /// The clock for the record date; the system clock when omitted. Injectable so a test has a
    /// stable date.
    /// </param>
    /// <param name="userBases">
    /// The base registrar, so the record can mask a user-registered base. Optional; without it no
    /// slug is masked as user-registered.
    /// </param>
    public DetectionTelemetryService(AppPaths paths, IAppSettingsService settings, TimeProvider? timeProvider = null, IBaseRegistrar? userBases = null)
    {
        _paths = paths;
        _settings = settings;
        _userBases = userBases;
        // The system clock is used when none is injected.
        _time = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Each record kind goes to its own file, so each file holds only one line shape per schema
    /// version.
    /// </summary>
    private string ReportFile => Path.Combine(_paths.TelemetryDirectory, "detection-fallbacks.jsonl");

    private string ShaderReportFile => Path.Combine(_paths.TelemetryDirectory, "shader-dependencies.jsonl");

    private string OutcomeReportFile => Path.Combine(_paths.TelemetryDirectory, "detection-outcomes.jsonl");

    /// <inheritdoc />
    public void RecordResolution(DetectionResult verdict, DetectionResolution resolution)
        => Capture(verdict, resolution, reassigned: false);

    /// <inheritdoc />
    public void RecordReassignment(DetectionResult verdict, DetectionResolution resolution)
        => Capture(verdict, resolution, reassigned: true);

    /// <summary>
    /// The shared signature build: the verdict as detection produced it plus what the user's
    /// resolution pick changed, as text only.
    /// </summary>
    /// <param name="verdict">The locked verdict the prompt resolved.</param>
    /// <param name="resolution">The user's pick in it.</param>
    /// <param name="reassigned">
    /// Distinguishes an initial import pick from a Reassign on a project already in the library.
    /// </param>
    private void Capture(DetectionResult verdict, DetectionResolution resolution, bool reassigned)
    {
        // Arguments are checked before the setting, so a null argument throws even when telemetry
        // is off.
        ArgumentNullException.ThrowIfNull(verdict);
        ArgumentNullException.ThrowIfNull(resolution);

        // The setting is read on every call, so turning telemetry on or off takes effect from the
        // next record without recreating the service.
        if (!_settings.Current.DetectionTelemetryEnabled)
        {
            return;
        }

        // Optional flags are written as true or null, never as false, so that the options above
        // omit them and keep each line short. The required booleans (HadMainPrefab, PickedPrefab)
        // always appear.
        var record = new FallbackRecord(
            Schema: 1,
            RecordedAt: _time.GetUtcNow().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            Verdict: new VerdictSignature(
                Category: verdict.Category,
                Confidence: Math.Round(verdict.Confidence, 2),
                Tier: verdict.Tier,
                TargetBase: MaskSlug(verdict.TargetBase),
                TargetBaseCandidates: [.. verdict.TargetBaseCandidates.Select(MaskSlug)],
                PrefabCandidates: verdict.CandidatePrefabPaths.Count,
                HadMainPrefab: verdict.MainPrefabPath is not null,
                BaseUnknown: verdict.BaseUnknown ? true : null,
                ResolvedByUser: verdict.ResolvedByUser ? true : null,
                TargetBaseFromProject: verdict.TargetBaseFromProject ? true : null),
            Shape: verdict.Shape,
            Resolution: new ResolutionSignature(
                Category: resolution.Category,
                TargetBase: resolution.NewBaseName is not null
                    ? "(new)"
                    : resolution.DetectedBases
                        ? "(detected)"
                        : resolution.TargetBase is "" ? "(none)" : MaskSlug(resolution.TargetBase),
                PickedPrefab: resolution.MainPrefabPath is not null,
                NotAnAsset: resolution.NotAnAsset ? true : null,
                NewBaseRegistered: resolution.NewBaseName is not null ? true : null,
                Reassigned: reassigned ? true : null));

        Append(ReportFile, record);
    }

    /// <summary>
    /// Renders a base slug for the signature: a universal base becomes <c>"(none)"</c>, a base the
    /// registrar lists as user-registered becomes <c>"(new)"</c>, any other slug stays as it is and
    /// a null slug stays null.
    /// </summary>
    private string? MaskSlug(string? slug)
    {
        if (slug is null)
        {
            return null;
        }

        // This is checked before the registrar, so a universal slug is always rendered "(none)"
        // and never "(new)".
        if (TargetBases.IsUniversal(slug))
        {
            return "(none)";
        }

        // With no registrar, the comparison with true is false, so the slug is written as it is.
        // Comparing with true also covers a null result from the null-conditional call.
        return _userBases?.IsUserRegistered(slug) == true ? "(new)" : slug;
    }

    /// <inheritdoc />
    public void RecordShaderDependencies(DetectionResult verdict)
    {
        // This check runs before the setting check, so a null verdict throws even when telemetry
        // is off.
        ArgumentNullException.ThrowIfNull(verdict);

        // Nothing to record when telemetry is off or the verdict carries no shaders.
        if (!_settings.Current.DetectionTelemetryEnabled || verdict.ShaderDependencies.Count == 0)
        {
            // A verdict with no shaders writes no line at all, rather than a line with an empty
            // list.
            return;
        }

        // The record keeps only the counts: no path, no material GUID.
        var record = new ShaderRecord(
            Schema: 1,
            RecordedAt: _time.GetUtcNow().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            Category: verdict.Category,
            Tier: verdict.Tier,
            Shaders: [.. verdict.ShaderDependencies.Select(d => new ShaderSignature(
                Family: d.Family,
                Version: d.Version,
                Kind: d.Kind,
                IsPro: d.IsPro,
                MaterialCount: d.MaterialCount,
                LockedMaterialCount: d.LockedMaterialCount))]);

        Append(ShaderReportFile, record);
    }

    /// <inheritdoc />
    public void RecordDetection(DetectionResult verdict, bool redetected)
    {
        // This check runs before the setting check, so a null verdict throws even when telemetry
        // is off.
        ArgumentNullException.ThrowIfNull(verdict);

        if (!_settings.Current.DetectionTelemetryEnabled)
        {
            return;
        }

        var record = new OutcomeRecord(
            Schema: 1,
            RecordedAt: _time.GetUtcNow().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            Category: verdict.Category,
            Confidence: Math.Round(verdict.Confidence, 2),
            Tier: verdict.Tier,
            TargetBase: MaskSlug(verdict.TargetBase),
            TargetBaseCandidates: [.. verdict.TargetBaseCandidates.Select(MaskSlug)],
            BaseUnknown: verdict.BaseUnknown ? true : null,
            Redetected: redetected ? true : null,
            TargetBaseFromProject: verdict.TargetBaseFromProject ? true : null,
            Shape: verdict.Shape);

        Append(OutcomeReportFile, record);
    }

    // The wire shape of a detection-outcomes.jsonl line (schema 1). One line per recorded detection.
    [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Record hierarchies are inherently unsealed; the generated Equals uses EqualityContract and compares within the runtime type.")]
    private sealed record OutcomeRecord(
        int Schema,
        string RecordedAt,
        AssetCategory Category,
        double Confidence,
        DetectionTier Tier,
        string? TargetBase,
        IReadOnlyList<string> TargetBaseCandidates,
        bool? BaseUnknown,
        bool? Redetected,
        bool? TargetBaseFromProject,
        DetectionShape Shape);

    // The wire shape of a detection-fallbacks.jsonl line (schema 1). Every slug passes through
    // MaskSlug first.
    [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Record hierarchies are inherently unsealed; the generated Equals uses EqualityContract and compares within the runtime type.")]
    private sealed record FallbackRecord(
        int Schema,
        string RecordedAt,
        VerdictSignature Verdict,
        DetectionShape Shape,
        ResolutionSignature Resolution);

    /// <summary>
    /// This is nested under Verdict in a fallback line. Candidate prefabs are written as a count
    /// and the main prefab as a flag, never as paths.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Record hierarchies are inherently unsealed; the generated Equals uses EqualityContract and compares within the runtime type.")]
    private sealed record VerdictSignature(
        AssetCategory Category,
        double Confidence,
        DetectionTier Tier,
        string? TargetBase,
        IReadOnlyList<string> TargetBaseCandidates,
        int PrefabCandidates,
        bool HadMainPrefab,
        bool? BaseUnknown,
        bool? ResolvedByUser,
        bool? TargetBaseFromProject);

    // The wire shape of a shader-dependencies.jsonl line (schema 1). One record per detected
    // import: counts only (no path, no file name, no material GUID).
    [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Record hierarchies are inherently unsealed; the generated Equals uses EqualityContract and compares within the runtime type.")]
    private sealed record ShaderRecord(
        int Schema,
        string RecordedAt,
        AssetCategory Category,
        DetectionTier Tier,
        IReadOnlyList<ShaderSignature> Shaders);

    /// <summary>
    /// This is nested under Resolution in a fallback line. Category is nullable and is left out of
    /// the line when it is null.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Record hierarchies are inherently unsealed; the generated Equals uses EqualityContract and compares within the runtime type.")]
    private sealed record ResolutionSignature(
        AssetCategory? Category,
        string? TargetBase,
        bool PickedPrefab,
        bool? NotAnAsset,
        bool? NewBaseRegistered,
        bool? Reassigned);

    /// <summary>
    /// This is one entry of the Shaders list. A null Version is left out of the entry.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Record hierarchies are inherently unsealed; the generated Equals uses EqualityContract and compares within the runtime type.")]
    private sealed record ShaderSignature(
        ShaderFamily Family,
        string? Version,
        ShaderDependencyKind Kind,
        bool IsPro,
        int MaterialCount,
        int LockedMaterialCount);
}
