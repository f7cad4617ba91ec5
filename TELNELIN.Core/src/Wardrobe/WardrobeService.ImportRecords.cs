using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>A file imported alongside the outfit's own payload, with the roots its
    /// import strips and the embedded packages decided for it.</summary>
    private sealed record CompanionImport(
        string RelativePath,
        string AbsolutePath,
        string ProbeAssetPath,
        IReadOnlyList<string> StripRoots,
        IReadOnlyList<EmbeddedPackageDecision> EmbeddedPackages);

    /// <summary>Whether an import may be guarded without asking, and where the guarded
    /// copy lands when it is.</summary>
    private sealed record ImportGuarding(bool Automatic, string? Landing)
    {
        public static ImportGuarding For(string landing) => new(true, landing);

        /// <summary>
        /// Shared instance: not automatic and with no landing, so the caller must guard the import
        /// explicitly.
        /// </summary>
        public static ImportGuarding Explicit { get; } = new(false, null);
    }

    /// <summary>What an import came to: the compile failure it met, the path it imported,
    /// the guarded copy it left, and the verdict reached on it.</summary>
    private sealed record ImportOutcome(
        WardrobeCompileFailure? Compile,
        string? ImportedPath,
        string? GuardedCopy = null,
        ImportVerdict Verdict = ImportVerdict.Unknown,
        string? FailureText = null)
    {
        /// <summary>
        /// Shared instance for an import that produced nothing: no failure, path or guarded copy.
        /// </summary>
        public static ImportOutcome Nothing { get; } = new(null, null, null, ImportVerdict.Nothing, null);
    }

    /// <summary>Passes stages on to the caller and remembers the last one, so that a wait
    /// for the Unity window can put the dialog back on the label it showed before.</summary>
    private sealed class StageTracker(IProgress<WardrobeStage>? inner) : IProgress<WardrobeStage>
    {
        private bool _inWindowWait;
        private WardrobeStage? _beforeWindowWait;

        public WardrobeStage? LastStage { get; private set; }

        public void Report(WardrobeStage value)
        {
            // Every stage is recorded, including the wait stage, so LastStage reflects what the
            // dialog currently shows.
            LastStage = value;
            inner?.Report(value);
        }

        public void EnterWindowWait()
        {
            // Nested or repeated entries are ignored so the saved stage stays the one shown before
            // the first wait, not the wait label itself.
            if (_inWindowWait)
            {
                return;
            }
            _inWindowWait = true;
            // Captured before reporting the wait stage, since Report overwrites LastStage and the
            // wait label would otherwise become the stage to restore.
            _beforeWindowWait = LastStage;
            Report(WardrobeStage.WaitingForUnityWindow);
        }

        public void LeaveWindowWait()
        {
            if (!_inWindowWait)
            {
                return;
            }
            _inWindowWait = false;
            // If no stage had been reported before the wait, nothing is re-reported and the dialog
            // keeps the wait label.
            if (_beforeWindowWait is { } stage)
            {
                Report(stage);
            }
        }
    }
}
