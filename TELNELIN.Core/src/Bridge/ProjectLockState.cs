/*
 * State of a project lock: absent, free, or held.
 */
namespace TELNELIN.Core.Bridge;

public enum ProjectLockState
{
    Absent,
    Free,
    Held

}
