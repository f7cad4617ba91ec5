using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace TELNELIN.Core.Bridge;

/// <summary>One parsed compiler error, as Unity writes it after the
/// <c>## Script Compilation Error for:</c> header: <c>path(line,column): error CSnnnn: message</c>.</summary>
/// <param name="Path">The file's path, with backslashes normalised to forward slashes.</param>
public sealed record StartupCompileError(string Path, int Line, string Code, string Message)
{
    /// <summary>Two assembly definitions share one name. A project-level error, reported as its
    /// own line, never per source file.</summary>
    public const string DuplicateAssemblyCode = "asmdefDuplicate";

    /// <summary>Malformed <c>.asmdef</c>/<c>.asmref</c> JSON, exactly as the editor reports it.</summary>
    public const string InvalidAssemblyDefinitionCode = "asmdefInvalid";

    /// <summary>A duplicated precompiled assembly. The startup log parser never produces this code.</summary>
    public const string DuplicatePrecompiledCode = "precompiledDuplicate";

    /// <summary>The project root that owns the failing file.</summary>
    public string Root => TELNELIN.Core.Setup.ProjectRoots.OwningRoot(Path);

    /// <summary>The last path component.</summary>
    public string FileName => Path[(Path.LastIndexOf('/') + 1)..];

    /// <summary>
    /// Line suffix is empty for assembly graph errors, which carry line 0.
    /// </summary>
    public override string ToString() => $"{Path}{LineSuffix}: {Code} {Message}";

    internal string LineSuffix => Line > 0
        ? $"({Line.ToString(System.Globalization.CultureInfo.InvariantCulture)})"
        : string.Empty;
}

/// <summary>
/// What the editor said about its own compile.
/// <para>Distinct errors only, keyed by path, line and code: the editor repeats failing lines,
/// while the distinct errors behind them stay few.</para></summary>
public sealed class StartupCompileFailure
{
    public StartupCompileFailure(
        IReadOnlyList<StartupCompileError> errors,
        int distinctErrorCount,
        bool assemblyGraph = false)
    {
        Errors = errors;
        DistinctErrorCount = distinctErrorCount;
        AssemblyGraph = assemblyGraph;
        // Roots are collected only from the kept errors, not from every distinct error counted.
        Roots = errors.Select(e => e.Root).Distinct(StringComparer.Ordinal).ToList();
    }

    /// <summary>True when the editor reported an error in the project's assembly definition set —
    /// a duplicate or invalid <c>.asmdef</c> — rather than in source files themselves.</summary>
    public bool AssemblyGraph { get; }

    /// <summary>Up to a handful of the distinct errors, earliest first.</summary>
    public IReadOnlyList<StartupCompileError> Errors { get; }

    /// <summary>Distinct path + line + code triples across the whole log — how "N errors" is actually counted.</summary>
    public int DistinctErrorCount { get; }

    /// <summary>Every root that owns a failing file, in order of first occurrence.</summary>
    public IReadOnlyList<string> Roots { get; }

    /// <summary>One line: the first root and file, the code and its message, and how many more.</summary>
    public string Summary
    {
        get
        {
            if (Errors.Count == 0)
                return string.Empty;
            var first = Errors[0];
            // Example: 12 distinct errors gives "(+11 more)", even though at most 8 are kept in
            // Errors.
            var more = DistinctErrorCount - 1;
            var line = $"{first.Root}: {first.FileName}{first.LineSuffix} {first.Code} {first.Message}";
            return more > 0
                ? line + " (+" + more.ToString(System.Globalization.CultureInfo.InvariantCulture) + " more)"
                : line;
        }
    }
}

/// <summary>
/// Maps Unity editor log lines to startup phases, counters and failure facts.
/// Recognition is by prefix or substring on whole lines.
/// </summary>
internal sealed class EditorStartupLogParser
{
    /// <summary>The header the editor prints before its compile errors. The errors themselves follow, one line each.</summary>
    private const string CompileErrorHeader = "## Script Compilation Error for:";
    private const string ExitWithoutBugReporter = "Exiting without the bug reporter";
    private const string MemorySetupPrefix = "[UnityMemory]";

    /// <summary>The line the editor writes when it could not reach its bundled Unity.Licensing.Client —
    /// a local failure, not a Unity account fault. Checked separately from the
    /// <c>No valid Unity Editor license</c> line to keep the two failure causes distinct.</summary>
    internal const string LicensingClientAbortLine = "IPC channel to LicensingClient doesn't exist";

    private bool _sawCompileErrorHeader;
    private bool _sawAssemblyGraphFailure;
    private int _distinctCompileErrors;
    private readonly List<StartupCompileError> _compileErrors = new();
    private readonly HashSet<string> _compileErrorKeys = new(StringComparer.Ordinal);
    private readonly HashSet<string> _failedPackages = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>A compiler error line: <c>path(line,column): error CSnnnn: message</c>.</summary>
    private static readonly Regex CompilerErrorLine = new(
        @"^(?<path>[^(]+?)\((?<line>\d+),\d+\): error (?<code>CS\d{4}): (?<message>.+)$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>The assembly graph's own error surface, one line per failing definition:
    /// either a name seen twice or an invalid document.</summary>
    private static readonly Regex DuplicateAssemblyLine = new(
        @"^Assembly with name '(?<name>[^']+)' already exists \((?<path>[^()]+)\)$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex InvalidAssemblyDefinitionLine = new(
        @"^JSON parse error: (?<message>.+?) \((?<path>[^()]+\.asm(?:def|ref))\)$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>Phrases the editor writes when it runs out of memory.</summary>
    private static readonly string[] OutOfMemoryWords =
    {
        "Could not allocate memory",
        "System.OutOfMemoryException",
        "System out of memory",
    };

    /// <summary>The native crash marker, alone on its own line.</summary>
    internal const string CrashLine = "Crash!!!";

    /// <summary>How many lines after a package failure's opening line are still accepted as
    /// the same failure.</summary>
    private const int PackageFailureWindow = 30;
    /// <summary>
    /// Counts down once per continuation line; zero means no package failure is open.
    /// </summary>
    private int _packageFailureLinesLeft;

    /// <summary>True once a line of the current package failure has shown a file-system block;
    /// carried for the rest of that failure.</summary>
    private bool _fileSystemBlock;

    /// <summary>
    /// Upper bound on errors kept with their text; later distinct errors are only counted.
    /// </summary>
    private const int MaxNamedCompileErrors = 8;

    public EditorStartupPhase Phase { get; private set; }

    public bool SawLicenseFailure { get; private set; }

    /// <summary>The bundled licensing client never answered; a local failure, not a Unity license problem.</summary>
    public bool SawLicensingClientAbort { get; private set; }

    /// <summary>Non-null once a compile-error header or an assembly graph error has been seen.</summary>
    public StartupCompileFailure? CompileFailure =>
        _sawCompileErrorHeader || _sawAssemblyGraphFailure
            ? new StartupCompileFailure(_compileErrors, _distinctCompileErrors, _sawAssemblyGraphFailure)
            : null;

    /// <summary>Quit before <c>[UnityMemory]</c> appeared: it never got far enough to allocate its main heap.</summary>
    public bool SawEarlyCleanExit { get; private set; }

    public EditorStartupExitShape ExitShape => SawEarlyCleanExit
        ? EditorStartupExitShape.QuitBeforeMemorySetup
        : _sawQuitLine
            ? EditorStartupExitShape.QuitAfterMemorySetup
            : EditorStartupExitShape.NoQuitLine;

    public bool SawProjectLoaded => _sawProjectLoaded;

    public int ImportedAssets { get; private set; }

    public int CompiledShaders { get; private set; }

    public bool SawCrash { get; private set; }

    public bool SawOutOfMemory { get; private set; }

    private bool _sawPackages;
    private bool _sawScripts;
    private bool _sawProjectLoaded;
    private bool _sawMemorySetup;
    private bool _sawQuitLine;

    public string? PackageFailure { get; private set; }

    /// <summary>
    /// Set each time a package failure's opening line is recognised; the reader clears it
    /// once it has acted on it.
    /// </summary>
    public bool PackageFailureSeen { get; set; }

    public void ProcessLine(string line)
    {
        // Package and exit tracking run on every line before the phase checks, because those
        // checks return early.
        TrackPackageFailure(line);
        TrackExitFacts(line);

        // Asset import — Unity's own per-asset log — outranks everything: import activity is
        // strictly later than the earlier steps and reports the real progress.
        if (line.StartsWith("Start importing ", StringComparison.Ordinal))
        {
            ImportedAssets++;
            Phase = EditorStartupPhase.ImportingAssets;
            return;
        }

        // Shader compilation, counted per shader.
        if (line.StartsWith("Compiling shader ", StringComparison.Ordinal))
        {
            CompiledShaders++;
            Phase = EditorStartupPhase.CompilingShaders;
            return;
        }

        if (line.Contains("[Package Manager]", StringComparison.Ordinal))
        {
            _sawPackages = true;
            // Package lines may arrive late; the phase only moves forward to resolving, never back
            // from a later step.
            if (Phase <= EditorStartupPhase.ResolvingPackages)
                Phase = EditorStartupPhase.ResolvingPackages;
            return;
        }

        if (line.Contains("[ScriptCompilation]", StringComparison.Ordinal)
            || line.StartsWith("Begin MonoManager ReloadAssembly", StringComparison.Ordinal)
            || line.StartsWith("Reloading assemblies", StringComparison.Ordinal))
        {
            _sawScripts = true;
            Phase = EditorStartupPhase.CompilingScripts;
            return;
        }

        if (line.StartsWith("[Project] Loading completed", StringComparison.Ordinal))
        {
            _sawProjectLoaded = true;
            Phase = EditorStartupPhase.OpeningProject;
            return;
        }

        if (line.Contains("No valid Unity Editor license", StringComparison.Ordinal))
        {
            SawLicenseFailure = true;
            return;
        }

        // Case-insensitive here, unlike the other markers, so a differently cased variant of this
        // line still matches.
        if (line.Contains(LicensingClientAbortLine, StringComparison.OrdinalIgnoreCase))
        {
            SawLicensingClientAbort = true;
            return;
        }

        if (line.StartsWith(CompileErrorHeader, StringComparison.Ordinal))
        {
            _sawCompileErrorHeader = true;
            return;
        }

        if (line.StartsWith(MemorySetupPrefix, StringComparison.Ordinal))
        {
            _sawMemorySetup = true;
            return;
        }

        // The quit line alone does not mean early exit; only when no [UnityMemory] line came
        // before it.
        if (line.Contains(ExitWithoutBugReporter, StringComparison.Ordinal))
        {
            _sawQuitLine = true;
            if (!_sawMemorySetup)
                SawEarlyCleanExit = true;
            return;
        }

        // Compiler error lines count only once the error header has been seen.
        if (_sawCompileErrorHeader)
        {
            var match = CompilerErrorLine.Match(line);
            if (match.Success)
            {
                RecordCompileError(match);
                return;
            }
        }

        // The assembly graph's own error surface. It needs no header — the duplicate line is
        // the only record at all when the editor fails on the graph.
        if (AssemblyGraphError(line) is { } graphError)
        {
            _sawAssemblyGraphFailure = true;
            RecordCompileError(graphError);
        }
    }

    /// <summary>The assembly graph's own error lines: a duplicate assembly name, or an assembly
    /// definition file that is not valid JSON.</summary>
    private static StartupCompileError? AssemblyGraphError(string line)
    {
        if (line.StartsWith("Assembly with name ", StringComparison.Ordinal)
            && DuplicateAssemblyLine.Match(line) is { Success: true } duplicate)
        {
            return new StartupCompileError(
                NormalizePath(duplicate.Groups["path"].Value),
                0,
                StartupCompileError.DuplicateAssemblyCode,
                "Assembly with name '" + duplicate.Groups["name"].Value + "' already exists");
        }

        if (line.StartsWith("JSON parse error: ", StringComparison.Ordinal)
            && InvalidAssemblyDefinitionLine.Match(line) is { Success: true } invalid)
        {
            return new StartupCompileError(
                NormalizePath(invalid.Groups["path"].Value),
                0,
                StartupCompileError.InvalidAssemblyDefinitionCode,
                "JSON parse error: " + invalid.Groups["message"].Value.Trim());
        }

        return null;
    }

    private static string NormalizePath(string path) => path.Trim().Replace('\\', '/');

    /// <summary>Records the editor's own abort shapes — native crash and out-of-memory. Neither
    /// reliably co-occurs with an exit line.</summary>
    private void TrackExitFacts(string line)
    {
        // Trimmed so the marker still matches with surrounding whitespace, but it must be the
        // whole line.
        if (string.Equals(line.Trim(), CrashLine, StringComparison.Ordinal))
        {
            SawCrash = true;
            return;
        }

        if (OutOfMemoryWords.Any(word => line.Contains(word, StringComparison.Ordinal)))
            SawOutOfMemory = true;
    }

    private void TrackPackageFailure(string line)
    {
        // An opening line starts a failure — refreshing the window and the carried file-system
        // flag — and sets the class to "other" if none is known yet. A later line inside the
        // window contributes a package name, a late file-system block, or a more specific
        // class; any other line closes the window.
        if (PackageFailureClass.OpensFailure(line))
        {
            _packageFailureLinesLeft = PackageFailureWindow;
            _fileSystemBlock = PackageFailureClass.OpensFileSystemBlock(line);
            // Set only if unset, so a more specific class found earlier is never downgraded.
            PackageFailure ??= "other";
            PackageFailureSeen = true;
        }
        else if (_packageFailureLinesLeft > 0 && PackageFailureClass.ContinuesFailure(line))
            _packageFailureLinesLeft--;
        else
        {
            // The first line that neither opens nor continues ends the failure; later lines need a
            // new opening line.
            _packageFailureLinesLeft = 0;
            return;
        }

        if (PackageFailureClass.FailedPackageId(line) is { } failedPackage)
            _failedPackages.Add(failedPackage);
        if (PackageFailureClass.OpensFileSystemBlock(line))
            _fileSystemBlock = true;
        // Only refines the placeholder class; the first specific class found stays for the rest of
        // the run.
        if (PackageFailure == "other"
            && PackageFailureClass.Classify(line, _fileSystemBlock) is { } classified)
        {
            PackageFailure = classified;
        }
    }

    private void RecordCompileError(Match error) =>
        RecordCompileError(new StartupCompileError(
            NormalizePath(error.Groups["path"].Value),
            int.Parse(error.Groups["line"].Value, System.Globalization.CultureInfo.InvariantCulture),
            error.Groups["code"].Value,
            error.Groups["message"].Value.Trim()));

    /// <summary>Counts each distinct path, line and code once, and keeps the first few.</summary>
    private void RecordCompileError(StartupCompileError error)
    {
        // Key uses the normalised path, so backslash and forward-slash spellings of one file count
        // once.
        if (!_compileErrorKeys.Add($"{error.Path}:{error.Line}:{error.Code}"))
            return;

        _distinctCompileErrors++;
        // Errors are kept in arrival order, so the summary names the earliest distinct error.
        if (_compileErrors.Count < MaxNamedCompileErrors)
            _compileErrors.Add(error);
    }

    /// <summary>Every package that failed under this monitor.</summary>
    public IReadOnlyCollection<string> FailedPackages => _failedPackages;

    /// <summary>The narration step for the current phase, or null before anything meaningful
    /// has been seen — the caller keeps whatever it last displayed rather than starting over.</summary>
    public EditorStartupNarration? CurrentNarration => Phase switch
    {
        EditorStartupPhase.ResolvingPackages => new EditorStartupNarration(EditorNarrationStep.ResolvingPackages, 0, null),
        EditorStartupPhase.ImportingAssets => new EditorStartupNarration(EditorNarrationStep.ImportingAssets, ImportedAssets, null),
        EditorStartupPhase.CompilingScripts => new EditorStartupNarration(EditorNarrationStep.CompilingScripts, 0, null),
        EditorStartupPhase.CompilingShaders => new EditorStartupNarration(EditorNarrationStep.CompilingShaders, CompiledShaders, null),
        EditorStartupPhase.OpeningProject => new EditorStartupNarration(EditorNarrationStep.OpeningProject, 0, null),
        _ => null,
    };

    // ----- Progress estimate -----

    /// <summary>A weighted estimate of startup progress in [0, 1], or null when there is no
    /// evidence yet. The editor has no total work count, so phase weights stand in for one:
    /// package resolution and script compilation are fixed-size steps, import and shader
    /// compilation saturate at plausible project sizes, and opening the project is known to
    /// have started the moment its load line appears.</summary>
    public double? Fraction
    {
        get
        {
            if (Phase == EditorStartupPhase.Launching)
                return null;

            // Weights sum to 0.95: base 0.05, packages 0.10, import up to 0.55, scripts 0.10,
            // shaders up to 0.15. Example: 1500 imports give 0.275.
            var estimate = 0.05
                         + (_sawPackages ? 0.10 : 0)
                         + 0.55 * ImportedAssets / (ImportedAssets + 1500.0)
                         + (_sawScripts ? 0.10 : 0)
                         + 0.15 * CompiledShaders / (CompiledShaders + 300.0);
            // The project-loaded line lifts the estimate to at least 0.95 however little else was
            // seen.
            if (_sawProjectLoaded)
                estimate = Math.Max(estimate, 0.95);

            // Never reported lower than a fraction already handed out, so the caller may apply
            // it directly and the monitor does not have to remember its highest output itself.
            _reportedFraction = Math.Max(_reportedFraction, estimate);
            return _reportedFraction;
        }
    }

    private double _reportedFraction;

}
