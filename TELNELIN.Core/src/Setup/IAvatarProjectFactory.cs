namespace TELNELIN.Core.Setup;

/// <summary>
/// Builds new avatar projects from the known-good pins.
/// </summary>
public interface IAvatarProjectFactory
{
}
