namespace TELNELIN.Core.Import;

// A password archive is not a failure: the exit code is the one deterministic signal (regression audit TEST-03), and
// the host turns it into a prompt rather than a "couldn't extract this" dead end.
public enum ExtractionOutcome
{
    Success,

    /// <summary>
    /// PasswordRequired leads to a password prompt, not a failure.
    /// </summary>
    PasswordRequired,

    Failed
}
