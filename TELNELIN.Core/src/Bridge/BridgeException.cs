using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// A bridge call to the editor failed. The failure is described by a code and by whatever
/// details the editor or the transport could supply.
/// </summary>
public sealed class BridgeException : Exception
{
    public BridgeException(BridgeErrorCode code, string message,
        Exception? inner = null, string? detail = null, string? reason = null,
        string? method = null, string? origin = null, string? dialog = null,
        string? packageFailure = null, EditorDialogContent? dialogContent = null,
        string? replyLength = null,
        IReadOnlyList<StartupCompileError>? compileErrors = null, bool editorKept = false,
        DiskShortfall? lowDisk = null)
        : base(message, inner)
    {
        // Every field is copied through so that WithCompileCulprit can rebuild an identical
        // failure. A new constructor parameter has to be added there too, or the copy will lose
        // it.
        Code = code;
        Detail = detail;
        Reason = reason;
        Method = method;
        Origin = origin;
        Dialog = dialog;
        PackageFailure = packageFailure;
        DialogContent = dialogContent;
        ReplyLength = replyLength;
        // A null list becomes empty, so CompileErrors and CompileRoots never have to be checked
        // for null.
        CompileErrors = compileErrors ?? [];
        EditorKept = editorKept;
        LowDisk = lowDisk;
    }

    public BridgeErrorCode Code { get; }

    /// <summary>
    /// The compile errors the editor reported for startup code, in the order it listed
    /// them. Empty for every other failure.
    /// </summary>
    public IReadOnlyList<StartupCompileError> CompileErrors { get; }

    /// <summary>
    /// The distinct roots those errors came from, in the order they first appeared.
    /// Empty when the compile did not fail startup code.
    /// </summary>
    public IReadOnlyList<string> CompileRoots
    {
        get
        {
            var roots = new List<string>();
            // Deduplicates roots by ordinal comparison, so names differing only in case stay
            // separate, and Distinct keeps first-seen order. A fresh list is built on every read.
            roots.AddRange(CompileErrors.Select(e => e.Root).Distinct(StringComparer.Ordinal));
            return roots.AsReadOnly();
        }
    }

    /// <summary>
    /// The editor is still up after this failure.
    /// </summary>
    public bool EditorKept { get; }

    /// <summary>
    /// The package that broke the compile, when it is known; null everywhere else.
    /// </summary>
    public CompileCulprit? CompileCulprit { get; private init; }

    /// <summary>
    /// A copy of this failure that names the package that broke the compile.
    /// </summary>
    public BridgeException WithCompileCulprit(CompileCulprit culprit) => new(
        Code, Message, InnerException, Detail, Reason, Method, Origin, Dialog, PackageFailure,
        DialogContent, ReplyLength, CompileErrors, EditorKept, LowDisk)
    {
        CompileCulprit = culprit,
        RootMiss = RootMiss,
    };

    /// <summary>
    /// Why a named scene root was not found, when the editor reported it. Null on every
    /// other failure.
    /// </summary>
    public BridgeRootMiss? RootMiss { get; init; }

    /// <summary>
    /// The text of the editor dialog this failure came from, when there was one.
    /// </summary>
    public string? Dialog { get; }

    /// <summary>
    /// The parse detail of a package the editor refused, when this failure traces to one.
    /// Null on every other failure.
    /// </summary>
    public string? PackageFailure { get; }

    /// <summary>
    /// The parts of that editor dialog, kept apart. Null when there was no dialog.
    /// </summary>
    public EditorDialogContent? DialogContent { get; }

    /// <summary>
    /// How short the disk was, when this is a low-disk refusal. Null on every other failure.
    /// </summary>
    public DiskShortfall? LowDisk { get; }

    public string? Detail { get; }

    /// <summary>
    /// The size bucket of a reply that was cut short on the wire. Null unless the failure
    /// is a cut-off reply.
    /// </summary>
    public string? ReplyLength { get; }

    /// <summary>The request a peer error came back for, when it was a method call.</summary>
    public string? Method { get; }

    /// <summary>The editor launch mode a peer error was answered under, when known.</summary>
    public string? Origin { get; }
    public string? Reason { get; }

    /// <summary>
    /// The editor was stopped by TELNELIN itself.
    /// </summary>
    public bool IsStoppedByTelnelin => Reason == "stoppedByTelnelin";

    /// <summary>
    /// Relaunching cannot help, or the editor could not start
    /// (<see cref="EditorStartReason.All"/>).
    /// </summary>
    public bool IsStartFailure =>
        RelaunchCannotHelp(Code) || Reason is { } r && EditorStartReason.All.Contains(r);

    /// <summary>
    /// True for a cancellation, or for a failure caused by TELNELIN stopping the editor.
    /// </summary>
    public static bool IsCancellation(Exception exception) =>
        exception is OperationCanceledException || (exception is BridgeException b && b.IsStoppedByTelnelin);

    /// <summary>The journal name for this failure.</summary>
    public string JournalCode => JournalCodeOf(Code);

    /// <summary>Maps a bridge error code to its journal name, prefixed with "Bridge" once.</summary>
    public static string JournalCodeOf(BridgeErrorCode code)
    {
        string name = code.ToString();
        // Codes already named "Bridge…" are kept as they are, so the prefix is never doubled. For
        // example, Timeout becomes BridgeTimeout and BridgeDown stays BridgeDown.
        return name.StartsWith("Bridge", StringComparison.Ordinal) ? name : $"Bridge{name}";
    }

    /// <summary>
    /// Relaunching cannot help for WrongProject or for any code from ScriptError through
    /// ReplyTooLarge. This range depends on the enum's declared order, so adding or reordering
    /// members between those two changes the result.
    /// </summary>
    public static bool RelaunchCannotHelp(BridgeErrorCode code) => code is BridgeErrorCode.WrongProject or (>= BridgeErrorCode.ScriptError and <= BridgeErrorCode.ReplyTooLarge);
}
