namespace TELNELIN.Core.Setup;

/// <summary>
/// Says what of the editor and the tooling is on the machine now.
/// </summary>
public interface IEnvironmentService
{
    EnvironmentStatus Check();
}
