using System.Globalization;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Setup;

/// <summary>
/// A refusal of one setup step: which refusal it is, in English, and the token a page explaining it is keyed
/// on. The English is what a person reads; don't change it without checking who shows it.
/// </summary>
public sealed class SetupStepException : InvalidOperationException
{
    /// <summary>The token for a step refused for lack of disk space. One spelling, for the same reason
    /// <see cref="Token"/> is one function — the preflight page and the diagnostics must not be able to come to
    /// disagree about which failure had it.</summary>
    public const string EditorInstallLowDiskToken = "editorInstallLowDisk";

    /// <summary>The requirement this refusal failed. The message is English by construction; this is the part
    /// <see cref="Token"/> spells, so a page can ask whether two failures are the same one.</summary>
    public SetupStepReason Reason { get; }

    /// <summary>The exit code isn't in the message's own words: the message is what the screen shows, and a raw
    /// exit code is diagnostic detail.</summary>
    public int? ExitCode { get; }

    /// <summary>What vrc-get reported, where the step has one to report. Null elsewhere.</summary>
    public VrcGetFailure? VrcGet { get; init; }

    /// <summary>The facts of an editor install through the hub, where there was one. A setup catch that rethrows a
    /// different <see cref="SetupStepException"/> must carry it, or the record disappears at the first wrap.</summary>
    public HubEditorInstallFacts? HubInstall { get; init; }

    /// <summary>The space the step was short of, where it refused for lack of disk space.</summary>
    public DiskShortfall? LowDisk { get; init; }

    /// <summary>The leftover directory that was moved aside, as data, so readers need not scrape the inner message
    /// for the path.</summary>
    public string? MovedLeftover { get; init; }

    /// <summary>
    /// Reason and exit code also go into the message through Describe, so the text alone still
    /// names the token after the exception is logged as a string.
    /// </summary>
    public SetupStepException(SetupStepReason reason, string message, int? exitCode = null, Exception? innerException = null)
        : base(Describe(reason, message, exitCode), innerException)
    {
        Reason = reason;
        ExitCode = exitCode;
    }

    /// <summary>The token a diagnostics bundle records, rather than the English string the user saw.</summary>
    public string ReasonToken => Token(Reason);

    /// <summary>
    /// Throws for a reason without a token, so a new enum value with no arm fails at the first
    /// Token call, and also when All is built.
    /// </summary>
    public static string Token(SetupStepReason reason) => reason switch
    {
        SetupStepReason.EditorNotPresentAfterInstall => "editorNotPresentAfterInstall",
        SetupStepReason.EditorInstallFailed => "editorInstallFailed",
        SetupStepReason.EnvNotReady => "envNotReady",
        SetupStepReason.VrcGetMissing => "vrcGetMissing",
        SetupStepReason.VrcGetHashMismatch => "vrcGetHashMismatch",
        SetupStepReason.VrcGetRepoFailed => "vrcGetRepoFailed",
        SetupStepReason.VrcGetInstallFailed => "vrcGetInstallFailed",
        SetupStepReason.VrcGetResolveFailed => "vrcGetResolveFailed",
        SetupStepReason.BridgeBundleMissing => "bridgeBundleMissing",
        SetupStepReason.BridgeBundleMismatch => "bridgeBundleMismatch",
        SetupStepReason.BundledDataMissing => "bundledDataMissing",
        SetupStepReason.ProjectDirNotEmpty => "projectDirNotEmpty",
        SetupStepReason.InstallerSignatureInvalid => "installerSignatureInvalid",
        SetupStepReason.InstallerSignerMismatch => "installerSignerMismatch",
        SetupStepReason.ProcessNotStarted => "processNotStarted",
        SetupStepReason.EditorRemoveFailed => "editorRemoveFailed",
        SetupStepReason.EditorInstallLowDisk => EditorInstallLowDiskToken,
        SetupStepReason.EditorEvidenceUnconfirmed => "editorEvidenceUnconfirmed",
        SetupStepReason.EditorEvidenceChanged => "editorEvidenceChanged",
        SetupStepReason.EditorEvidenceStatError => "editorEvidenceStatError",
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, null),
    };

    /// <summary>
    /// Walks only the InnerException chain, outermost first, so the outermost SetupStepException
    /// wins; an AggregateException's other inner exceptions are not searched.
    /// </summary>
    public static SetupStepException? Find(Exception? exception)
    {
        for (var cursor = exception; cursor is not null; cursor = cursor.InnerException)
        {
            if (cursor is SetupStepException typed) return typed;
        }

        return null;
    }

    /// <summary>
    /// Invariant culture keeps the exit code in plain digits, e.g. "Install failed (reason
    /// editorInstallFailed, exit 3)".
    /// </summary>
    private static string Describe(SetupStepReason reason, string message, int? exitCode)
        => string.Create(CultureInfo.InvariantCulture,
            $"{message} (reason {Token(reason)}{(exitCode is { } code ? $", exit {code}" : string.Empty)})");

    /// <summary>Every token <see cref="Token"/> can produce — the closed set a diagnostics bundle is read
    /// against.</summary>
    public static IReadOnlySet<string> All { get; } = Enum.GetValues<SetupStepReason>()
        .Select(Token).ToHashSet(StringComparer.Ordinal);
}
