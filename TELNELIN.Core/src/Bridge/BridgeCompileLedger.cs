namespace TELNELIN.Core.Bridge;

using System.Collections.Generic;

/// <summary>
/// <para>A structured view of the Unity project builder's recorded compile outcome.</para>
/// <para>
/// Mirrors the same <c>last_job.json</c> fields as <see cref="BridgeImportResult"/>, but can
/// also be reconstructed from the persisted health file when no live import call is driving the
/// current process.
/// </para>
/// </summary>
/// <param name="CompileFailed">True when Unity recorded a script-compile failure for the last project-builder job.</param>
/// <param name="CompileErrors">The compiler error count Unity recorded for the last project-builder job.</param>
/// <param name="Errors">Structured compiler diagnostics recovered from Unity project-builder logs, when available.</param>
/// <param name="MsSinceCompiled">Milliseconds since Unity last finished compiling scripts, when known.</param>
public sealed record BridgeCompileLedger(
    bool CompileFailed,
    int CompileErrors,
    IReadOnlyList<BridgeCompileError> Errors,
    long? MsSinceCompiled)
{
    /// <summary>True when the source tree is known to fail project-build compile.</summary>
    /// <remarks>
    /// Determined by: <see cref="CompileFailed"/> OR <see cref="CompileErrors"/> &gt; 0.
    /// </remarks>
    public bool IsBroken
        => CompileFailed || CompileErrors > 0;

    /// <summary>
    /// A human-readable reason suitable for quoting verbatim in error messages and MCP tool responses.
    /// </summary>
    /// <remarks>
    /// Computed via <see cref="BridgeCompileError.Summarize"/> on
    /// <see cref="Errors"/> and <see cref="CompileErrors"/>.
    /// </remarks>
    public string Summary
        => BridgeCompileError.Summarize(Errors, CompileErrors);
}
