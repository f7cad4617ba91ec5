namespace TELNELIN.Core.Customization;

/// <summary>Where a GoGo Loco variant's files come from.</summary>
public enum GoGoLocoSource
{
    /// <summary>The GoGo Loco package.</summary>
    Package,
    /// <summary>A copy of GoGo Loco in the project's Assets.</summary>
    AssetsCopy,
    /// <summary>A copy in the project's Assets that conflicts with the package; refused.</summary>
    Conflict,
}
