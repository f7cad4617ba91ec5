namespace TELNELIN.Core.Setup;

/// <summary>
/// Checks a downloaded installer's Windows signature.
/// </summary>
public interface IAuthenticodeVerifier
{
    /// <summary>Throws a <see cref="SetupStepException"/> unless the file carries a valid signature whose signer names <paramref name="subjectFragment"/>.</summary>
    void VerifySignedBy(string filePath, string subjectFragment);
}
