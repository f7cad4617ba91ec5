namespace TELNELIN.Core.Bridge;

using TELNELIN.Core.Setup;

using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// <para>One compile diagnostic surfaced by the project builder for an owned script.</para>
/// <para>
/// Carries the owning script assembly, relative file path, one-based source position, compiler
/// code, and diagnostic message so install, status, doctor, and JSON-RPC callers can show the
/// concrete reason a Unity project is currently unhealthy.
/// </para>
/// </summary>
/// <param name="Assembly">Scripts assembly name (for example <c>Game</c> or <c>Game-Editor</c>).</param>
/// <param name="File">Relative source path reported by the compiler.</param>
/// <param name="Line">One-based source line; zero when the compiler had no source location.</param>
/// <param name="Column">One-based source column; zero when the compiler had no source location.</param>
/// <param name="Code">Compiler diagnostic code, such as CS1003.</param>
/// <param name="Message">Compiler diagnostic message without the assembly and file prefix.</param>
public sealed record BridgeCompileError(string Assembly, string File, int Line, int Column, string Code, string Message)
{
    /// <summary>The attached repository path that owns the source file.</summary>
    public string Root
        => ProjectRoots.OwningRoot(File);

    /// <summary>
    /// Renders one diagnostic in Visual Studio's file(line,column) form.
    /// </summary>
    /// <returns>A stable one-line diagnostic.</returns>
    public override string ToString()
        => $"{File}({Line.ToString(CultureInfo.InvariantCulture)},{Column.ToString(CultureInfo.InvariantCulture)}): {
            Code ?? "error"} {Message}";

    /// <summary>
    /// Summarizes the first compiler fault for a failed build or login code path.
    /// </summary>
    /// <param name="named">Structured diagnostics recovered from the compiler log.</param>
    /// <param name="total">Total compiler errors reported by the existing project metadata.</param>
    /// <returns>A single-line compile reason suitable for exceptions and health fields.</returns>
    public static string Summarize(IReadOnlyList<BridgeCompileError> named, int total)
    {
        // The list must not be null, though it may be empty.
        ArgumentNullException.ThrowIfNull(named, nameof(named));
        // With no named diagnostics the count alone is reported; a zero count still yields a
        // reason, since a failed build can carry no compiler error.
        if (named.Count == 0)
        {
            return total > 0
                ? $"{total} compiler error(s)"
                : "the scripts failed to compile without a compiler error (an assembly definition that cannot be built)";
        }

        // The first diagnostic counts as one of the total, so 5 errors with one named renders "...
        // (+4 more)"; when the total is 1, 0 or below, only the first diagnostic is shown, even if
        // more are named.
        var more = total - 1;
        return more > 0 ? $"{named[0]} (+{more} more)" : named[0].ToString();
    }
}
