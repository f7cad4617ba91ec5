namespace TELNELIN.Core.Import;

/// <summary>The avatar bases a user registered themselves, beside the shipped ones.</summary>
public interface IBaseRegistrar
{
    /// <summary>True when <paramref name="slug"/> names a base the user registered.</summary>
    bool IsUserRegistered(string slug);

    /// <summary>Registers a new base named <paramref name="displayName"/>, fingerprinted from the
    /// models at <paramref name="assetPath"/>; its slug.</summary>
    string Register(string displayName, string assetPath);
}
