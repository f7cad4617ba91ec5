/*
 * Persists a project and keeps its in-memory ProjectHistory in step, stamping UpdatedAt from the
 * injected TimeProvider. Commit saves the project and records a new step, seeding the opened state
 * first. CommitQuietly saves and re-cuts the snapshot at the cursor without adding a step.
 * CommitInFlight only saves. CommitRestored saves, points the cursor at an existing entry and
 * re-cuts it.
 */
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.History;

/// <summary>
/// The COMMIT chokepoint: seed, stamp, save, record.
/// </summary>
public sealed class ProjectCommitter : IProjectCommitter
{
    IAvatarProjectRepository projects;
    IProjectHistories histories;
    private readonly TimeProvider _time;

    public ProjectCommitter(IAvatarProjectRepository projects, IProjectHistories histories, TimeProvider? timeProvider = null)
    {
        this.projects = projects;
        this.histories = histories;
        _time = timeProvider ?? TimeProvider.System;
    }

    public void Commit(AvatarProject project, HistoryStep historyStep)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(historyStep);

        // One instant serves as the seed's time, UpdatedAt and the step's At, so the seed and the
        // first step carry the same time.
        DateTimeOffset now = _time.GetUtcNow();

        ProjectHistory history = histories.HistoryOf(project.Id);
        // The very first commit marks the OPENED state first, off what the store still
        // holds, so the editing commit lands ON it.
        if (history.IsEmpty)
        {
            // Find has to run before Upsert below; otherwise the store would already hold the
            // edited project and the seed would match the first step. If nothing is stored yet,
            // there is no seed and the first step becomes the oldest entry.
            AvatarProject? before = projects.Find(project.Id);
            if (before is not null)
            {
                history.Seed(before, now);
            }
        }

        project.UpdatedAt = now;
        projects.Upsert(project);
        // The with-expression copies the step with At set, leaving the caller's instance
        // unchanged.
        history.Record(project, historyStep with { At = now });
    }

    public void CommitQuietly(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);

        project.UpdatedAt = _time.GetUtcNow();
        projects.Upsert(project);
        // No step is added; with an empty history Refresh does nothing.
        histories.HistoryOf(project.Id).Refresh(project);
    }

    public void CommitInFlight(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);

        project.UpdatedAt = _time.GetUtcNow();
        projects.Upsert(project);
    }

    public void CommitRestored(AvatarProject project, int index)
    {
        ArgumentNullException.ThrowIfNull(project);

        ProjectHistory history = histories.HistoryOf(project.Id);
        project.UpdatedAt = _time.GetUtcNow();
        projects.Upsert(project);
        // MoveTo throws for an unreachable index, and by then the project is already saved.
        history.MoveTo(index);
        history.Refresh(project);
    }
}
