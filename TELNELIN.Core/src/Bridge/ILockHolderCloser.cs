/*
 * Tries to close a lock holder or Unity Hub, and reports success as a bool.
 */
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Bridge;

public interface ILockHolderCloser
{
    bool TryClose(LockHolder holder);

    bool TryCloseUnityHub();

}
