using System.Text.Json;
using System.Text.Json.Serialization;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// Records what the goodbye survey needs to know but cannot learn for itself: the
/// outcome of the last editor start, which Unity it targeted, and which problems
/// this install hit and how often.
///
/// <para>Wraps the session journal: every event is passed on first, then mirrored
/// into a small goodbye-context file. Nothing is kept while the goodbye survey is
/// turned off.</para>
/// </summary>
public sealed class GoodbyeContextJournal : ISessionJournal
{
    public GoodbyeContextJournal(ISessionJournal inner, IAppSettingsService settings, string file)
    {
        this.inner = inner;
        this.settings = settings;
        this.file = file;
        countedThisSession = new(StringComparer.Ordinal);
    }

    /// <summary>The App-side wiring: <c>Telemetry/goodbye-context.json</c> under the
    /// app's paths.</summary>
    public GoodbyeContextJournal(ISessionJournal inner, IAppSettingsService settings, AppPaths paths)
        : this(inner, settings, Path.Combine(paths.TelemetryDirectory, "goodbye-context.json"))
    {
    }

    public void Record(JournalEventKind kind, string name, IReadOnlyDictionary<string, string>? data = null)
    {
        // The inner journal is always written first and whatever the settings say; only the mirror
        // depends on the survey setting.
        inner.Record(kind, name, data);
        try
        {
            Observe(name, data);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            // Losing the mirror must never cost the caller the journal line it
            // just wrote.
        }
    }

    private readonly System.Threading.Lock gate = new();
    private readonly ISessionJournal inner;
    private readonly IAppSettingsService settings;
    private readonly string file;
    private readonly System.Collections.Generic.HashSet<string> countedThisSession;
    private bool clearedWhileOff;

    /// <summary>Classifies one finished event and, when it names a problem, an editor
    /// outcome or a Unity, merges it into the file. While the survey is off the file
    /// is deleted once and nothing is written.</summary>
    private void Observe(string name, IReadOnlyDictionary<string, string>? data)
    {
        var problem = ProblemCatalog.Classify(name, data);
        var outcome = Setup.GoodbyeContext.EditorOutcome(name, data);
        var unity = UnityOf(name, data);
        if (problem is null && outcome is null && unity is null)
        {
            return;
        }

        using var scope = gate.EnterScope();
        if (!settings.Current.GoodbyeSurveyEnabled)
        {
            if (!clearedWhileOff)
            {
                // The file is deleted once per off period; the flag is reset when the survey is
                // turned back on, so a later switch-off deletes it again.
                clearedWhileOff = true;
                File.Delete(file);
            }

            return;
        }

        clearedWhileOff = false;

        // A token counts once per session: a retry that hits the same problem again is
        // still one problem.
        var token = problem is null ? null : Setup.GoodbyeContext.ProblemToken(problem.Value, data);
        if (token is not null && countedThisSession.Contains(token))
        {
            token = null;
        }

        var current = Setup.GoodbyeContext.Read(file);

        // A new outcome or Unity replaces the stored one; otherwise the stored value stays.
        var snapshot = new Setup.GoodbyeContext.Snapshot(
            token is null ? current.Problems : Counted(current.Problems, token),
            outcome ?? current.Editor,
            unity ?? current.Unity);
        // Problems are compared by reference: Counted always builds a new list, so the write is
        // skipped only when nothing changed.
        if (snapshot.Editor == current.Editor && snapshot.Unity == current.Unity && ReferenceEquals(snapshot.Problems, current.Problems))
        {
            return;
        }

        Write(snapshot);

        // The token counts NOW, after the write: its own miss (full disk, a process that
        // died mid-write) must not leave the session gated on a count the file never made.
        if (token is not null)
        {
            countedThisSession.Add(token);
        }
    }

    /// <summary>
    /// The Unity an event is attributed to: the one an <c>EditorStartRequested</c> event
    /// names, or <c>none</c> when the event's reason is <c>unityMissing</c>.
    /// </summary>
    private static string? UnityOf(string name, IReadOnlyDictionary<string, string>? data)
    {
        if (data is null)
        {
            return null;
        }

        if (name == "EditorStartRequested" && data.TryGetValue("unity", out var unity) && Setup.GoodbyeContext.IsUnity(unity))
        {
            return unity;
        }

        return data.TryGetValue("reason", out var reason) && reason == "unityMissing" ? "none" : null;
    }

    private static List<Setup.GoodbyeContext.Problem> Counted(IReadOnlyList<Setup.GoodbyeContext.Problem> problems, string token)
    {
        // Worked example: an existing count of 98 becomes 99, and it then stays at 99.
        var count = problems.FirstOrDefault(p => p.Token == token)?.Count ?? 0;
        List<Setup.GoodbyeContext.Problem> updated =
        [
            new(token, Math.Min(count + 1, 99))
        ];
        // The newest token goes first, and at most 4 others are kept, so the list never holds more
        // than 5 problems.
        updated.AddRange(problems.Where(p => p.Token != token).Take(4));
        return updated;
    }

    private void Write(Setup.GoodbyeContext.Snapshot snapshot)
    {
        // Temp-then-rename: a process that dies mid-write leaves the most recent
        // complete snapshot.
        var temporary = file + ".tmp";
        try
        {
            File.WriteAllText(temporary, JsonSerializer.Serialize(snapshot, Setup.GoodbyeContext.SerializerOptions));
            // The overwrite swaps the new snapshot in by rename, so a reader sees either the old
            // complete file or the new one.
            File.Move(temporary, file, overwrite: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Record() absorbs this; rethrowing keeps a failed write from counting
            // the token.
            File.Delete(temporary);
            throw;
        }
    }
}
