using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Which rows the base-edition / base-version choosers offer.
///
/// A project decides separately WHICH base you start from (one prefab) and WHICH of
/// that base's UPM packages it loads at runtime. The choice lists here pair each
/// candidate prefab with the packages it offers.
/// </summary>
public static class BaseVersionChoices
{
    /// <summary>
    /// The entries in the "Default Base (Runtime)" chooser: candidate × package.
    ///
    /// A candidate with no package choice contributes one row with
    /// <see cref="BaseVersionRow.PackagePath"/> unset.
    ///
    /// A candidate with package choices contributes one row per package.
    ///
    /// Empty when the detection needs neither a prefab choice nor a package choice:
    /// there is nothing to choose between.
    /// </summary>
    public static IReadOnlyList<BaseVersionRow> For(DetectionResult detection)
    {
        ArgumentNullException.ThrowIfNull(detection);
        /// <summary>Base Version is consulted only when there is one to choose.</summary>
        if (!detection.NeedsPrefabChoice() && !detection.NeedsPackageChoice(null))
            return Array.Empty<BaseVersionRow>();

        /// <summary>
        /// Without a prefab choice there is a single candidate with no prefab of its own.
        /// </summary>
        var candidates = detection.NeedsPrefabChoice()
            ? detection.CandidatePrefabPaths.ToArray()
            : new string?[] { null };

        var rows = new List<BaseVersionRow>();
        foreach (var path in candidates)
        {
            // SetupPathFor is given null for the single package-less candidate, so it must accept
            // null.
            var packages = detection.PackagesFor(detection.SetupPathFor(path));
            // Zero or one package is not a fork: the prefab gets a single row with no package, so
            // a lone package is never shown as a choice of its own.
            if (packages.Count < 2)
            {
                /// <summary>No fork here: one entry for this prefab.</summary>
                rows.Add(new BaseVersionRow(path, null));
                continue;
            }
            // Rows follow the order PackagesFor returns, so the first package of a prefab is its
            // first row.
            rows.AddRange(packages.Select(package => new BaseVersionRow(path, package)));
        }
        return rows;
    }

    /// <summary>
    /// Index of the entry the chooser opens on: the first row whose package is the one
    /// recorded for that row's setup prefab, else the first.
    ///
    /// <paramref name="recordedPackage"/> is asked about the prefab the detection sets
    /// up for the row (<see cref="DetectionResult.SetupPathFor"/>).
    /// </summary>
    public static int Preselected(
        IReadOnlyList<BaseVersionRow> rows,
        DetectionResult detection,
        Func<string, string?> recordedPackage)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(detection);
        ArgumentNullException.ThrowIfNull(recordedPackage);

        for (var i = 0; i < rows.Count; i++)
        {
            /// <summary>A row without a package is never matched by a recorded package.</summary>
            var pin = rows[i].PackagePath;
            // Comparison is ordinal, so package paths differing only in case are different
            // packages; a null from the recorded lookup never matches because the pin is non-null
            // here.
            if (pin is not null
                && string.Equals(pin, recordedPackage(detection.SetupPathFor(rows[i].PrefabPath)), StringComparison.Ordinal))
            {
                return i;
            }
        }
        // Also returned for an empty list, so callers must check the row count before indexing
        // with it.
        return 0;
    }

    /// <summary>
    /// The entries of the project's Edition dropdown: one entry per candidate × UPM
    /// package, led by the recorded base when it is not itself a candidate.
    ///
    /// A scene-system project, or one without candidate prefabs, has a single candidate
    /// with no prefab of its own.
    ///
    /// Empty when the project cannot be set up automatically
    /// (<see cref="DetectionResult.CannotAutoSetup"/>).
    /// </summary>
    public static IReadOnlyList<BaseVersionRow> Editions(DetectionResult detection)
    {
        ArgumentNullException.ThrowIfNull(detection);
        /// <summary>A project CannotAutoSetup cannot be set up — a choice list for one is noise.</summary>
        if (detection.CannotAutoSetup())
            return Array.Empty<BaseVersionRow>();

        var candidates = new List<string?>();
        // A scene-system project uses the package-less row even when candidate prefabs exist, so
        // its candidates are not listed.
        if (detection.HasSceneMain() || detection.CandidatePrefabPaths.Count == 0)
            /// <summary>Scene-system project, or one whose armature prefab was not resolved.</summary>
            candidates.Add(null);
        else
        {
            var main = detection.MainPrefabPath;
            /// <summary>The recorded non-candidate base is offered first.</summary>
            if (main is { Length: > 0 } && !detection.CandidatePrefabPaths.Contains(main, StringComparer.Ordinal))
                candidates.Add(main);
            // Candidates keep detection order after the recorded base, which is the order the
            // dropdown shows.
            candidates.AddRange(detection.CandidatePrefabPaths);
        }

        var rows = new List<BaseVersionRow>();
        foreach (var path in candidates)
        {
            var packages = detection.PackagesFor(detection.SetupPathFor(path));
            // Same rule as the runtime chooser: fewer than two packages yields one package-less
            // row for the prefab.
            if (packages.Count < 2)
            {
                /// <summary>No fork here: one entry for this prefab.</summary>
                rows.Add(new BaseVersionRow(path, null));
                continue;
            }
            rows.AddRange(packages.Select(package => new BaseVersionRow(path, package)));
        }
        return rows;
    }

    /// <summary>
    /// Index of the entry the project's Edition dropdown opens on: the one for the
    /// project's own prefab and its own UPM package.
    ///
    /// A row with a prefab belongs to the project when that prefab is
    /// <paramref name="currentPrefab"/>; the row without a prefab belongs to it when the
    /// scene has a root prefab or the detected main prefab is <paramref name="currentPrefab"/>.
    ///
    /// Falls back to row 0 when no row matches.
    /// </summary>
    public static int PreselectedEdition(
        IReadOnlyList<BaseVersionRow> rows, DetectionResult detection, string? currentPrefab, string? currentPackage)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(detection);

        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // Ordinal comparison against a null currentPrefab is false for any prefab row, so only
            // the package-less row can match when no prefab is current.
            var sameBase = row.PrefabPath is not null
                ? string.Equals(row.PrefabPath, currentPrefab, StringComparison.Ordinal)
                : detection.HasSceneMain()
                  || string.Equals(detection.MainPrefabPath, currentPrefab, StringComparison.Ordinal);
            if (!sameBase)
                continue;

            /// <summary>The auto-detect row: it stands for every package the prefab offers.</summary>
            if (row.PackagePath is null)
                return i;

            /// <summary>The recorded package when this prefab carries it, else the prefab's first package.</summary>
            var packages = detection.PackagesFor(detection.SetupPathFor(row.PrefabPath));
            // A recorded package the prefab does not carry falls back to the prefab's first
            // package, so a stale record still lands on a real row instead of matching nothing.
            var effective = currentPackage is not null && packages.Contains(currentPackage, StringComparer.Ordinal)
                ? currentPackage
                : packages.Count > 0 ? packages[0] : null;
            if (string.Equals(row.PackagePath, effective, StringComparison.Ordinal))
                return i;
        }
        // Also returned when rows is empty; the caller cannot tell "no match" from "first row
        // matches".
        return 0;
    }

    /// <summary>
    /// The prefab a row stands for: the row's own prefab when it has one; otherwise the
    /// detected main prefab when the scene has no root prefab, else the project's
    /// <c>BasePrefabPath</c>.
    /// </summary>
    public static string? PrefabFor(BaseVersionRow row, DetectionResult detection, AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(detection);
        ArgumentNullException.ThrowIfNull(project);
        var prefab = row.PrefabPath;
        if (prefab is null)
        {
            // Without a scene root the detected main prefab is the answer even if it is null, and
            // the project's base is not consulted.
            if (!detection.HasSceneMain())
                return detection.MainPrefabPath;
            // For a scene-system row the project's recorded base stands in; this may still be
            // null.
            prefab = project.BasePrefabPath;
        }
        return prefab;
    }
}
