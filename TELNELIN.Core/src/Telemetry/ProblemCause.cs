namespace TELNELIN.Core.Telemetry;

/// <summary>
/// What is actually wrong with a classified problem, built from the values its journal
/// event carries.
/// </summary>
public static class ProblemCause
{
    /// <summary>The longest cause that is reported.</summary>
    public const int MaxLength = 200;

    /// <summary>
    /// The cause of one classified problem, or <c>null</c> when there is none.
    /// </summary>
    public static string? Of(ProblemKind kind, IReadOnlyDictionary<string, string> data)
    {
        ArgumentNullException.ThrowIfNull(data);

        if (kind == ProblemKind.SessionEndedUnclean)
        {
            return SessionEndCause(data);
        }

        // The value that says what went wrong comes first; the setup stage is added
        // only when there is such a value.
        string? problem = CauseKeys.Select(key => Value(data, key)).FirstOrDefault(value => value is not null);
        // The stage is only added when it names a real SetupStage, so a free-form stage string is
        // never reported.
        string? qualifier = problem is not null && StageNamesTheStep.Contains(kind)
            ? Value(data, "stage") is string stage && SetupStages.Contains(stage) ? stage : null
            : null;

        // The qualifier keys always, op/method only for the kinds that name them.
        string[] keys =
        [
            .. OpNamesTheStep.Contains(kind) ? new[] { "op" } : [],
            .. MethodNamesTheCall.Contains(kind) ? new[] { "method" } : [],
            .. QualifierKeys,
        ];

        // Order is problem, op, method, qualifiers, stage. Missing and "no answer" values are
        // skipped, so e.g. error "Timeout", reason "lowMem", uploadCause "unknown" gives
        // "Timeout:lowMem".
        var cause = string.Join(':', keys.Select(key =>
            {
                var value = Value(data, key);
                return value is not null && (!UnqualifiedValues.TryGetValue(key, out var bare) || value != bare)
                    ? value
                    : null;
            })
            .Prepend(problem)
            .Append(qualifier)
            .OfType<string>());
        // An empty cause and one over 200 characters both yield null; the cause is dropped, not
        // cut short.
        return cause.Length is > 0 and <= MaxLength ? cause : null;
    }

    /// <summary>
    /// The step the session was on when it ended, with <c>:crash</c> when it crashed.
    /// </summary>
    static string? SessionEndCause(IReadOnlyDictionary<string, string> data)
    {
        if (Value(data, "lastPhase") is not string phase)
        {
            return null;
        }

        var cause = Value(data, "endedBy") == "crash" ? phase + ":crash" : phase;
        // Same length rule as Of: too long means no cause rather than a truncated one.
        return cause.Length <= MaxLength ? cause : null;
    }

    /// <summary>
    /// An empty value counts as absent, so an empty error lets the next cause key be used.
    /// </summary>
    static string? Value(IReadOnlyDictionary<string, string> data, string key)
        => data.TryGetValue(key, out var value) && value.Length > 0 ? value : null;

    /// <summary>Keys that say what went wrong, in order of preference.</summary>
    static readonly string[] CauseKeys = ["error", "errorType", "code", "state", "outcome"];

    /// <summary>Keys whose values qualify the cause.</summary>
    static readonly string[] QualifierKeys = ["reason", "hubVerdict", "dialog", "culprit", "uploadCause", "startPhase"];

    /// <summary>Values whose meaning is "no answer".</summary>
    static readonly Dictionary<string, string> UnqualifiedValues = new(StringComparer.Ordinal)
    {
        ["uploadCause"] = "unknown", ["startPhase"] = "unknown",
    };

    static readonly HashSet<ProblemKind> OpNamesTheStep = [ProblemKind.TransformSyncFailed];

    static readonly HashSet<ProblemKind> MethodNamesTheCall = [ProblemKind.PreviewFailed];

    static readonly HashSet<ProblemKind> StageNamesTheStep = [ProblemKind.SetupFailed];

    static readonly HashSet<string> SetupStages = new(Enum.GetNames<TELNELIN.Core.Setup.SetupStage>(), StringComparer.Ordinal);
}
