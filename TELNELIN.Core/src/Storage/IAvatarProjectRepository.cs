using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored avatar projects.</summary>
public interface IAvatarProjectRepository
{
    /// <summary>Every stored project.</summary>
    IReadOnlyList<AvatarProject> GetAll();

    /// <summary>The project with this id, or null when none is stored.</summary>
    AvatarProject? Find(Guid id);

    /// <summary>Inserts the project or replaces the stored one with the same id.</summary>
    void Upsert(AvatarProject project);

    /// <summary>Removes the project; false when none was stored.</summary>
    bool Delete(Guid id);
}
