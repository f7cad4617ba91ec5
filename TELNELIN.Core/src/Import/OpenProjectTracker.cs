using System.Threading;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Import;

/// <summary>Which project is open in the Unity host.</summary>
public sealed class OpenProjectTracker
{
    /// <summary>
    /// Guards only _projectId. The Changed event is raised outside it, so handlers may read
    /// ProjectId without deadlocking.
    /// </summary>
    private readonly Lock _gate = new();
    private Guid? _projectId;

    public OpenProjectTracker(IAvatarProjectRepository projects, IAssetRepository assets)
    {
        this.projects = projects;
        this.assets = assets;
    }

    /// <summary>The open project, or null.</summary>
    public Guid? ProjectId
    {
        get { using var guard = this._gate.EnterScope(); return this._projectId; }
        set
        {
            // Assigning the same value is a no-op and raises no event.
            bool changed;
            using (this._gate.EnterScope())
            {
                changed = this._projectId != value;
                this._projectId = value;
            }
            // Subscribers see the new value, but a concurrent set may already have replaced it by
            // the time they run.
            if (changed)
                this.Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The open project changed.</summary>
    public event EventHandler? Changed;

    /// <summary>
    /// Stamps LastOpenedAt now and makes the project the open one.
    /// </summary>
    public void Opened(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // The row is written before ProjectId changes, so Changed handlers find the updated
        // timestamp.
        project.LastOpenedAt = DateTimeOffset.UtcNow;
        this.projects.Upsert(project);
        this.ProjectId = project.Id;
    }

    /// <summary>Forgets the open project without touching its row.</summary>
    public void Closed() => this.ProjectId = null;

    /// <summary>The base asset slug of the open project, or null when there is none open or resolvable.</summary>
    /// <remarks>
    /// A universal slug is normalized to null too.
    /// </remarks>
    public string? BaseSlug()
    {
        // ProjectId is read once through the getter, so a concurrent close cannot split the null
        // check from the lookup.
        var baseAssetId = this.ProjectId is { } projectId ? this.projects.Find(projectId)?.BaseAssetId : null;
        if (baseAssetId is not { } id)
            return null;

        // A missing project, asset or slug all end in null rather than throwing.
        var slug = WardrobeCompatibility.BaseSlug(this.assets.Find(id));
        // An empty slug and a universal base are both reported as no specific base.
        return string.IsNullOrEmpty(slug) || TargetBases.IsUniversal(slug) ? null : slug;
    }

    private readonly IAvatarProjectRepository projects;
    private readonly IAssetRepository assets;
}
