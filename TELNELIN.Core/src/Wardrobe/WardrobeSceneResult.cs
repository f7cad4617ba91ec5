using TELNELIN.Core.Bridge;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Wardrobe;

/// <summary>Why a wardrobe bottom could not be taken all the way to play.</summary>
public sealed partial record WardrobeCompileFailure(
    string PackagePath,
    IReadOnlyList<BridgeCompileError> Errors,
    int ErrorCount,
    IReadOnlyList<string> ImportedEntries)
{
    /// <summary>Most named errors a user actually needs to see — enough to name the bad file, no more.</summary>
    public const int MaxNamedErrors = 8;

    /// <summary>Whether any error of the rejected build names Udon in its file or its message.</summary>
    public bool ReferencesUdon =>
        Errors.Any(e => UdonMention().IsMatch(e.File) || UdonMention().IsMatch(e.Message));

    /// <summary>
    /// The lookbehind rejects a letter before the match and the lookahead only a lowercase letter
    /// after, so "Udon" and "UdonSharp" both count while a word merely ending or continuing in
    /// lowercase, such as "Udons", does not; matching is case-sensitive and culture-invariant.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("(?<![A-Za-z])Udon(?![a-z])", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex UdonMention();

    /// <summary>What the rollback removed, or <c>null</c> when none is recorded.</summary>
    public WardrobeRollbackResult? Rollback { get; init; }

    /// <summary>Whether a colliding file was left untouched.</summary>
    public bool KeptExistingFiles { get; init; }

    /// <summary>How many package entries were kept.</summary>
    public int KeptEntries { get; init; }

    /// <summary>Every <c>file(line,col)</c> error the compiler printed.</summary>
    public IReadOnlyList<BridgeCompileError> AllNamedErrors { get; init; }

    /// <summary>Roots the rejected build reported errors under.</summary>
    public IReadOnlyList<string> Roots =>
        [.. Errors.Select(e => e.Root).Distinct(StringComparer.Ordinal)];

    /// <summary>Roots the imported entries belong to.</summary>
    public IReadOnlyList<string> ImportedRoots =>
        [.. ImportedEntries.Select(ProjectRoots.OwningRoot).Distinct(StringComparer.OrdinalIgnoreCase)];

    /// <summary>A one-line, messageable account of what it found.</summary>
    public string Summary => BridgeCompileError.Summarize(Errors, ErrorCount);
}

/// <summary>What removing a just-imported wardrobe bottom actually did to the project.</summary>
public sealed record WardrobeRollbackResult(
    IReadOnlyList<string> RemovedRoots,
    IReadOnlyList<string> FailedRoots,
    bool? CompileFailed,
    int? CompileErrors)
{
    /// <summary>Whether the removal left the project compiling again.</summary>
    public bool Healed => CompileFailed == false;
}

/// <summary>A wardrobe action that could not run to its end.</summary>
public sealed class WardrobeException : Exception
{
    /// <summary>The scene roots that came with the failure, empty when there are none.</summary>
    public IReadOnlyList<string> SceneRoots { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Error is fixed at construction; every other detail is optional and set through initializers,
    /// so any of them may be null or empty on a given exception.
    /// </summary>
    public WardrobeException(WardrobeError error, string message, Exception? inner = null)
        : base(message, inner) => Error = error;

    /// <summary>
    /// The kind of failure, which decides which of the optional properties below a caller can
    /// expect to be filled.
    /// </summary>
    public WardrobeError Error { get; }

    /// <summary>The rejected build's compiler errors, for each action that failed one.</summary>
    public WardrobeCompileFailure? CompileFailure { get; init; }

    /// <summary>Why a scene could not be promoted, or <c>null</c> when it simply was not asked.</summary>
    public ScenePromotionRefusal? PromotionRefusal { get; init; }

    /// <summary>How far an imported-then-compile-failed bottom was rolled back, when it was.</summary>
    public WardrobeRollbackResult? Rollback { get; init; }

    /// <summary>The refusal's reason, for the action that carries one.</summary>
    public string? Reason { get; init; }

    /// <summary>The scene facts that came with a <c>SceneNotPlayable</c> refusal.</summary>
    public ScenePromotionFacts? SceneFacts { get; init; }

    /// <summary>The bottom named in the error, as the caller passed it.</summary>
    public string? Subject { get; init; }
}
