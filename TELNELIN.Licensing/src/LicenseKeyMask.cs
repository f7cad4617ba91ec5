// LicenseKeyMask.cs — License key masking for display.
//
// Shows only the last 6 characters.

namespace TELNELIN.Licensing;

public static class LicenseKeyMask
{
    public static string Mask(string key)
    {
        // Keys under 6 characters show no suffix at all. Example: a 20-character key shows as
        // "****-" plus its last 6.
        if (key.Length < 6)
        {
            return "****";
        }

        return "****-" + key[(key.Length - 6)..];
    }
}
