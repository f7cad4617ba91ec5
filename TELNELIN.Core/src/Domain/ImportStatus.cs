/*
 * States an import row can be in, including failed and needs-password.
 */
using System.Text.Json.Serialization;

namespace TELNELIN.Core.Domain;

public enum ImportStatus
{
    Downloaded,
    Extracted,
    Detected,
    Ready,
    Failed,
    NeedsPassword,
    Downloading
}
