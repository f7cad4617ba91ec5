namespace TELNELIN.App.Services;

/// <summary>What the upload wizard does after its attest step's advance.</summary>
internal enum AttestNext
{
    /// <summary>Signed in: the upload can start.</summary>
    ReadyToUpload,
    /// <summary>Not signed in, but credentials are stored: ask for the password.</summary>
    AskPassword,
    /// <summary>Not signed in and nothing stored: the login step shows the failure.</summary>
    LoginFailed,
    /// <summary>A step threw; the outcome carries the failure.</summary>
    Failed,
    /// <summary>A newer advance took over; this one reports nothing.</summary>
    Superseded,
}
