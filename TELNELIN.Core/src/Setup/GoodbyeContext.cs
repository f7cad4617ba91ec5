using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Setup;

/// <summary>
/// What the goodbye survey is told about this install: the problems it hit (newest first, each
/// with a count), the outcome of the last editor start and the Unity it targeted. Written by
/// <see cref="GoodbyeContextJournal"/>, read back by the survey.
/// </summary>
public static partial class GoodbyeContext
{
    /// <summary>One problem token and how often it was hit (at most 99).</summary>
    public sealed record Problem(string Token, int Count);

    /// <summary>The whole file.</summary>
    public sealed record Snapshot(IReadOnlyList<Problem> Problems, string? Editor, string? Unity)
    {
        /// <summary>Nothing recorded.</summary>
        public static Snapshot Empty { get; } = new([], null, null);
    }

    /// <summary>camelCase names, nulls left out.</summary>
    public static JsonSerializerOptions SerializerOptions { get; } = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>The stored snapshot; <see cref="Snapshot.Empty"/> when the file is missing or unreadable.</summary>
    public static Snapshot Read(string file)
    {
        try
        {
            var snapshot = JsonSerializer.Deserialize<Snapshot>(File.ReadAllText(file), SerializerOptions);
            return snapshot is null ? Snapshot.Empty : snapshot with { Problems = snapshot.Problems ?? [] };
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            return Snapshot.Empty;
        }
    }

    /// <summary>True for a Unity version string such as <c>2022.3.22f1</c>.</summary>
    public static bool IsUnity(string? value) => value is not null && UnityVersion().IsMatch(value);

    /// <summary>
    /// The outcome an editor-start event reports: <c>started</c> for <c>EditorStartSucceeded</c>,
    /// the event's reason (or <c>failed</c>) for <c>EditorStartFailed</c>; null for any other event.
    /// </summary>
    public static string? EditorOutcome(string name, IReadOnlyDictionary<string, string>? data) => name switch
    {
        "EditorStartSucceeded" => "started",
        "EditorStartFailed" => data is not null && data.TryGetValue("reason", out var reason) && reason.Length > 0 ? reason : "failed",
        _ => null,
    };

    /// <summary>The token a problem is counted under: its kind, with the event's error code when it has one.</summary>
    public static string? ProblemToken(ProblemKind problem, IReadOnlyDictionary<string, string>? data)
    {
        var kind = problem.ToString();
        return data is not null && data.TryGetValue("error", out var error) && error.Length > 0 ? kind + ":" + error : kind;
    }

    [GeneratedRegex(@"^\d{4}\.\d+\.\d+[abfp]\d+$")]
    private static partial Regex UnityVersion();
}
