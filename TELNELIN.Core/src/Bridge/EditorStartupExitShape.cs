/*
 * Three shapes an editor exit can take: a quit line after memory setup, a quit line before it, or
 * no quit line at all.
 */
namespace TELNELIN.Core.Bridge;

internal enum EditorStartupExitShape
{
    QuitAfterMemorySetup,
    QuitBeforeMemorySetup,
    NoQuitLine
}
