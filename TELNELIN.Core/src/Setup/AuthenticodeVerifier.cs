/*
 * Checks a file's embedded signature with WinVerifyTrust, showing no UI, then reads the signing
 * certificate and requires its subject to contain a caller-given text. Each failure raises a
 * SetupStepException with its own reason. VerifySignedBy sets the order: the trust check runs
 * first, so the certificate is only read from a file whose signature already passed.
 * WinVerifyTrustFile copies a file-info block into unmanaged memory, points the trust data at it,
 * and frees it after the call.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace TELNELIN.Core.Setup;

/// <summary>
///  Authenticode verification of the downloaded installers, via WinVerifyTrust against
///  the OS trust store, followed by a check that the signing certificate's subject
///  contains the expected fragment. Revocation checking is skipped.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class AuthenticodeVerifier : IAuthenticodeVerifier
{
    public void VerifySignedBy(string filePath, string subjectFragment)
    {
        // An empty fragment would match every subject through Contains, so both arguments are
        // rejected before any work is done.
        ArgumentException.ThrowIfNullOrEmpty(filePath);
        ArgumentException.ThrowIfNullOrEmpty(subjectFragment);

        int trust = WinVerifyTrustFile(filePath);
        // Only zero counts as trusted; any other status is shown as the eight hex digits of its
        // bit pattern.
        if (trust != 0)
        {
            throw new SetupStepException(
                SetupStepReason.InstallerSignatureInvalid,
                $"Authenticode verification failed for {Path.GetFileName(filePath)} (WinVerifyTrust=0x{trust:X8}) — refusing to run it");
        }

        using X509Certificate2 signer = new(X509Certificate.CreateFromSignedFile(filePath));
        // This is a case-insensitive substring test on the whole subject string, so the fragment
        // "sample" matches "CN=Sample, O=Sample".
        if (!signer.Subject.Contains(subjectFragment, StringComparison.OrdinalIgnoreCase))
        {
            throw new SetupStepException(
                SetupStepReason.InstallerSignerMismatch,
                $"installer is signed, but by '{signer.Subject}' instead of '{subjectFragment}' — refusing to run it");
        }
    }

    [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
    private static extern int WinVerifyTrust(nint hwnd, ref Guid actionId, ref WinTrustData data);

    private static int WinVerifyTrustFile(string filePath)
    {
        Guid actionId = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        // The block is freed in the finally below, whether WinVerifyTrust returns or throws.
        nint fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
        WinTrustData data = new()
        {
            StructSize = (uint)Marshal.SizeOf<WinTrustData>(),
            UIChoice = 2, // WTD_UI_NONE
            RevocationChecks = 0, // WTD_REVOKE_NONE
            UnionChoice = 1, // WTD_CHOICE_FILE
            FileInfo = fileInfo,
            StateAction = 0, // WTD_STATEACTION_IGNORE
            ProvFlags = 0x10, // WTD_REVOCATION_CHECK_NONE
        };

        WinTrustFileInfo info = new()
        {
            StructSize = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
            FilePath = filePath,
        };

        try
        {
            // The last argument is false because the block is freshly allocated and holds no
            // earlier structure to release.
            Marshal.StructureToPtr(info, fileInfo, false);
            return WinVerifyTrust(nint.Zero, ref actionId, ref data);
        }
        finally
        {
            Marshal.FreeHGlobal(fileInfo);
        }
    }

    /// <summary>
    /// Field order mirrors the native layout; reordering or removing fields would misalign what the
    /// API reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public uint StructSize;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FilePath;
        public nint FileHandle;
        public nint KnownSubject;
    }

    /// <summary>
    /// The struct is passed by reference, so its fields must keep the native order; StructSize
    /// tells the API how large the caller's structure is.
    /// </summary>
    private struct WinTrustData
    {
        public uint StructSize;
        public nint PolicyCallbackData;
        public nint SIPClientData;
        public uint UIChoice;
        public uint RevocationChecks;
        public uint UnionChoice;
        public nint FileInfo;
        public uint StateAction;
        public nint StateData;
        public nint URLReference;
        public uint ProvFlags;
        public uint UIContext;
    }
}
