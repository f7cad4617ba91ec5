namespace TELNELIN.Core.Bridge;

using System.Collections.Generic;

/// <summary>
/// <para>The outcome of an asset import followed by a script-compile check.</para>
/// <para>
/// Carries the import outcome, whether the scripts compiled, and the compile details
/// reported by Unity - the error count and the structured diagnostics.
/// </para>
/// </summary>
/// <param name="Note">
/// A human-readable account of the outcome, for the caller to show; what a caller parses, it uses the other fields.
/// </param>
/// <param name="Import">
/// The outcome of the import wait alone, independent of
/// <paramref name="Compiled"/>.
/// </param>
/// <param name="Compiled">True when Unity reloaded the scripts and recorded no compile failure.</param>
/// <param name="CompileFailed">
/// True when Unity recorded a script-compile failure; null if
/// the project has not compiled at all. Null is not a pass.
/// </param>
/// <param name="CompileErrors">The compiler's error count, when Unity reported one.</param>
/// <param name="Errors">Structured compiler diagnostics recovered from Unity project-builder logs, when available.</param>
/// <param name="ImportError">
/// The project builder's captured stderr from a failed <c>--build-script</c>
/// subprocess. Null when the subprocess succeeded or did not run.
/// </param>
public sealed record BridgeImportResult(
    string Note,
    string? Import,
    bool Compiled,
    bool? CompileFailed,
    int? CompileErrors,
    IReadOnlyList<BridgeCompileError> Errors,
    string? ImportError = null);
