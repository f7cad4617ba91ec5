namespace TELNELIN.Core.Telemetry;

/// <summary>
/// Which journal events mark a milestone or a successful upload.
///
/// Pure mapping, on purpose: it decides nothing about delivery, rate, or
/// whether anybody opted in. Those belong to <see cref="UsageCounter"/>,
/// which is what <see cref="UsageJournal"/> calls.
/// </summary>
public static class UsageCatalog
{
    /// <summary>The milestone a journal event reports, if it reports one.</summary>
    public static UsageMilestone? Classify(
        string name, IReadOnlyDictionary<string, string>? data) => name switch
    {
        "CreateFinished" when Value(data, "outcome") == "done"
            => UsageMilestone.SetupDone,

        "PreviewStarted" => UsageMilestone.FirstAvatarOpened,

        "UploadFinished" when Value(data, "status") == "Succeeded"
            => UsageMilestone.FirstUploadSucceeded,

        _ => null,
    };

    /// <summary>The kind of upload a successful upload event reports, if this is one.</summary>
    public static UsageUpload? Upload(
        string name, IReadOnlyDictionary<string, string>? data) =>
        name is "UploadFinished" && Value(data, "status") == "Succeeded"
            ? Value(data, "upload") switch
            {
                "new" => UsageUpload.New,
                "update" => UsageUpload.Update,
                _ => null,
            }
            : null;

    /// <summary>
    /// Yields null for a missing data dictionary or a missing key, so a classification comparing
    /// against a literal simply fails rather than throwing.
    /// </summary>
    private static string? Value(IReadOnlyDictionary<string, string>? data, string key) =>
        data is not null && data.TryGetValue(key, out var value) ? value : null;
}
