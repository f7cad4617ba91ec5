/*
 * Declares one cancellable asynchronous call that takes a build refusal and its project and
 * returns a build refusal.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

public interface IMissingFileLookup
{
    Task<BuildRefusal> PlaceAsync(
        BuildRefusal refusal,
        AvatarProject project,
        CancellationToken cancellationToken = default);
}
