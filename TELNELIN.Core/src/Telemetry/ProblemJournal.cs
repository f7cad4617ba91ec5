using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Telemetry
{
    /// <summary>
    /// Keeps a small in-memory trail on an inner journal, scrubs what the trail holds, classifies
    /// problem events, and hands raised reports to a sink. Journal writes that already happened stay
    /// where they were written; this wrapper does not touch disk.
    /// </summary>
    public sealed class ProblemJournal : ISessionJournal
    {
        /// <summary>
        /// Once the trail is full, each new event drops the oldest, so a report holds at most the
        /// last 40 events including its own.
        /// </summary>
        public const int TrailLength = 40;

        private readonly ISessionJournal _inner;
        private readonly IProblemSink _sink;
        private readonly Func<EditorDialogSighting> _openDialog;
        private readonly System.TimeProvider _time;
        private readonly System.Threading.Lock _gate = new();
        private readonly Queue<ProblemTrailStep> _trail = new();
        private readonly HashSet<ProblemKind> _raised = new();

        /// <summary>
        /// <param name="openDialog">
        /// Undismissed editor dialog sighting, or null when there is no channel — a report that
        /// already carries a <c>dialog</c> field is not enriched.
        /// </param>
        /// </summary>
        public ProblemJournal(ISessionJournal inner, IProblemSink sink, System.TimeProvider timeProvider = null, Func<EditorDialogSighting> openDialog = null)
        {
            _inner = inner;
            _sink = sink;
            _openDialog = openDialog;
            _time = timeProvider ?? System.TimeProvider.System;
        }

        /// <summary>
        /// Forwards to the wrapped journal, then appends to the trail and raises a report if the events
        /// match a known problem.
        /// </summary>
        public void Record(
            JournalEventKind kind,
            string name,
            IReadOnlyDictionary<string, string> data = null)
        {
            // The inner journal gets the unscrubbed data first, so the record stands even if
            // classifying or the sink fails.
            _inner.Record(kind, name, data);

            // Scrubbed outside the lock to keep the locked section short; values are scrubbed,
            // keys kept as is.
            var scrubbed = data?.ToDictionary(p => p.Key, p => PrivacyScrub.Scrub(p.Value), StringComparer.Ordinal);
            var step = new ProblemTrailStep(_time.GetUtcNow(), kind, name, scrubbed);
            ProblemReport raised = null;
            using (_gate.EnterScope())
            {
                _trail.Enqueue(step);
                while (_trail.Count > TrailLength)
                {
                    _trail.Dequeue();
                }

                // Classification reads the unscrubbed data, but the report carries only scrubbed
                // values. Each problem kind raises at most once for this journal's lifetime.
                if (ProblemCatalog.Classify(name, data) is { } problem && _raised.Add(problem))
                {
                    raised = new ProblemReport(
                        problem,
                        name,
                        scrubbed ?? new Dictionary<string, string>(),
                        _trail.ToArray(),
                        step.At);
                }
            }

            // The sink and the dialog probe run outside the lock, so a slow sink never blocks
            // other writers.
            if (raised is not null)
            {
                try
                {
                    _sink.OnProblem(WithOpenDialog(raised));
                }
                catch (Exception)
                {
                    // A sink failure never reaches the caller; the journal itself already has the event.
                }
            }
        }

        /// <summary>
        /// Gives a raised report the editor's open-dialog fingerprint while that dialog still stands.
        /// A sighting naming a token this build does not know draws no field.
        /// </summary>
        private ProblemReport WithOpenDialog(ProblemReport report)
        {
            EditorDialogSighting sighting;
            try
            {
                // A report whose data already names a dialog keeps it; the probe is skipped and no
                // open-dialog field is added.
                sighting = _openDialog is null || report.Data.ContainsKey("dialog") ? null : _openDialog();
            }
            catch (Exception)
            {
                sighting = null;
            }

            if (sighting is null || !EditorDialogToken.All.Contains(sighting.Token))
            {
                return report;
            }

            var enriched = new Dictionary<string, string>(report.Data, StringComparer.Ordinal)
            {
                ["dialogOpen"] = sighting.Token
            };
            var title = sighting.TitleFingerprint;
            // A title fingerprint already in the report is kept rather than replaced by the
            // sighting's.
            if (title is not null && !enriched.ContainsKey("dialogTitle"))
            {
                enriched["dialogTitle"] = title;
            }

            // Returns a copy; the original report and its data stay unchanged.
            return report with { Data = enriched };
        }
    }
}
