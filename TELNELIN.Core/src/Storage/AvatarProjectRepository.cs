using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored avatar projects, in the <c>projects</c> collection.</summary>
public sealed class AvatarProjectRepository(TelnelinDatabase database)
    : StoredCollection<AvatarProject>(database, "projects"), IAvatarProjectRepository
{
}
